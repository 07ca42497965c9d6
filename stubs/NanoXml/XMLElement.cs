// Stand-in for NanoXML's XMLElement (namespace nano): parses with System.Xml.Linq and exposes an element's
// name, attributes, own text and children the way NanoXML's element tree does.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace nano
{
    public class XMLElement
    {
        string name;
        string content = "";
        readonly Dictionary<string, string> attributes = new Dictionary<string, string>();
        readonly List<XMLElement> children = new List<XMLElement>();
        readonly bool ignoreCase;

        public XMLElement(Dictionary<string, string> entities, bool skipLeadingWhitespace, bool ignoreCase)
        {
            // The entity table and the whitespace flag are dropped; NanoXML uses them for extra
            // entities and for keeping leading whitespace in content.
            this.ignoreCase = ignoreCase;
        }

        public void parseFromReader(TextReader reader)
        {
            Load(XElement.Load(reader, LoadOptions.None));
        }

        void Load(XElement element)
        {
            name = Name(element.Name.LocalName);
            foreach (XAttribute a in element.Attributes())
                attributes[Name(a.Name.LocalName)] = a.Value;
            content = string.Concat(element.Nodes().OfType<XText>().Select(t => t.Value)).Trim();
            foreach (XElement e in element.Elements())
            {
                var child = new XMLElement(null, true, ignoreCase);
                child.Load(e);
                children.Add(child);
            }
        }

        string Name(string s) { return ignoreCase ? s.ToUpperInvariant() : s; }

        public string getName() { return name; }
        public string getContent() { return content; }
        public IEnumerable<string> enumerateAttributeNames() { return attributes.Keys.ToList(); }
        public string getAttribute(string attributeName) { string v; return attributes.TryGetValue(Name(attributeName), out v) ? v : null; }
        public IEnumerable<XMLElement> enumerateChildren() { return children.ToList(); }
    }
}
