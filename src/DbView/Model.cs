using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Xml.Serialization;
using WinFormThreading;

namespace DbView
{
	/// <summary>
	/// All methods in this class are safe without
	///    a main form present in the model.
	/// </summary>
	public class Model
	{
		private const string XML_CONFIG_FILE = "DbViewData.xml";
		private const string TEMPLATE_FILE = "DbViewTemplates.txt";

		private const string LEGACY_CONFIG_FILE = "DbView.opt";

		private MainForm m_AppForm;
		private string m_AppPath;

		private string m_ConnectionString;

		private string m_NamePart;
		private string m_SourceSearchString;

		private FileSystemWatcher ConfigFileWatcher;

		private ConnectionListMgr m_ConnectionMgr;

		private ArrayList m_DbViewCollection;

		private DbViewBase m_DbView;

		public string ConnectionString
		{
			get { return this.m_ConnectionString; }
			set { this.m_ConnectionString = value; }
		}

		public ArrayList DbViewCollection
		{
			get{return this.m_DbViewCollection;}
		}

		public DbViewBase DbView
		{
			get{return this.m_DbView;}
			set{this.m_DbView = value;}
		}

		public string NamePart
		{
			get{return this.m_NamePart;}
			set{this.m_NamePart = value;}
		}

		public string SourceSearchString
		{
			get{return this.m_SourceSearchString;}
			set{this.m_SourceSearchString = value;}
		}

		public ConnectionListMgr ConnectionList
		{
			get { return m_ConnectionMgr; }
		}

		public string XmlConfigFile
		{
			get { return m_AppPath + "\\" + XML_CONFIG_FILE; }
		}

		public string TemplateFile
		{
			get { return m_AppPath + "\\" + TEMPLATE_FILE; }
		}

		public Model(string AppPath, MainForm AppForm)
		{
			m_AppForm = AppForm;
			m_AppPath = AppPath;
			m_ConnectionString = "";
			m_SourceSearchString = "";

			m_ConnectionMgr = new ConnectionListMgr("");

			// The config has to be loaded before the watcher starts, so the initial load does not
			// trigger a reload.
			LoadAllConfigFromFile();

			InitialiseWatcher();
		}

		private void InitialiseWatcher()
		{
			ConfigFileWatcher = new FileSystemWatcher();
			ConfigFileWatcher.Path = Path.GetDirectoryName(XmlConfigFile);
			ConfigFileWatcher.Filter = Path.GetFileName(XmlConfigFile);
			// A new file or a rewrite in place raises an event.
			ConfigFileWatcher.NotifyFilter = NotifyFilters.CreationTime | NotifyFilters.LastWrite;
			ConfigFileWatcher.Changed += new FileSystemEventHandler(ConfigFileWatcher_Changed);
			ConfigFileWatcher.EnableRaisingEvents = true;
		}

		/// <summary>
		/// No other objects need to know how the configuration file is structured.
		/// Load the various components as needed
		/// </summary>
		public void LoadAllConfigFromFile()
		{
			// A failure to load or port is shown to the user; the model can then be left with no
			// connections or with a partly loaded state.
			try
			{
				ConfigDoc.Instance.LoadConfig(XmlConfigFile);
				Legacy_Port_Config();

				LoadConnections();
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, XmlConfigFile, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		public void LoadConnections()
		{
			m_ConnectionMgr.Load();
		}

		public void SaveConfig()
		{
			// The watcher is off while saving, so the app's own save does not trigger a reload.
			ConfigFileWatcher.EnableRaisingEvents = false;
			ConfigDoc.Instance.SaveConfig(XmlConfigFile);
			ConfigFileWatcher.EnableRaisingEvents = true;
		}

		public bool ViewExists(ViewParams tgt, string connTag)
		{
			string tgtName = tgt.ToString();

			string objName;
			foreach(DbViewBase dbv in m_DbViewCollection)
			{
				objName = dbv.ViewParams.ToString();
				if (objName.CompareTo(tgtName) == 0)
				{
					if (dbv.ViewParams.Connection == connTag)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Appends " (1)", " (2)" and so on until no view has the name. For "Orders", when "Orders"
		/// and "Orders (1)" are taken, the result is "Orders (2)".
		/// </summary>
		public string CheckChangeDuplicateName(string targetName)
		{
			// add dedupe serial number until unique
			int dedupSeq = 0;
			string useName;
			while(true)
			{
				bool gotOne = true;
				if (dedupSeq == 0)
				{
					useName = targetName;
				}
				else
				{
					useName = string.Format("{0} ({1})", targetName, dedupSeq);
				}
				foreach(DbViewBase view in m_DbViewCollection)
				{
					if (view.ViewParams.Name.CompareTo(useName) == 0)
					{
						gotOne = false;
					}
				}
				if (gotOne)
				{
					break;
				}
				dedupSeq++;
			}

			return useName;
		}

		public void SaveViewInfo()
		{
		}

		/// <summary>
		/// reload automatically
		/// Cannot pass Model to worker thread - it cannot invoke
		///    Resolve type as was loaded in the AppDomain created
		///    for the MainForm instance not the worker.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="e"></param>
		private void ConfigFileWatcher_Changed(object source, FileSystemEventArgs e)
		{
			// The reload runs on the main form's thread, which uses the config and the connections,
			// and only while that form lives.
			if (m_AppForm == null || !m_AppForm.IsHandleCreated)
				return;
			// A wait of 0.5 to 2.5 seconds lets the writer finish with the file before it is
			// reread. This runs on the watcher's thread, not the UI thread.
			Random rnd = new Random();
			int rndVal = (int) (2000.0*rnd.NextDouble());
			System.Threading.Thread.Sleep(500 + rndVal);
			if (m_AppForm.IsHandleCreated)
				m_AppForm.BeginInvoke(new MethodInvoker(LoadAllConfigFromFile));
		}

		/// <summary>
		/// Convert a .opt file to xml
		/// All connections and view sets are output to
		/// an appropriate DbViewData.xml
		/// </summary>
		private void Legacy_Port_Config()
		{
			// Porting happens only while the XML has no connections and the manager still holds
			// some, which means they came from elsewhere than this document.
			if (ConfigDoc.Instance.Connections.ChildNodes.Count > 0)
			{
				return;
			}

			if (m_ConnectionMgr.Count == 0)
			{
				return;
			}

			// convert .opt to xml - this will destroy any comments
			// formating and any references section
			m_ConnectionMgr.Save();
			SaveViewInfo();

			ConfigDoc.Instance.SaveConfig(XmlConfigFile);
		}

		/// <summary>
		/// Now obsolete
		/// </summary>
		public string Legacy_ConfigFile
		{
			get { return m_AppPath + "\\" + LEGACY_CONFIG_FILE; }
		}

		/// <summary>
		/// Now obsolete
		/// </summary>
		private void Legacy_InitDefaultViewObjectCollection()
		{
		}

		/// <summary>
		/// Obsolete - Legacy code : was in the connections section
		/// of legacy .opt file
		/// </summary>
		public void Legacy_SaveConnections()
		{
		}

		/// <summary>
		/// Legacy .opt only code
		/// </summary>
		public void Legacy_SaveFavouriteInfo()
		{
		}

		/// <summary>
		/// Obsolete since all view info is now stored in DbViewData.xml
		/// </summary>
		private void Legacy_SaveViewInfo()
		{
		}
	}
}
