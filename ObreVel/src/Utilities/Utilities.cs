/*
 * Shared helpers for reading values from XML nodes, writing XAML elements and attributes,
 * leniently converting loosely typed values, and comparing finder ids. The XML readers return an
 * empty string instead of null, and the converters return 0 or false for null input. SemiBoolean
 * holds three string constants for a tri-state value.
 */
using System;
using System.Xml;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SlingSDK.Core;
using SlingSDK.Evolution;

namespace ObreVel.Utilities
{
    public static class SemiBoolean
    {
        public static string __True = "True";
        public static string __False = "False";
        public static string __Null = "Null";
    }

    //=================================================================================================
    internal static class DataHelpers
    {
        public static string GetXmlAttribute(XmlNode node, string name)
        {
            if (node.Attributes == null) //no attributes - return the empty string
                return String.Empty;

            XmlNode attribute = node.Attributes.GetNamedItem(name);
            if (attribute == null) //the named attribute does not exist, just return the empty string
                return String.Empty;
            else //return the attribute value
                return attribute.Value.ToString();
        }

        public static string GetChildNodeText(XmlNode node, string name)
        {
            string text = string.Empty;
            // name is an XPath expression evaluated relative to node; the first match's InnerText
            // is returned, or an empty string when nothing matches.
            XmlNode child = node.SelectSingleNode(name);
            if (child != null)
                text = child.InnerText;
            return text;
        }

        public static XmlElement AppendChild(XmlElement xamlParentElement, string prefix, string localName, string namespaceURI)
        {
            // The element is created by the parent's own document so that it can be appended
            // there; prefix and namespaceURI give it a qualified name.
            XmlElement xamlChildElement = xamlParentElement.OwnerDocument.CreateElement(prefix, localName, namespaceURI);
            xamlParentElement.AppendChild(xamlChildElement);
            return xamlChildElement;
        }

        public static XmlElement AppendChild(XmlElement xamlParentElement, string prefix, string localName, string namespaceURI, string innerText)
        {
            XmlElement xamlChildElement = xamlParentElement.OwnerDocument.CreateElement(prefix, localName, namespaceURI);
            xamlParentElement.AppendChild(xamlChildElement);
            xamlChildElement.InnerText = innerText;
            return xamlChildElement;
        }

        public static string GetString(object obj)
        {
            if (obj == null)
                return string.Empty;
            return obj.ToString();
        }

        public static int ParseInt(object obj)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^-0-9]");
            // Every character except digits and '-' is removed before conversion, e.g. '12px'
            // gives 12 and '-3.5' gives -35. A result such as '1-2', or one beyond the Int32
            // range, makes Convert.ToInt32 throw.
            string numericString = regex.Replace(GetString(obj), "");
            // Null, or text with neither digits nor a minus sign, returns 0.
            if (numericString == "")
                return 0;
            return Convert.ToInt32(numericString);
        }

        public static uint ParseUInt(object obj)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^-0-9]");
            string numericString = regex.Replace(GetString(obj), "");
            if (numericString == "")
                return 0;
            // A leading minus, as in '-5', makes Convert.ToUInt32 throw an OverflowException.
            return Convert.ToUInt32(numericString);

        }

        public static double GetDouble(object obj)
        {
            string s = GetString(obj);
            double result = 0;
            try
            {
                // Parsed with the current culture; null, empty or unparsable text gives 0 through
                // the catch.
                result = Convert.ToDouble(s);
            }
            catch { }
            return result;
        }


        public static bool GetBoolean(object obj)
        {
            bool result = false;
            try
            {
                // Null gives false, and a string must read 'True' or 'False' in any letter case.
                // Anything Convert cannot turn into a bool, such as the string '1', also gives
                // false.
                result = Convert.ToBoolean(obj);
            }
            catch { }
            return result;
        }

        internal static void ComposeThicknessProperty(XmlElement xamlElement, string propertyName, string left, string right, string top, string bottom)
        {
            // A value whose first character is '0' or '-' becomes '0', so negatives and values
            // such as '0.5' are written as 0. Each argument must be non-empty, or the indexer
            // throws.
            if (left[0] == '0' || left[0] == '-')
                left = "0";
            if (right[0] == '0' || right[0] == '-')
                right = "0";
            if (top[0] == '0' || top[0] == '-')
                top = "0";
            if (bottom[0] == '0' || bottom[0] == '-')
                bottom = "0";

            string thicknessString;
            // Uses the XAML Thickness shorthands. All four sides equal give one value; with left
            // and right 5 and top and bottom 2 the result is '5,2'; any other mix gives
            // 'left,top,right,bottom'.
            if (left == right && top == bottom)
            {
                if (left == top)
                    thicknessString = left;
                else
                    thicknessString = left + "," + top;
            }
            else
                thicknessString = left + "," + top + "," + right + "," + bottom;

            xamlElement.SetAttribute(propertyName, thicknessString);
        }

        internal static void SetPropertyValue(XmlElement xamlElement, System.Windows.DependencyProperty property, string stringValue)
        {
            System.ComponentModel.TypeConverter propertyConverter = System.ComponentModel.TypeDescriptor.GetConverter(property.PropertyType);
            try
            {
                // The conversion only validates the string with the property type's
                // invariant-culture converter. The attribute keeps the original text and is set
                // only when conversion succeeds with a non-null result.
                object propertyValue = propertyConverter.ConvertFromInvariantString(stringValue);

                if (propertyValue != null)
                {
                    xamlElement.SetAttribute(property.Name, stringValue);
                }
            }

            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Hyphens are removed, so '1234-abcd' and '1234abcd' normalize alike; null stays null.
        /// </summary>
        internal static string NormalizeFinderId(string finderId)
        {
            if (finderId == null)
                return null;
            else
                return finderId.Replace("-", "");
        }

        internal static string NormalizeFinderId(FinderId finderId)
        {
            if (finderId == null)
                return null;
            else
                return DataHelpers.NormalizeFinderId(finderId.ToString());
        }

        internal static bool CompareFinderIds(string finderIdA, string finderIdB)
        {
            // string.Compare is culture-sensitive and case-sensitive, so ids that differ only in
            // letter case do not match; two nulls compare equal.
            int comparison = string.Compare(DataHelpers.NormalizeFinderId(finderIdA), DataHelpers.NormalizeFinderId(finderIdB));

            return comparison == 0;
        }

    }
}
