/*
 * Supplies XAML namespace strings, element and attribute names, and small XML utilities for
 * building XAML markup from an XML document. The XPath lookups find the first descendant element
 * whose key attribute equals a given value. LookupAttribute then reads another attribute from that
 * match through GetXmlAttribute, which yields an empty string rather than null whenever anything
 * is absent. GetString and ParseInt turn arbitrary objects into text or into the first signed
 * integer found in it. The XAML helpers write attributes onto an XmlElement: one composes a
 * thickness string from four sides, the other writes a value only after the property's type
 * converter accepts it.
 */
using System;
using System.Windows;
using System.Xml;
using System.ComponentModel;

namespace RCXamlSkinGen
{
    static class XamlHelpers
    {
        #region Xaml Namespaces and Keywords

        /// <summary>
        /// These are static fields rather than constants, so any code can reassign them at run
        /// time.
        /// </summary>
        public static string _xamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        public static string _xNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        public const string _remoteButtonNamespace = "cc";
        /// <summary>
        /// CLR namespace mappings in the form XAML uses to reach custom controls and converters in
        /// the ObreVel assembly.
        /// </summary>
        public static string _SDKControlsNamespace = "clr-namespace:ObreVel.Controls;assembly=ObreVel";
        public static string _ConvertersNamespace = "clr-namespace:ObreVel.Converters;assembly=ObreVel";

        // XAML node and attribute names
        public const string Xaml_ResourceDictionary = "ResourceDictionary";
        public const string Xaml_Canvas = "Canvas";
        public const string Xaml_RemoteButton = "RemoteButton";
        public const string Xaml_Button = "Button";

        public const string Xaml_Style = "Style";
        public const string Xaml_Setter = "Setter";
        public const string Xaml_ControlTemplate = "ControlTemplate";

        // Common XAML attributes and their values
        public const string Xaml_Margin = "Margin";

        #endregion

        #region Xml Helper functions
        public static bool LookupAttribute(XmlNode rootNode, string path, string keyAttr, string keyValue, string valueAttr, ref string value)
        {
            if (rootNode == null)
            {
                return false;
            }

            string xpath = string.Format("descendant::{0}[@{1}='{2}']", path, keyAttr, keyValue);
            XmlNode matchNode = rootNode.SelectSingleNode(xpath);
            if (matchNode == null)
            {
                return false;
            }

            value = GetXmlAttribute(matchNode, valueAttr);
            if (value.Length == 0)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Runs the same search as LookupAttribute but hands back the node itself; a null root
        /// leaves node untouched, while no match sets it to null.
        /// </summary>
        public static bool LookupNode(XmlNode rootNode, string path, string keyAttr, string keyValue, ref XmlNode node)
        {
            if (rootNode == null)
            {
                return false;
            }

            string xpath = string.Format("descendant::{0}[@{1}='{2}']", path, keyAttr, keyValue);
            node = rootNode.SelectSingleNode(xpath);
            if (node == null)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// A node with no attribute collection or without the named attribute gives an empty
        /// string, so callers can test Length instead of null.
        /// </summary>
        public static string GetXmlAttribute(XmlNode node, string name)
        {
            if (node.Attributes == null)
            {
                return string.Empty;
            }

            XmlNode attribute = node.Attributes.GetNamedItem(name);
            if (attribute == null)
            {
                return string.Empty;
            }

            return attribute.Value.ToString();
        }
        public static string GetString(object obj)
        {
            if (obj == null)
            {
                return string.Empty;
            }
            return obj.ToString();
        }
        // Just pulls the first integer out of the passed in string - minus will parse into a negative int
        public static System.Int32 ParseInt(object obj)
        {
            // This pattern takes the first run of digits, with a minus sign right before it
            System.Text.RegularExpressions.Regex numbersRE = new System.Text.RegularExpressions.Regex("-?[0-9]+");

            // Example: "Width=-12px 30" matches "-12", so the method returns -12.
            string toConvert = numbersRE.Match(GetString(obj)).Value;

            // No digits returns 0; a run of digits too large for Int32 makes Convert.ToInt32
            // throw.
            if (toConvert != "")
            {
                return System.Convert.ToInt32(toConvert);
            }

            return 0;
        }
        #endregion
        #region XAML Helper Functions

        /// <summary>
        /// Each side's first character is read, so an empty string argument throws; any side
        /// starting with '-' becomes "0".
        /// </summary>
        internal static void ComposeThicknessProperty(XmlElement xamlElement, string propertyName, string left, string right, string top, string bottom)
        {

            // Smaller than zero reset to zero
            if (left[0] == '-')
            {
                left = "0";
            }

            if (right[0] == '-')
            {
                right = "0";
            }

            if (top[0] == '-')
            {
                top = "0";
            }

            if (bottom[0] == '-')
            {
                bottom = "0";
            }

            string margin;
            // Sides are compared as text, so "5" and "5.0" count as different. Example: left 5,
            // right 5, top -3, bottom 0 gives top "0", equal pairs, and the two-value form "5,0".
            if (left == right && top == bottom)
            {
                // uniform or 2 params
                if (left == top)
                {
                    // uniform
                    margin = left;
                }
                else
                {
                    // 2 params
                    margin = left + "," + top;
                }
            }
            else
            {
                // 4 params
                margin = left + "," + top + "," + right + "," + bottom;
            }
            xamlElement.SetAttribute(propertyName, margin);
        }

        /// <summary>
        /// Sets a property of the xamlElement. Leaves the property unchanged if the value is invalid
        /// </summary>
        internal static void SetPropertyValue(XmlElement xamlElement, DependencyProperty property, string stringValue)
        {
            // The converter serves only as a validity test; the original string, not the converted
            // object, is written.
            TypeConverter converter = System.ComponentModel.TypeDescriptor.GetConverter(property.PropertyType);
            try
            {
                // Parsing uses the invariant culture; a throw or a null result leaves the
                // attribute unset, and any exception is swallowed.
                object convertedValue = converter.ConvertFromInvariantString(stringValue);
                if (convertedValue != null)
                {
                    xamlElement.SetAttribute(property.Name, stringValue);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
