// Stand-in for AMS.Profile.Xml (an outside settings library, with its maker's additions, no
// registry serves): a profile kept in an XML file,
//   <profile><section name="..."><entry name="...">value</entry></section></profile>
// Xml(true) is the program's settings file, Xml(n) its window-layout file n; both lie in the
// program's data folder under the user's application data folder, so they persist between runs.
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace AMS.Profile
{
    public class Xml : Profile
    {
        /// <summary>
        /// True gives the program's settings file (GetTQAppXMLFileName); false the file beside
        /// the program, named after it.
        /// </summary>
        public Xml(bool appDataFile)
            : base(appDataFile ? GetTQAppXMLFileName() : Application.ExecutablePath + ".xml")
        {
        }

        /// <summary>
        /// The window-layout file with the given number, beside the settings file: for 1,
        /// "&lt;product&gt;.1.xml".
        /// </summary>
        public Xml(int layoutFile)
            : base(Path.ChangeExtension(GetTQAppXMLFileName(), layoutFile + ".xml"))
        {
        }

        /// <summary>
        /// The program's settings file, "&lt;product&gt;.xml" in the folder for its data:
        /// &lt;application data&gt;/&lt;company&gt;/&lt;product&gt;. On Linux the application data
        /// folder is $XDG_CONFIG_HOME, else ~/.config.
        /// </summary>
        public static string GetTQAppXMLFileName()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Application.CompanyName, Application.ProductName);
            return Path.Combine(folder, Application.ProductName + ".xml");
        }

        public override object GetValue(string section, string entry)
        {
            if (!File.Exists(Name))
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(Name);
            XmlElement entryNode = FindChild(FindChild(doc.DocumentElement, "section", section), "entry", entry);
            if (entryNode == null)
            {
                return null;
            }
            return entryNode.InnerText;
        }

        public override void SetValue(string section, string entry, object value)
        {
            XmlDocument doc = new XmlDocument();
            if (File.Exists(Name))
            {
                doc.Load(Name);
            }
            else
            {
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
                doc.AppendChild(doc.CreateElement("profile"));
            }
            XmlElement sectionNode = FindChild(doc.DocumentElement, "section", section);
            if (sectionNode == null)
            {
                sectionNode = AddChild(doc.DocumentElement, "section", section);
            }
            XmlElement entryNode = FindChild(sectionNode, "entry", entry);
            if (entryNode == null)
            {
                entryNode = AddChild(sectionNode, "entry", entry);
            }
            entryNode.InnerText = value == null ? "" : value.ToString();
            doc.Save(Name);
        }

        private static XmlElement FindChild(XmlElement parent, string element, string name)
        {
            if (parent == null)
            {
                return null;
            }
            foreach (XmlNode node in parent.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child != null && child.Name == element && child.GetAttribute("name") == name)
                {
                    return child;
                }
            }
            return null;
        }

        private static XmlElement AddChild(XmlElement parent, string element, string name)
        {
            XmlElement child = parent.OwnerDocument.CreateElement(element);
            child.SetAttribute("name", name);
            parent.AppendChild(child);
            return child;
        }
    }
}
