/*
 * Converts objects to and from XML with XmlSerializer, backed by a registry of the types in this
 * assembly whose names start with "Xml". Init maps each type's XML name, taken from
 * XmlTypeAttribute or the class name, to the type and back. Types marked XmlDynamicType are passed
 * as extra types to every serializer so they can appear through xsi:type. Loading goes from a file
 * or string to an XmlDocument, drops elements whose xsi:type is not registered, picks the root
 * type from the root element name, then deserializes. In the editor, lookups rescan the assembly
 * instead of using the cached dictionaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// The name scan registers this type because its name starts with Xml. FullName is written as an
/// attribute and both lists as arrays. Distances has no initializer, unlike LodNames.
/// </summary>
[XmlTypeAttribute("XmlLod")]
public class XmlLod
{
    [XmlAttribute]
    public string FullName;

    [XmlArray]
    public List<float> Distances;

    [XmlArray]
    public List<string> LodNames = new List<string>();
}

/// <summary>
/// Its XML name equals its class name, so a document whose root element is XmlLodScene resolves to
/// this type when no root type is given.
/// </summary>
[XmlTypeAttribute("XmlLodScene")]
public class XmlLodScene
{
    [XmlArray]
    public List<XmlLod> Lods = new List<XmlLod>();
}

/// <summary>
/// Marker read only by Init. Registered types that carry it go into extraTypes, which every
/// serializer receives, so their instances can appear polymorphically through xsi:type.
/// </summary>
public class XmlDynamicTypeAttribute : Attribute
{
}

public class XmlTools
{
    /// <summary>
    /// Types marked with XmlDynamicTypeAttribute, built once by Init and passed to every
    /// XmlSerializer this class creates.
    /// </summary>
    private Type[] extraTypes;

    /// <summary>
    /// Type-to-name half of the registry built by Init. It is used only outside the editor.
    /// </summary>
    private Dictionary<Type, string> nameDict;

    private Dictionary<string, Type> typeDict;

    public XmlTools()
    {
        this.Init();
    }

    /// <summary>
    /// Shared instance whose caches and extraTypes the static methods use. It is fetched through
    /// RuntimeFlags on every access.
    /// </summary>
    private static XmlTools Instance
    {
        get
        {
            return RuntimeFlags.FW.A().a<XmlTools>();
        }
    }

    /// <summary>
    /// Makes a deep copy by round trip: it saves to XML, then loads with no root type, so the type
    /// comes from the root element name. An empty string from a failed save gives null, and a
    /// loaded object of another type also becomes null through as.
    /// </summary>
    public static TType Clone<TType>(TType obj) where TType : XmlSection
    {
        string strings = XmlTools.SaveXml(obj);
        return (string.IsNullOrEmpty(strings) ? (TType)null : XmlTools.LoadXmlFromString(strings, null, true, null) as TType);
    }

    /// <summary>
    /// Editor builds read the attribute by reflection on every call. Otherwise the cache is used,
    /// falling back to the class name for unregistered types.
    /// </summary>
    public static string GetXmlTypeName(Type t)
    {
        if (Application.isEditor)
        {
            return GetXmlTypeName2(t);
        }
        if (XmlTools.Instance.nameDict.TryGetValue(t, out string str))
        {
            return str;
        }
        return t.Name;
    }

    /// <summary>
    /// Outside the editor this returns typeDict's keys, one per distinct name. The editor path
    /// lists a name for every scanned type, duplicates included.
    /// </summary>
    public static IEnumerable<string> GetXmlTypeNames()
    {
        if (Application.isEditor)
        {
            return GetXmlTypes().Select<Type, string>(new Func<Type, string>(XmlTools.GetXmlTypeName2));
        }
        return XmlTools.Instance.typeDict.Keys;
    }

    /// <summary>
    /// Uses TypeName from a directly declared XmlTypeAttribute, or else the class name.
    /// </summary>
    private static string GetXmlTypeName2(Type t)
    {
        object[] customAttributes = t.GetCustomAttributes(typeof(XmlTypeAttribute), false);
        XmlTypeAttribute xmlTypeAttribute = customAttributes.OfType<XmlTypeAttribute>().FirstOrDefault<XmlTypeAttribute>();
        return (xmlTypeAttribute == null ? t.Name : xmlTypeAttribute.TypeName);
    }

    private static IEnumerable<Type> GetXmlTypes()
    {
        // Scans only the assembly that contains XmlTools.
        return Assembly.GetAssembly(typeof(XmlTools)).GetTypes().Where<Type>(new Func<Type, bool>(XmlTools.IsXmlType));
    }

    private static XmlSerializer InternalCreateSerializer(Type rootType, bool verbatim, string metaInfo)
    {
        XmlSerializer xmlSerializer = new XmlSerializer(rootType, XmlTools.Instance.extraTypes);
        if (verbatim)
        {
            xmlSerializer.UnknownElement += (object sender, XmlElementEventArgs args) => Client.Logger.Error(string.Format("LoadXml<{0}>: unknown element:{1}", rootType.Name, args.Element.Name), null);
            // Attributes are skipped here because UnknownAttribute also reports them, which would
            // otherwise log each one twice.
            xmlSerializer.UnknownNode += (object sender, XmlNodeEventArgs args) => { if (args.NodeType != XmlNodeType.Attribute) Client.Logger.Error(string.Format("LoadXml<{0}>: unknown node:{1}\t{2}", rootType.Name, args.Name, args.Text), null); };
            xmlSerializer.UnknownAttribute += (object sender, XmlAttributeEventArgs args) => XmlTools.OnUnknownAttribute(rootType, sender, args);
        }
        return xmlSerializer;
    }

    /// <summary>
    /// Returns null for names that are not registered. In the editor this is a linear scan over all
    /// types.
    /// </summary>
    private static Type InternalGetType(string xsiType)
    {
        if (Application.isEditor)
        {
            return GetXmlTypes().FirstOrDefault<Type>((Type type) => XmlTools.GetXmlTypeName2(type).Equals(xsiType));
        }
        if (XmlTools.Instance.typeDict.TryGetValue(xsiType, out Type type1))
        {
            return type1;
        }
        return null;
    }

    private void Init()
    {
        this.typeDict = new Dictionary<string, Type>();
        this.nameDict = new Dictionary<Type, string>();
        List<Type> types = new List<Type>();
        foreach (Type xmlType in XmlTools.GetXmlTypes())
        {
            string xmlTypeName = XmlTools.GetXmlTypeName2(xmlType);
            // If two types share an XML name, the one scanned later wins in typeDict, while both
            // keep their nameDict entries.
            this.typeDict[xmlTypeName] = xmlType;
            this.nameDict[xmlType] = xmlTypeName;
            XmlDynamicTypeAttribute xmlDynamicTypeAttribute = xmlType.GetCustomAttributes(typeof(XmlDynamicTypeAttribute), false).OfType<XmlDynamicTypeAttribute>().FirstOrDefault<XmlDynamicTypeAttribute>();
            if (xmlDynamicTypeAttribute != null)
            {
                types.Add(xmlType);
            }
        }
        this.extraTypes = types.ToArray();
    }

    public static TType LoadXml<TType>(string fileName, bool logErrors = true) where TType : class
    {
        object obj = XmlTools.LoadXml(fileName, typeof(TType), logErrors);
        if (obj == null)
        {
            return (TType)null;
        }
        TType rType = obj as TType;
        // This is the same as rType == null && logErrors: a load that succeeded but produced
        // another type is logged, then null is returned. logErrors also acts as verbatim for the
        // load itself.
        if (!((object)rType != null | !logErrors))
        {
            Client.Logger.Error(string.Concat(new string[] { "LoadXml(", fileName, "): could not cast to ", typeof(TType).Name }), null);
        }
        return rType;
    }

    public static object LoadXml(string fileName, Type rootType = null, bool verbatim = true)
    {
        // If g returns null, the load ends with null and nothing more is logged.
        string str = Client.Logger.g(fileName);
        if (str == null)
        {
            return null;
        }
        object obj = XmlTools.LoadXmlFromString(str, rootType, verbatim, string.Concat("file ", fileName));
        if (obj == null & verbatim)
        {
            Client.Logger.Error(string.Concat("LoadXml(", fileName, "): loading failed"), null);
        }
        return obj;
    }

    public static object LoadXml(XmlNode rootNode, Type rootType = null, bool verbatim = true, string metaInfo = null)
    {
        double totalSeconds = Client.Logger.J();
        string value = null;
        try
        {
            List<XmlNode> xmlNodes = new List<XmlNode>();
            // Collects every element whose attribute is named literally xsi:type and whose value
            // the registry does not know.
            foreach (XmlNode selectNode in rootNode.SelectNodes("//*"))
            {
                XmlAttribute item = selectNode.Attributes["xsi:type"];
                if (item == null)
                {
                    continue;
                }
                value = item.Value;
                Type type = XmlTools.InternalGetType(value);
                if (type == null && selectNode.ParentNode != null)
                {
                    if (verbatim)
                    {
                        Client.Logger.b(string.Concat("LoadXml: skipping xsi:type '", value, "'"), null);
                    }
                    xmlNodes.Add(selectNode);
                }
            }
            // Removal runs after the scan so the node list is not changed while it is enumerated.
            // Those elements and their subtrees are dropped instead of failing deserialization.
            foreach (XmlNode xmlNode in xmlNodes)
            {
                xmlNode.ParentNode.RemoveChild(xmlNode);
            }
            using (XmlNodeReader xmlNodeReader = new XmlNodeReader(rootNode))
            {
                xmlNodeReader.MoveToContent();
                value = xmlNodeReader.Name;
                // A given rootType is kept only when its XML name equals the root element name;
                // otherwise the type comes from that name. Example: rootType XmlLod with a root
                // element of XmlLodScene deserializes as XmlLodScene.
                if (rootType == null || !XmlTools.GetXmlTypeName(rootType).Equals(value))
                {
                    rootType = XmlTools.InternalGetType(value);
                    if (rootType == null)
                    {
                        if (verbatim)
                        {
                            Client.Logger.Error(string.Concat("6", value, "' is unknown"), null);
                        }
                        object obj = null;
                        return obj;
                    }
                }
                return XmlTools.InternalCreateSerializer(rootType, verbatim, metaInfo).Deserialize(xmlNodeReader);
            }
        }
        catch (InvalidOperationException invalidOperationException1)
        {
            InvalidOperationException invalidOperationException = invalidOperationException1;
            // This exception is logged even when verbatim is false, preferring the inner cause
            // when there is one.
            Client.Logger.LogException(string.Concat("LoadXmlFromString failed, invalid operation exception. Maybe you forgot a default constructor in one of your Protobuf XML classes! (", (rootType != null ? rootType.FullName : "no rootType specified"), ")"), invalidOperationException.InnerException ?? invalidOperationException, null);
            return null;
        }
        catch (Exception exception1)
        {
            Exception exception = exception1;
            // Other exceptions are logged only when verbatim is set, prefixed with metaInfo when
            // it is given.
            if (verbatim)
            {
                if (metaInfo != null)
                {
                    Client.Logger.LogException(string.Concat(metaInfo, ", LoadXmlFromString failed"), exception.InnerException ?? exception, null);
                }
                else
                {
                    Client.Logger.LogException("LoadXmlFromString failed", exception.InnerException ?? exception, null);
                }
            }
            return null;
        }
        finally
        {
            // Runs on every exit, including the early null return. It logs the elapsed seconds
            // with the last name read into value.
            double totalSeconds1 = Client.Logger.J() - totalSeconds;
            Client.Logger.B(LogCat.PERFORMANCE, string.Concat(totalSeconds1.ToString("0.00"), "s LoadXmlFromString(", value, ")"), null);
        }
    }

    public static object LoadXmlFromString(string data, Type rootType = null, bool verbatim = true, string metaInfo = null)
    {
        XmlDocument xmlDocument = new XmlDocument();
        // With no resolver, external DTDs and entities are not fetched.
        xmlDocument.XmlResolver = null;
        try
        {
            xmlDocument.Load(new StringReader(data));
        }
        catch (XmlException xmlException)
        {
            // A parse error is logged, but the method still passes the document to LoadXml, which
            // decides the result.
            if (verbatim)
            {
                Client.Logger.LogException("LoadXmlFromString: loading XmlDocument failed", xmlException, null);
            }
        }
        return XmlTools.LoadXml(xmlDocument, rootType, verbatim, metaInfo);
    }

    public static void SaveXml(string fileName, object obj)
    {
        double totalSeconds = Client.Logger.J();
        try
        {
            // false overwrites any existing file.
            using (TextWriter streamWriter = new StreamWriter(fileName, false))
            {
                streamWriter.NewLine = "\r\n";
                // extraTypes is needed so that objects holding dynamic types can be serialized.
                new XmlSerializer(obj.GetType(), XmlTools.Instance.extraTypes).Serialize(streamWriter, obj);
            }
        }
        catch (Exception exception1)
        {
            Exception exception = exception1;
            // Errors are logged and not thrown, so callers cannot detect a failed save.
            Client.Logger.LogException(string.Concat("Failed to save ", fileName), exception.InnerException ?? exception, null);
        }
        finally
        {
            double totalSeconds1 = Client.Logger.J() - totalSeconds;
            Client.Logger.B(LogCat.PERFORMANCE, string.Concat(totalSeconds1.ToString("0.00"), "s SaveXml(", fileName, ")"), null);
        }
    }

    public static string SaveXml(object obj)
    {
        double totalSeconds = Client.Logger.J();
        string empty;
        try
        {
            try
            {
                using (StringWriter stringWriter = new StringWriter())
                {
                    ((TextWriter)stringWriter).NewLine = "\r\n";
                    new XmlSerializer(obj.GetType(), XmlTools.Instance.extraTypes).Serialize((TextWriter)stringWriter, obj);
                    empty = stringWriter.ToString();
                }
            }
            catch (Exception exception1)
            {
                Exception exception = exception1;
                Client.Logger.LogException(string.Concat("Failed to save ", obj.GetType().Name), exception.InnerException ?? exception, null);
                // An empty string marks failure; Clone turns it into null.
                empty = string.Empty;
            }
        }
        finally
        {
            double totalSeconds1 = Client.Logger.J() - totalSeconds;
            Client.Logger.B(LogCat.PERFORMANCE, string.Concat(new string[] { totalSeconds1.ToString("0.00"), "s SaveXml(", obj.GetType().Name, ")" }), null);
        }
        return empty;
    }

    private static bool IsXmlType(Type t)
    {
        // Any type whose name starts with Xml matches, including XmlTools and
        // XmlDynamicTypeAttribute themselves.
        return (t.Name.StartsWith("Xml"));
    }

    private static void OnUnknownAttribute(Type rootType, object sender, XmlAttributeEventArgs args)
    {
        // xsi:type is expected on polymorphic elements, so it is not reported.
        if (args.Attr.Name.Equals("xsi:type"))
        {
            return;
        }
        Client.Logger.Error(string.Format("LoadXml<{0}>: unknown attribute {1}='{2}'", rootType.Name, args.Attr.Name, args.Attr.Value), null);
    }
}
