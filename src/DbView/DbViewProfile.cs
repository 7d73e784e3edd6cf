using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace DbView
{
    /// <summary>
    /// The Profile view: one row per column of each of its tables, with the column's type, how
    /// many distinct values and NULLs it holds, and its lowest and highest value. Column 0 is the
    /// table, so a Profile from a profile row profiles that table again.
    /// </summary>
    public class DbViewProfile : DbViewSample
    {
        private string[] m_Tables;

        public DbViewProfile(Model model, DataGridView grid, string[] tables)
            : base(new ViewParams("Profile", "DbViewProfile"), grid)
        {
            m_Tables = tables;
        }

        protected override DataTable FetchTable(SqlConnection connection)
        {
            DataTable profile = new DataTable("Profile");
            profile.Columns.Add("Table");
            profile.Columns.Add("Column");
            profile.Columns.Add("Type");
            profile.Columns.Add("Distinct", typeof(long));
            profile.Columns.Add("Nulls", typeof(long));
            profile.Columns.Add("Min");
            profile.Columns.Add("Max");

            foreach (string table in m_Tables)
            {
                string source = Helper.safeSqlField(table);
                ArrayList columns = new ArrayList();
                ArrayList types = new ArrayList();
                using (SqlCommand command = new SqlCommand("SELECT * FROM " + source + " WHERE 1=0", connection))
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; ++i)
                    {
                        columns.Add(reader.GetName(i));
                        types.Add(reader.GetDataTypeName(i));
                    }
                }

                for (int i = 0; i < columns.Count; ++i)
                {
                    string field = Helper.safeSqlField((string)columns[i]);
                    DataRow figures = Query(connection, string.Format(
                        "SELECT COUNT(DISTINCT {0}), COUNT(*) - COUNT({0}), MIN({0}), MAX({0}) FROM {1}", field, source)).Rows[0];
                    profile.Rows.Add(table, columns[i], types[i], figures[0], figures[1], figures[2], figures[3]);
                }
            }
            return profile;
        }
    }
}
