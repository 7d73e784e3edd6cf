using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace DbView
{
    /// <summary>
    /// The Tables view: every table of the database with its row count. The search text keeps the
    /// rows whose first column matches it, and the sort chosen on the grid carries across fetches.
    /// </summary>
    public class DbViewSample : DbViewBase
    {
        /// <summary>
        /// Needs VIEW DATABASE STATE, the right that EmailForm asks the DBA for.
        /// </summary>
        private const string TABLES_SQL = "SELECT t.name AS [Table], SUM(p.row_count) AS [Rows] FROM sys.tables t JOIN sys.dm_db_partition_stats p ON p.object_id = t.object_id WHERE p.index_id < 2 GROUP BY t.name";

        private DataGridView m_Grid;
        private string m_SortColumn = "";
        private bool m_SortDescending;

        public DbViewSample(Model model, DataGridView grid)
            : this(new ViewParams("Tables", "DbViewSample"), grid)
        {
        }

        protected DbViewSample(ViewParams vp, DataGridView grid)
            : base(vp)
        {
            m_Grid = grid;
        }

        /// <summary>
        /// Runs on the fetch thread. A server error becomes a DbViewApplicationException, the only
        /// kind DataFetchWorker reports.
        /// </summary>
        public override void GetMainDSet(string strConnectionString, string strseek, bool searchSource, out DataSet dset)
        {
            dset = new DataSet();
            try
            {
                using (SqlConnection connection = new SqlConnection(strConnectionString))
                {
                    connection.Open();
                    dset.Tables.Add(FetchTable(connection));
                }
            }
            catch (SqlException e)
            {
                // Mono repeats the server's text in e.Message; each error holds it once.
                throw new DbViewApplicationException(e.Errors.Count > 0 ? e.Errors[0].Message : e.Message, e);
            }

            DataTable table = dset.Tables[0];
            foreach (DataRow row in table.Select())
            {
                if (!Wildmatch.WildMatch.Match(row[0].ToString(), strseek))
                    row.Delete();
            }
            table.AcceptChanges();

            // A direction that AddColumn_Click left on a grid column is taken over and kept.
            foreach (DataGridViewColumn column in m_Grid.Columns)
            {
                string direction = column.Tag as string;
                if (direction == "A" || direction == "D")
                {
                    UpdateSort(column.Name, direction == "D");
                    column.Tag = null;
                }
            }
            if (table.Columns.Contains(m_SortColumn))
                table.DefaultView.Sort = string.Format("[{0}]{1}", m_SortColumn, m_SortDescending ? " DESC" : "");
        }

        protected virtual DataTable FetchTable(SqlConnection connection)
        {
            return Query(connection, TABLES_SQL);
        }

        protected static DataTable Query(SqlConnection connection, string sql)
        {
            DataTable table = new DataTable();
            using (SqlDataAdapter adapter = new SqlDataAdapter(sql, connection))
            {
                adapter.Fill(table);
            }
            return table;
        }

        /// <summary>
        /// Profile is the default item, so a double-click on a row profiles its table.
        /// handler_list[3] and [4] are MainForm's Profile and Profile all.
        /// </summary>
        protected override void AddExtraPopupItems(ContextMenu menu, EventHandler[] handler_list)
        {
            menu.MenuItems.Add("Profile", handler_list[3]).DefaultItem = true;
            menu.MenuItems.Add("Profile all", handler_list[4]);
        }

        /// <summary>
        /// Records the sort to apply to later fetches.
        /// </summary>
        public void UpdateSort(string column, bool descending)
        {
            m_SortColumn = column;
            m_SortDescending = descending;
        }

        /// <summary>
        /// The column header popup. Each item's tag is the direction followed by the column index,
        /// as AddColumn_Click reads it.
        /// </summary>
        public ContextMenu MakeColumnPopup(int column, EventHandler h1, EventHandler h2)
        {
            MenuItem ascending = new MenuItem("Sort ascending", h1);
            ascending.Tag = "A" + column;
            MenuItem descending = new MenuItem("Sort descending", h2);
            descending.Tag = "D" + column;
            return new ContextMenu(new MenuItem[] { ascending, descending });
        }
    }
}
