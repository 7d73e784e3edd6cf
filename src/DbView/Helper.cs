using System;
using System.Data;
using System.Windows.Forms;

namespace DbView
{
    /// <summary>
    /// Small functions shared by the form and the views.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Gives the data row behind the grid's current row (null when there is none) and returns
        /// how many rows are selected.
        /// </summary>
        public static int getSelectedRow(DataGridView grid, out DataRow selectedRow)
        {
            selectedRow = null;
            if (grid.CurrentRow != null && grid.CurrentRow.DataBoundItem is DataRowView)
            {
                selectedRow = ((DataRowView)grid.CurrentRow.DataBoundItem).Row;
            }
            return grid.SelectedRows.Count;
        }

        /// <summary>
        /// Quotes one identifier for T-SQL: "a]b" becomes "[a]]b]".
        /// </summary>
        public static string safeSqlField(string field)
        {
            return "[" + field.Replace("]", "]]") + "]";
        }
    }
}
