using System;
using System.Collections;
using System.Windows.Forms;

namespace DbView
{
	/// <summary>
	/// Provides access to screen in a more controled manor
	///     only called by MainForm
	/// </summary>
	public class ModelFormControl
	{
		public enum VCInit {current, start, end}

		/// <summary>
		/// Constructor
		/// </summary>
		public ModelFormControl()
		{
		}

		/// <summary>
		/// The display text is the connection name, and other lookups match combo entries against
		/// this text.
		/// </summary>
		static string FormatConnectionForDisplay(connInfo info)
		{
			return string.Format("{0}",info.Name);
		}

		public static void SetComboSelection(ComboBox combo, string target)
		{
			for(int j = 0; j < combo.Items.Count; j++)
			{
				// Ordinal exact match, and only the first match is selected. When nothing matches,
				// the selection stays unchanged.
				if (combo.Items[j].ToString().CompareTo(target) == 0)
				{
					combo.SelectedIndex = j;
					break;
				}
			}
		}

		/// <summary>
		/// Rebuilds the combo from the model's connections and tries to keep the previous index.
		/// </summary>
		public static void InitialiseConnectionCombo(Model m, ComboBox combo)
		{
			int curSel = combo.SelectedIndex;

			combo.Items.Clear();

			string name;
			foreach(connInfo cinf in m.ConnectionList)
			{
				name = FormatConnectionForDisplay(cinf);
				combo.Items.Add(name);
			}

			if (combo.Items.Count > 0)
			{
				// When the earlier index is out of range for the new list, the first item is
				// selected. Index 0 is selected here anyway.
				if (curSel <= 0 || curSel >= combo.Items.Count)
				{
					combo.SelectedIndex = 0;
					return;
				}
			}

			// Reached with an empty list too, which is then left with nothing selected.
			combo.SelectedIndex = curSel < combo.Items.Count ? curSel : -1;
		}

		/// <summary>
		/// Lists only the views whose connection equals conn_tag, then selects according to
		/// setSelection. With current, the selection is -1 when the earlier title is no longer
		/// listed.
		/// </summary>
		public static void InitialiseViewSelectionComboEx(Model m, ComboBox combo, string conn_tag, ModelFormControl.VCInit setSelection)
		{
			// remember the selected item.  Try and re-select this item after reload
			int saveCurSel = combo.SelectedIndex;
			string target = (saveCurSel >= 0 ? combo.Items[saveCurSel].ToString() : "");

			combo.Items.Clear();
			ArrayList dbViewList = m.DbViewCollection;

			int reselectIndex = -1;
			int j = 0;
			foreach (object o in dbViewList)
			{
				DbViewBase dbv = (DbViewBase)o;
				if (dbv.ViewParams.Connection.CompareTo(conn_tag) == 0)
				{
					combo.Items.Add(dbv.Title);
					if (target.CompareTo(dbv.Title) == 0)
					{
						// j counts only the added items, so it is the index within the combo and
						// not within the collection.
						reselectIndex = j;
					}
					j++;
				}
			}

			switch(setSelection)
			{
				case ModelFormControl.VCInit.current:
					combo.SelectedIndex = reselectIndex;
					break;
				case ModelFormControl.VCInit.start:
					combo.SelectedIndex = (combo.Items.Count == 0 ? -1 : 0);
					break;
				case ModelFormControl.VCInit.end:
					// This gives -1 on an empty list, which clears the selection.
					combo.SelectedIndex = (combo.Items.Count - 1);
					break;
			}
		}

		/// <summary>
		/// Selection previously determined. only refres listing based on the current connection tag
		/// </summary>
		/// <param name="m"></param>
		/// <param name="combo"></param>
		/// <param name="conn_tag"></param>
		public static void InitialiseViewSelectionCombo(Model m, ComboBox combo, string conn_tag, bool set_selection_to_end)
		{
			if (set_selection_to_end)
			{
				InitialiseViewSelectionComboEx(m, combo, conn_tag, ModelFormControl.VCInit.end);
			}
			else
			{
				InitialiseViewSelectionComboEx(m, combo, conn_tag, ModelFormControl.VCInit.current);
			}

		}

		/// <summary>
		/// Called before hitting the database.  This places the entered search text and other 
		///   parameters into the model
		/// </summary>
		/// <param name="m">Model to place data into</param>
		/// <param name="control">source of data</param>
		public static void SearchTextFromControl(Model m, TextBox control)
		{
			m.NamePart = control.Text;
		}

		/// <summary>
		/// Called before hitting the database.  This places the entered search text and other 
		///   parameters into the model
		/// </summary>
		/// <param name="m">Model to place data into</param>
		/// <param name="control">source of data</param>
		public static void SearchTextFromControl(Model m, ComboBox control)
		{
			m.NamePart = control.Text;
		}

		/// <summary>
		/// Moves the current text to the top of the list, with no duplicates. Setting Text again
		/// restores the edit text after the item list changes.
		/// </summary>
		public static void UpdateMruCombo(ComboBox combo)
		{
			string sCurrText = combo.Text;

			if (sCurrText.Length > 0)
			{
				combo.Items.Remove(sCurrText);
				combo.Items.Insert(0, sCurrText);
				combo.Text = sCurrText;
			}
		}

		/// <summary>
		/// Looks up the selected title in the whole view collection, not only the current
		/// connection, and returns the first view with that title, or null.
		/// </summary>
		public static DbViewBase ViewObjectFromCombo(Model m, ComboBox combo)
		{
			int curSel = combo.SelectedIndex;
			if (curSel == -1)
			{
				return null;
			}

			string targetName = combo.Items[curSel].ToString();

			ArrayList dbViewList = m.DbViewCollection;
			foreach (object o in dbViewList)
			{
				DbViewBase dbv = (DbViewBase)o;
				if (null != dbv)
				{
					if (dbv.Title.CompareTo(targetName) == 0)
					{
						return dbv;
					}
				}
			}
			return null;
		}
	}
}
