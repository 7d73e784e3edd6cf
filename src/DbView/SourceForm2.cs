/*
 * Shows an item's source text in a rich text box and lets the user find text in it without regard
 * to case. A find rebuilds the box as RTF with every match in bold red. Next and Prev then move
 * the selection between matches by searching the plain Text property. A search text passed to the
 * constructor runs a find at once. Only the constructor and the Find button set m_SearchText, so
 * Next and Prev keep using the last find even after the search box is edited.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace DbView
{
	/// <summary>
	/// Summary description for SourceForm.
	/// </summary>
	public class SourceForm2 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.Button btnCopy;
		private System.Windows.Forms.TextBox textSearch;
		private System.Windows.Forms.Button btnFind;
		private System.Windows.Forms.RichTextBox theSource;
		private System.Windows.Forms.Button btnNext;
		private System.Data.DataSet sourceLines;
		private System.Windows.Forms.Button btnPrev;
		private System.Windows.Forms.Button btnZoom;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private string m_SearchText;
		private System.Drawing.Rectangle m_HoldBounds;

		public SourceForm2(string ItemName, string theProcSource, string searchText)
		{
			InitializeComponent();

			theSource.Text += theProcSource;
			theSource.SelectionLength = 0;

			Text = string.Format("Source: [{0}]",ItemName);

			m_SearchText = searchText;
			if (m_SearchText.Length > 0)
			{
				textSearch.Text = m_SearchText;
				onFind();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SourceForm2));
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnZoom = new System.Windows.Forms.Button();
			this.btnCopy = new System.Windows.Forms.Button();
			this.textSearch = new System.Windows.Forms.TextBox();
			this.btnFind = new System.Windows.Forms.Button();
			this.btnNext = new System.Windows.Forms.Button();
			this.btnPrev = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.theSource = new System.Windows.Forms.RichTextBox();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.btnZoom,
																				 this.btnCopy,
																				 this.textSearch,
																				 this.btnFind,
																				 this.btnNext,
																				 this.btnPrev,
																				 this.btnClose});
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(677, 34);
			this.panel1.TabIndex = 1;
			// 
			// btnZoom
			// 
			this.btnZoom.Location = new System.Drawing.Point(531, 5);
			this.btnZoom.Name = "btnZoom";
			this.btnZoom.Size = new System.Drawing.Size(70, 24);
			this.btnZoom.TabIndex = 6;
			this.btnZoom.Text = "&Enlarge";
			this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);
			// 
			// btnCopy
			// 
			this.btnCopy.Location = new System.Drawing.Point(3, 4);
			this.btnCopy.Name = "btnCopy";
			this.btnCopy.Size = new System.Drawing.Size(70, 24);
			this.btnCopy.TabIndex = 0;
			this.btnCopy.Text = "Copy &all";
			this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
			// 
			// textSearch
			// 
			this.textSearch.Location = new System.Drawing.Point(76, 8);
			this.textSearch.Name = "textSearch";
			this.textSearch.Size = new System.Drawing.Size(224, 20);
			this.textSearch.TabIndex = 1;
			this.textSearch.Text = "";
			// 
			// btnFind
			// 
			this.btnFind.Location = new System.Drawing.Point(306, 5);
			this.btnFind.Name = "btnFind";
			this.btnFind.Size = new System.Drawing.Size(70, 24);
			this.btnFind.TabIndex = 2;
			this.btnFind.Text = "&Find";
			this.btnFind.Click += new System.EventHandler(this.btnFind_Click);
			// 
			// btnNext
			// 
			this.btnNext.Location = new System.Drawing.Point(381, 5);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new System.Drawing.Size(70, 24);
			this.btnNext.TabIndex = 3;
			this.btnNext.Text = "&Next";
			this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
			// 
			// btnPrev
			// 
			this.btnPrev.Location = new System.Drawing.Point(456, 5);
			this.btnPrev.Name = "btnPrev";
			this.btnPrev.Size = new System.Drawing.Size(70, 24);
			this.btnPrev.TabIndex = 4;
			this.btnPrev.Text = "&Prev";
			this.btnPrev.Click += new System.EventHandler(this.btnPrev_Click);
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(606, 5);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(70, 24);
			this.btnClose.TabIndex = 5;
			this.btnClose.Text = "C&lose";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// theSource
			// 
			this.theSource.Dock = System.Windows.Forms.DockStyle.Fill;
			this.theSource.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.theSource.Location = new System.Drawing.Point(0, 34);
			this.theSource.Name = "theSource";
			this.theSource.Size = new System.Drawing.Size(677, 323);
			this.theSource.TabIndex = 0;
			this.theSource.Text = "";
			// 
			// SourceForm2
			// 
			this.AcceptButton = this.btnFind;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(677, 357);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.theSource,
																		  this.panel1});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "SourceForm2";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Source Form";
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void theSource_TextChanged(object sender, System.EventArgs e)
		{
		}

		private int FindNext(string source, int FromPos)
		{
			string temp = source.ToUpper();
			string searchVariable = m_SearchText.ToUpper();
			// IndexOf throws when its start passes the string's length, so a start beyond the end
			// goes straight to the wrap-around. For "ab ab" and AB, a start of 2 finds 3 and a
			// start of 4 wraps back to 0.
			int retVal = (FromPos <= temp.Length) ? temp.IndexOf(searchVariable, FromPos) : -1;
			
			if (retVal == -1)
			{
				retVal = temp.IndexOf(searchVariable);
			}
			return retVal;
		}

		private int FindPrev(string source, int CurrentSelPos)
		{
			if (CurrentSelPos < 0)
			{
				return -1;
			}
			string temp = source.ToUpper();
			string searchVariable = m_SearchText.ToUpper();
			int loopPos = -1;

			// Walks the matches from the start and keeps the last one that begins before
			// CurrentSelPos. There is no wrap: with the caret at or before the first match it
			// returns -1, and for "ab ab" with the caret at 3 it returns 0.
			while(true)
			{
				int foundPos = temp.IndexOf(searchVariable, loopPos+1);
				if (foundPos == -1 || foundPos >= CurrentSelPos)
				{
					break;
				}
				loopPos = foundPos;
			}

			return loopPos;
		}

		private string ModifySource(string source)
		{
			// use escape characters to highlite each occurance of the found text
			// must use escape characters sensitivly

			string temp = source.ToUpper();
			string searchVariable = m_SearchText.ToUpper();
			ArrayList foundTextPos = new ArrayList();	// store each found text position to add the highlite code after determined

			// Find all occurances of the search text
			int searchStartPos = 0;
			while(true)
			{
				int foundPos = temp.IndexOf(searchVariable, searchStartPos);
				if (foundPos < 0)
				{
					break;
				}
				foundTextPos.Add(foundPos);
				// Matches do not overlap: in "aaa" a search for "aa" finds only position 0. The
				// search text must be non-empty, since an empty one would match at the same
				// position forever.
				searchStartPos = foundPos + searchVariable.Length;
			}

			// Now build the escaped text, with the highlite codes around each match
			System.Text.StringBuilder rtf = new System.Text.StringBuilder();
			int copiedTo = 0;
			foreach (int matchPos in foundTextPos)
			{
				rtf.Append(RtfEscape(source.Substring(copiedTo, matchPos - copiedTo)));
				// With the colour table from onFind, cf2 is red and cf1 black; \b and \b0 turn
				// bold on and off.
				rtf.Append(@"\b\cf2 ").Append(RtfEscape(source.Substring(matchPos, searchVariable.Length))).Append(@"\cf1\b0 ");
				copiedTo = matchPos + searchVariable.Length;
			}
			rtf.Append(RtfEscape(source.Substring(copiedTo)));

			// RTF ignores bare newlines, so each one gets a \line control word to keep the line
			// breaks.
			return rtf.ToString().Replace("\n", @"\line"+"\n");
		}

		/// <summary>
		/// Plain text as RTF body text: backslashes and braces are escaped, and characters beyond
		/// ASCII become \uN? codes.
		/// </summary>
		private static string RtfEscape(string text)
		{
			System.Text.StringBuilder rtf = new System.Text.StringBuilder();
			foreach (char c in text)
			{
				if (c == '\\' || c == '{' || c == '}')
					rtf.Append('\\').Append(c);
				else if (c > 127)
					rtf.AppendFormat(@"\u{0}?", (short)c);
				else
					rtf.Append(c);
			}
			return rtf.ToString();
		}

		private void onFind()
		{
			string source = theSource.Text;
			// Reassigning the plain text drops any earlier highlighting.
			if (m_SearchText.Length == 0)
			{
				theSource.Text = source;
				return;
			}

			// \fs16 sets 8 points, as RTF font sizes are in half-points.
			string rtfHeader = 
					@"{\rtf1\ansi\deff0"+"\n"+
		  			@"{\colortbl;\red0\green0\blue0;\red255\green0\blue0;}"+"\n"+
					@"{\fonttbl {\f0 Courier new;}}\fs16"+"\n";
			string rtfEnd = @"}";
			theSource.Rtf = rtfHeader+ModifySource(source)+rtfEnd;

			onNext();
		}

		private void onNext()
		{
			int CurrentSelPos = theSource.SelectionStart;
			// always search from start of find text  
			string targetString = theSource.Text;
			// Searching from the end of the current selection means a repeated Next moves on
			// instead of finding the same match again, while a fresh find (caret at 0, nothing
			// selected) still finds a match at position 0.
			CurrentSelPos = FindNext(targetString, CurrentSelPos + theSource.SelectionLength);
			if (CurrentSelPos >= 0)
			{
				theSource.SelectionStart = CurrentSelPos;
				theSource.SelectionLength = m_SearchText.Length;
				theSource.Focus();
				theSource.ScrollToCaret();
			}
		}

		private void onPrev()
		{
			int CurrentSelPos = theSource.SelectionStart;
			// always search from start of find text  
			string targetString = theSource.Text;
			CurrentSelPos = FindPrev(targetString, CurrentSelPos);
			if (CurrentSelPos >= 0)
			{
				theSource.SelectionStart = CurrentSelPos;
				theSource.SelectionLength = m_SearchText.Length;
				theSource.Focus();
				theSource.ScrollToCaret();
			}
		}

		private void btnCopy_Click(object sender, System.EventArgs e)
		{
			theSource.SelectAll();
			theSource.Copy();
			Close();
		}

		private void btnFind_Click(object sender, System.EventArgs e)
		{
			m_SearchText = textSearch.Text;
			onFind();
		}

		private void btnNext_Click(object sender, System.EventArgs e)
		{
			onNext();
		}

		private void btnPrev_Click(object sender, System.EventArgs e)
		{
			onPrev();
		}

		private void btnZoom_Click(object sender, System.EventArgs e)
		{
			string zoomText = "&Enlarge";
			string resetText = "Restor&e";

			Button senderButton = (Button)sender;

			string currentText = senderButton.Text;

			if (currentText == resetText)
			{
				this.SetBounds(m_HoldBounds.Left, m_HoldBounds.Top, m_HoldBounds.Width, m_HoldBounds.Height);
				senderButton.Text = zoomText;
			}
			else
			{
				int inset = 20;
				m_HoldBounds = this.Bounds;
				// Takes the primary screen's full bounds less a 20-pixel inset, so a 1920 by 1080
				// screen gives 1900 by 1060 at (1,1). The earlier bounds are kept in m_HoldBounds
				// for Restore, and the button caption decides which way the toggle goes.
				Rectangle workingArea = Screen.PrimaryScreen.Bounds;
				this.SetBounds(1,1,workingArea.Width-inset,workingArea.Height-inset);
				senderButton.Text = resetText;
			}
		}
	}
}
