using System;
using System.Data;
using System.Windows.Forms;
using WinFormThreading;

namespace DbView
{
	/// <summary>
	/// Summary description for DataFetchWorker.
	/// </summary>
	public class DataFetchWorker: WinFormThreading.WorkerBase
	{
		private string m_sql;
		private string m_connStr;
		private DbViewBase m_vb;
		private string m_searchText;
		private bool m_searchSource;
		private DataSet m_Dset;
		private ThreadProcessState m_state;


		public DataFetchWorker(ContainerControl sender, System.Delegate senderDelegate, ThreadProcessState state)
			: base(sender, senderDelegate, state)
		{
			m_state = state;
		}

		public string Sql
		{
			get { return this.m_sql; }
			set { this.m_sql = value; }
		}

		public string ConnectionString
		{
			get { return this.m_connStr; }
			set { this.m_connStr = value; }
		}

		public string SearchText
		{
			get { return this.m_searchText; }
			set { this.m_searchText = value; }
		}

		public bool SearchSource
		{
			get { return this.m_searchSource; }
			set { this.m_searchSource = value; }
		}

		public DbViewBase View
		{
			get { return this.m_vb; }
			set { this.m_vb = value; }
		}

		public DataSet DSet
		{
			get { return this.m_Dset; }
			set { this.m_Dset = value; }
		}

		/// <summary>
		/// Runs on the worker thread. Only DbViewApplicationException is caught here and reported
		/// through processState; WorkerBase reports any other exception the same way.
		/// </summary>
		protected override void DoWorkStep(ThreadProcessState processState)
		{
			m_state = processState;

			try
			{
				View.GetMainDSet(ConnectionString, SearchText, SearchSource, out m_Dset);
			}
			catch (DbViewApplicationException apEx)
			{
				processState.setError(apEx);
			}
		}

		/// <summary>
		/// Cancels only a fetch that is working.
		/// </summary>
		public void Cancel()
		{
			if (m_state.IsWorking)
				m_state.cancel();
		}
	}
}
