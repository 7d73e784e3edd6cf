/*
 * Records what a data grid shows (connection tag, display kind, view name and search settings)
 * plus a sequence number and grid row. It can copy itself and test equality with another state.
 */
namespace DbView
{
	/// <summary>
	/// Summary description for GridState.
	/// </summary>
	public class GridState 
	{
		public string m_connection_tag = "";
		public string m_view_name = "";
		public string m_search_text = "";
		public bool m_search_source = false;

		public int m_special_view = 0;
		public MainForm.DisplayType m_DisplayType = MainForm.DisplayType.CustomView;

		public int m_seq;
		public int m_grid_row;

		public GridState(string conn_tag, MainForm.DisplayType displayType)
		{
			m_DisplayType = displayType;
			m_connection_tag = conn_tag;
		}

		public GridState(GridState src)
		{
			CopyContent(src);
		}

		public void CopyContent(GridState src)
		{
			m_connection_tag = src.m_connection_tag;
			m_view_name = src.m_view_name;
			m_search_text = src.m_search_text;
			m_search_source = src.m_search_source;
			m_special_view = src.m_special_view;
			m_DisplayType = src.m_DisplayType;
			m_seq = src.m_seq;
			m_grid_row = src.m_grid_row;
		}

		/// <summary>
		/// Custom views are named by their view name, and special displays by their DisplayType
		/// name.
		/// </summary>
		public string decodeSpecial()
		{
			return (m_DisplayType == MainForm.DisplayType.CustomView)
				? m_view_name
				: m_DisplayType.ToString();
		}

		public override string ToString()
		{
			// For tag Dev, custom view Orders and search cust this gives "Dev.Orders [cust]".
			return string.Format("{0}.{1} [{2}]", m_connection_tag, decodeSpecial(), m_search_text);
		}

		/// <summary>
		/// Returns 0 only when tag, display type, view name, search text and source flag all match,
		/// ignoring m_seq, m_grid_row and m_special_view. Otherwise it returns 1, so it tests
		/// equality rather than ordering.
		/// </summary>
		public int CompareTo(GridState comp)
		{
			if (m_connection_tag == comp.m_connection_tag
				&& m_DisplayType == comp.m_DisplayType
				&& m_view_name == comp.m_view_name
				&& m_search_text == comp.m_search_text
				&& m_search_source == comp.m_search_source)
			{
				return 0;
			}
			else
			{
				return 1;
			}
		}
	}
}
