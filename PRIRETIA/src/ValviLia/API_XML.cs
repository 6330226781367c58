/*
 * Deserializes an XML tree of MODULE, NODE and VALUE elements, turns it into slash-separated
 * paths, and checks required and optional paths against them. API.CheckCompatibility is the entry
 * point. It tries the MODULE layout, whose root element carries the namespace, and tries MODULE553
 * only if that attempt throws. Each layout's CheckCompatibility calls RecursiveBuildList once per
 * top-level node to build the path list. It then passes the list to NODE.CheckCompatibility, which
 * logs every missing required path and updates the caller's optional dictionary in place.
 */
using TallaDex;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ValviLia
{
    /// <summary>
    /// Entry under a node that carries only attributes; the path list built by RecursiveBuildList
    /// looks only at child NODE elements, so these entries never become paths.
    /// </summary>
    [XmlRoot(ElementName = "VALUE", Namespace = "https://github.com/alliedtelesis/apteryx")]
    public class VALUE
    {

        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "value")]
        public string Value { get; set; }

        [XmlAttribute(AttributeName = "help")]
        public string Help { get; set; }

    }

    [XmlRoot(ElementName = "NODE", Namespace = "https://github.com/alliedtelesis/apteryx")]
    public class NODE
    {

        [XmlElement(ElementName = "VALUE", Namespace = "https://github.com/alliedtelesis/apteryx")]
        public List<VALUE> VALUE { get; set; }

        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "mode")]
        public string Mode { get; set; }

        [XmlAttribute(AttributeName = "default")]
        public string Default { get; set; }

        [XmlAttribute(AttributeName = "help")]
        public string Help { get; set; }

        [XmlAttribute(AttributeName = "pattern")]
        public string Pattern { get; set; }

        /// <summary>
        /// Child nodes; RecursiveBuildList treats a child whose list is null as a leaf and leaves
        /// it out of the paths.
        /// </summary>
        [XmlElement(ElementName = "NODE", Namespace = "https://github.com/alliedtelesis/apteryx")]
        public List<NODE> Node { get; set; }

        /// <summary>
        /// Adds the path of every child that has children itself; leaf nodes are never listed.
        /// Throws if this node has no children list.
        /// </summary>
        public void RecursiveBuildList(string path, List<string> supportedList)
        {
            foreach (NODE n in Node)
            {
                if (n.Node != null)
                {
                    string recursivePath = path + "/" + n.Name;

                    // The parent path is added before descending, so the list comes out
                    // depth-first with each parent ahead of its own children.
                    supportedList.Add(recursivePath);
                    n.RecursiveBuildList(recursivePath, supportedList);
                }
            }
        }

        /// <summary>
        /// Marks optional entries as present when the switch supports them; missing required
        /// paths are logged and make the result false.
        /// </summary>
        public static bool CheckCompatibility(List<string> supportedList, List<string> requiredList, Dictionary<string, bool> optionalList)
        {
            // There is no early return, so every missing required path is logged before the
            // combined result is returned.
            bool isCompatible = true;

            foreach (string expectedProperty in requiredList)
            {
                if (!supportedList.Contains(expectedProperty))
                {
                    Logger.Error("Required API not found: " + expectedProperty);
                    isCompatible = false;
                }
            }

            // The keys are copied first so the loop can set values in the same dictionary that
            // drives it. Optional entries the switch lacks keep whatever value the caller gave
            // them; they are never reset to false.
            foreach (string optionalProperty in new List<string>(optionalList.Keys))
            {
                if (supportedList.Contains(optionalProperty))
                {
                    optionalList[optionalProperty] = true;
                }
            }

            return isCompatible;
        }
    }

    [XmlRoot(ElementName = "MODULE", Namespace = "https://github.com/alliedtelesis/apteryx")]
    public class MODULE
    {
        [XmlElement(ElementName = "NODE", Namespace = "https://github.com/alliedtelesis/apteryx")]
        public List<NODE> NODE { get; set; }

        [XmlAttribute(AttributeName = "xmlns")]
        public string Xmlns { get; set; }

        [XmlAttribute(AttributeName = "xsi", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string Xsi { get; set; }

        [XmlAttribute(AttributeName = "schemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string SchemaLocation { get; set; }

        /// <summary>
        /// Returns null for null input; malformed XML throws from the serializer.
        /// </summary>
        private static MODULE Parse(string xml)
        {
            if (xml == null) return null;

            XmlSerializer serializer = new XmlSerializer(typeof(MODULE));
            using (StringReader reader = new StringReader(xml))
            {
                return (MODULE)serializer.Deserialize(reader);
            }
        }

        public static bool CheckCompatibility(string xmlStr, List<string> requiredList, Dictionary<string, bool> optionalList)
        {
            // A null string is logged with the current stack trace and gives false instead of
            // throwing, so it never triggers the other-format fallback in API.
            if (xmlStr == null)
            {
                Logger.Error("XML string is null " + "StackTrace:" + "\n" + Environment.StackTrace);

                return false;
            }

            MODULE module = Parse(xmlStr);

            if (module == null)
            {
                Logger.Error("No xml file data found in XML string. " + "StackTrace:" + "\n" + Environment.StackTrace);

                return false;
            }

            List<string> supportedList = new List<string>();

            // Top-level names start each path, e.g. a node "a" under a child "b" that has children
            // gives "/a/b"; top-level nodes themselves are not listed.
            foreach (NODE n in module.NODE)
            {
                // If module.NODE is null this loop throws, and API then retries with MODULE553.
                n.RecursiveBuildList(("/" + n.Name), supportedList);
            }

            return ValviLia.NODE.CheckCompatibility(supportedList, requiredList, optionalList);
        }

    }

    /// <summary>
    /// Same layout as MODULE, but the root element is matched without the namespace.
    /// </summary>
    [XmlRoot(ElementName = "MODULE")]
    public class MODULE553
    {
        /// <summary>
        /// Child NODE elements are still matched in the namespace; only the root element differs
        /// from MODULE.
        /// </summary>
        [XmlElement(ElementName = "NODE", Namespace = "https://github.com/alliedtelesis/apteryx")]
        public List<NODE> NODE { get; set; }

        [XmlAttribute(AttributeName = "xmlns")]
        public string Xmlns { get; set; }

        [XmlAttribute(AttributeName = "xsi", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string Xsi { get; set; }

        [XmlAttribute(AttributeName = "schemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string SchemaLocation { get; set; }

        private static MODULE553 Parse(string xml)
        {
            if (xml == null) return null;

            XmlSerializer serializer = new XmlSerializer(typeof(MODULE553));
            using (StringReader reader = new StringReader(xml))
            {
                return (MODULE553)serializer.Deserialize(reader);
            }
        }

        public static bool CheckCompatibility(string xmlStr, List<string> requiredList, Dictionary<string, bool> optionalList)
        {
            if (xmlStr == null)
            {
                Logger.Error("XML string is null " + "StackTrace:" + "\n" + Environment.StackTrace);

                return false;
            }

            MODULE553 module = Parse(xmlStr);

            if (module == null)
            {
                Logger.Error("No xml file data found in XML string. " + "StackTrace:" + "\n" + Environment.StackTrace);

                return false;
            }

            List<string> supportedList = new List<string>();

            foreach (NODE n in module.NODE)
            {
                n.RecursiveBuildList(("/" + n.Name), supportedList);
            }

            return ValviLia.NODE.CheckCompatibility(supportedList, requiredList, optionalList);
        }
    }

    public class API
    {
        /// <summary>
        /// Tries the namespaced layout first and falls back to MODULE553 only if that throws; a
        /// false result from the first does not trigger the fallback.
        /// </summary>
        public static bool CheckCompatibility(string xmlStr, List<string> requiredList, Dictionary<string, bool> optionalList)
        {
            // needOldFormat is set only by an exception. For example, a root element whose
            // namespace doesn't match makes the serializer throw, which leads to the fallback. A
            // document that parses but lacks required paths returns false and stops there.
            bool needOldFormat = false;
            bool compatible = false;

            try
            {
                compatible = MODULE.CheckCompatibility(xmlStr, requiredList, optionalList);
            }
            catch (Exception)
            {
                // The first exception is discarded without logging; only a failure of the second
                // attempt is logged.
                needOldFormat = true;
            }

            if (needOldFormat)
            {
                try
                {
                    // Optional flags set by the first attempt before it threw stay set.
                    compatible = MODULE553.CheckCompatibility(xmlStr, requiredList, optionalList);
                }
                catch (Exception e)
                {
                    // The failure is logged only at debug level, and the caller sees nothing but
                    // false.
                    Logger.Debug("Failed XML parsing: " + e.Message);
                    compatible = false;
                }
            }

            return compatible;
        }
    }
}
