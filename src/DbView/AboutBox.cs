/*
 * A fixed-size dialog that shows the product name and version, centred on its parent; its single
 * OK button answers both Enter and Escape.
 */
using System;
using System.Windows.Forms;

namespace DbView
{
    /// <summary>
    /// Help > About: the program's name and version.
    /// </summary>
    public class AboutBox : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label labelProduct;
        private System.Windows.Forms.Button btnOK;

        public AboutBox()
        {
            InitializeComponent();
            // Filled in at run time from the application's own metadata rather than set in the
            // layout code.
            this.labelProduct.Text = string.Format("{0}  version {1}", Application.ProductName, Application.ProductVersion);
        }

        private void InitializeComponent()
        {
            this.labelProduct = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelProduct
            // 
            this.labelProduct.Location = new System.Drawing.Point(12, 15);
            this.labelProduct.Name = "labelProduct";
            this.labelProduct.Size = new System.Drawing.Size(260, 20);
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(197, 45);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.Text = "OK";
            // 
            // AboutBox
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(284, 80);
            this.Controls.Add(this.labelProduct);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "AboutBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About Table Explorer";
            this.ResumeLayout(false);
        }
    }
}
