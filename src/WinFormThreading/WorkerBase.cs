using System;
using System.Windows.Forms;
using System.Threading;


namespace WinFormThreading
{
	public class ThreadProcessState
	{
		public enum state { ready, working, done, cancelled, errored };
		private state m_state;
		/// <summary>
		/// Defaults to 1 so the base loop runs a single step.
		/// </summary>
		private int m_totalSteps = 1;
		private int m_currentStep;
		private object m_userData;
		private System.Exception m_Exception;

		public ThreadProcessState() { }

		#region properties

		public int TotalSteps
		{
			set { m_totalSteps = value; }
			get { return m_totalSteps; }
		}

		public int CurrentStep
		{
			set { m_currentStep = value; }
			get { return m_currentStep; }
		}

		public state State { get { return m_state; } }

		public bool IsDone { get { return m_state == state.done; } }

		public bool IsCancelled { get { return m_state == state.cancelled; } }

		public bool IsErrored { get { return m_state == state.errored; } }

		public bool IsAborted { get { return m_state == state.cancelled || m_state == state.errored; } }

		public bool IsWorking { get { return m_state == state.working; } }

		public object UserData
		{
			get
			{
				return m_userData;
			}
			set
			{
				m_userData = value;
			}
		}

		public System.Exception Exception
		{
			get
			{
				return m_Exception;
			}
			set
			{
				m_Exception = value;
			}
		}

		#endregion

		#region interface

		public void onStartWork()
		{
			m_currentStep = 0;
			m_state = state.ready;
		}

		public void cancel()
		{
			m_state = state.cancelled;
		}

		public void start()
		{
			m_state = state.working;
		}

		public void finish()
		{
			m_state = state.done;
		}

		/// <summary>
		/// A cancelled state is kept, so an exception recorded after cancel still reports
		/// IsCancelled.
		/// </summary>
		public void setError(System.Exception ex)
		{
			m_Exception = ex;
			if (m_state != state.cancelled)
			{
				m_state = state.errored;
			}
		}

		#endregion

	}

	/// <summary>
	/// Runs work steps on a background thread and reports progress to the owning form.
	/// </summary>
	public class WorkerBase
	{
		private ContainerControl m_sender;
		private Delegate m_senderDelegate;
		private ThreadProcessState m_processState;

		public WorkerBase()
		{
		}

		public WorkerBase(ContainerControl sender, Delegate senderDelegate, ThreadProcessState state)
		{
			m_sender = sender;
			m_senderDelegate = senderDelegate;
			m_processState = state;
		}


		/// <summary>
		/// start the thread
		/// </summary>
		public void KickOffThread()
		{
			// Uses the parameterless RunProcess, so the sender, delegate and state must already
			// have come from the three-argument constructor.
			Thread thread = new Thread(new ThreadStart(RunProcess));
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// wrapper for thread entry point
		/// </summary>
		/// <param name="obj"></param>
		public void RunProcess(object obj)
		{
			// Expects object[] { Form, Delegate, ThreadProcessState }. Unlike the parameterless
			// overload, it does not reset the state via onStartWork.
			Thread.CurrentThread.IsBackground = true;
			Object[] input = (Object[])obj;
			m_sender = (Form)input[0];
			m_senderDelegate = (Delegate)input[1];
			m_processState = (ThreadProcessState)input[2];

			LocalRunProcess();
		}

		/// <summary>
		/// called when testing in main thread
		/// </summary>
		public void RunProcess()
		{
			Thread.CurrentThread.IsBackground = true;
			m_processState.onStartWork();
			LocalRunProcess();
		}

		/// <summary>
		/// derived classes should override this to do the desired processing
		/// </summary>
		protected virtual void LocalRunProcess()
		{
			// A cancel that came before the thread got here is kept.
			if (!m_processState.IsCancelled)
				m_processState.start();
			// The abort check runs before each step. A step that cancels, errors or throws
			// therefore ends the loop once it returns.
			for (int i = 0; i < m_processState.TotalSteps && !m_processState.IsAborted; i++)
			{
				m_processState.CurrentStep = i;
				try
				{
					DoWorkStep(m_processState);
				}
				catch (Exception ex)
				{
					m_processState.setError(ex);
				}

				// The intermediate callback is skipped after the last step because the final
				// callback below always fires. For example, TotalSteps=3 with no abort gives
				// callbacks after steps 0 and 1, plus the final one, for 3 in total.
				if (i < m_processState.TotalSteps - 1 && m_processState.State == ThreadProcessState.state.working)
					Callback();
			}

			if (!m_processState.IsAborted)
			{
				m_processState.finish();
			}
			Callback();
		}

		/// <summary>
		/// derived classes should override this to do the desired processing
		/// </summary>
		/// <param name="processState"></param>
		protected virtual void DoWorkStep(ThreadProcessState processState)
		{
			Thread.Sleep(200);
		}

		/// <summary>
		/// ask owner to update the progress bar
		/// </summary>
		protected void Callback()
		{
			// BeginInvoke queues the delegate on the form's thread and returns at once. The form
			// receives the same state object that this thread keeps changing.
			m_sender.BeginInvoke(m_senderDelegate, new Object[] { m_processState });
		}
	}
}
