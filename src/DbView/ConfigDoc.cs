namespace DbView
{
	using System;
	using System.Windows.Forms;
	using System.Xml;
	using System.IO;
	using System.Collections.Generic;

	/// <summary>
	/// Xml config document.
	/// </summary>
	class ConfigDoc: XmlDocument
	{
		#region Consts

		#region Element names

		/// <summary>
		/// Root element name. Group nodes are looked up only at the absolute path
		/// /DBVIEW_CONFIG/&lt;group&gt;, so groups must be direct children of this root.
		/// </summary>
		public const string CFGELM_DOC				=   "DBVIEW_CONFIG";

		public const string CFGELM_CONNECTIONS		=	"Connections";
		public const string CFGELM_CONNECTION = "Connection";

		public const string CFGELM_FAVOURITES		=	"Favourites";
		public const string CFGELM_FAVOURITE = "Favourite";

		public const string CFGELM_VIEWLINKS		=	"Links";
		public const string CFGELM_VIEWLINK   = "Link";

		public const string CFGELM_VIEWDEFS			=	"Views";
		public const string CFGELM_VIEWDEF   =  "View";
		public const string CFGVIEWDEF_VIEWCOL = "ViewCol";
		public const string CFGVIEWDEF_SORTCOL = "SortCol";
		public const string CFGVIEWDEF_FILTERCOL = "FilterCol";
		public const string CFGVIEWDEF_NUMFILTERCOL = "NumFilterCol";
		public const string CFGVIEWDEF_EXTRAINFO = "Extra";
		public const string CFGVIEWDEF_FILTER = "Filter";
		public const string CFGVIEWDEF_JOINCLAUSE = "Join";

		#endregion

		#region attributes

		public const string CFGATT_CONN				=	"conn";
		public const string CFGATT_NAME				=	"name";
		/// <summary>
		/// Shares the attribute "name" with CFGATT_NAME, so both constants read and write the same
		/// attribute.
		/// </summary>
		public const string CFGATT_DBOBJNAME		=	"name";
		public const string CFGATT_DBOBJTTYPE		=	"objtype";
		public const string CFGATT_TABLE			=	"table";
		public const string CFGATT_SERVER			=	"srvr";
		public const string CFGATT_DATABASE			=	"db";
		public const string CFGATT_USER				=	"uid";
		public const string CFGATT_PASSWORD			=	"pwd";

		#endregion

		#endregion

		#region Fields

		/// <summary>
		/// One document is shared by every caller of Instance. It is created empty on first use.
		/// </summary>
		static private ConfigDoc theConfig;

		#endregion

		#region Public Interface

		/// <summary>
		/// singleton access to the xml document
		/// </summary>
		static public ConfigDoc Instance
		{
			get
			{
				if (theConfig == null)
				{
					theConfig = new ConfigDoc();
				}
				return theConfig;
			}
		}

		/// <summary>
		/// Load the config doc.
		/// </summary>
		/// <param name="fileName">the file name</param>
		public void LoadConfig(string fileName)
		{
			try
			{
				// Clearing the resolver stops Load from fetching any external DTD or entity that
				// the file refers to.
				XmlResolver = null;
				Load(fileName);
			}
			catch (System.IO.FileNotFoundException)
			{
				// A missing file starts an empty document holding only the root element. Any other
				// load error still propagates to the caller.
				XmlNode n = CreateElement(CFGELM_DOC);
				this.AppendChild(n);
			}
		}

		/// <summary>
		/// Save the config doc.
		/// </summary>
		/// <param name="fileName">the file name</param>
		public void SaveConfig(string fileName)
		{
			Save(fileName);
		}

		/// <summary>
		/// create a 'child' element of the specified group element
		/// <example>
		/// new Connection
		///   "Connections"   would result in a 'Connection' element being created
		///   "Favourites"    would result in a 'Favourite' element being created
		///   "Links"         would result in a 'Link' element being created
		///   "Views"         would result in a 'View' element being created
		/// </example>
		/// </summary>
		/// <param name="GroupElementName">the 'parent' element</param>
		/// <returns>the child element</returns>
		public XmlNode CreateNewRecordInGroup(string GroupElementName)
		{
			// Only the four known group names map to an item name. Anything else gives "" and the
			// method throws below.
			string itemName = GroupElementName == ConfigDoc.CFGELM_FAVOURITES ? ConfigDoc.CFGELM_FAVOURITE :
				GroupElementName == ConfigDoc.CFGELM_VIEWLINKS ? ConfigDoc.CFGELM_VIEWLINK :
				GroupElementName == ConfigDoc.CFGELM_VIEWDEFS ? ConfigDoc.CFGELM_VIEWDEF :
				GroupElementName == ConfigDoc.CFGELM_CONNECTIONS ? ConfigDoc.CFGELM_CONNECTION : "";

			if (itemName.Length == 0)
			{
				throw new System.Exception(string.Format("{0} not a config group element name", GroupElementName));
			}

			XmlNode item = CreateElement(itemName);
			XmlNode group = getGroupNode(GroupElementName);
			group.AppendChild(item);
			return item;
		}

		public XmlNode CreateNewChild(XmlNode parent, string ChildElementName)
		{
			XmlNode childNode = CreateElement(ChildElementName);
			parent.AppendChild(childNode);
			return childNode;
		}

		/// <summary>
		/// Remove a record from the document
		/// </summary>
		/// <param name="node">the ode to remove</param>
		public void RemoveRecord(XmlNode node)
		{
			XmlNode parent = node.ParentNode;
			// A node with no parent is left alone without error.
			if (parent != null)
			{
				parent.RemoveChild(node);
			}
		}

		/// <summary>
		/// Get the connections collection
		/// </summary>
		public XmlNode Connections
		{
			get
			{
				return getGroupNode(ConfigDoc.CFGELM_CONNECTIONS);
			}
		}

		/// <summary>
		/// Get the Views collection
		/// </summary>
		public XmlNode Views
		{
			get
			{
				return getGroupNode(ConfigDoc.CFGELM_VIEWDEFS);
			}
		}

		/// <summary>
		/// Get the Viewlinks collection
		/// </summary>
		public XmlNode Viewlinks
		{
			get
			{
				return getGroupNode(ConfigDoc.CFGELM_VIEWLINKS);
			}
		}

		/// <summary>
		/// Get the Favourites collection
		/// </summary>
		public XmlNode Favourites
		{
			get
			{
				return getGroupNode(ConfigDoc.CFGELM_FAVOURITES);
			}
		}

		private XmlNode getGroupNode(string GroupElementName)
		{
			string xPath = string.Format("/{0}/{1}",
				ConfigDoc.CFGELM_DOC,
				GroupElementName);
			XmlNode groupNode = this.SelectSingleNode(xPath);
			if (groupNode == null)
			{
				groupNode = CreateElement(GroupElementName);
				// A missing group is created on first access, so the getters never return null.
				// DocumentElement must already exist, which means LoadConfig must have run first.
				this.DocumentElement.AppendChild(groupNode);
			}
			return groupNode;
		}


		#region Utility functions for accessing xmlnodes and attributes

		public void AddAttribute(XmlNode node, string attName, string attVal)
		{
			XmlAttribute attr = CreateAttribute(attName);
			// If the node already has an attribute with this name, Append replaces it, so calling
			// this twice leaves one attribute.
			node.Attributes.Append(attr);
			attr.Value = attVal;
		}

		public string AttributeValue(XmlNode node, string attName, string defaultVal)
		{
			XmlAttribute attr = node.Attributes[attName];
			if (attr == null)
			{
				return defaultVal;
			}
			return attr.Value;
		}

		public string AttributeValue(XmlNode node, string attName)
		{
			return AttributeValue(node, attName, "");
		}

		public string ElementText(XmlNode node, string elementName)
		{
			// elementName is an XPath relative to node. Only the first match is used, and a
			// missing element yields "".
			XmlNode element = node.SelectSingleNode(elementName);
			if (element == null)
				return "";

			return element.InnerText;
		}

		public List<string> Elements(XmlNode node, string elementName)
		{
			List<string> list = new List<string>();
			// Returns the inner text of every match in document order. No matches gives an empty
			// list.
			XmlNodeList elements = node.SelectNodes(elementName);
			foreach (XmlNode element in elements)
			{
				list.Add(element.InnerText);
			}
			return list;
		}

		#endregion

		#endregion

	}
}
