/*
 * Keeps the database connections in two parallel lists: connections holds the connInfo objects and
 * order holds the indexes the nested Iterator follows. Every loader here fills order as 0, 1, 2
 * and so on, so iteration follows load order. Entries come from the configuration document or from
 * legacy text lines, and Save writes each one back to its XML node.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections;
using System.Xml;
using System.Xml.XPath;

namespace DbView
{
	public class ConnectionListMgr : System.Collections.IEnumerable
	{
		/// <summary>
		/// Positions run from 1 to Count. With three connections MoveNext returns true three times,
		/// then the fourth call resets to 0 and returns false.
		/// </summary>
		public class Iterator : IEnumerator
		{
			private int m_iPos = 0;
			private ArrayList connections;
			private ArrayList order;

			public Iterator(ArrayList theConnections, ArrayList theOrder)
			{
				connections = theConnections;
				order = theOrder;
			}

			public bool MoveNext()
			{
				if (m_iPos >= connections.Count)
				{
					this.Reset();
					return false;
				}
				m_iPos++;
				return true;
			}

			public object Current
			{
				get
				{
					if (m_iPos > connections.Count)
					{
						throw new System.ArgumentOutOfRangeException();
					}

					int useIndex = (int) order[m_iPos-1];
					connInfo ci = (connInfo) connections[useIndex];
					return ci;
				}
			}

			public void Reset()
			{
				m_iPos = 0;
			}
		}

		private const string connStrTemplate1 = @"^data source=(.*?);initial catalog=(.*?);user id=(.*?);password=(.*?)$";
		private string m_FileName;

		private ArrayList connections = new ArrayList();
		private ArrayList order = new ArrayList();

		public ConnectionListMgr(string filename)
		{
			m_FileName = filename;
		}

		public int Count
		{
			get
			{
				return connections.Count;
			}
		}

		public bool Legacy_Load(ArrayList lines)
		{
			connections.Clear();
			order.Clear();

			int pos = 0;
			foreach(string src in lines)
			{
				// Only lines shaped as name = Server=...;Database=...;UID=...;PWD=...; with the
				// trailing semicolon are kept. Database, user and password must be word characters
				// only, and any other line is skipped without notice.
				Match one = Regex.Match(src, @"^\s*(.+?)\s*=\s*Server=(.+?);\s*Database=(\w+);UID=(\w+);PWD=(\w+);$");
				if (one.Success)
				{
					connInfo ci = new connInfo();
					ci.Name = one.Groups[1].Value;
					ci.Server = one.Groups[2].Value;
					ci.Database = one.Groups[3].Value;
					ci.UID = one.Groups[4].Value;
					ci.PWD = one.Groups[5].Value;
					connections.Add(ci);
					order.Add(pos++);
				}
			}
			return true;
		}

		public bool Load()
		{
			connections.Clear();
			order.Clear();

			string xpath = string.Format(@"//{0}/{1}",ConfigDoc.CFGELM_CONNECTIONS,ConfigDoc.CFGELM_CONNECTION);
			XmlNodeList nl = ConfigDoc.Instance.SelectNodes(xpath);
			int pos = 0;
			foreach(XmlNode node in nl)
			{
				connInfo ci = new connInfo(node);
				connections.Add(ci);
				order.Add(pos++);
			}
			return true;
		}

		public bool Save(out ArrayList lines)
		{
			// lines comes back empty with only its capacity set; the connections are kept through
			// their XML nodes instead.
			lines = new ArrayList(connections.Count);
			Save();
			return true;
		}

		public bool Save()
		{
			foreach(connInfo ci in this)
			{
				ci.RefreshNode();
			}
			return true;
		}

		public connInfo this[string name]
		{
			get
			{
				foreach(connInfo ci in this)
				{
					if (ci.Name == name)
					{
						return ci;
					}
				}
				string err = string.Format("Unknown Connection name: {0}", name);
				throw new DbViewApplicationException(err);
			}
		}

		public void UpdateConnectionList(connInfo[] aci)
		{
			connections.RemoveRange(0,connections.Count);
			order.RemoveRange(0,order.Count);

			int pos = 0;
			foreach(connInfo ci in aci)
			{
				connections.Add(ci);
				order.Add(pos++);
				// Moving each node to the end in array order leaves the XML siblings in the
				// array's order: for [B, A], B moves last, then A moves after it.
				ci.MoveToEnd();
			}
		}

		public void BringToTop(connInfo ci)
		{
		}

		#region IEnumerable Members
		public System.Collections.IEnumerator GetEnumerator()
		{
			return new Iterator(connections, order);
		}
		#endregion
	}
}
