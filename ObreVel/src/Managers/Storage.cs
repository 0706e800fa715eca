/*
 * The shared store behind SettingsManager: named fields grouped in sections, kept in one XML
 * document (<Settings><Section><Name>value</Name></Section></Settings>). SaveToFile writes the
 * fields set since the last load or save into what the file holds now, so fields written there by
 * someone else survive.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace ObreVel.Managers
{
    public delegate void SettingsManagerEventHandler(object sender, Storage storage);

    public class Storage
    {
        private const string RootName = "Settings";

        /// <summary>
        /// The store starts as an empty Settings root, so reads before any load return their
        /// defaults.
        /// </summary>
        private XmlDocument _document = CreateDocument();
        /// <summary>
        /// Each set appends a section, name and value triple. Repeats are kept and replayed in
        /// order on save, so the last value written wins.
        /// </summary>
        private List<string[]> _setFields = new List<string[]>();

        public string GetNameField(string section, string name, string defaultValue)
        {
            // Only the first matching node is read. A field that is present but empty returns "",
            // not the default.
            XmlNode field = _document.DocumentElement.SelectSingleNode(section + "/" + name);
            if (field == null)
                return defaultValue;
            return field.InnerText;
        }

        public void SetNameField(string section, string name, string value)
        {
            SetField(_document, section, name, value);
            _setFields.Add(new string[] { section, name, value });
        }

        public void LoadFromFile(string fileName)
        {
            XmlDocument document = new XmlDocument();
            // If Load throws, the assignments below never run, so the current document and the
            // pending fields stay as they were.
            document.Load(fileName);
            _document = document;
            // Fields set but not yet saved are discarded by a load.
            _setFields.Clear();
        }

        public void SaveToFile(string fileName)
        {
            XmlDocument document = new XmlDocument();
            try
            {
                // The file is reread so that entries others wrote since the last load survive.
                // Only the pending fields are laid over them.
                document.Load(fileName);
            }
            catch (XmlException)
            {
                // an empty or damaged file is written anew
                document = CreateDocument();
            }
            catch (IOException)
            {
                document = CreateDocument();
            }

            foreach (string[] field in _setFields)
                SetField(document, field[0], field[1], field[2]);

            document.Save(fileName);
            // The merged document becomes the one in memory, and the pending list starts over.
            _document = document;
            _setFields.Clear();
        }

        private static XmlDocument CreateDocument()
        {
            XmlDocument document = new XmlDocument();
            document.AppendChild(document.CreateElement(RootName));
            return document;
        }

        private static void SetField(XmlDocument document, string section, string name, string value)
        {
            // This finds the first child element with that name, creating it when absent. The same
            // happens for the field below.
            XmlElement sectionElement = document.DocumentElement[section];
            if (sectionElement == null)
                sectionElement = (XmlElement)document.DocumentElement.AppendChild(document.CreateElement(section));

            XmlElement field = sectionElement[name];
            if (field == null)
                field = (XmlElement)sectionElement.AppendChild(document.CreateElement(name));

            // A null value is stored as an empty string, so reading it back gives "" rather than
            // the default.
            field.InnerText = value == null ? string.Empty : value;
        }
    }
}
