/*
 * A small dialog that stays up while a fetch runs; clicking Cancel or pressing Escape runs the
 * delegate passed to the constructor.
 */
using System;
using System.Windows.Forms;

namespace DbView
{
    /// <summary>
    /// Shown while a fetch runs; its Cancel button calls the delegate it was given.
    /// </summary>
    public class CancelOpForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Held from construction on and called once for each Cancel click.
        /// </summary>
        private CancelDelegate m_Cancel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnCancel;

        public CancelOpForm(CancelDelegate cancel)
        {
            InitializeComponent();
            m_Cancel = cancel;
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            // Only runs the delegate; nothing in this handler closes the form.
            m_Cancel();
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(180, 20);
            this.label1.Text = "Fetching data...";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(198, 12);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // CancelOpForm
            // 
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(285, 47);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "CancelOpForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Working";
            this.ResumeLayout(false);
        }
    }
}
