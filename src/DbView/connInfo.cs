/*
 * Holds one connection's name, server, database, user and password, builds a SQL Server connection
 * string from them, and mirrors them into an XML node of the shared configuration document.
 * RefreshNode writes the fields to that node and creates it under the connections group if needed.
 * Once Delete has marked the entry, RefreshNode removes the node instead.
 */
using System;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.XPath;

namespace DbView
{
	/// <summary>
	/// Summary description for connInfo.
	/// </summary>
	public class connInfo : IServerDatabase
	{
		public string Name = "";
		public string Server = "";
		public string Database = "";
		public string UID = "";
		public string PWD = "";

		bool Deleted = false;

		private XmlNode m_Node;

		public connInfo()
		{
		}

		string IServerDatabase.Server
		{
			get { return Server; }
			set { Server = value; }
		}

		string IServerDatabase.Database
		{
			get { return Database; }
			set { Database = value; }
		}

		/// <summary>
		/// All five attributes must be present: a missing one gives a null attribute, and reading
		/// its Value throws.
		/// </summary>
		public connInfo(XmlNode node)
		{
			m_Node = node;
			Name = node.Attributes[ConfigDoc.CFGATT_NAME].Value;
			Server = node.Attributes[ConfigDoc.CFGATT_SERVER].Value;
			Database = node.Attributes[ConfigDoc.CFGATT_DATABASE].Value;
			UID = node.Attributes[ConfigDoc.CFGATT_USER].Value;
			PWD = node.Attributes[ConfigDoc.CFGATT_PASSWORD].Value;
		}

		public string connectionString
		{
			get
			{
				// An Express entry treats Name as the database file to attach to the local
				// SQLEXPRESS instance.
				if (IsExpress)
				{
					return string.Format(@"Data Source=.\SQLEXPRESS;AttachDbFilename={0};Integrated Security=True;Connect Timeout=30;User Instance=True", Name);
				}
				// The builder quotes values that hold ';', '=' or quotes.
				SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
				builder.DataSource = Server;
				builder.InitialCatalog = Database;
				// An empty user name selects Windows authentication, and PWD is not used.
				if (UID.Length == 0)
				{
					builder.IntegratedSecurity = true;
					return builder.ConnectionString;
				}

				builder.UserID = UID;
				builder.Password = PWD;
				return builder.ConnectionString;
			}
		}

		public bool IsExpress
		{
			get
			{
				if (Name.ToUpper().IndexOf(".MDF") == -1)
				{
					return false;
				}
				return true;
			}
		}

		public bool IsValid
		{
			get
			{
				if (Name.Length == 0)
				{
					return false;
				}
				
				if (IsExpress)
				{
					return true;
				}

				if (Server.Length == 0 || Database.Length == 0)
				{
					return false;
				}

				return true;
			}
		}

		public void RefreshNode()
		{
			if (!Deleted)
			{
				if (m_Node == null)
				{
					m_Node = ConfigDoc.Instance.CreateNewRecordInGroup(ConfigDoc.CFGELM_CONNECTIONS);
				}
				// RemoveAll clears the node's attributes and children before the five attributes
				// are written again.
				m_Node.RemoveAll();

				ConfigDoc.Instance.AddAttribute(m_Node, ConfigDoc.CFGATT_NAME, Name);
				ConfigDoc.Instance.AddAttribute(m_Node, ConfigDoc.CFGATT_SERVER, Server);
				ConfigDoc.Instance.AddAttribute(m_Node, ConfigDoc.CFGATT_DATABASE, Database);
				ConfigDoc.Instance.AddAttribute(m_Node, ConfigDoc.CFGATT_USER, UID);
				ConfigDoc.Instance.AddAttribute(m_Node, ConfigDoc.CFGATT_PASSWORD, PWD);
			}
			else
			{
				if (m_Node != null)
				{
					m_Node.ParentNode.RemoveChild(m_Node);
				}
			}
		}

		public void Delete()
		{
			Deleted = true;
			RefreshNode();
		}

		public void MoveToEnd()
		{
			if (m_Node == null)
			{
				return;
			}
			XmlNode parent = m_Node.ParentNode;
			if (m_Node != parent.LastChild)
			{
				// InsertAfter moves a node already in the tree, so this reorders the node rather
				// than copying it.
				parent.InsertAfter(m_Node, parent.LastChild);
			}
		}
	}
}
