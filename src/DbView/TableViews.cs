using System;
using System.Windows.Forms;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

namespace DbView
{
	/// <summary>
	/// Encapsulates a view definition.
	/// </summary>
	public class ViewParams
	{
		/// <summary>
		/// This is null for views built from a name and table until RefreshNode creates their
		/// record.
		/// </summary>
		private XmlNode m_Node;

		private ArrayList m_astrCols;
		private ArrayList m_astrFilterCols;
		private ArrayList m_astrNumberSearchCols;
		private ArrayList m_astrSortCols;

		private string m_ViewName;
		private string m_Connection;
		private string m_Table;

		private string m_strExtraClause;
		private string m_strJoinClause;
		
		private bool m_IsPermanent;

		private string m_strFilterClause;

		#region XmlOperations

		/// <summary>
		/// get/set the view name
		/// </summary>
		public string Name
		{
			get
			{
				return m_ViewName;
			}
			set
			{
				m_ViewName = value;
			}
		}
		/// <summary>
		/// get/se the connection name
		/// </summary>
		public string Connection
		{
			get
			{
				return m_Connection;
			}
			set
			{
				m_Connection = value;
			}
		}

		public string DisplayName
		{
			get
			{
				if (m_IsPermanent)
				{
					return m_ViewName;
				}
				// Views that are not permanent are shown with a "# " prefix.
				return string.Format("# {0}", m_ViewName);
			}
		}

		/// <summary>
		/// get/set the table name
		/// </summary>
		public string Table
		{
			get
			{
				return m_Table;
			}
			set
			{
				m_Table = value;
			}
		}

		public string ExtraClause
		{
			get
			{
				return m_strExtraClause;
			}
			set
			{
				m_strExtraClause = value;
			}
		}

		/// <summary>
		/// get/set the join clause. e.g.
		/// JOIN Table1 with (nolock) on (Table1.field1=this_prefix.field2 AND Table1.field2=this_prefix.field2)
		/// </summary>
		public string JoinClause
		{
			get
			{
				return m_strJoinClause;
			}
			set
			{
				m_strJoinClause = value;
			}
		}

		public bool IsPermanent
		{
			get
			{
				return m_IsPermanent;
			}
			set
			{
				m_IsPermanent = value;
			}
		}

		/// <summary>
		/// Get/Set the filter SQL clause
		/// </summary>
		public string FilterClause
		{
			get
			{
				return m_strFilterClause;
			}
			set
			{
				m_strFilterClause = value;
			}
		}

		public bool IsTypedClass
		{
			get
			{
				// Type.GetType with no assembly name searches only this assembly and mscorlib. The
				// check is true when a class DbView.<Table> derives from DbViewBase.
				Type dbv = Type.GetType(string.Format("DbView.{0}", m_Table));
				if (dbv == null)
				{
					return false;
				}

				Type dbb = typeof(DbViewBase);
				if (!dbv.IsSubclassOf(dbb))
				{
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// create a Legacy format string
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Only slots 0 to 6 are filled. Slot 7 stays null, which string.Join writes as empty,
			// so the result ends in ':'. Example:
			// "VIEWDEF,v,T:COLS,a:FILTER:NUMSEARCH:SORTCOLS,-a:EXTRA,:JOIN,:".
			string[] elements = new string[8];

			elements[0] = string.Format("VIEWDEF,{0},{1}", m_ViewName, m_Table);

			elements[1] = "COLS";
			foreach (string viewCol in m_astrCols)
			{
				elements[1] += string.Format(",{0}", viewCol);
			}

			elements[2] = "FILTER";
			foreach (string viewCol in m_astrFilterCols)
			{
				elements[2] += string.Format(",{0}", viewCol);
			}

			elements[3] = "NUMSEARCH";
			foreach (string viewCol in m_astrNumberSearchCols)
			{
				elements[3] += string.Format(",{0}", viewCol);
			}

			elements[4] = "SORTCOLS";
			foreach (string viewCol in m_astrSortCols)
			{
				elements[4] += string.Format(",{0}", viewCol);
			}

			elements[5] = string.Format("EXTRA,{0}", m_strExtraClause);

			elements[6] = string.Format("JOIN,{0}", m_strJoinClause);

			return string.Join(":", elements);
		}
		#endregion

		/// <summary>
		/// create a new view
		/// </summary>
		/// <param name="name">the view name</param>
		/// <param name="Table">the table name</param>
		public ViewParams(string name, string Table)
		{
			m_Node = null;
			m_ViewName = name;
			m_Table = Table;
			m_Connection = "";
			m_astrCols = new ArrayList();
			m_astrFilterCols = new ArrayList();
			m_astrNumberSearchCols = new ArrayList();
			m_astrSortCols = new ArrayList();
			m_strExtraClause = "";
			m_strFilterClause = "";
			m_strJoinClause = "";

			this.IsPermanent = true;
		}

		/// <summary>
		/// create a view from an xml node
		/// </summary>
		/// <param name="node">the view node</param>
		public ViewParams(XmlNode node)
		{
			// Missing attributes become "" and missing child elements become empty lists or "", so
			// every field is non-null.
			m_Node = node;
			m_ViewName = ConfigDoc.Instance.AttributeValue(m_Node, ConfigDoc.CFGATT_NAME);
			m_Table = ConfigDoc.Instance.AttributeValue(m_Node, ConfigDoc.CFGATT_TABLE);
			m_Connection = ConfigDoc.Instance.AttributeValue(m_Node, ConfigDoc.CFGATT_CONN);

			m_astrCols = new ArrayList();
			m_astrFilterCols = new ArrayList();
			m_astrNumberSearchCols = new ArrayList();
			m_astrSortCols = new ArrayList();
			ListToArray(ConfigDoc.Instance.Elements(node, ConfigDoc.CFGVIEWDEF_VIEWCOL), m_astrCols);
			ListToArray(ConfigDoc.Instance.Elements(node, ConfigDoc.CFGVIEWDEF_FILTERCOL), m_astrFilterCols);
			ListToArray(ConfigDoc.Instance.Elements(node, ConfigDoc.CFGVIEWDEF_NUMFILTERCOL), m_astrNumberSearchCols);
			ListToArray(ConfigDoc.Instance.Elements(node, ConfigDoc.CFGVIEWDEF_SORTCOL), m_astrSortCols);
			m_strExtraClause = ConfigDoc.Instance.ElementText(node, ConfigDoc.CFGVIEWDEF_EXTRAINFO);
			m_strFilterClause = ConfigDoc.Instance.ElementText(node, ConfigDoc.CFGVIEWDEF_FILTER);
			m_strJoinClause = ConfigDoc.Instance.ElementText(node, ConfigDoc.CFGVIEWDEF_JOINCLAUSE);
			this.IsPermanent = true;
		}

		/// <summary>
		/// update this view's entry in the config file
		/// </summary>
		public void RefreshNode()
		{
			if (this.IsPermanent)
			{
				if (m_Node == null)
				{
					m_Node = ConfigDoc.Instance.CreateNewRecordInGroup(ConfigDoc.CFGELM_VIEWDEFS);
				}

				// RemoveAll clears attributes as well as children, and the node is then rebuilt
				// from the fields. Empty clauses are not written, and they read back as "".
				m_Node.RemoveAll();
				ConfigDoc.Instance.AddAttribute(m_Node, ConfigDoc.CFGATT_NAME, m_ViewName);
				ConfigDoc.Instance.AddAttribute(m_Node, ConfigDoc.CFGATT_TABLE, m_Table);
				ConfigDoc.Instance.AddAttribute(m_Node, ConfigDoc.CFGATT_CONN, m_Connection);

				foreach (string aCol in m_astrCols)
				{
					XmlNode col = ConfigDoc.Instance.CreateNewChild(m_Node, ConfigDoc.CFGVIEWDEF_VIEWCOL);
					col.InnerText = aCol;
				}

				foreach (string filterCol in m_astrFilterCols)
				{
					XmlNode col = ConfigDoc.Instance.CreateNewChild(m_Node, ConfigDoc.CFGVIEWDEF_FILTERCOL);
					col.InnerText = filterCol;
				}

				foreach (string numberSearchCol in m_astrNumberSearchCols)
				{
					XmlNode col = ConfigDoc.Instance.CreateNewChild(m_Node, ConfigDoc.CFGVIEWDEF_NUMFILTERCOL);
					col.InnerText = numberSearchCol;
				}

				foreach (string aSortCol in m_astrSortCols)
				{
					XmlNode col = ConfigDoc.Instance.CreateNewChild(m_Node, ConfigDoc.CFGVIEWDEF_SORTCOL);
					col.InnerText = aSortCol;
				}

				if (m_strExtraClause.Length > 0)
				{
					XmlNode col = ConfigDoc.Instance.CreateNewChild(m_Node, ConfigDoc.CFGVIEWDEF_EXTRAINFO);
					col.InnerText = m_strExtraClause;
				}

				if (m_strFilterClause.Length > 0)
				{
					XmlNode col = ConfigDoc.Instance.CreateNewChild(m_Node, ConfigDoc.CFGVIEWDEF_FILTER);
					col.InnerText = m_strFilterClause;
				}

				if (m_strJoinClause.Length > 0)
				{
					XmlNode col = ConfigDoc.Instance.CreateNewChild(m_Node, ConfigDoc.CFGVIEWDEF_JOINCLAUSE);
					col.InnerText = m_strJoinClause;
				}
			}
			else
			{
				if (m_Node != null)
				{
					// A non-permanent view drops its node from the document. The node must still
					// have a parent here.
					m_Node.ParentNode.RemoveChild(m_Node);
					m_Node = null;
				}
			}
		}

		/// <summary>
		/// move this node to the end of documents list.
		/// The documents list is then a 'Most Recently used' list
		/// </summary>
		public void MoveToEnd()
		{
			if (m_Node == null)
				return;
			XmlNode child = m_Node;
			XmlNode parent = child.ParentNode;
			if (child != parent.LastChild)
			{
				// InsertAfter on a node already in the list moves it, so the list order becomes
				// most-recently-used last.
				parent.InsertAfter(child, parent.LastChild);
			}
		}

		private void ListToArray(List<string> data, ArrayList al)
		{
			foreach (string aData in data)
			{
				al.Add(aData);
			}
		}

		/// <summary>
		/// Clear the ViewCols and SortCols parameters - i.e. the view is selecting all,
		/// and unsorted.
		/// </summary>
		public void ClearParams()
		{
			m_astrCols.Clear();
			m_astrFilterCols.Clear();
			m_astrNumberSearchCols.Clear();
			m_astrSortCols.Clear();
		}

		/// <summary>
		/// Add a column name to the list of selected columns
		/// </summary>
		/// <param name="strCol">the column to add</param>
		public void AddColumn(string strCol)
		{
			m_astrCols.Add(strCol);
		}

		/// <summary>
		/// Add a column to be used in a filter search.
		/// The actual
		/// filter SQL is like
		/// where UPPER(cast([this_columnname] as varchar(8000))) like ('%'+@Filter+'%')
		/// </summary>
		/// <param name="strColumnName"></param>
		public void AddTextFilterColumn(string strColumnName)
		{
			m_astrFilterCols.Add(strColumnName);
		}

		/// <summary>
		/// Add a column to be used in a number search.
		/// The actual
		/// filter SQL is like
		/// where [column] = @Filter or the comparison operator specified
		/// 
		/// The filter string parsed -  a leading comparison operator is allowed.
		/// The remainder must be an integer.
		/// The following are acceptable values to search for
		/// '>123'
		/// '<123'
		/// '=123'
		/// '123'
		/// '1123' 
		/// </summary>
		/// <param name="strColumnName"></param>
		public void AddNumberSearchColumn(string strColumnName)
		{
			m_astrNumberSearchCols.Add(strColumnName);
		}

		/// <summary>
		/// Add a sort column
		/// </summary>
		/// <param name="strColumnName">column name to sort by</param>
		/// <param name="bDesc">descending if true, ascending if false</param>
		public void AddSortColumn(string strColumnName, bool bDesc)
		{
			// Sort entries are stored as "+col" or "-col". MakeSortClause and ToString rely on
			// this one-character prefix.
			string strSortCol = bDesc ? "-" : "+";
			strSortCol += strColumnName;
			m_astrSortCols.Add(strSortCol);
		}

		/// <summary>
		/// column reference to use in the SELECT field list; returned unchanged
		/// </summary>
		/// <param name="col"></param>
		/// <returns>Value to use in SELECT fieldlist</returns>
		private string ModifyDateCol(string col)
		{
			return col;
		}

		/// <summary>
		/// Make a coma-seperated list of fields to select in the view, based on the user-selected
		/// fields.
		/// </summary>
		/// <returns></returns>
		public string MakeSelectedFieldList()
		{
			// No selected columns means every column is selected.
			if (m_astrCols.Count == 0)
				return "*";	// no cols selected, use *

			string strColList = "";
			int colListFormatPos = 0;
			foreach (string strCol in m_astrCols)
			{
				if (strColList.Length > 0)
				{
					strColList += ",";
					// A line break is added after a comma once the current line passes 70
					// characters. The position is then reset to the start of the new line.
					if ((strColList.Length - colListFormatPos) > 70)
					{
						strColList += "\r\n";
						colListFormatPos = strColList.Length;
					}
				}
				string description = ModifyDateCol(strCol);
				// Only the text after the first dot is passed through safeSqlField. The prefix is
				// kept verbatim, and anything after a second dot is dropped: "a.b.c" gives "a."
				// plus the wrapped "b".
				string[] colpart = description.Split(new char[] { '.' });
				if (colpart.Length > 1)
				{
					strColList += string.Format("{0}.{1}", colpart[0], Helper.safeSqlField(colpart[1]));
				}
				else if (description.IndexOf("convert(") != -1)
				{
					strColList += string.Format("{0}", description);
				}
				else
				{
					strColList += Helper.safeSqlField(description);
				}
			}
			return strColList;
		}

		private bool NumberTest(string strSeek, out string strModifiedTest)
		{
			strModifiedTest = strSeek;

			if (m_astrNumberSearchCols.Count == 0)
				return false;

			// This matches an optional comparison operator, then digits, then optional
			// dashes and digits. Only groups 1 and 2 are used, so ">123" stays ">123", "123"
			// becomes "=123", and "10-20" becomes "=10".
			string searchRegex =
				"^(<>|<=|>=|<|>|=)?(\\d+)([\\-]*)(\\d*)$";
			System.Text.RegularExpressions.Regex rex = new System.Text.RegularExpressions.Regex(searchRegex);
			System.Text.RegularExpressions.Match m = rex.Match(strSeek);
			if (m.Success)
			{
				string op = m.Groups[1].Value;
				if (op.Length == 0)
				{
					op = "=";
				}
				strModifiedTest = string.Format("{0}{1}", op, m.Groups[2].Value);
			}
			else
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Make the SQL that implements the configured filter in the view's form.<br></br>
		/// Note all this does is to add " where ([field] like '%text%') OR ([field] like '%text%')" for each
		/// of the configured filter fields.
		/// </summary>
		/// <returns>a string like "where col1 like '%filter%' OR col2 like '%filter%' OR colN like '%filter%'"</returns>
		public string MakeFilterClause(string strSeek)
		{
			string clause = "";

			if (strSeek.Length > 0)
			{
				string modifiedTest;
				// When the seek string parses as a number, only the number columns are searched.
				// In that case the text filter columns are ignored.
				bool searchNumbers = NumberTest(strSeek, out modifiedTest);
				if (searchNumbers == true)
				{
					foreach (string strFieldname in m_astrNumberSearchCols)
					{
						if (clause.Length == 0)
						{
							clause = " where (";
						}
						else
						{
							clause += " OR ";
						}
						clause += string.Format("{0}{1}",
							Helper.safeSqlField(strFieldname),
							modifiedTest);
					}
				}
				else
				{
					foreach (string strFieldname in m_astrFilterCols)
					{
						if (clause.Length == 0)
						{
							clause = " where (";
						}
						else
						{
							clause += " OR ";
						}
						clause += string.Format("UPPER(cast({0} as varchar(8000))) like '%{1}%'",
							Helper.safeSqlField(strFieldname),
							strSeek.ToUpper().Replace("'", "''"));
					}
				}
			}
			// The bracket is closed only if one was opened. If no columns of the chosen kind
			// exist, the clause stays empty.
			if (clause.Length > 0)
			{
				clause += ")";
			}

			// ExtraClause is ANDed after the search part. For example: " where (A=1 OR B=1) and
			// (x>0)", or " where (x>0)" alone.
			if (ExtraClause.Length > 0)
			{
				if (clause.Length == 0)
				{
					clause = " where ";
				}
				else
				{
					clause += " and ";
				}
				clause += string.Format("({0})", ExtraClause);
			}
			return clause;
		}

		/// <summary>
		/// make an 'order by' clause from the sortcols list
		/// </summary>
		/// <returns></returns>
		public string MakeSortClause()
		{
			string clause = "";
			foreach (string strCol in m_astrSortCols)
			{
				if (clause.Length == 0)
				{
					clause = " ORDER BY ";
				}
				else
				{
					clause += ", ";
				}
				// The first character is the direction marker added by AddSortColumn, so every
				// entry must be non-empty.
				bool desc = (strCol[0] == '-');
				clause += Helper.safeSqlField(strCol.Substring(1, (strCol.Length - 1)));
				if (desc)
				{
					clause += " DESC";
				}
			}
			return clause;
		}

		public string MakeTableSource()
		{
			if (JoinClause.Length > 0)
			{
				// The join text is appended directly after the table name, so it must begin with a
				// space and carry its own hints. Only a view without a join gets " with (nolock)".
				return Helper.safeSqlField(this.Table) + JoinClause;
			}
			else
			{
				return Helper.safeSqlField(this.Table) + " with (nolock)";
			}
		}

		/// <summary>
		/// Get the list of columns
		/// </summary>
		public string[] ColumnNames { get { return (string[])m_astrCols.ToArray(typeof(string)); } }

		/// <summary>
		/// Get the list of filter columns
		/// </summary>
		public string[] FilterColNames { get { return (string[])m_astrFilterCols.ToArray(typeof(string)); } }

		/// <summary>
		/// Get the list of number search columns
		/// </summary>
		public string[] NumberSearchColNames { get { return (string[])m_astrNumberSearchCols.ToArray(typeof(string)); } }

		/// <summary>
		/// Get the list of sort columns
		/// </summary>
		public string[] SortColNames { get { return (string[])m_astrSortCols.ToArray(typeof(string)); } }

		/// <summary>
		/// Info re extra where and join clause
		/// </summary>
		/// <returns></returns>
		public bool IsJoinedTableView()
		{
			// Any join clause of three or more characters counts as a join.
			if (m_strJoinClause.Length > 2)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// for a join table view e.g.
		/// m_strJoinClause="JOIN Table1 with (nolock) on (Table1.field1=this_prefix.field2 AND Table1.field2=this_prefix.field2)"
		/// We need to extract the join information for generating the stored procedures -  the where clause might have filter references
		/// to any column in the joined table.
		/// </summary>
		/// <param name="tables">the table names</param>
		/// <param name="aliases">column prefixes corresponding to the returned tables</param>
		public void GetJoinInfo(out ArrayList tables, out ArrayList aliases)
		{
			tables = new ArrayList();
			aliases = new ArrayList();
			tables.Add(this.Table);
			if (!IsJoinedTableView())
			{
				aliases.Add("");
				return;
			}
			string formattedClause = this.m_strJoinClause.Trim();
			string[] tokens = formattedClause.Split(new char[] { ' ' });
			/* tokens = [0]="JOIN"
						[1]=Table1
						[2]="with"
						[3]="(nolock)"
						...   just ignore stuff till we've found the "JOIN" token
						[n]="JOIN"
						[n+1]="Table2"
						[n+2]="with (nolock)"
						[n+3]="on (...)"
			 */
			aliases.Add(tokens[0]);
			// Only the first JOIN is read. The next two tokens after it become the joined table
			// and its alias, so the clause must contain "JOIN" followed by at least two
			// space-separated tokens, or indexing runs past the end.
			int pos = 0;
			foreach (string tok in tokens)
			{
				if (tok.ToUpper().CompareTo("JOIN") == 0)
				{
					break;
				}
				pos++;
			}
			pos++;  // move along to the table entry
			tables.Add(tokens[pos++]);
			aliases.Add(tokens[pos++]);  // note we're ignoring the 'with (nolock) bit and just assuming we don't want locks
		}
	}

	/// <summary>
	/// A collection of viewdefinitions
	/// </summary>
	class ViewCollection
	{
		public ViewCollection()
		{

		}
	}

	class ViewParamXmlPersistor
	{
		public ViewParamXmlPersistor()
		{
		}
	}
	/// <summary>
	/// persist view params
	/// </summary>
	class ViewParamPersistor
	{
		private ArrayList m_paramList;
		/// <summary>
		/// the number of views in this collection
		/// </summary>
		public int Count { get {return m_paramList.Count;} }

		/// <summary>
		/// get the nth viewParam in the list
		/// </summary>
		/// <param name="iNth"></param>
		/// <returns></returns>
		public ViewParams getNth(int iNth)
		{
			return (ViewParams)m_paramList[iNth];
		}

		/// <summary>
		/// add an existing ViewParam to the list
		/// </summary>
		/// <param name="vp"></param>
		public void Add(ViewParams vp)
		{
			m_paramList.Add(vp);
		}
		
		/// <summary>
		/// create a view def list
		/// </summary>
		public ViewParamPersistor()
		{
			m_paramList = new ArrayList();
		}

		/// <summary>
		/// Load view definitions from lines in the legacy format
		/// </summary>
		/// <param name="lines"></param>
		/// <returns>the number of views added</returns>
		public int Legacy_Load(ArrayList lines)
		{
			// Iterate through it, creating ViewParam entries.
			ViewParams vp = null;
			int nadded = 0;
			foreach (string line in lines)
			{
				// Lines of two characters or fewer are skipped. Every other record applies to the
				// most recent VIEWDEF, so a VIEWDEF must come first.
				if (line.Length > 2)
				{

					string[] parts = line.Split(new char[] { ',' });

					if (parts[0].CompareTo("VIEWDEF") == 0)
					{
						// Create a new ViewParam entry - [1] is the view name,
						// [2] is the view table
						vp = new ViewParams(parts[1], parts[2]);
						m_paramList.Add(vp);
						nadded++;
					}
					if (parts[0].CompareTo("COLS") == 0)
					{
						// Comma seperated list of columns to display.
						for (int i = 1; i < parts.Length; i++)
						{
							// Only COLS entries are trimmed and have blanks skipped. FILTER and
							// NUMSEARCH entries are added exactly as split.
							string sCol = parts[i].Trim();
							if (sCol.Length > 0)
							{
								vp.AddColumn(sCol);
							}
						}
					}
					if (parts[0].CompareTo("SORTCOLS") == 0)
					{
						// Comma seperated list of sortable columns.
						// Note that '-' in the column name refers to a descending sort
						for (int i = 1; i < parts.Length; i++)
						{
							// Any first character other than '-' means ascending. An empty entry,
							// as from a trailing comma, makes Substring throw.
							string s = parts[i].Substring(0, 1);
							string sortColumn = parts[i].Substring(1, parts[i].Length - 1);
							vp.AddSortColumn(sortColumn, s == "-");
						}
					}
					if (parts[0].CompareTo("FILTER") == 0)
					{
						// Comma seperated list of filterable columns.
						for (int i = 1; i < parts.Length; i++)
						{
							vp.AddTextFilterColumn(parts[i]);
						}
					}
					if (parts[0].CompareTo("NUMSEARCH") == 0)
					{
						for (int i = 1; i < parts.Length; i++)
						{
							vp.AddNumberSearchColumn(parts[i]);
						}
					}
					if (parts[0].CompareTo("EXTRA") == 0)
					{
						for (int i = 1; i < parts.Length; i++)
						{
							if (i > 1)
							{
								// The commas removed by the split are put back, so the clause text
								// survives intact.
								vp.ExtraClause += ','; 
							}
							vp.ExtraClause += parts[i];
						}
					}
					if (parts[0].CompareTo("JOIN") == 0)
					{
						for (int i = 1; i < parts.Length; i++)
						{
							if (i > 1)
							{
								vp.JoinClause += ','; 
							}
							vp.JoinClause += parts[i];
						}
					}
				}
			}
			return nadded;
		}
	}
}
