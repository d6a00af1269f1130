/*
 * Base type for XML config sections, serialized as type Section with a schema-location attribute.
 */
using System.Xml.Serialization;

[XmlType("Section")]
public class XmlSection {
  [XmlAttribute("noNamespaceSchemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
  public string IgnoreThisSchemaLocation;
}
