/*
 * Builds a WPF ResourceDictionary, returned as XAML text, that skins a remote control from an XML
 * layout description. ConvertXmlToXaml creates the dictionary root and a path-converter resource,
 * then calls AddHeader. AddHeader emits text styles from the ImageList and TextStates entries,
 * plus a RemoteControl style whose template Grid becomes the parent for all content. For each
 * Layout, ConvertXmlToXaml adds a Canvas with a background image and hands it to ParseLayout.
 * ParseLayout emits a RemoteButton for each Button, and AddHitGeometry adds a matching keyed
 * GeometryGroup to the root. The root is kept in a field, so AddHitGeometry depends on a
 * conversion in progress.
 */
namespace RCXamlSkinGen.XamlWPFGenerator
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Xml;
    using System.Xml.Serialization;
    using RCXamlSkinGen.RemoteLibrary;
    using ObreVel;

    /// <summary>
    /// XamlWPFGenerator
    /// </summary>
    public class XamlWPFGenerator : RemoteGenerator
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the XamlWPFGenerator class.
        /// </summary>
        /// <param name="remoteLibraryPath">string</param>
        public XamlWPFGenerator(string remoteLibraryPath)
            : base(remoteLibraryPath)
        {
        }
        #endregion
        #region methods

        /// <summary>
        /// ConvertXmlToXaml
        /// </summary>
        /// <param name="xmlString">string</param>
        /// <param name="isSolidBack">bool</param>
        /// <returns>string</returns>
        protected override string ConvertXmlToXaml(string xmlString, bool isSolidBack)
        {
            XmlDocument doc = new XmlDocument();
            // With XmlResolver set to null before loading, DTDs or external entity references in
            // the input are not fetched.
            doc.XmlResolver = null;
            doc.LoadXml(xmlString);

            // xamlDoc owns every output node, but the root element is never appended to it. The
            // result is read from the root's OuterXml at the end.
            XmlDocument xamlDoc = new XmlDocument();
            //Remote
            this.xamlDictionaryElement = xamlDoc.CreateElement(null, "ResourceDictionary", XamlHelpers._xamlNamespace);
            // These prefix declarations let attribute values such as {x:Type
            // SDKControls:ClickLabel} resolve when the generated XAML is parsed.
            this.xamlDictionaryElement.SetAttribute("xmlns:x", XamlHelpers._xNamespace);
            this.xamlDictionaryElement.SetAttribute("xmlns:SDKControls", XamlHelpers._SDKControlsNamespace);
            this.xamlDictionaryElement.SetAttribute("xmlns:Converters", XamlHelpers._ConvertersNamespace);
            XmlElement converterElement = AppendChild(this.xamlDictionaryElement, "Converters", "RemoteBitmapExtractor", XamlHelpers._ConvertersNamespace);

            // The converter is declared first under the key PathConverter. Every image Source
            // below binds through {StaticResource PathConverter}, and a static resource must
            // already be defined earlier in the dictionary.
            converterElement.SetAttribute("Key", XamlHelpers._xNamespace, "PathConverter");

            // AddHeader must run before the layouts. It appends the label styles that buttons
            // reference by foregroundID, and it returns the template Grid that receives the
            // canvases.
            XmlElement xamlParentElement = AddHeader(this.xamlDictionaryElement, doc);

            // The input must contain Remote/Layouts. Otherwise SelectSingleNode returns null and
            // reading ChildNodes throws NullReferenceException.
            XmlNode node = doc.SelectSingleNode("Remote/Layouts");
            XmlNodeList childNodes = node.ChildNodes;

            // This flag makes the generated solid background get saved and added only once, to the
            // first Layout, even when there are several layouts.
            bool addSolidBack = true;

            for (int iChild = 0; iChild < childNodes.Count; iChild++)
            {
                node = childNodes.Item(iChild);
                string name = node.Name;
                // Names are compared exactly. ImageList and TextStates children are skipped here
                // because AddHeader handles them.
                if (name == "Layout")
                {
                    // Each Layout becomes its own Canvas inside the template Grid. Having no row
                    // or column, the canvases share one cell and overlap, placed only by their
                    // Margin.
                    XmlElement canvasElement = xamlParentElement.OwnerDocument.CreateElement(null, "Canvas", XamlHelpers._xamlNamespace);
                    xamlParentElement.AppendChild(canvasElement);

                    XamlHelpers.SetPropertyValue(canvasElement, Canvas.HorizontalAlignmentProperty, "Left");
                    XamlHelpers.SetPropertyValue(canvasElement, Canvas.VerticalAlignmentProperty, "Top");
                    // The layout's x and y become the canvas offsets in the Margin, and the other
                    // two sides are zero.
                    string strBkgImageOffsetX = GetString(GetXmlAttribute(node, "x"));
                    string strBkgImageOffsetY = GetString(GetXmlAttribute(node, "y"));
                    XamlHelpers.ComposeThicknessProperty(canvasElement, "Margin", strBkgImageOffsetX, "0", strBkgImageOffsetY, "0");

                    // With isSolidBack, the layout images are ignored and one generated plain
                    // background stands in for them. Otherwise each Layout's imgID picks its own
                    // image.
                    if (isSolidBack)
                    {
                        if (addSolidBack)
                        {
                            addSolidBack = false;

                            // This path is relative to the skin directory constants and goes into
                            // the XAML binding, where PathConverter resolves it at runtime.
                            string strSolidBackGrdPathForXaml = ObreVel.RemoteDwnldConstants.Skin_Directory + this.outputSkinFolder + ObreVel.RemoteDwnldConstants.Skin_ImagesDirectory +
                                    "_solidBackground" + ObreVel.RemoteDwnldConstants.Skin_ImageExtension;

                            // This is the same file under remotesDownloadPath, the location the
                            // image is written to now.
                            string strSolidBackGrdPath = this.remotesDownloadPath + "/" + this.outputSkinFolder + ObreVel.RemoteDwnldConstants.Skin_ImagesDirectory +
                                    "_solidBackground" + ObreVel.RemoteDwnldConstants.Skin_ImageExtension;

                            string imageSource = "{Binding Converter={StaticResource PathConverter}, Source=" + strSolidBackGrdPathForXaml + "}";

                            // The Image element is added only if SaveImage reports success.
                            // Because addSolidBack is already false, a failed save leaves every
                            // canvas without a background and is not retried.
                            if (SaveImage(this.CreateRemoteSolidBackground(), strSolidBackGrdPath))
                            {
                                XmlElement imageElement = AppendChild(canvasElement, null, "Image", XamlHelpers._xamlNamespace);
                                imageElement.SetAttribute("Source", imageSource);
                            }
                        }
                    }
                    else
                    {
                        XmlElement imageElement = AppendChild(canvasElement, null, "Image", XamlHelpers._xamlNamespace);
                        // The file name is the layout's imgID plus the skin extension. For
                        // example, imgID "main" gives Skin_Directory + folder +
                        // Skin_ImagesDirectory + "main" + Skin_ImageExtension.
                        string imagePath = ObreVel.RemoteDwnldConstants.Skin_Directory + this.outputSkinFolder + ObreVel.RemoteDwnldConstants.Skin_ImagesDirectory + GetXmlAttribute(node, "imgID") + ObreVel.RemoteDwnldConstants.Skin_ImageExtension;
                        string imageSource = "{Binding Converter={StaticResource PathConverter}, Source=" + imagePath + "}";

                        imageElement.SetAttribute("Source", imageSource);
                    }

                    // Buttons are appended to the canvas after its background image, so they draw
                    // on top of it.
                    ParseLayout(node, canvasElement);
                }
            }
            // The images collection is emptied once all layouts are processed, so nothing in it
            // carries over to the next conversion on this instance.
            this.images.Clear();

            // Only the root's markup is returned; xamlDoc itself has no document element.
            return this.xamlDictionaryElement.OuterXml;
        }

        
        /// <summary>
        /// ParseLayout
        /// </summary>
        /// <param name="node">XmlNode</param>
        /// <param name="xamlParentElement">XmlElement</param>
        protected override void ParseLayout(XmlNode node, XmlElement xamlParentElement)
        {
            XmlNodeList childNodes = node.ChildNodes;
            // Only Button children of the Layout produce output; any other child is ignored.
            for (int iChild = 0; iChild < childNodes.Count; iChild++)
            {
                node = childNodes.Item(iChild);
                string name = node.Name;

                if (name == "Button")
                {                    
                    // Each button is a RemoteButton placed at left/top by its Margin within the
                    // canvas, with Width and Height taken from w and h.
                    XmlElement buttonElement = AppendChild(xamlParentElement, "SDKControls", "RemoteButton", XamlHelpers._SDKControlsNamespace);
                    string strButtonOffsetX = GetString(GetXmlAttribute(node, "x"));
                    string strButtonOffsetY = GetString(GetXmlAttribute(node, "y"));
                    XamlHelpers.ComposeThicknessProperty(buttonElement, "Margin", strButtonOffsetX, "0", strButtonOffsetY, "0");
                    

                    XamlHelpers.SetPropertyValue(buttonElement, Button.HorizontalAlignmentProperty, "Left");
                    XamlHelpers.SetPropertyValue(buttonElement, Button.VerticalAlignmentProperty, "Top");

                    XamlHelpers.SetPropertyValue(buttonElement, Button.WidthProperty, GetString(GetXmlAttribute(node, "w")));
                    XamlHelpers.SetPropertyValue(buttonElement, Button.HeightProperty, GetString(GetXmlAttribute(node, "h")));

                    // ctrlId is written to both Tag and Id.
                    buttonElement.SetAttribute("Tag", GetString(GetXmlAttribute(node, "ctrlId")));
                    buttonElement.SetAttribute("Id", GetString(GetXmlAttribute(node, "ctrlId")));
                    // The Name comes from imgID through GetStringValidForName. This is the same
                    // key AddHitGeometry gives the button's GeometryGroup, which links the two.
                    // Two Buttons with the same imgID produce duplicate names and duplicate
                    // dictionary keys, and WPF rejects both when loading the XAML.
                    buttonElement.SetAttribute("Name", GetStringValidForName(GetXmlAttribute(node, "imgID")));

                    // The button image uses the same path scheme as the layout backgrounds and is
                    // resolved at runtime by PathConverter.
                    string imagePath = ObreVel.RemoteDwnldConstants.Skin_Directory + this.outputSkinFolder + ObreVel.RemoteDwnldConstants.Skin_ImagesDirectory + GetString(GetXmlAttribute(node, "imgID")) + ObreVel.RemoteDwnldConstants.Skin_ImageExtension;
                    string imageSource = "{Binding Converter={StaticResource PathConverter}, Source=" + imagePath + "}";
                    buttonElement.SetAttribute("ImageSource", imageSource);

                    buttonElement.SetAttribute("RemoteCommand", GetString(GetXmlAttribute(node, "command")));
                    buttonElement.SetAttribute("ShortCut", GetString(GetXmlAttribute(node, "shortcut")));

                    string strToolTip = GetString(GetXmlAttribute(node, "tooltip"));
                    // A tooltip is set only when one is given, and a shortcut is appended in
                    // brackets. For example, "Play" with shortcut "Ctrl+P" becomes "Play
                    // (Ctrl+P)". The 500 ms show delay is set only together with a tooltip.
                    if (strToolTip.Length > 0)
                    {
                        if (GetString(GetXmlAttribute(node, "shortcut")).Length > 0)
                        {
                            strToolTip = strToolTip + " (" + GetString(GetXmlAttribute(node, "shortcut")) + ")";
                        }
                        buttonElement.SetAttribute("ToolTip", strToolTip);
                        buttonElement.SetAttribute("ToolTipService.InitialShowDelay", "500");
                    }

                    string foregroundID = GetString(GetXmlAttribute(node, "foregroundID"));
                    if (foregroundID.Length > 0)
                    {
                        // foregroundID must equal the id of an ImageList entry, because AddHeader
                        // emits a Style keyed by that id. An id with no match makes the
                        // StaticResource fail when the XAML loads.
                        buttonElement.SetAttribute("ForegroundStyle", "{StaticResource " + foregroundID + "}");
                    }
                    string buttonText = GetString(GetXmlAttribute(node, "text"));
                    if (buttonText.Length > 0)
                    {
                        buttonElement.SetAttribute("Text", buttonText);
                    }

                    // This is called once per Button. The hit geometry therefore goes into the
                    // dictionary root, after the header styles, not into the canvas.
                    AddHitGeometry(node);
                }
            }
        }

        /// <summary>
        /// AddHitGeometry
        /// </summary>
        /// <param name="node">XmlNode</param>
        protected override void AddHitGeometry(XmlNode node)
        {
            XmlNodeList childNodes = node.ChildNodes;
            // A GeometryGroup is added for every Button, even one with no rectangle children, and
            // that gives an empty geometry under its key.
            XmlElement geometryGroupElement = AppendChild(xamlDictionaryElement, null, "GeometryGroup", XamlHelpers._xamlNamespace);
            geometryGroupElement.SetAttribute("Key", XamlHelpers._xNamespace, GetStringValidForName(GetXmlAttribute(node, "imgID")));
            // With NonZero, overlapping rectangles form one solid hit area. EvenOdd would leave
            // the overlap empty.
            geometryGroupElement.SetAttribute("FillRule", "NonZero");

            for (int iChild = 0; iChild < childNodes.Count; iChild++)
            {
                node = childNodes.Item(iChild);
                string name = node.Name;

                // Only children named exactly "rectangle" count; any other shape is ignored.
                if (name == "rectangle")
                {                    
                    XmlElement rectangleGroupElement = AppendChild(geometryGroupElement, null, "RectangleGeometry", XamlHelpers._xamlNamespace);

                    StringBuilder sb = new StringBuilder();
                    // Rect is written as x,y,width,height, the form WPF's Rect converter accepts.
                    // For example, when ParseInt yields 5, 10, 40 and 20, the value is
                    // "5,10,40,20".
                    sb.Append(ParseInt(GetXmlAttribute(node, "x")));
                    sb.Append(',');
                    sb.Append(ParseInt(GetXmlAttribute(node, "y")));
                    sb.Append(',');
                    sb.Append(ParseInt(GetXmlAttribute(node, "width")));
                    sb.Append(',');
                    sb.Append(ParseInt(GetXmlAttribute(node, "height")));

                    rectangleGroupElement.SetAttribute("Rect", sb.ToString());
                }
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// AddHeader
        /// </summary>
        /// <param name="parentElement">XmlElement</param>
        /// <param name="xmlDoc">XmlDocument</param>
        /// <returns>XmlElement</returns>
        private XmlElement AddHeader(XmlElement parentElement, XmlDocument xmlDoc)
        {
            // Each ImageList under Remote/Layouts becomes a keyed ClickLabel Style. The first
            // child of an entry names a TextStates entry, and the second child holds the font
            // attributes.
            XmlNodeList fonts = xmlDoc.SelectNodes("Remote/Layouts/ImageList");
            for (int i = 0; i < fonts.Count; i++)
            {
                XmlElement idElement = AppendChild(parentElement, null, "Style", XamlHelpers._xamlNamespace);
                XmlNode xmlNode = fonts.Item(i);
                XmlAttributeCollection xmlNodeAttributes = xmlNode.Attributes;
                string id = null;
                // An ImageList without an id makes GetNamedItem return null, and reading Value
                // then throws.
                id = xmlNodeAttributes.GetNamedItem("id").Value.ToString();
                idElement.SetAttribute("Key", XamlHelpers._xNamespace, id);
                // The keyed style is created even when the entry has fewer than two children, so
                // buttons can still reference it even though it stays empty.
                idElement.SetAttribute("TargetType", "{x:Type SDKControls:ClickLabel}");

                XmlNodeList fontChildNodes = xmlNode.ChildNodes;
                string facename = null;
                string color = null;
                string height = null;
                string weight = null;

                // Child order matters: item 0's inner text names a TextStates id, and item 1
                // carries the facename, height and weight attributes.
                if (fontChildNodes.Count >= 2)
                {
                    XmlNode sizecolorXmlNode = fontChildNodes.Item(0);
                    XmlNode fontFamilyXmlNode = fontChildNodes.Item(1);

                    facename = fontFamilyXmlNode.Attributes.GetNamedItem("facename").Value.ToString();
                    height = fontFamilyXmlNode.Attributes.GetNamedItem("height").Value.ToString();
                    weight = fontFamilyXmlNode.Attributes.GetNamedItem("weight").Value.ToString();

                    string referenceTextStateName = sizecolorXmlNode.InnerText;

                    XmlNodeList textStatesXmlNodeList = xmlDoc.SelectNodes("Remote/Layouts/TextStates");
                    XmlNode referenceTextStateXmlNode = null;

                    // This is a linear search for the TextStates entry whose id equals the
                    // reference name, and the first match wins. Resetting the variable after each
                    // miss leaves it null when nothing matches.
                    for (int referenceTextStateIndex = 0; referenceTextStateIndex < textStatesXmlNodeList.Count; referenceTextStateIndex++)
                    {
                        referenceTextStateXmlNode = textStatesXmlNodeList.Item(referenceTextStateIndex);
                        String TextStateName = referenceTextStateXmlNode.Attributes.GetNamedItem("id").Value.ToString();

                        if (TextStateName == referenceTextStateName)
                        {
                            break;
                        }

                        referenceTextStateXmlNode = null;
                    }

                    // This maps WPF-side state names to colours, collected from the matched
                    // TextStates children.
                    Dictionary<string, string> stateColor = new Dictionary<string, string>();

                    if (referenceTextStateXmlNode != null)
                    {
                        XmlNodeList stateXmlNodeList = referenceTextStateXmlNode.ChildNodes;

                        for (int stateIndex = 0; stateIndex < stateXmlNodeList.Count; stateIndex++)
                        {
                            XmlNode stateXmlNode = stateXmlNodeList.Item(stateIndex);
                            XmlNode stateNameXmlNode = stateXmlNode.Attributes.GetNamedItem("type");
                            string textStateNameInRC = stateNameXmlNode.Value.ToString();

                            color = stateXmlNode.Attributes.GetNamedItem("color").Value.ToString();

                            string convertedTextStateName = null;

                            // Only four type strings are recognised. "Normal;Hot" maps to
                            // IsMouseOver, "Pressed;Hot" to IsPressed and "Disabled" to IsEnabled,
                            // and any other type is dropped. Two children that map to the same
                            // name make Add throw ArgumentException.
                            if (textStateNameInRC == "Normal")
                            {
                                convertedTextStateName = "Normal";
                            }
                            else if (textStateNameInRC == "Normal;Hot")
                            {
                                convertedTextStateName = "IsMouseOver";
                            }
                            else if (textStateNameInRC == "Pressed;Hot")
                            {
                                convertedTextStateName = "IsPressed";
                            }
                            else if (textStateNameInRC == "Disabled")
                            {
                                convertedTextStateName = "IsEnabled";
                            }

                            if (convertedTextStateName != null)
                            {
                                stateColor.Add(convertedTextStateName, color);
                            }
                        }
                    }

                    // On a miss, TryGetValue sets color to null, so with no Normal colour
                    // AddSetter leaves out Foreground in the base style.
                    stateColor.TryGetValue("Normal", out color);

                    AddSetter(idElement, height, weight, color, facename);

                    // Style.Triggers is appended even when no trigger follows it.
                    XmlElement triggersElement = AppendChild(idElement, null, "Style.Triggers", XamlHelpers._xamlNamespace);

                    if (stateColor.TryGetValue("IsMouseOver", out color))
                    {
                        // The hover trigger repeats all the font setters, using the hover colour
                        // in place of the Normal one.
                        XmlElement trigger = AppendChild(triggersElement, null, "Trigger", XamlHelpers._xamlNamespace);
                        trigger.SetAttribute("Property", "IsMouseOver");
                        trigger.SetAttribute("Value", "True");

                        AddSetter(trigger, height, weight, color, facename);
                    }
                    if (stateColor.TryGetValue("IsPressed", out color))
                    {
                        XmlElement trigger = AppendChild(triggersElement, null, "Trigger", XamlHelpers._xamlNamespace);
                        // The colour is stored under IsPressed in the map, but the trigger watches
                        // the ClickLabel property IsClicked.
                        trigger.SetAttribute("Property", "IsClicked");
                        trigger.SetAttribute("Value", "True");

                        AddSetter(trigger, height, weight, color, facename);
                    }
                }
            }

            // This Style has no key, so it applies implicitly to every RemoteControl in scope of
            // the dictionary.
            XmlElement remoteControlStyleElement = AppendChild(parentElement, null, "Style", XamlHelpers._xamlNamespace);
            remoteControlStyleElement.SetAttribute("TargetType", "{x:Type SDKControls:RemoteControl}");

            XmlElement snapsElement = AppendChild(remoteControlStyleElement, null, "Setter", XamlHelpers._xamlNamespace);
            snapsElement.SetAttribute("Property", "SnapsToDevicePixels");
            snapsElement.SetAttribute("Value", "True");

            // Width and Height come from NativeWidth and NativeHeight, passed through GetString.
            XmlElement widthElement = AppendChild(remoteControlStyleElement, null, "Setter", XamlHelpers._xamlNamespace);
            widthElement.SetAttribute("Property", "Width");
            widthElement.SetAttribute("Value", GetString(this.NativeWidth));

            XmlElement heightElementStyle = AppendChild(remoteControlStyleElement, null, "Setter", XamlHelpers._xamlNamespace);
            heightElementStyle.SetAttribute("Property", "Height");
            heightElementStyle.SetAttribute("Value", GetString(this.NativeHeight));

            XmlElement templateElement = AppendChild(remoteControlStyleElement, null, "Setter", XamlHelpers._xamlNamespace);
            templateElement.SetAttribute("Property", "Template");

            XmlElement templateElementSetter = AppendChild(templateElement, null, "Setter.Value", XamlHelpers._xamlNamespace);
            XmlElement controlTemplateElement = AppendChild(templateElementSetter, null, "ControlTemplate", XamlHelpers._xamlNamespace);
            controlTemplateElement.SetAttribute("TargetType", "UserControl");
                        
            XmlElement gridElement = AppendChild(controlTemplateElement, null, "Grid", XamlHelpers._xamlNamespace);

            // The template's Grid is returned so that the caller places the layout canvases inside
            // the control template, not loose in the dictionary.
            return gridElement;
        }


        /// <summary>
        /// AddSetter
        /// </summary>
        /// <param name="parentElement">XmlElement</param>
        /// <param name="height">string</param>
        /// <param name="weight">string</param>
        /// <param name="color">string</param>
        /// <param name="fontFamily">string</param>
        private void AddSetter(XmlElement parentElement, string height, string weight, string color, string fontFamily)
        {
            int convertedHeight = 0;
            // The height is made positive, so "-13" becomes 13. If parsing fails, TryParse leaves
            // 0. An input of int.MinValue makes Math.Abs throw OverflowException.
            if (int.TryParse(height, out convertedHeight))
            {
                convertedHeight = Math.Abs(convertedHeight);
            }

            // After this, height is never null or empty, so the FontSize setter is always written.
            height = convertedHeight.ToString();

            if (height != null && height.Length > 0)
            {
                XmlElement heightElement = AppendChild(parentElement, null, "Setter", XamlHelpers._xamlNamespace);
                heightElement.SetAttribute("Property", "FontSize");
                heightElement.SetAttribute("Value", height);
            }

            // Foreground is left out when color is null or empty, so the control's own foreground
            // stays in effect.
            if (color != null && color.Length > 0)
            {
                XmlElement colorElement = AppendChild(parentElement, null, "Setter", XamlHelpers._xamlNamespace);
                colorElement.SetAttribute("Property", "Foreground");
                colorElement.SetAttribute("Value", color);
            }

            if (weight != null && weight.Length > 0)
            {
                XmlElement weightElement = AppendChild(parentElement, null, "Setter", XamlHelpers._xamlNamespace);
                weightElement.SetAttribute("Property", "FontWeight");
                weightElement.SetAttribute("Value", weight);
            }

            // FontFamily is always written, even when the facename is null.
            XmlElement fontFamilyElement = AppendChild(parentElement, null, "Setter", XamlHelpers._xamlNamespace);
            fontFamilyElement.SetAttribute("Property", "FontFamily");
            fontFamilyElement.SetAttribute("Value", fontFamily);
        }

        /// <summary>
        /// AddPageHeader
        /// </summary>
        /// <param name="parentElement">XmlElement</param>
        /// <returns>XmlElement</returns>
        private XmlElement AddPageHeader(XmlElement parentElement)
        {
            XmlElement xamlHeaderElement = AppendChild(parentElement, null, "Grid", XamlHelpers._xamlNamespace);
            return xamlHeaderElement;
        }

        #endregion
    }
}
