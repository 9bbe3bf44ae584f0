using System.IO;
using System.Xml;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Read-only access to an XML settings file: the root element holds one element per section,
    /// and a section holds its values as elements named by their key, e.g.
    /// &lt;Settings&gt;&lt;DefaultPublicInterfaces&gt;&lt;Type&gt;...&lt;/Type&gt;&lt;/DefaultPublicInterfaces&gt;&lt;/Settings&gt;.
    /// </summary>
    public class Settings
    {
        private XmlDocument _doc;

        /// <summary>
        /// Loads file once; a missing file gives the default value on every read.
        /// </summary>
        public Settings(string file)
        {
            if (File.Exists(file))
            {
                _doc = new XmlDocument();
                _doc.Load(file);
            }
        }

        /// <summary>
        /// The index-th (from 0) value named key in section, or defaultValue when the file, the
        /// section or that entry is missing.
        /// </summary>
        public string ReadString(string section, string key, string defaultValue, int index)
        {
            if (_doc == null)
            {
                return defaultValue;
            }

            XmlElement sectionNode = _doc.DocumentElement[section];
            if (sectionNode == null)
            {
                return defaultValue;
            }

            foreach (XmlNode node in sectionNode.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element && node.Name == key)
                {
                    if (index-- == 0)
                    {
                        return node.InnerText.Trim();
                    }
                }
            }
            return defaultValue;
        }
    }
}
