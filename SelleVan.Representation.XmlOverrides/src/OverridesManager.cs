namespace SelleVan.Representation.XmlOverrides
{
	using System;
	using System.Collections.Generic;
	using System.Xml;
	using System.Xml.Serialization;
	using System.Reflection;

	class PropertyHash : Dictionary<string, OverrideProperty>
	{
		public PropertyHash()
			: base()
		{
		}
	}

	public class OverridesManager
	{
		#region Properties

		#region ItemType

		Type _itemType;
		protected Type ItemType
		{
			get { return _itemType; }
			set { _itemType = value; }
		}

		#endregion ItemType

		#region XmlDoc

		System.Xml.XmlDocument _xmlDoc;
		protected System.Xml.XmlDocument XmlDoc
		{
			get { return _xmlDoc; }
			set { _xmlDoc = value; }
		}

		#endregion XmlDoc

		string _OverridesPath;

		#endregion Properties

		#region Constructor(ItemType)

		public OverridesManager(Type type, string overridesPath)
		{
			if (type.IsArray)
				ItemType = type.GetElementType();	// Use the array elementtype as the ItemType
			else
				ItemType = type;

			string xmlFile = System.IO.Path.ChangeExtension(ItemType.Name, "xml");
			_OverridesPath = overridesPath;
			string assemblyPath = System.IO.Path.GetDirectoryName( System.Reflection.Assembly.GetExecutingAssembly().Location );
			string overridesFolder = System.IO.Path.Combine(assemblyPath, overridesPath);
			xmlFile = System.IO.Path.Combine(overridesFolder, xmlFile);

			XmlDoc = new XmlDocument();
			try
			{
				if ( System.IO.File.Exists( xmlFile ) )
				{
					//Load the file here...
					XmlDoc.Load( xmlFile );
				}
			}
			catch { /* No-Op  -   Just don't create any overrides */ }
		}
		#endregion Constructor(ItemType)
		
		#region GetSimpleOverrides

		/// <summary>
		/// Builds up XmlAttributeOverrides from attributes on XMl sourcenodes
		/// Does not recurse through properties
		/// </summary>
		/// <param name="context">RepresentionItem context (ID in XmlDoc)</param>
		/// <param name="attrOverrides">Overrides to add to, created if null</param>
		void GetSimpleOverrides(string context, ref XmlAttributeOverrides attrOverrides)
		{
			if (attrOverrides == null)
				attrOverrides = new XmlAttributeOverrides();

			PropertyHash propertyHash = null;
			OverrideProperty rootProperty = null;

			//Collect OverrideProperties from XmlDoc for context and ancestors.
			CollectOverrideProperties(context, ref propertyHash, ref rootProperty);


			if (rootProperty != null)
			{
				//set XmlAttributeOverrides for types
				attrOverrides.Add(ItemType, GetRootAttributes(rootProperty, false));
				attrOverrides.Add(ItemType.MakeArrayType(), GetRootAttributes(rootProperty, true));

				//the item's own name is not treated as a property override
				propertyHash.Remove(ItemType.Name);
			}

			//set XmlAttributeOverrides for properties
			foreach (string key in propertyHash.Keys)
			{
				attrOverrides.Add(ItemType, key, GetAttributes(propertyHash[key]));
			}
		}
		#endregion GetSimpleOverrides
	
		#region GetOverrides()

		/// <summary>
		/// Recursively builds XmlAttributeOverrides for all item types used on the context and its ancestors 
		/// </summary>
		/// <param name="context">RepresentionItem context (ID in XmlDoc)</param>
		public XmlAttributeOverrides GetOverrides(string context)
		{
			XmlAttributeOverrides attrOverrides = new XmlAttributeOverrides();
			IList<Type> excludeTypes = null;

			CollectAllOverrides(context, ref attrOverrides, ref excludeTypes);
			
			return attrOverrides;
		}

		#endregion GetOverrides()
		
		#region CollectAllOverrides

		/// <summary>
		/// Recursively builds XmlAttributeOverrides for all item types used on the context and its ancestors
		/// </summary>
		void CollectAllOverrides(string context, ref XmlAttributeOverrides attrOverrides, ref IList<Type> excludeTypes)
		{
			//Types already visited are skipped
			if (excludeTypes == null)
				excludeTypes = new List<Type>();

			if (excludeTypes.Contains(ItemType))
				return;

			excludeTypes.Add(ItemType);
			
			GetSimpleOverrides(context, ref attrOverrides);
			
			PropertyInfo[] properties = ItemType.GetProperties();

			foreach (PropertyInfo prop in properties)
			{
				OverridesManager overrideManager = new OverridesManager(prop.PropertyType, _OverridesPath);
				overrideManager.CollectAllOverrides(context, ref attrOverrides, ref excludeTypes);
			}

			FieldInfo[] fields = ItemType.GetFields();

			foreach (FieldInfo field in fields)
			{
				OverridesManager overrideManager = new OverridesManager(field.FieldType, _OverridesPath);
				overrideManager.CollectAllOverrides(context, ref attrOverrides, ref excludeTypes);
			}
		}
		#endregion CollectAllOverrides

		#region CollectOverrideProperties(..)

		/// <summary>
		/// Recursively gathers AttributeOverride properties from the current context to its ancestors
		/// </summary>
		void CollectOverrideProperties(string context, ref PropertyHash collected, ref OverrideProperty rootProperty)
		{
			//Ancestor property overrides are always overridden by child property overrides
			if (collected == null)
				collected = new PropertyHash();

			XmlNode contextNode = GetContextNode(context);

			if (contextNode != null)
			{
				//This assumes the recursion stops at the first missing parent context, 
				//i.e. It should not look further down the inheritance chain

				//Mainly, rootProperty is the 1st set of attributes retrieved, 
				//which means the most specific rootProperty in the tree.

				string parentContext = null;
				if (contextNode.Attributes != null)
				{
					if (rootProperty == null)
						rootProperty = new OverrideProperty(contextNode);

					if (contextNode.Attributes["parent-context"] != null)
						parentContext = contextNode.Attributes["parent-context"].InnerText;
				}


				//Loop through the property nodes, getting the OverrideProperties
				foreach (XmlNode node in contextNode.ChildNodes)
				{
					if (node.Attributes != null)
					{
						string name = node.Attributes["name"].InnerText;
						if (!(collected.ContainsKey(name)))
						{
							collected.Add(name, new OverrideProperty(node));
						}
					}
				}

				//Get properties for ancestor and add them recursively.
				if (parentContext != null)
					CollectOverrideProperties(parentContext, ref collected, ref rootProperty);
			}
		}
		#endregion CollectOverrideProperties(..)

		#region GetContextNode()

		XmlNode GetContextNode(string context)
		{
			return XmlDoc.GetElementById(context);
		}
		#endregion GetContextNode()

		#region GetRootAttributes(OverrideProperty property, bool isArray)

		XmlAttributes GetRootAttributes(OverrideProperty property, bool isArray)
		{
			XmlAttributes attributes = new XmlAttributes();
			attributes.Xmlns = false;

			string name = isArray ? property.ArrayName : property.ElementName;

			if (name != null)
				attributes.XmlType = new XmlTypeAttribute(name);
			
			return attributes;
		}
		#endregion GetRootAttributes(OverrideProperty property, bool isArray)

		#region GetAttributes(OverrideProperty property)

		XmlAttributes GetAttributes(OverrideProperty property)
		{
			XmlAttributes attributes = new XmlAttributes();
			
			attributes.XmlIgnore = property.XmlIgnore;
			if (!attributes.XmlIgnore)
			{
				if (property.ArrayName != null)
				{
					//array
					attributes.XmlArray = new XmlArrayAttribute(property.ArrayName);
					attributes.XmlArrayItems.Add(new XmlArrayItemAttribute(property.ElementName));
				}
				else if (property.ElementName != null)
				{
					//not array, serialize same as one item in array
					attributes.XmlElements.Add(new XmlElementAttribute(property.ElementName));
				}
			}
			return attributes;
		}
		#endregion GetAttributes(OverrideProperty property)
	}
}
