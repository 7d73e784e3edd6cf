/*
 * Builds an email asking a database administrator to run a script that grants the current account
 * VIEW DATABASE STATE on the connected database. The text comes from the connection info passed to
 * the constructor plus three text boxes. It is rebuilt on load and on every edit, and can be
 * copied to the clipboard.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DbView
{
	public class EmailForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// The "$U" here is replaced by the typed URL first, and the finished line is then swapped
		/// in for "$U" in the template. An empty URL box therefore drops the whole sentence.
		/// </summary>
		const string URL_LINE = "\r\nThe application is described in $U if you want to know more about it.";
		/// <summary>
		/// String.Replace substitutes every occurrence, so "$D" fills both the request sentence and
		/// the "use" line of the script.
		/// </summary>
		const string MESSAGE_TEMPLATE = 
			"Hi $N,\r\n" +
			"please would you execute the following script on database $S.$D. \r\n" +
			"All it will do is grant me certain read-only priviliges so that I can use a neat application posted on CodeProject that allows me to check the state of the database tables.$U\r\n" +
			"Thanks very much,\r\n" +
			"$Y\r\n" +
			"\r\n" +
			"--\r\n" +
			"-- grant access to table statistics\r\n" +
			"--\r\n" +
			"use $D\r\n" +
			"go\r\n" +
			"\r\n" +
			"grant VIEW DATABASE STATE to [$A]\r\n" +
			"go\r\n" ;

		connInfo m_ConnInfo;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.TextBox txtMessage;
		private System.Windows.Forms.Button btnCopy;
		private System.Windows.Forms.TextBox txtDBA;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtURL;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox txtYou;

		public EmailForm( connInfo ci )
		{
			InitializeComponent();
			m_ConnInfo = ci;
		}

		private void EmailForm_Load(object sender, System.EventArgs e)
		{
			DisplayMessage();
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Shared TextChanged handler for the DBA, sender and URL boxes. Any hand edits made in
		/// txtMessage are overwritten on the next keystroke in those boxes.
		/// </summary>
		private void text_Changed(object sender, System.EventArgs e)
		{
			DisplayMessage();
		}

		private void btnCopy_Click(object sender, System.EventArgs e)
		{
			string buff = txtMessage.Text;
			Clipboard.SetText( buff );
			// Yes closes the dialog; No leaves it open, and the clipboard keeps the copied text
			// either way.
			if( MessageBox.Show( "Close this dialog", "Message has been copied to the clipboard", 
				MessageBoxButtons.YesNo, MessageBoxIcon.Question )==DialogResult.Yes )
				Close();
		}

		void DisplayMessage()
		{
			txtMessage.Text = GenerateMessage();
		}

		string GenerateMessage()
		{
			string strDBA = txtDBA.Text;
			string strServer = m_ConnInfo.Server;
			string strDatabase = m_ConnInfo.Database;
			string strYou = txtYou.Text;
			string strAccount = GetAccount();

			string strURL = txtURL.Text.Length > 0 ?
				URL_LINE.Replace( "$U", txtURL.Text ) :
				"";

			return MESSAGE_TEMPLATE.
				Replace( "$N", strDBA ).
				Replace( "$S", strServer ).
				Replace( "$D", strDatabase ).
				Replace( "$U", strURL ).
				Replace( "$Y", strYou ).
				Replace( "$A", strAccount );
		}

		private string GetAccount()
		{
			if( m_ConnInfo.UID.Length > 0 )
				return m_ConnInfo.UID;

			return GetNTUser();
		}

		private string GetNTUser()
		{
			return System.Security.Principal.WindowsIdentity.GetCurrent().Name.ToString();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnClose = new System.Windows.Forms.Button();
			this.txtMessage = new System.Windows.Forms.TextBox();
			this.btnCopy = new System.Windows.Forms.Button();
			this.txtDBA = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.txtURL = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.txtYou = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// btnClose
			// 
			this.btnClose.Location = new System.Drawing.Point(505, 12);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(75, 23);
			this.btnClose.TabIndex = 7;
			this.btnClose.Text = "Close";
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// txtMessage
			// 
			this.txtMessage.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtMessage.Location = new System.Drawing.Point(12, 125);
			this.txtMessage.Multiline = true;
			this.txtMessage.Name = "txtMessage";
			this.txtMessage.Size = new System.Drawing.Size(568, 280);
			this.txtMessage.TabIndex = 6;
			// 
			// btnCopy
			// 
			this.btnCopy.Location = new System.Drawing.Point(505, 96);
			this.btnCopy.Name = "btnCopy";
			this.btnCopy.Size = new System.Drawing.Size(75, 23);
			this.btnCopy.TabIndex = 8;
			this.btnCopy.Text = "Copy to Clip";
			this.btnCopy.UseVisualStyleBackColor = true;
			this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
			// 
			// txtDBA
			// 
			this.txtDBA.Location = new System.Drawing.Point(113, 12);
			this.txtDBA.Name = "txtDBA";
			this.txtDBA.Size = new System.Drawing.Size(386, 20);
			this.txtDBA.TabIndex = 1;
			this.txtDBA.TextChanged += new System.EventHandler(this.text_Changed);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(9, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(71, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "To your DBA:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(9, 77);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(490, 13);
			this.label2.TabIndex = 4;
			this.label2.Text = "If you are feeling kind then paste the URL of the Code Project Article below";
			// 
			// txtURL
			// 
			this.txtURL.Location = new System.Drawing.Point(12, 99);
			this.txtURL.Name = "txtURL";
			this.txtURL.Size = new System.Drawing.Size(487, 20);
			this.txtURL.TabIndex = 5;
			this.txtURL.TextChanged += new System.EventHandler(this.text_Changed);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(9, 45);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(53, 13);
			this.label3.TabIndex = 2;
			this.label3.Text = "From you:";
			// 
			// txtYou
			// 
			this.txtYou.Location = new System.Drawing.Point(113, 42);
			this.txtYou.Name = "txtYou";
			this.txtYou.Size = new System.Drawing.Size(386, 20);
			this.txtYou.TabIndex = 3;
			this.txtYou.TextChanged += new System.EventHandler(this.text_Changed);
			// 
			// EmailForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(592, 419);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.txtYou);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtURL);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtDBA);
			this.Controls.Add(this.btnCopy);
			this.Controls.Add(this.txtMessage);
			this.Controls.Add(this.btnClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "EmailForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Generate E-Mail to DBA";
			this.Load += new System.EventHandler(this.EmailForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
