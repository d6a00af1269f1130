using System;
using Caching;

namespace JetBrains.Annotations
{
    /// <summary>
    /// The constructor stores nothing. The condition type is carried only as attribute metadata on
    /// the marked parameter.
    /// </summary>
    public sealed class AssertionConditionAttribute : Attribute
    {
        /// <summary>
        /// Assertion condition type
        /// </summary>
        /// <param name="conditionType">Specifies condition type</param>
        public AssertionConditionAttribute (AssertionConditionType conditionType)
        {
        }
    }

    /// <summary>
    /// Indicates that the marked method is assertion method, e.g. Debug.Assert which interrupt the program execution, if it receives false as a parameter
    /// </summary>
    public sealed class AssertionMethodAttribute : Attribute
    {
    }
}
