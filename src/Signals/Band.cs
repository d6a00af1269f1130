/*
 * Holds a double value beside a lower and an upper bound, each read and written through plain
 * get/set pairs with no checks between the three.
 */
using Signals;

namespace Signals
{
    public class Band
    {
        /// <summary>
        /// Bounds start at 0.3 and 0.6 until a setter replaces them.
        /// </summary>
        internal double lower = 0.3;
        internal double upper = 0.6;
        internal double value;

        public double GetValue()
        {
            return (this.value);
        }

        public void SetValue(double newValue)
        {
            this.value = newValue;
        }
        public double GetUpper()
        {
            return (this.upper);
        }

        public void SetUpper(double newValue)
        {
            this.upper = newValue;
        }
        public double GetLower()
        {
            return (this.lower);
        }

        public void SetLower(double newValue)
        {
            this.lower = newValue;
        }
    }

}
