namespace SelleVan.Representation.XmlOverrides
{
	using System.Xml;

	public class OverrideProperty
	{
		#region Properties

		#region ElementName

		string _elementName;
		
		/// <summary>
		/// Name of XmlElement, will default to property name if not set
		/// </summary>
		public string ElementName
		{
			get { return _elementName; }
			set { _elementName = value; }
		}
		#endregion ElementName

		#region ArrayName

		string _arrayName;

		/// <summary>
		/// Will set XmlArray for this property type
		/// </summary>
		public string ArrayName
		{
			get { return _arrayName; }
			set { _arrayName = value; }
		}
		#endregion ArrayName

		#region XmlIgnore

		bool _xmlIgnore;

		/// <summary>
		/// If true use XmlIgnore
		/// </summary>
		public bool XmlIgnore
		{
			get { return _xmlIgnore; }
			set { _xmlIgnore = value; }
		}
		#endregion XmlIgnore
		#endregion Properties

		public OverrideProperty(XmlNode node)
		{
			if (node != null && node.Attributes != null)
			{
				if (node.Attributes["xml-ignore"] != null && node.Attributes["xml-ignore"].InnerText == "true")
					XmlIgnore = true;

				if (node.Attributes["element-name"] != null)
					ElementName = node.Attributes["element-name"].InnerText;

				if (node.Attributes["array-name"] != null)
					ArrayName = node.Attributes["array-name"].InnerText;
			}
		}
	}
}
