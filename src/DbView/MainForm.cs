/*
 * Main window of a database browser that shows fetched rows in a grid. A request is built in
 * m_NewState from the search box, view choice and connection, and handed to a background
 * DataFetchWorker. When that worker reports back through DataFetchProgress, OnFinishFetchData
 * swaps in the new DataSet and UpdateGridView binds it, records a history entry in m_Navigation
 * and copies the request into m_CurrentState. On cancel or error, m_NewState is copied back from
 * m_CurrentState so the next request starts from what is on screen. Back, forward and history
 * items replay saved GridStates through ResetState. Edits in an editable grid set a dirty flag, so
 * changes are committed or confirmed before moving elsewhere.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;

namespace DbView
{
    public class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Cache of view objects by display type. Tables is created on first use in
        /// do_table_search_async, and Profile is replaced on every profile action. CustomView is
        /// never looked up here; it comes from m_vbCustom.
        /// </summary>
        private System.Collections.Generic.Dictionary<MainForm.DisplayType, DbViewBase> m_Views;
        private MruMenu mruMenu;
        Model m_Model;
        GridStateList m_Navigation;
        Hashtable m_HTText;
        /// <summary>
        /// Set by the RowChanged handler when the user edits the bound table, and cleared once
        /// changes are committed or the save prompt is answered.
        /// </summary>
        bool m_ViewDirty;
        /// <summary>
        /// Describes what the grid currently shows. It is the target that m_NewState is copied back
        /// to when a request fails or is cancelled.
        /// </summary>
        GridState m_CurrentState;
        /// <summary>
        /// The pending request. It is edited in place by handlers and passed to the fetch, and it
        /// becomes current only after the data arrives.
        /// </summary>
        GridState m_NewState;
        /// <summary>
        /// Search text of the last shown state, which changeView compares against to decide whether
        /// to carry the box text into a new view.
        /// </summary>
        string m_strLastSearchTextUsed = "";
        DisplayType m_DisplayType = DisplayType.Tables;

        string m_Table;
        string m_MatchString;
		ArrayList m_TableFieldList;
        bool m_FieldPanelActive;
        string m_StartupConnectionTag;
        threadstate m_Threadstate;
        DbViewBase m_vbCustom;
        /// <summary>
        /// Non-null while a fetch is outstanding. Progress reports from any other worker are
        /// ignored, and the timer flashes the search box while it is set.
        /// </summary>
        DataFetchWorker m_CurrentDataThread;
        // The saved row of a state taken from history, selected once that state's data is shown.
        int m_RestoreRow = -1;
        CancelOpForm m_CancelWorkForm;
        /// <summary>
        /// Guards the working dialog so it is shown and closed at most once per cycle.
        /// </summary>
        bool m_WorkingDialogDisplayed;

        private System.Windows.Forms.MenuItem File;
        private System.Windows.Forms.MenuItem File_Exit;
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.Button btnGo;
        private System.Data.DataSet theDset;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ContextMenu thePopup;
        private System.Windows.Forms.StatusBar statusBar1;
        private System.Windows.Forms.DataGridView results;
        private System.Windows.Forms.StatusBarPanel fieldDesc;
        private System.Windows.Forms.StatusBarPanel fieldType;
        private System.Windows.Forms.StatusBarPanel fieldId;
        private System.Windows.Forms.MenuItem miEdit;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.MenuItem fileMru;
        private System.Windows.Forms.MenuItem menuItem7;
        private System.Windows.Forms.ComboBox comboSearchPart;
        private System.Windows.Forms.MenuItem menuConnect;
        private System.Windows.Forms.MenuItem menuItem5;
        private System.Windows.Forms.MenuItem editCopyGrid;
        private System.Windows.Forms.MenuItem menuItem9;
        private System.Windows.Forms.StatusBarPanel filterText;
        private System.Windows.Forms.MenuItem menuAggGroup;
        private System.Windows.Forms.ImageList tbarImages;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timerConnecting;
        private System.Windows.Forms.StatusBarPanel working;
        private System.Windows.Forms.MenuItem miHelpAbout;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.MenuItem miHelpEmail;
        private System.Windows.Forms.Button btnClear;
        private System.Windows.Forms.MenuItem editCopy;
        private System.Windows.Forms.MenuItem menuView;
        private System.Windows.Forms.MenuItem viewTables;
        private System.Windows.Forms.MenuItem viewBack;
        private System.Windows.Forms.MenuItem viewForward;

        public enum DisplayType
        {
            Unknown = -1,
            CustomView = 0,
            Tables = 1,
            Profile = 2,
        }

        private enum threadstate
        {
            none = 0,
            working = 1,
            done = 2,
            cancelled = 3,
            errored = 4,
        }

        public System.Windows.Forms.DataGridView Grid
        {
            get { return this.results; }
        }
        public Model Model
        {
            get
            {
                return m_Model;
            }
        }
        public System.Data.DataSet Data
        {
            get 
            {
                return theDset;
            }
        }
        /// <summary>
        /// Reruns the search with the current box text, exactly as clicking Search does.
        /// </summary>
        public void Refresh()
        {
            Go_Click(this, new System.EventArgs());
        }
        /// <summary>
        /// The 'as' cast yields null whenever the active view is not a DbViewSample.
        /// </summary>
        private DbViewSample TableView
        {
            get { return m_Model.DbView as DbViewSample; }
        }

        string lastCopyConn = "";
        string lastCopyTgtConn = "";

        /// <summary>
        /// The Model is created before init_mru because init_mru checks MRU tags against the
        /// model's connection list. The startup tag goes into m_NewState so MainForm_Load connects
        /// to it.
        /// </summary>
        public MainForm(string StartupConnectionTag)
        {
            InitializeComponent();

            m_Model = new Model( Application.UserAppDataPath, this);
            m_Navigation = new GridStateList();
            m_HTText = new Hashtable();
            m_Views = new Dictionary<DisplayType, DbViewBase>();
            m_CancelWorkForm = new CancelOpForm(new CancelDelegate(cancelFetch));

            this.init_mru();

            m_CurrentState = new GridState("", DisplayType.Tables);
            m_NewState = new GridState("", DisplayType.Tables);

            m_StartupConnectionTag = StartupConnectionTag;
            m_NewState.m_connection_tag = StartupConnectionTag;
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private void init_mru()
        {
            // MRU list of up to 8 connection tags, kept in the registry.
            this.mruMenu = new MruMenuInline( this.fileMru, new MruMenu.ClickedHandler(this.OnMenuFileMru), string.Format(@"{0}\MRU", @"SOFTWARE\Evnovio\DbView"), 8);
            ConnectionListMgr connections = m_Model.ConnectionList;
            // Walks from the last entry to the first, so removing an entry does not shift the
            // entries still to be visited. A lookup that raises DbViewApplicationException drops
            // that tag from the menu.
            for( int count = this.mruMenu.NumEntries - 1; count >= 0; --count )
            {
                string tag = this.mruMenu.GetFileAt(count);
                try
                {
                    connInfo dummy = connections[tag];
                }
                catch(DbViewApplicationException)
                {
                    this.mruMenu.RemoveFile(tag);
                }
            }
        }



        private void IDontDoThatAnyMore( object sender, System.EventArgs e )
        {
            System.Windows.Forms.MessageBox.Show(this,  "Feature not implemented", "Sorry", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private EventHandler[] get_handler_list()
        {
            // Handed by position to the view's AddPopupItems. Slots 0, 3, 4, 5, 6, 7 and 9 carry
            // actions; the other ten show the warning box.
            EventHandler[] handlers = {
										  new System.EventHandler(this.dataAddView_Click),
										  new System.EventHandler(this.IDontDoThatAnyMore),
										  new System.EventHandler(this.IDontDoThatAnyMore),
										  new System.EventHandler(this.actionProfile_Click),
										  new System.EventHandler(this.actionProfileAll_Click),
										  new System.EventHandler(this.actionGoto_Click),
										  new System.EventHandler(this.dataChangeView_Click),
										  new System.EventHandler(this.actionFind_Click),
                                          new System.EventHandler(this.IDontDoThatAnyMore),
									      new System.EventHandler(this.actionAggregated_Click),	
                                          new System.EventHandler(this.IDontDoThatAnyMore),
									      new System.EventHandler(this.IDontDoThatAnyMore),
									      new System.EventHandler(this.IDontDoThatAnyMore),
									      new System.EventHandler(this.IDontDoThatAnyMore),
									      new System.EventHandler(this.IDontDoThatAnyMore),
									      new System.EventHandler(this.IDontDoThatAnyMore),
									      new System.EventHandler(this.IDontDoThatAnyMore),
									  };
            return handlers;
        }

        /// <summary>
        /// Keeps the text before the first colon and appends the tag in brackets. For example,
        /// 'Table Explorer: ' becomes 'Table Explorer: [ Sales ]', and a later call replaces only
        /// the bracketed part.
        /// </summary>
        private void SetWindowTitle(string connection)
        {
            int iIndex = this.Text.IndexOf(":");

            string strPart1 = iIndex == -1 ? this.Text : this.Text.Substring(0, iIndex);
            this.Text = String.Format("{0}: [ {1} ]", strPart1, connection);
        }

        /// <summary>
        /// Reads the requested connection, not the displayed one, so during a fetch the two can
        /// differ.
        /// </summary>
        private connInfo GetConnectionInfo()
        {
            string conn_tag = m_NewState.m_connection_tag;
            connInfo ci = m_Model.ConnectionList[conn_tag];
            return ci;
        }

        private void UpdateStatusBar(connInfo ci)
        {
            if(ci.Server != null)
            {
                string text = string.Format("{0}.{1}", ci.Server, ci.Database);
            }
        }

        /// <summary>
        /// In a custom view, the name is taken from status pane 1, which UpdateGridView fills with
        /// the view's title or table. Otherwise it is the first column of the selected row.
        /// </summary>
        private string GetTableName()
        {
            if (m_CurrentState.m_DisplayType == DisplayType.CustomView)
                return statusBar1.Panels[1].Text;

            DataRow row;
            getSelectedRow(out row);

            string table = row[0].ToString();
            return table;
        }

        /// <summary>
        /// Typed-class views show their Title; other views show their table name.
        /// </summary>
        private string make_status_pane_text(DbViewBase vb)
        {
            string status_text = vb.ViewParams.IsTypedClass ? vb.Title :
                 vb.ViewParams.Table;

            return status_text;
        }

        private void UpdateFilterPanel(DbViewBase vb)
        {
            const int pane = 3;
            string filter_text = "";

            statusBar1.Panels[pane].Text = filter_text;
        }

        private void SetEditSubMenuState()
        {
            DbViewBase vb = m_Model.DbView;

            this.ActivateReadOnly(vb);
        }

        private int getSelectedRow(out DataRow selectedRow)
        {
            return Helper.getSelectedRow(this.results, out selectedRow);
        }

        /// <summary>
        /// Returns how many grid rows are selected. The first selected row goes to selectedRow1,
        /// and each later one overwrites selectedRow2. So with three rows selected, selectedRow2 is
        /// the third.
        /// </summary>
        private int getTwoSelectedRows(out DataRow selectedRow1, out DataRow selectedRow2)
        {
            selectedRow1 = null;
            selectedRow2 = null;

            DataRowView drv;
            int iSelected = 0;

            for (int iRow = 0; iRow < results.Rows.Count; ++iRow)
            {
                if (results.Rows[iRow].Selected)
                {
                    if (iSelected == 0)
                    {
                        drv = (DataRowView)results.Rows[iRow].DataBoundItem;
                        selectedRow1 = drv.Row;
                    }
                    else
                    {
                        drv = (DataRowView)results.Rows[iRow].DataBoundItem;
                        selectedRow2 = drv.Row;
                    }
                    iSelected += 1;
                }
            }
            return iSelected;
        }

        private void displayExceptionMessage(DbViewApplicationException ex, string source)
        {
            string str = string.Format( "Source: {0}\n\nMessage: {1}", source, ex.Message);
            MessageBox.Show( str, "Problem Report", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void setEditMenuState()
        {
        }

        private void setDataState(object sender, System.EventArgs e)
        {
            var state = m_CurrentState.m_DisplayType;
            switch (state)
            {
                case MainForm.DisplayType.Tables:
                    break;
                case MainForm.DisplayType.CustomView:
                    break;
            }
        }

        private void setNavigateState(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Stores a copy, so later edits to the passed state do not alter the history entry.
        /// </summary>
        private void saveState(GridState newState)
        {
            GridState gs = new GridState(newState);
            m_Navigation.add(gs);
        }

        /// <summary>
        /// Tables always gets a fresh DbViewSample, and CustomView returns m_vbCustom when it is
        /// set. Every other type, including Profile, throws, so Profile must already be cached by
        /// action_Profile before a fetch needs it.
        /// </summary>
        private DbViewBase getDbView(DisplayType dt)
        {
            switch (dt)
            {
                case DisplayType.Tables:
                    return new DbViewSample(m_Model, this.results);
                case DisplayType.CustomView:
                    if (m_vbCustom != null)
                        return m_vbCustom;
                    break;
            }
            throw new DbViewApplicationException("Unhandled DisplayType");
        }

        private void UpdateViewCache(DisplayType dt, DbViewBase vb)
        {
            if (m_Views.ContainsKey(dt))
                m_Views[dt] = vb;
            else
                m_Views.Add(dt, vb);
        }

        /// <summary>
        /// The popup is cleared first, so with no active view it stays empty.
        /// </summary>
        private void update_popup_menu()
        {
            this.results.ContextMenu.MenuItems.Clear();

            DbViewBase vb = m_Model.DbView;
            if (vb == null)
                return;

            vb.AddPopupItems(this.results.ContextMenu, get_handler_list());
        }

        private void create_link(string view_name)
        {
        }

        /// <summary>
        /// Lets the active view persist the current DataSet. A false result tells the caller to
        /// abandon the action. With no DataSet loaded, it succeeds at once.
        /// </summary>
        private bool Commit_Changes()
        {
            if (this.theDset != null)
            {
                DbViewBase vb = m_Model.DbView;
                if (!vb.OnCloseDataSet(this.theDset))
                {
                    return false;
                }
                m_ViewDirty = false;
            }
            return true;
        }

        /// <summary>
        /// Prompts only when the view is dirty. Yes commits, No discards, and Cancel returns false
        /// so the caller stops. After Yes or No the dirty flag is cleared.
        /// </summary>
        private bool Commit_Changes_with_confirm(bool bClear)
        {
            if (this.theDset != null)
            {
                DialogResult dlgRes = DialogResult.No;

                if (m_ViewDirty)
                {
                    const string strMsg = "Changes made - do you wish to save them?";
                    dlgRes = MessageBox.Show(this, strMsg, "Save changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                    switch (dlgRes)
                    {
                        case DialogResult.Yes:
                            Commit_Changes();
                            break;
                        case DialogResult.Cancel:
                            return false;
                        case DialogResult.No:
                            break;
                    }
                    m_ViewDirty = false;
                }
            }
            return true;
        }

        /// <summary>
        /// The grid's edit, add and delete permissions follow the view. Editable views also hook
        /// RowChanged on the first table so user edits mark the view dirty.
        /// </summary>
        private void ActivateReadOnly(DbViewBase vb)
        {
            this.results.ReadOnly = vb.IsReadOnly;
            this.results.AllowUserToAddRows = !vb.IsReadOnly;
            this.results.AllowUserToDeleteRows = !vb.IsReadOnly;
            if(!vb.IsReadOnly)
            {
                theDset.Tables[0].RowChanged +=
                    new DataRowChangeEventHandler(MainForm_RowChanged);
            }
        }

        /// <summary>
        /// For each string column, trims values that are longer than the column's name and end in a
        /// space. For example, in column 'Name' (4 chars), 'Bob   ' (6) becomes 'Bob', but 'Al  '
        /// (4) is left as is. Trim also strips leading whitespace.
        /// </summary>
        private void TrimData(DataTable dt)
        {
            foreach (DataColumn col in dt.Columns)
            {
                if (col.DataType == typeof(string))
                {
                    int minLen = col.ColumnName.Length;

                    foreach (DataRow row in dt.Rows)
                    {
                        string s = row[col].ToString();

                        if (row[col].ToString().Length > minLen)
                        {
                            if (s[s.Length - 1] == ' ')
                                row[col] = row[col].ToString().Trim();
                        }
                    }
                }
            }
            // Makes the trimmed values the baseline, so the rows are not left in a modified state.
            dt.AcceptChanges();
        }

        /// <summary>
        /// Runs on a finished fetch. It trims the data, disposes the previous DataSet, installs the
        /// new one and its view in the model, then redraws. An SqlException rolls m_NewState back
        /// and is rethrown as a DbViewApplicationException.
        /// </summary>
        private void OnFinishFetchData( DbViewBase vb, DataSet dsCurrent )
        {
            try
            {
                TrimData(dsCurrent.Tables[0]);

                if (theDset != null)
                {
                    theDset.Dispose();
                }

                theDset = dsCurrent;
                m_Model.DbView = vb;

                UpdateGridView(m_NewState);
            }
            catch( System.Data.SqlClient.SqlException e )
            {
                m_NewState.CopyContent(m_CurrentState);
                string strError = e.Message;
                throw new DbViewApplicationException(strError);

            }
        }

        private void UpdateGridView(GridState newState)
        {
            //record state of current row in the old view
            if (results.CurrentRow != null)
            {
                m_Navigation.updateRowState(results.CurrentRow.Index);
                m_CurrentState.m_grid_row = results.CurrentRow.Index;
            }
            // The grid is hidden while its source and sizing modes change, and shown again after
            // binding.
            results.Visible = false;

            results.DataSource = null;
            if (newState.m_DisplayType == DisplayType.Profile)
            {
                results.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                results.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            }
            else
            {
                results.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
                results.DefaultCellStyle.WrapMode = DataGridViewTriState.False;
            }

            // Auto-sizing every cell is skipped above 10,000 cells. For example, 500 rows × 25
            // columns = 12,500 turns it off, while 200 × 50 = 10,000 keeps it on.
            if( theDset.Tables[0].Rows.Count * theDset.Tables[0].Columns.Count > 10000 )
                results.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            else
                results.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;

            BindingSource bs = new BindingSource();
            bs.DataSource = theDset.Tables[0];
            results.DataSource = bs;

            ActivateReadOnly(m_Model.DbView);
            results.Enabled = true;

            results.Visible = true;
            // The popup depends on the view type, so it is rebuilt only when the type changes.
            if(newState.m_DisplayType != m_CurrentState.m_DisplayType)
            {
                update_popup_menu();
            }

            // A changed connection tag means the fetch ran on a new connection, so the title,
            // status pane and MRU are updated.
            if (newState.m_connection_tag != m_CurrentState.m_connection_tag)
                OnConnected();

            m_strLastSearchTextUsed = newState.m_search_text;
            if (this.comboSearchPart.Text != newState.m_search_text)
            {
                this.comboSearchPart.Text = newState.m_search_text;
            }

            ModelFormControl.UpdateMruCombo(this.comboSearchPart);

            newState.m_view_name = m_Model.DbView.Title;
            // History stores the state with its search text still set. After that, a source search
            // is reset to a plain empty search before becoming current.
            saveState(newState);
            if (newState.m_search_source)
            {
                newState.m_search_text = "";
                newState.m_search_source = false;
            }
            this.m_CurrentState.CopyContent(newState);
                
            // Resets the row counter pane to the first row.
            OnRowSelected(0);

            int grid_row = m_RestoreRow;
            m_RestoreRow = -1;
            // Only a row past the rows currently on screen and inside the data is reselected. With
            // 20 rows visible and 100 loaded, row 50 is selected but row 5 is not. The default -1
            // never qualifies.
            if (grid_row >= this.results.DisplayedRowCount(true) && grid_row < theDset.Tables[0].Rows.Count)
            {
                this.results.CurrentCell = this.results.Rows[grid_row].Cells[0];
                this.results.Rows[grid_row].Selected = true;
            }

            const int pane = 1;
            statusBar1.Panels[pane].Text = make_status_pane_text(m_Model.DbView);

            UpdateFilterPanel(m_Model.DbView);
        }

        /// <summary>
        /// Commits edits, then handles any running fetch. Answering Yes only cancels that fetch and
        /// restores the request; the user must search again to start a new one. Otherwise it picks
        /// the view, stops on a missing view or empty connection string, and starts the worker.
        /// </summary>
        private void do_table_search_async(GridState newState)
        {
            m_RestoreRow = -1;
            if (!Commit_Changes())
                return;

            if (this.m_CurrentDataThread != null)
            {
                DialogResult dlgRes = MessageBox.Show("Data fetch is in progress - do you want to cancel that.", "*** Confirm cancel ***", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            
                if (dlgRes == DialogResult.No)
                    return;
                // Checked again because the field may have been cleared while the prompt was open.
                if (this.m_CurrentDataThread != null)
                {
                    this.m_CurrentDataThread.Cancel();
                    this.m_CurrentDataThread = null;
                    onFinishAsyncOp();
                    m_NewState.CopyContent(m_CurrentState);
                    return;
                }
            }

            DbViewBase vb = null;
            if (newState.m_DisplayType == DisplayType.CustomView)
            {
                vb = m_vbCustom;
            }
            else
            {
                if (!m_Views.ContainsKey(newState.m_DisplayType))
                {
                    // Created once per display type and reused afterwards.
                    m_Views.Add(newState.m_DisplayType, getDbView(newState.m_DisplayType));
                }

                vb = m_Views[newState.m_DisplayType];
            }
            if (vb == null)
                return;

            connInfo ci = this.m_Model.ConnectionList[newState.m_connection_tag];
            string conn = ci.connectionString;
            if (conn.Length == 0)
            {
                return;
            }

            // A source search takes its text from the model rather than the search box.
            if (newState.m_search_source)
                newState.m_search_text = m_Model.SourceSearchString;

            WinFormThreading.ThreadProcessState ts = new WinFormThreading.ThreadProcessState();
            DataFetchWorker dfo = new DataFetchWorker(this, new WinFormThreading.ProgressStateDelegate(this.DataFetchProgress), ts);

            // Lets DataFetchProgress recover which worker sent a report.
            ts.UserData = dfo;

            try
            {
                dfo.View = vb;
                dfo.SearchSource = newState.m_search_source;
                dfo.SearchText = newState.m_search_text;
                dfo.ConnectionString = conn;
                // Recorded before the thread starts, so a quick report already matches the
                // identity check in DataFetchProgress.
                m_CurrentDataThread = dfo;
                dfo.KickOffThread();
                this.onStartAsyncOp();
                // The first flash comes after one second; timerConnecting_Tick then shortens the
                // interval.
                this.timerConnecting.Interval = 1000;
                this.timerConnecting.Start();
            }
            catch (System.NotImplementedException e)
            {
                displayExceptionMessage(new DbViewApplicationException(e.Message), "fetch");
            }
        }

        private void showWorkingDialog()
        {
            if (!this.m_WorkingDialogDisplayed)
            {
                this.m_WorkingDialogDisplayed = true;
                this.m_CancelWorkForm.ShowDialog(this);
            }
        }

        private void hideWorkingDialog()
        {
            if (this.m_WorkingDialogDisplayed)
            {
                this.m_WorkingDialogDisplayed = false;
                this.m_CancelWorkForm.Close();
            }
        }

        /// <summary>
        /// The single entry point used by handlers; it commits edits before starting the
        /// asynchronous fetch.
        /// </summary>
        private void do_table_search(GridState newState)
        {
            if (!Commit_Changes())
                return;
            this.do_table_search_async(newState);
        }

        /// <summary>
        /// Toggles the search box between the window colour and orange-red every 200 ms while a
        /// fetch is outstanding. Once no fetch remains, it stops the timer and restores the colour.
        /// </summary>
        private void timerConnecting_Tick(object sender, System.EventArgs e)
        {
            if (this.m_CurrentDataThread != null)
            {
                if (this.comboSearchPart.BackColor == System.Drawing.SystemColors.Window)
                {
                    this.comboSearchPart.BackColor = Color.OrangeRed;
                }
                else
                {
                    this.comboSearchPart.BackColor = System.Drawing.SystemColors.Window;
                }

                this.timerConnecting.Interval = 200;
            }
            else
            {
                this.timerConnecting.Stop();
                this.comboSearchPart.BackColor = System.Drawing.SystemColors.Window;
            }
        }

        /// <summary>
        /// Called by the cancel form. Dropping the worker reference makes any later report from it
        /// fail the identity check, and the request is restored to what is shown.
        /// </summary>
        private void cancelFetch()
        {
            if (this.m_CurrentDataThread != null)
            {
                this.m_CurrentDataThread.Cancel();
                this.m_CurrentDataThread = null;
                this.m_NewState.CopyContent(this.m_CurrentState);
            }
            this.hideWorkingDialog();
        }

        /// <summary>
        /// Reports from a worker that is no longer current, because it was cancelled or replaced,
        /// are ignored. An error restores the request and shows the message. A finished fetch is
        /// installed, and the reference is then cleared.
        /// </summary>
        private void DataFetchProgress(WinFormThreading.ThreadProcessState connectionState)
        {
            DataFetchWorker fetcher = (DataFetchWorker)connectionState.UserData;

            if (fetcher == this.m_CurrentDataThread)
            {
                this.hideWorkingDialog();
                onFinishAsyncOp();

                if (connectionState.IsErrored)
                {
                    this.m_NewState.CopyContent(this.m_CurrentState);
                    MessageBox.Show(this, connectionState.Exception.Message);
                }

                if (connectionState.IsDone)
                {
                    this.OnFinishFetchData(fetcher.View, fetcher.DSet);
                }

                if (fetcher == this.m_CurrentDataThread)
                {
                    this.m_CurrentDataThread = null;
                }
            }
        }

        private void onStartAsyncOp()
        {
            btnGo.Text = "&Cancel";
        }

        private void onFinishAsyncOp()
        {
            btnGo.Text = "&Search";
        }

        /// <summary>
        /// Restores a state taken from history. The connection details are reapplied only when the
        /// connection differs, and the saved row is reselected, once the fetch shows the data, only
        /// when it lies beyond the visible rows and inside the data.
        /// </summary>
        private void ResetState(GridState g)
        {
            if (g != null)
            {
                // Connection details are applied now, not when the data arrives, because this path
                // copies the tag into m_NewState before the fetch.
                if (g.m_connection_tag != m_NewState.m_connection_tag)
                {
                    connInfo ci = m_Model.ConnectionList[g.m_connection_tag];
                    m_Model.ConnectionString = ci.connectionString;
                    this.SetWindowTitle(g.m_connection_tag);
                    const int pane = 0;
                    this.statusBar1.Panels[pane].Text = string.Format("{0}.{1}", ci.Server, ci.Database);
                }

                this.comboSearchPart.Text = g.m_search_text;
                int grid_row = g.m_grid_row;

                m_NewState.CopyContent(g);
                this.changeView(m_NewState);

                // Set after changeView because do_table_search_async clears m_RestoreRow when it
                // starts. The value then survives until the asynchronous finish reads it.
                m_RestoreRow = grid_row;
                update_popup_menu();
            }
        }

        /// <summary>
        /// Confirms unsaved changes, then restores the previous history entry.
        /// </summary>
        private void NavigateBack()
        {
            if (!Commit_Changes_with_confirm(false))
                return;


            GridState g = m_Navigation.back();
            ResetState(g);
        }

        /// <summary>
        /// When both the box and the state still hold the last used text, a view change drops the
        /// filter. For example, with last used 'cust', box 'cust' and state 'cust', the new text is
        /// ''. If the box says 'ord', the new text is 'ord'. Exceptions are shown rather than
        /// propagated.
        /// </summary>
        private void changeView(GridState newState)
        {
            try
            {
                if (comboSearchPart.Text == m_strLastSearchTextUsed && newState.m_search_text == m_strLastSearchTextUsed)
                    newState.m_search_text = "";
                else
                    newState.m_search_text = this.comboSearchPart.Text;
                this.do_table_search(newState);
                update_popup_menu();
            }
            catch (DbViewApplicationException ex)
            {
                displayExceptionMessage(ex, "Change view");
            }
        }

        private void SetMenuState()
        {
        }

        private void action_Profile(object sender, EventArgs e, bool bShowAll)
        {
            // One table: the selected row's. All: every table in the grid's current list, once.
            ArrayList tables = new ArrayList();
            if (!bShowAll)
                tables.Add(GetTableName());
            else
                foreach (DataRowView drv in theDset.Tables[0].DefaultView)
                    if (!tables.Contains(drv.Row[0].ToString()))
                        tables.Add(drv.Row[0].ToString());

            // Each profile action builds a new profile view for the chosen tables and replaces the
            // cached one, so the following fetch uses it.
            UpdateViewCache(DisplayType.Profile, new DbViewProfile(m_Model, this.results, (string[])tables.ToArray(typeof(string))));
            m_NewState.m_DisplayType = DisplayType.Profile;
            changeView(m_NewState);
        }

        /// <summary>
        /// Switching connection always lands on the Tables view with no filter. The title and MRU
        /// change only once the fetch succeeds, in OnConnected.
        /// </summary>
        private void OnChangeConnection( string new_conn_tag )
        {
            if (!Commit_Changes_with_confirm(true))
                return;

            try
            {
                m_NewState.m_connection_tag = new_conn_tag;
                m_NewState.m_DisplayType = DisplayType.Tables;
                m_NewState.m_search_text = "";
                this.do_table_search(m_NewState);
            }
            catch (DbViewApplicationException e)
            {
                displayExceptionMessage(e, "Connection");
            }
        }

        //
        // FILE MENU ACTIONS
        //

        private void OnConnected()
        {
            update_popup_menu();

            connInfo ci = m_Model.ConnectionList[m_NewState.m_connection_tag];
            m_Model.ConnectionString = ci.connectionString;
            this.SetWindowTitle(m_NewState.m_connection_tag);
            const int pane = 0;
            statusBar1.Panels[pane].Text = string.Format("{0}.{1}", ci.Server, ci.Database);
            UpdateStatusBar(ci);
            this.mruMenu.AddFile(ci.Name, ci.Name);
        }

        /// <summary>
        /// Moves the chosen entry to the top of the list before connecting.
        /// </summary>
        private void OnMenuFileMru(int number, string filename)
        {
            this.mruMenu.SetFirstFile(number);
            this.OnChangeConnection(filename);
        }

        /// <summary>
        /// If the save prompt is cancelled, the window stays open. The MRU is written to the
        /// registry only when closing goes ahead.
        /// </summary>
        private void OnClose(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if(!Commit_Changes_with_confirm(true))
            {
                e.Cancel = true;
                return;                
            }
            this.mruMenu.SaveToRegistry();
        }

        private void on_save_new_view(DbViewBase db, ViewParams vp)
        {
        }

        /// <summary>
        /// Pane 2 shows the 1-based position and the total, so row 4 of 10 reads '5/10'. An
        /// out-of-range row, as with an empty table, shows only the total.
        /// </summary>
        private void OnRowSelected(int Row)
        {
            const int pane = 2;

            if (Row < 0 || Row >= theDset.Tables[0].Rows.Count)
            {
                statusBar1.Panels[pane].Text = string.Format("{0}", theDset.Tables[0].Rows.Count);
            }
            else
            {
                statusBar1.Panels[pane].Text = string.Format("{0}/{1}", Row + 1, theDset.Tables[0].Rows.Count);
            }
        }

        /// <summary>
        /// Shows the window first, so it is visible behind the connection dialog or while the first
        /// fetch runs. With a startup tag it connects directly; otherwise it opens the connection
        /// manager.
        /// </summary>
        private void MainForm_Load(object sender, System.EventArgs e)
        {
            Show();

            if (m_NewState.m_connection_tag.Length > 0)
            {
                this.OnChangeConnection(m_NewState.m_connection_tag);
                m_StartupConnectionTag = "";
                return;
            }
            this.fileConnect_Click(sender, e);
        }

        private void MainForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
        }

        private void MainForm_RowChanged(object sender, System.Data.DataRowChangeEventArgs e)
        {
            m_ViewDirty = true;
        }

        //
        // SEARCH CONTROL CLICK
        //

        private void Go_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The box text becomes the request's filter before the fetch.
                m_NewState.m_search_text = comboSearchPart.Text;
                this.do_table_search(m_NewState);
            }
            catch (DbViewApplicationException ex)
            {
                displayExceptionMessage(ex, "Fetch data");
            }
        }



        //
        // Control KeyDown : This is a hack to allow us to start a search
        // for a string in all tables - a kind of type ahead
        //

        private void results_ControlAdded(object sender, System.Windows.Forms.ControlEventArgs e)
		{
			// Every editing control the grid adds gets the key hook below.
			e.Control.KeyDown += new KeyEventHandler(Control_KeyDown);
		}
		
		private void Control_KeyDown(object sender, KeyEventArgs e)
		{
			// Typing starts a search only in read-only views; editable views keep keystrokes for
			// editing.
			if (m_Model.DbView.IsReadOnly == false) return;
			if (e.Alt || e.Control) return;
			// The key range covers digits and letters. The key's character goes into the search
			// box, and selecting from index 1 leaves the caret after the first character.
			if (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.Z)
			{
				this.comboSearchPart.Focus();
				// Letter key codes equal the upper-case character codes, so the box receives an
				// upper-case letter.
				this.comboSearchPart.Text = ((char)e.KeyCode).ToString();
				this.comboSearchPart.Select(1, 1);
			}
		}

        private void Grid_KeyDown(object sender, KeyEventArgs e)
        {
            if( e.Control && e.KeyCode == Keys.C )
            {
                MessageBox.Show("Ouch");
            }
        }

        //
        // MOUSE DOWN ON THE GRID => THIS IS SO WE CAN LOOK AT AN ITEM IN CLIPBOARD
        //

        private void results_MouseDown( object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Row header: updates the counter, and a right-click moves the current row there
            // before showing the popup. Cell right-click: copies the trimmed cell text to the
            // clipboard. Column header right-click: shows the table view's sort menu.
            System.Windows.Forms.DataGridView grid = (System.Windows.Forms.DataGridView)sender;
            System.Windows.Forms.DataGridView.HitTestInfo hti = grid.HitTest( e.X, e.Y);

            if (hti.Type == DataGridViewHitTestType.RowHeader)
            {
                this.OnRowSelected(hti.RowIndex);
                if (e.Button == MouseButtons.Right)
                {
                    if (grid.CurrentRow.Index != hti.RowIndex)
                    {
                        grid.CurrentCell = grid.Rows[hti.RowIndex].Cells[0];
                    }

                    thePopup.Show( results, new Point( e.X, e.Y ) );
                }
            }

            if (hti.Type == DataGridViewHitTestType.Cell && e.Button == MouseButtons.Right)
            {
                if (grid.CurrentRow.Index != hti.RowIndex)
                {
                    // The current cell is moved first so getSelectedRow reads the clicked row.
                    grid.CurrentCell = grid.Rows[hti.RowIndex].Cells[hti.ColumnIndex];
                }

                DataRow row;
                Helper.getSelectedRow(this.results, out row);
                string strData = row[hti.ColumnIndex].ToString().Trim();

                Clipboard.SetText( strData );
            }



            if (e.Button == MouseButtons.Right && hti.Type == DataGridViewHitTestType.ColumnHeader)
            {
                this.TableView.MakeColumnPopup(hti.ColumnIndex, this.AddColumn_Click, AddColumn_Click).Show(grid, new Point(e.X, e.Y));
            }
        }

        private void AddColumn_Click(object sender, EventArgs e)
        {
            // The item tag holds a one-character sort direction followed by a column index; for
            // example, 'D3' stores 'D' on column 3. An unparsable index gives column 0. The
            // current request is then fetched again.
            MenuItem mi = sender as MenuItem;
            string tag = mi.Tag.ToString();
            string ascendingOrDescending = tag.Substring( 0, 1 );
            string index = tag.Substring( 1 );
            int iColumn; int.TryParse( index, out iColumn);
            results.Columns[iColumn].Tag = ascendingOrDescending;
            this.do_table_search(this.m_NewState);
        }

        private void results_CurrentCellChanged(object sender, EventArgs e)
        {
            DataGridView grid = (DataGridView)sender;
            if (grid.CurrentCell != null)
            {
                // Keeps the row counter pane in step with keyboard and mouse moves.
                OnRowSelected(grid.CurrentCell.RowIndex);
            }
        }

        private void searchPart_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyData == Keys.Return)
            {
                if (!Commit_Changes_with_confirm(true))
                    return;

                // Unlike Go_Click, the box text is not copied into m_NewState here.
                this.do_table_search(m_NewState);
            }
        }

        private void comboView_SelectedIndexChanged(object sender, System.EventArgs e)
        {
        }

        private void searchPart_OnFocus(object sender, System.EventArgs e)
        {
            // Selecting all lets new typing replace the previous search.
            this.comboSearchPart.SelectAll();
        }

        //
        // DOUBLE CLICK ON GRID : CHANGE VIEW
        //

        private void results_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            System.Windows.Forms.DataGridView grid = (System.Windows.Forms.DataGridView)sender;
            System.Windows.Forms.DataGridView.HitTestInfo hti = grid.HitTest( e.X, e.Y );

            // Double-clicking a cell acts only in read-only views, so editable cells keep
            // double-click for editing. Row headers always act. Column headers act only in a
            // custom view.
            switch (hti.Type)
            {
                case DataGridViewHitTestType.Cell:
                    DbViewBase vb = m_Model.DbView;
                    if (vb.IsReadOnly)
                    {
                        results_DoubleClick(sender, e);
                    }
                    break;

                case DataGridViewHitTestType.RowHeader:
                    results_DoubleClick(sender, e);
                    break;

                case DataGridViewHitTestType.ColumnHeader:
                    if (m_CurrentState.m_DisplayType == DisplayType.CustomView)
                    {
                        dataChangeView_Click(sender, e);
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs the popup's default item as if clicked. If several items are marked default, the
        /// last one wins. With none marked, the first item runs, and an empty popup does nothing.
        /// </summary>
        private void results_DoubleClick(object sender, System.EventArgs e)
        {
            int idefault = -1;

            for (int menuitem = 0; menuitem < this.results.ContextMenu.MenuItems.Count; ++menuitem)
            {
                if (this.results.ContextMenu.MenuItems[menuitem].DefaultItem)
                {
                    idefault = menuitem;
                }
            }

            if (idefault == -1 && this.results.ContextMenu.MenuItems.Count > 0)
            {   
                idefault = 0; 
            }
            
            if (idefault >= 0)
            {
                this.results.ContextMenu.MenuItems[idefault].PerformClick();
            }
		}

        //
        //
        //

        private void menuHistory_Item_Click( object sender, System.EventArgs e )
        {
            MenuItem mi = (MenuItem)sender;
            // History entries are matched by the menu item's text.
            GridState g = this.m_Navigation.goBackTo(mi.Text);
            if (g != null)
                this.ResetState(g);
		}

        private void menuHistory_Popup( object sender, System.EventArgs e )
        {
        }

        //
        // STATUS BAR CLICK
        //


        private void statusBar1_PanelClick(object sender, System.Windows.Forms.StatusBarPanelClickEventArgs e)
        {
            // Pane 3 ignores clicks. Pane 0 (server.database) opens the connection manager. Pane 1
            // copies the view's title or table name.
            if (e.StatusBarPanel == statusBar1.Panels[3])
                return;

            if (e.StatusBarPanel == statusBar1.Panels[0])
                this.fileManageConnections_Click(this, new EventArgs());

            if (e.StatusBarPanel == statusBar1.Panels[1])
                Clipboard.SetText(statusBar1.Panels[1].Text);
        }

        //
        //
        //

        private bool wantAltOpenForm()
        {
            // Counts all connections, and counts name hits for DEV, QC, QA, UAT, BETA and PROD
            // case-insensitively. A name can add several hits; 'DEV_PROD' adds two. It returns
            // true only with at least 12 connections and at least 4 hits.
            int conn_count = 0;
            int dev_count = 0;
            foreach (connInfo conn in m_Model.ConnectionList)
            {
                ++conn_count;
                string s = conn.Name.ToUpper();
                if (s.IndexOf("DEV") != -1)
                    ++dev_count;
                if (s.IndexOf("QC") != -1)
                    ++dev_count;
                if (s.IndexOf("QA") != -1)
                    ++dev_count;
                if (s.IndexOf("UAT") != -1)
                    ++dev_count;
                if (s.IndexOf("BETA") != -1)
                    ++dev_count;
                if (s.IndexOf("PROD") != -1)
                    ++dev_count;
            }
            if (conn_count >= 12 && dev_count >= 4)
            {
                return true;
            }
            return false;
        }

        //
        // CONNECT MENU ITEM
        //

        private void fileConnect_Click(object sender, System.EventArgs e)
        {
            // With no saved connections it warns first; the connection manager opens in either
            // case.
            if (m_Model.ConnectionList.Count == 0)
            {
                MessageBox.Show(this, "Please enter connection information in the grid that follows", "Database connection details required", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            this.fileManageConnections_Click(sender, e);
        }


        //
        // FILE EXIT
        //

        private void File_Exit_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        //
        //
        //

        private void fileManageConnections_Click(object sender, System.EventArgs e)
        {
            // Preselects the requested connection, or the newest MRU entry when there is none. A
            // non-empty name from the dialog switches to that connection.
            string conn_tag = m_NewState.m_connection_tag;
            if (conn_tag.Length == 0 && this.mruMenu.NumEntries > 0)
                conn_tag = this.mruMenu.GetFileAt(0);

            using (ConnectionEditForm2 editForm = new ConnectionEditForm2(m_Model, conn_tag))
            {
                editForm.ShowDialog(this);
                if (editForm.ConnectionName.Length > 0)
                {
                    OnChangeConnection(editForm.ConnectionName);
                }
            }
        }

        private void dataChangeView_Click(object sender, System.EventArgs e)
        {
        }

        private void dataAddView_Click(object sender, System.EventArgs e)
        {
        }

            private void schemaTables_Click( object sender, System.EventArgs e)
        {
            // Switches the pending request to the tables list and fetches it.
            m_NewState.m_DisplayType = DisplayType.Tables;
            this.changeView( m_NewState );
        }

        //
        // CLICK EVENT HANDLERS
        //

        private void actionSearch_Click(object sender, System.EventArgs e)
        {
            this.comboSearchPart.Focus();
        }

        private void actionFind_Click(object sender, EventArgs e)
        {
        }

        private void actionClearSearch_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Clears only the request's filter; the box text is left as typed.
                m_NewState.m_search_text = "";
                this.do_table_search(m_NewState);
            }
            catch (DbViewApplicationException ex)
            {
                displayExceptionMessage(ex, "Clear search");
            }
        }

        private void actionClearSearchEx_Click(object sender, System.EventArgs e)
        {
            try
            {

                // Acts as a toggle. An empty box with history items refills it from the first
                // item; otherwise the box is cleared. The fetch then uses whatever the box holds.
                if (this.comboSearchPart.Text.Length == 0 && this.comboSearchPart.Items.Count > 0)
                {
                    this.comboSearchPart.Text = this.comboSearchPart.Items[0].ToString();
                }
                else
                {
                    this.comboSearchPart.Text = "";
                }

                m_NewState.m_search_text = this.comboSearchPart.Text;
                this.do_table_search(m_NewState);
            }
            catch (DbViewApplicationException ex)
            {
                displayExceptionMessage(ex, "Clear search");
            }
        }

        private void actionProfile_Click(object sender, System.EventArgs e)
        {
            // Unsaved edits must be settled before the profile view replaces the grid.
            if (!Commit_Changes_with_confirm(false))
                return;

            this.action_Profile(sender, e, false);
        }

        private void actionProfileAll_Click(object sender, System.EventArgs e)
        {
            if (!Commit_Changes_with_confirm(false))
                return;

            this.action_Profile(sender, e, true);
        }

        /// <summary>
        /// Confirms unsaved edits, then restores the previous history entry. Failures are shown in
        /// a message box.
        /// </summary>
        private void actionNavigateBack_Click(object sender, System.EventArgs e)
        {
            if (!Commit_Changes_with_confirm(false))
                return;

            try
            {
                GridState g = m_Navigation.back();
                ResetState(g);
            }
            catch (DbViewApplicationException ex)
            {
                displayExceptionMessage(ex, "Back");
            }
        }

        private void actionNavigateForwards_Click(object sender, System.EventArgs e)
        {
            if (!Commit_Changes_with_confirm(false))
                return;

            // Replays the next history entry after unsaved edits are settled.
            GridState g = m_Navigation.forward();
            ResetState(g);
        }

        private void actionGoto_Click(object sender, System.EventArgs e)
        {
        } 

        private void actionSearchSource_Click(object sender, EventArgs e)
        {
        }

        private void actionAggregated_Click(object sender, EventArgs e)
        {
        }


        private void menuAggregateOps_Popup(object sender, EventArgs e)
        {
        }

        private void menuAggCount_Click(object sender, EventArgs e)
        {
        }

        private void menuAggRange_Click(object sender, EventArgs e)
        {
        }

        private void menuAggSum_Click(object sender, EventArgs e)
        {
        }




        /// <summary>
        /// Windows Forms dialogs and the clipboard need a single-threaded apartment. The optional
        /// first argument is a connection tag to open at startup.
        /// </summary>
        [STAThread]
        static void Main( string[] args )
        {
            string StartupConnectionTag = "";
            if( args.GetLength(0) > 0 )
                StartupConnectionTag = args[0];

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Application.Run(new MainForm(StartupConnectionTag));
        }

        private void results_DataError(object sender, System.Windows.Forms.DataGridViewDataErrorEventArgs e)
        {
        }

        private void results_ColumnHeaderMouseClick(object sender, System.Windows.Forms.DataGridViewCellMouseEventArgs e)
        {
            DataGridView dgv = sender as DataGridView;
            // A click that leaves no column sorted, such as a right-click, has no sort to pass on.
            if (dgv.SortedColumn == null)
                return;
            // SortOrder's name is compared as text, so only 'Descending' counts as descending.
            string name = dgv.SortedColumn.Name;
            string which = dgv.SortOrder.ToString();

            this.TableView.UpdateSort(name, which == "Descending");
        }

        private void miHelpEmail_Click(object sender, EventArgs e)
        {
            try
            {
                // Reading the connection sits inside the try, so a lookup failure is reported like
                // any other error here.
                using (EmailForm ef = new EmailForm( this.GetConnectionInfo() ))
                    ef.ShowDialog(this);
            }
            catch (DbViewApplicationException ex)
            {
                displayExceptionMessage(ex, "Email DBA");
            }
		}

        private void miHelpAbout_Click(object sender, EventArgs e)
        {
            using (AboutBox mb = new AboutBox())
                mb.ShowDialog( this );
        }

        /// <summary>
        /// Only selects every row (Ctrl+A); copying is done separately through Copy.
        /// </summary>
        private void editCopyGrid_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in results.Rows)
            {
                row.Selected = true;
            }
        }

        private void editCopy_Click(object sender, EventArgs e)
        {
            // When GetClipboardContent returns nothing, the clipboard is left unchanged.
            this.CopyCellDataToClipBoard(this.results.GetClipboardContent());
        }

        private bool CopyCellDataToClipBoard(DataObject dataObject)
        {
            if (dataObject == null)
                return false;

            Clipboard.SetDataObject(dataObject);

            return true;
        }

        /// <summary>
        /// Builds the menus, the search panel, the five-pane status bar whose indexes 0–3 are used
        /// by the handlers, the grid with its popup, and the flash timer. It also makes Search the
        /// accept button, so Enter in the form starts a search.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.mainMenu = new System.Windows.Forms.MainMenu(this.components);
            this.File = new System.Windows.Forms.MenuItem();
            this.menuConnect = new System.Windows.Forms.MenuItem();
            this.menuItem9 = new System.Windows.Forms.MenuItem();
            this.fileMru = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.File_Exit = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.editCopyGrid = new System.Windows.Forms.MenuItem();
            this.editCopy = new System.Windows.Forms.MenuItem();
            this.menuView = new System.Windows.Forms.MenuItem();
            this.viewTables = new System.Windows.Forms.MenuItem();
            this.viewBack = new System.Windows.Forms.MenuItem();
            this.viewForward = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.miHelpAbout = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.miHelpEmail = new System.Windows.Forms.MenuItem();
            this.btnGo = new System.Windows.Forms.Button();
            this.thePopup = new System.Windows.Forms.ContextMenu();
            this.miEdit = new System.Windows.Forms.MenuItem();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnClear = new System.Windows.Forms.Button();
            this.comboSearchPart = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tbarImages = new System.Windows.Forms.ImageList(this.components);
            this.menuAggGroup = new System.Windows.Forms.MenuItem();
            this.statusBar1 = new System.Windows.Forms.StatusBar();
            this.fieldId = new System.Windows.Forms.StatusBarPanel();
            this.fieldDesc = new System.Windows.Forms.StatusBarPanel();
            this.fieldType = new System.Windows.Forms.StatusBarPanel();
            this.filterText = new System.Windows.Forms.StatusBarPanel();
            this.working = new System.Windows.Forms.StatusBarPanel();
            this.results = new System.Windows.Forms.DataGridView();
            this.timerConnecting = new System.Windows.Forms.Timer(this.components);
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fieldId)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fieldDesc)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fieldType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.filterText)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.working)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.results)).BeginInit();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.File,
            this.menuItem2,
            this.menuView,
            this.menuItem5});
            // 
            // File
            // 
            this.File.Index = 0;
            this.File.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuConnect,
            this.menuItem9,
            this.fileMru,
            this.menuItem7,
            this.File_Exit});
            this.File.Text = "&File";
            // 
            // menuConnect
            // 
            this.menuConnect.Index = 0;
            this.menuConnect.Text = "&Connect...";
            this.menuConnect.Click += new System.EventHandler(this.fileConnect_Click);
            // 
            // menuItem9
            // 
            this.menuItem9.Index = 1;
            this.menuItem9.Text = "-";
            // 
            // fileMru
            // 
            this.fileMru.Index = 2;
            this.fileMru.Text = "Recent Files";
            // 
            // menuItem7
            // 
            this.menuItem7.Index = 3;
            this.menuItem7.Text = "-";
            // 
            // File_Exit
            // 
            this.File_Exit.Index = 4;
            this.File_Exit.Text = "E&xit";
            this.File_Exit.Click += new System.EventHandler(this.File_Exit_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 1;
            this.menuItem2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.editCopyGrid,
            this.editCopy});
            this.menuItem2.Text = "&Edit";
            // 
            // editCopyGrid
            // 
            this.editCopyGrid.Index = 0;
            this.editCopyGrid.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
            this.editCopyGrid.Text = "Select &all rows";
            this.editCopyGrid.Click += new System.EventHandler(this.editCopyGrid_Click);
            // 
            // editCopy
            // 
            this.editCopy.Index = 1;
            this.editCopy.Text = "&Copy";
            this.editCopy.Click += new System.EventHandler(this.editCopy_Click);
            // 
            // menuView
            // 
            this.menuView.Index = 2;
            this.menuView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.viewTables,
            this.viewBack,
            this.viewForward});
            this.menuView.Text = "&View";
            // 
            // viewTables
            // 
            this.viewTables.Index = 0;
            this.viewTables.Text = "&Tables";
            this.viewTables.Click += new System.EventHandler(this.schemaTables_Click);
            // 
            // viewBack
            // 
            this.viewBack.Index = 1;
            this.viewBack.Text = "&Back";
            this.viewBack.Click += new System.EventHandler(this.actionNavigateBack_Click);
            // 
            // viewForward
            // 
            this.viewForward.Index = 2;
            this.viewForward.Text = "&Forward";
            this.viewForward.Click += new System.EventHandler(this.actionNavigateForwards_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 3;
            this.menuItem5.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miHelpAbout,
            this.menuItem4,
            this.miHelpEmail});
            this.menuItem5.Text = "&Help";
            // 
            // miHelpAbout
            // 
            this.miHelpAbout.Index = 0;
            this.miHelpAbout.Text = "&About";
            this.miHelpAbout.Click += new System.EventHandler(this.miHelpAbout_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 1;
            this.menuItem4.Text = "-";
            // 
            // miHelpEmail
            // 
            this.miHelpEmail.Index = 2;
            this.miHelpEmail.Text = "Email DBA...";
            this.miHelpEmail.Click += new System.EventHandler(this.miHelpEmail_Click);
            // 
            // btnGo
            // 
            this.btnGo.Location = new System.Drawing.Point(146, 3);
            this.btnGo.Name = "btnGo";
            this.btnGo.Size = new System.Drawing.Size(56, 20);
            this.btnGo.TabIndex = 3;
            this.btnGo.Text = "&Search";
            this.btnGo.Click += new System.EventHandler(this.Go_Click);
            // 
            // thePopup
            // 
            this.thePopup.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miEdit});
            // 
            // miEdit
            // 
            this.miEdit.Index = 0;
            this.miEdit.Text = "";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLight;
            this.panel1.Controls.Add(this.btnClear);
            this.panel1.Controls.Add(this.comboSearchPart);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.btnGo);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(796, 26);
            this.panel1.TabIndex = 5;
            // 
            // btnClear
            // 
            this.btnClear.Location = new System.Drawing.Point(208, 3);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(56, 20);
            this.btnClear.TabIndex = 4;
            this.btnClear.Text = "&Clear";
            this.btnClear.Click += new System.EventHandler(this.actionClearSearch_Click);
            // 
            // comboSearchPart
            // 
            this.comboSearchPart.BackColor = System.Drawing.SystemColors.Window;
            this.comboSearchPart.Location = new System.Drawing.Point(0, 0);
            this.comboSearchPart.MaxDropDownItems = 15;
            this.comboSearchPart.Name = "comboSearchPart";
            this.comboSearchPart.Size = new System.Drawing.Size(140, 21);
            this.comboSearchPart.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(368, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(1, 1);
            this.label1.TabIndex = 1;
            // 
            // tbarImages
            // 
            this.tbarImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("tbarImages.ImageStream")));
            this.tbarImages.TransparentColor = System.Drawing.Color.Magenta;
            this.tbarImages.Images.SetKeyName(0, "back2.bmp");
            this.tbarImages.Images.SetKeyName(1, "history.bmp");
            this.tbarImages.Images.SetKeyName(2, "connect.bmp");
            this.tbarImages.Images.SetKeyName(3, "new.bmp");
            this.tbarImages.Images.SetKeyName(4, "Tabls.bmp");
            this.tbarImages.Images.SetKeyName(5, "Views.bmp");
            this.tbarImages.Images.SetKeyName(6, "sp.bmp");
            this.tbarImages.Images.SetKeyName(7, "changeview.bmp");
            this.tbarImages.Images.SetKeyName(8, "filter.bmp");
            this.tbarImages.Images.SetKeyName(9, "group2.bmp");
            this.tbarImages.Images.SetKeyName(10, "agg2.bmp");
            this.tbarImages.Images.SetKeyName(11, "searchSource2.bmp");
            this.tbarImages.Images.SetKeyName(12, "Launch.bmp");
            this.tbarImages.Images.SetKeyName(13, "FieldSelect.bmp");
            // 
            // menuAggGroup
            // 
            this.menuAggGroup.Index = -1;
            this.menuAggGroup.Text = "";
            // 
            // statusBar1
            // 
            this.statusBar1.Location = new System.Drawing.Point(0, 440);
            this.statusBar1.Name = "statusBar1";
            this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.fieldId,
            this.fieldDesc,
            this.fieldType,
            this.filterText,
            this.working});
            this.statusBar1.ShowPanels = true;
            this.statusBar1.Size = new System.Drawing.Size(796, 22);
            this.statusBar1.TabIndex = 7;
            this.statusBar1.PanelClick += new System.Windows.Forms.StatusBarPanelClickEventHandler(this.statusBar1_PanelClick);
            // 
            // fieldId
            // 
            this.fieldId.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
            this.fieldId.Name = "fieldId";
            this.fieldId.Width = 10;
            // 
            // fieldDesc
            // 
            this.fieldDesc.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
            this.fieldDesc.Name = "fieldDesc";
            this.fieldDesc.Width = 10;
            // 
            // fieldType
            // 
            this.fieldType.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
            this.fieldType.Name = "fieldType";
            this.fieldType.Width = 10;
            // 
            // filterText
            // 
            this.filterText.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
            this.filterText.Name = "filterText";
            this.filterText.Width = 10;
            // 
            // working
            // 
            this.working.Name = "working";
            // 
            // results
            // 
            this.results.AllowUserToAddRows = false;
            this.results.AllowUserToOrderColumns = true;
            this.results.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.results.BackgroundColor = System.Drawing.SystemColors.Desktop;
            this.results.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.results.ContextMenu = this.thePopup;
            this.results.Dock = System.Windows.Forms.DockStyle.Fill;
            this.results.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.results.GridColor = System.Drawing.SystemColors.ControlLight;
            this.results.Location = new System.Drawing.Point(0, 26);
            this.results.Name = "results";
            this.results.RowHeadersWidth = 32;
            this.results.RowTemplate.Height = 18;
            this.results.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.results.Size = new System.Drawing.Size(796, 414);
            this.results.TabIndex = 0;
            this.results.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.results_ColumnHeaderMouseClick);
            this.results.CurrentCellChanged += new System.EventHandler(this.results_CurrentCellChanged);
            this.results.ControlAdded += new System.Windows.Forms.ControlEventHandler(this.results_ControlAdded);
            this.results.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.results_MouseDoubleClick);
            this.results.MouseDown += new System.Windows.Forms.MouseEventHandler(this.results_MouseDown);
            // 
            // timerConnecting
            // 
            this.timerConnecting.Interval = 1000;
            this.timerConnecting.Tick += new System.EventHandler(this.timerConnecting_Tick);
            // 
            // MainForm
            // 
            this.AcceptButton = this.btnGo;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(796, 462);
            this.Controls.Add(this.results);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.statusBar1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mainMenu;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Table Explorer: ";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClose);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.fieldId)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fieldDesc)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fieldType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.filterText)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.working)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.results)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
