/*
 * The user-interface texts, read by XPath from the application's "EnglishLanguage" resource, the
 * same source that PageBase binds its texts to.
 */
using System.Windows;
using System.Windows.Data;
using System.Xml;

namespace ObreVel.Utilities
{
    public static class Messages
    {
        /// <summary>
        /// The text at the XPath, or the empty string when there is none.
        /// </summary>
        public static string GetMessage(string xpath)
        {
            XmlDataProvider language = Application.Current.TryFindResource("EnglishLanguage") as XmlDataProvider;
            if (language == null || language.Document == null)
                return string.Empty;

            XmlNode root = language.Document.DocumentElement;
            if (!string.IsNullOrEmpty(language.XPath))
                root = language.Document.SelectSingleNode(language.XPath);

            XmlNode text = root == null ? null : root.SelectSingleNode(xpath);
            return text == null ? string.Empty : text.InnerText;
        }
    }
}
