/*
 * Lets the user edit the model's connection list in a grid and pick one to open. The constructor
 * adds a row for each connection, tags it with that connInfo and selects the row named by connTag.
 * Connect checks every row, then writes rows back into their tagged objects or into new ones,
 * deletes objects whose rows are gone, replaces the model's list and saves the config. Finally it
 * records the name in the current row.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace DbView
{
    /// <summary>
    /// The connections dialog: a grid of the model's connections, one row each. Connect saves the
    /// list to the config file and names the chosen row; Cancel names none.
    /// </summary>
    public class ConnectionEditForm2 : System.Windows.Forms.Form
    {
        private Model m_Model;
        /// <summary>
        /// Stays "" unless Connect finishes with a filled-in row current.
        /// </summary>
        private string m_ConnectionName = "";

        private System.Windows.Forms.DataGridView grid;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.Button btnCancel;

        public ConnectionEditForm2(Model model, string connTag)
        {
            InitializeComponent();
            m_Model = model;

            foreach (connInfo ci in m_Model.ConnectionList)
            {
                int row = this.grid.Rows.Add(ci.Name, ci.Server, ci.Database, ci.UID, ci.PWD);
                // The tag ties the row to its own object, so Connect can update it in place and
                // spot objects whose row was deleted.
                this.grid.Rows[row].Tag = ci;
                // If several connections share the name, the last one gets the current cell.
                if (ci.Name == connTag)
                {
                    this.grid.CurrentCell = this.grid.Rows[row].Cells[0];
                }
            }
        }

        /// <summary>
        /// The name of the connection to open, or "" when the dialog was cancelled.
        /// </summary>
        public string ConnectionName
        {
            get { return m_ConnectionName; }
        }

        /// <summary>
        /// Copies a grid row into ci. Server and database pass through ServerDatabaseWrapper, so
        /// pasted names lose stray spaces, tabs and line breaks.
        /// </summary>
        private connInfo FromRow(DataGridViewRow row, connInfo ci)
        {
            ci.Name = Convert.ToString(row.Cells[0].Value);
            ci.Server = Convert.ToString(row.Cells[1].Value);
            ci.Database = Convert.ToString(row.Cells[2].Value);
            ci.UID = Convert.ToString(row.Cells[3].Value);
            ci.PWD = Convert.ToString(row.Cells[4].Value);

            IServerDatabase cleaned = new ServerDatabaseWrapper(ci);
            // Each self-assignment passes the value through the wrapper's setter; without these
            // two lines the values are stored exactly as typed.
            cleaned.Server = cleaned.Server;
            cleaned.Database = cleaned.Database;
            return ci;
        }

        /// <summary>
        /// Every row is checked before anything changes, so a rejected row leaves the list and
        /// the file as they were.
        /// </summary>
        private void btnConnect_Click(object sender, System.EventArgs e)
        {
            // Commits a cell that is still being edited, so its text is in Value before the rows
            // are read.
            this.grid.EndEdit();
            foreach (DataGridViewRow row in this.grid.Rows)
            {
                // The check fills a throwaway connInfo, so a row that fails leaves its tagged
                // object untouched.
                if (!row.IsNewRow && !FromRow(row, new connInfo()).IsValid)
                {
                    MessageBox.Show(this, string.Format("Row {0} needs a name, a server and a database.", row.Index + 1), "Connection details", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            ArrayList kept = new ArrayList();
            foreach (DataGridViewRow row in this.grid.Rows)
            {
                if (!row.IsNewRow)
                {
                    // Rows without a tag were added in the grid and get a new object.
                    connInfo ci = FromRow(row, row.Tag == null ? new connInfo() : (connInfo)row.Tag);
                    ci.RefreshNode();
                    kept.Add(ci);
                }
            }
            foreach (connInfo ci in m_Model.ConnectionList)
            {
                // A row deleted in the grid leaves its object out of kept, so that object is
                // deleted here.
                if (!kept.Contains(ci))
                {
                    ci.Delete();
                }
            }
            m_Model.ConnectionList.UpdateConnectionList((connInfo[])kept.ToArray(typeof(connInfo)));
            m_Model.SaveConfig();

            // When the empty new row is current, no name is recorded and the dialog returns "", as
            // it does on Cancel.
            if (this.grid.CurrentRow != null && !this.grid.CurrentRow.IsNewRow)
            {
                m_ConnectionName = Convert.ToString(this.grid.CurrentRow.Cells[0].Value);
            }
            Close();
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            m_ConnectionName = "";
            Close();
        }

        private void InitializeComponent()
        {
            this.grid = new System.Windows.Forms.DataGridView();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnConnect = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // grid
            // 
            this.grid.AllowUserToAddRows = true;
            this.grid.AllowUserToDeleteRows = true;
            this.grid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.grid.Columns.Add("Name", "Name");
            this.grid.Columns.Add("Server", "Server");
            this.grid.Columns.Add("Database", "Database");
            this.grid.Columns.Add("User", "User");
            this.grid.Columns.Add("Password", "Password");
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.Name = "grid";
            this.grid.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnConnect);
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(560, 34);
            this.panel1.TabIndex = 1;
            // 
            // btnConnect
            // 
            this.btnConnect.Location = new System.Drawing.Point(392, 5);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(75, 24);
            this.btnConnect.TabIndex = 0;
            this.btnConnect.Text = "C&onnect";
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(473, 5);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 24);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // ConnectionEditForm2
            // 
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(560, 240);
            this.Controls.Add(this.grid);
            this.Controls.Add(this.panel1);
            this.Name = "ConnectionEditForm2";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Connections";
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
