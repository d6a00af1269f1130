/*
 * Describes a spline for XmlSerializer: its name, its control point group's name, the position,
 * rotation and scale of both, and an ordered list of control points with name, mode, transform and
 * both handles. Names, mode and vector components become XML attributes, while vectors and the
 * list become child elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace Runtime.Splines
{

    // xml serializable definition of a spline with its control points
    [XmlRoot("SplineDefinition")]
    [ObfuscatorSkipNamespaceAttribute(Recursively = true)]
    public class SplineXmlDefinition
    {
        [XmlAttribute("Name")]
        public string Name;

        [XmlAttribute("ControlPointsGroup")]
        public string ControlPointsGroup;

        public SerializableVector3 Position;
        public SerializableVector3 Rotation;
        public SerializableVector3 Scale;

        public SerializableVector3 ControlPointsGroupPosition;
        public SerializableVector3 ControlPointsGroupRotation;
        public SerializableVector3 ControlPointsGroupScale;

        [XmlArray("ControlPoints")]
        [XmlArrayItem("ControlPoint")]
        public List<ControlPointDefinition> ControlPoints = new List<ControlPointDefinition>();

        /// <summary>
        /// Writes its components as x, y and z attributes. XmlSerializer uses the parameterless
        /// constructor when reading, leaving zeros for absent attributes.
        /// </summary>
        public class SerializableVector3
        {
            [XmlAttribute("x")]
            public float x;
            [XmlAttribute("y")]
            public float y;
            [XmlAttribute("z")]
            public float z;

            public SerializableVector3()
            {
                x = 0;
                y = 0;
                z = 0;
            }

            public SerializableVector3(UnityEngine.Vector3 vector)
            {
                x = vector.x;
                y = vector.y;
                z = vector.z;
            }

            /// <summary>
            /// Get-only, so XmlSerializer skips it; it converts back to a Unity vector.
            /// </summary>
            public UnityEngine.Vector3 Vector3
            {
                get
                {
                    return new UnityEngine.Vector3(x, y, z);
                }
            }
        }

        public class ControlPointDefinition
        {
            [XmlAttribute("Name")]
            public string Name;

            /// <summary>
            /// Stored as a plain integer.
            /// </summary>
            [XmlAttribute("Mode")]
            public int Mode;

            public SerializableVector3 Position;
            public SerializableVector3 Rotation;
            public SerializableVector3 Scale;

            public SerializableVector3 HandleA;
            public SerializableVector3 HandleB;
        }
    }

}
