using System;
using System.Windows.Forms;

using System.Collections;

using Telrevex.Helpcenter;
using Rendavan.Gui.Util;
using System.Threading;

using Telrevex.ConnectionSettings;
using Rendavan.Util;
using Rendavan.Beans;
using Rendavan.Engine.Process;

using Rendavan.Util.Log;
using Rendavan.Sdk.Event;


namespace Rendavan.Engine.Task
{
	/// <summary>
	/// Summary description for Task.
	/// </summary>
	public abstract class Task
	{ 		
		public abstract string Name{ get; }

		/// <summary>
		/// spDelegate receives folder names from the search processes. seDelegate receives the
		/// exception of a failure that IsContinued let pass.
		/// </summary>
		public Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate spDelegate = null;
		public Rendavan.Gui.Util.showErrMsgDelegate seDelegate = null;


		private RendavanLogger rendavanLogger = RendavanLogger.Instance;

		public Task()
		{
			cancel = false;
		
			Session = new Session();
		}

		/// <summary>
		/// Template method wich defines what can be executed before the Task is processed.
		/// </summary>	
		public abstract void PreTask();
		
		/// <summary>
		/// Template method wich defines what can be executed after the Task has processed.
		/// </summary>
		public abstract void PostTask();
		
		
		/// <summary>
		/// The getter from the progress property
		/// </summary>
		/// <returns>The progress of the task. A value between 0-100 in order to handle this information in the GUI</returns>
		public TaskEvent Progress
		{
			get
			{
				TaskEvent evt = new TaskEvent ();

				// processRunning is 1-based, so the finished processes are processRunning - 1,
				// each worth 100 / Count percent. The current process adds its own progress /
				// Count. Example: 10 processes, 4th at 50% gives 300/10 + 50/10 = 35. Needs a
				// current process and a non-empty list.
				evt.Progress = ((processRunning - 1)*100)/((ICollection)ProcessList).Count;

				// An event of none of the four types leaves Event without a sub-event; only the
				// overall progress is set.
				IEvent processEvt = this.CurrentProcess.progress;
				evt.Event = new ProcessEvent ();

				if( processEvt is DownloadProcessEvent )
				{
					evt.Event.DownloadEvent = (DownloadProcessEvent)processEvt;
					
					evt.Event.GroupProcessName = evt.Event.DownloadEvent.GroupProcessName;
					evt.Event.ProcessName = evt.Event.DownloadEvent.ProcessName;
					evt.Event.Progress = evt.Event.DownloadEvent.Progress; 

						
					evt.Progress += evt.Event.DownloadEvent.Progress / ((ICollection)ProcessList).Count;
					evt.Event.CommonEvent = null;
					evt.Event.InstallEvent = null;
				}
				else if( processEvt is InstallProcessEvent )
				{
					evt.Event.InstallEvent = (InstallProcessEvent)processEvt;

					evt.Event.GroupProcessName = evt.Event.InstallEvent.GroupProcessName;
					evt.Event.ProcessName = evt.Event.InstallEvent.ProcessName ;
					evt.Event.Progress = evt.Event.InstallEvent.Progress ; 

	
					evt.Progress += evt.Event.InstallEvent.Progress / ((ICollection)ProcessList).Count;

					evt.Event.CommonEvent = null;
					evt.Event.DownloadEvent = null;
				}
				else if( processEvt is CommonProcessEvent )
				{					
					evt.Event.CommonEvent = (CommonProcessEvent)processEvt;

					evt.Event.GroupProcessName = evt.Event.CommonEvent.GroupProcessName;
					evt.Event.ProcessName = evt.Event.CommonEvent.ProcessName ;
					evt.Event.Progress = evt.Event.CommonEvent.Progress ; 

					
					evt.Progress += evt.Event.CommonEvent.Progress / ((ICollection)ProcessList).Count;


						
					evt.Event.DownloadEvent = null;
					evt.Event.InstallEvent = null;
				}
				else if (processEvt is SearchLocalProcessEvent)
				{
					evt.Event.SearchingEvent = processEvt as SearchLocalProcessEvent;

					evt.Event.GroupProcessName = evt.Event.SearchingEvent.GroupProcessName;
					evt.Event.ProcessName = evt.Event.SearchingEvent.ProcessName;
					evt.Event.Progress = evt.Event.SearchingEvent.Progress;

				
					evt.Progress += evt.Event.SearchingEvent.Progress / ((ICollection)ProcessList).Count;


					evt.Event.CommonEvent = null;
					evt.Event.DownloadEvent = null;
					evt.Event.InstallEvent = null;
				}
				return evt;
			}
		}
		
		public IProcess CurrentProcess
		{
			get { return currentProcess; }
			set { currentProcess = value; }
		}

		public IList Request
		{
			get { return request; }
			set { request = value; }
		}

		public IList Response
		{
			get { return response; }
			set { response = value; }
		}

		public IList ProcessList
		{
			get {return processList;}
			set	{processList = value;}
		}

		/// <summary>
		/// Require the task to cancel its current process
		/// </summary>
		public void Cancel()
		{
			// The flag is checked before each process starts, and the running process is asked to
			// cancel itself.
			this.cancel = true;
			if(this.CurrentProcess != null)
				this.CurrentProcess.Cancel();
		}

		/// <summary>
		/// Pause or resume the current process.
		/// </summary>
		/// <param name="bPause">True to pause, false to resume</param>
		/// <returns>True if The process was paused / resumed sucessfull, false if it could'n</returns>
		public bool Pause(bool bPause)
		{
			bool bret = false;
			if(this.CurrentProcess != null)
				bret = this.CurrentProcess.Pause(bPause);
			return bret;
		}
		
		/// <summary>
		/// exposed method to the GUI layer. This method defines the entire proccess
		/// for execute a task
		/// </summary>
		public void StartExecution()
		{
			try
			{
				rendavanLogger.Info("PreTask");		
				PreTask();
				rendavanLogger.Info("Start");		
				Start();
				// Only reached on success; a failure leaves running as it was.
				this.running = false;
				rendavanLogger.Info("PostTask");		
				PostTask();				
				
			}
			catch(Exception ex)
			{
				// CurrentProcess is null when the failure came before any process was started.
				if(CurrentProcess == null)
				{
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.FATAL, "An error occurred while the task: "
						+ Name + " was executed the message from exception is" + ex.Message , ex);
				}
				else
				{
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.FATAL, "An error occurred while the task: "
						+ Name + " executed the process: " + this.CurrentProcess.processName
						+ "the message from exception is" + ex.Message , ex);
				}				
				throw ex;
			}  
		}
		
		
		public bool Running
		{
			get
			{
				return running;
			}
			set
			{
				running = value;
			}
		}

		public Session Session
		{
			get
			{
				return session;
			}
			set
			{
				session = value;
			}
		}

		public IList Deferred
		{
			get{ return deferred; }
			set{ deferred = value; }
		}

		/// <summary>
		/// Method which define what can be executed in order to know if
		/// the task continue the processing.
		/// </summary>
		protected virtual bool IsContinued(IProcess iprocess)
		{
			// By default any process failure ends the task.
			return false;
		}

		/// <summary>
		/// Method that defines what processes of this abstract class will be executed and it's order.
		/// </summary>
		private void Start ()
		{
			rendavanLogger.Info("Starting the task");
			this.processRunning = 0;

			// Same object as Session, so all processes share one session.
			Session sessionBack = this.Session;

			this.Session.UpdateRequest = this.Request;
			this.Session.DeferredUpdates = this.Deferred;

			if(this.Session.UpdateRequest == null)
				this.Session.UpdateRequest = new ArrayList();

				// Runs whether or not the request was null, so each start begins with an empty
				// response.
				this.Session.UpdateResponse = new ArrayList();

	
			foreach (IProcess process in this.ProcessList)
			{
				try
				{					
                    // Cancel is only seen between processes; the one running must stop on its own
                    // Cancel.
                    if (cancel == true)
                    {
                        break;
                    }
				
					this.CurrentProcess = process;
					rendavanLogger.Info("The current process is:" + this.CurrentProcess.processName);

					// Incremented before the process runs, so Progress counts it as current.
					processRunning ++;

					
					this.CurrentProcess.session = sessionBack;
					rendavanLogger.Info("Executing the PreProcess " + this.CurrentProcess.processName); 
					this.running = true; //necesita para el pause					
					this.CurrentProcess.PreProcess();
			
					
					rendavanLogger.Info("Executing the StartProcess " + this.CurrentProcess.processName);						
					this.CurrentProcess.Start();
					
					rendavanLogger.Info("Executing the PostProcess " + this.CurrentProcess.processName);
					this.CurrentProcess.PostProcess();
		  
					//Copying the response in the next request.
					this.Session.UpdateRequest = new ArrayList (this.CurrentProcess.session.UpdateResponse);
					

					// Cleared after it was copied into the next request, but kept after the last
					// process so Response can take it.
					if(processRunning < this.ProcessList.Count)
					{
						rendavanLogger.Info("The size for the UpdateResponse is " + this.Session.UpdateResponse.Count );
						this.Session.UpdateResponse.Clear();
					}
					rendavanLogger.Info("The process " + this.CurrentProcess.processName + "has been finished."); 
				}
                catch (System.Exception ex)
				{					
					// Proxy failures get a specific log line only from these two process types.
					// Every failure still goes through IsContinued.
					if(this.CurrentProcess is HelpCenterQuestProcess || this.CurrentProcess is HelloProcess)
					{
						if(ex is ProxyAuthenticationException)
							rendavanLogger.Severe("Failed to download update from support center: proxy authentication failed, incorrect username or password!", ex);
						if(ex is ProxyAuthenticationCanceledException)
							rendavanLogger.Severe("Failed to download update from support center: proxy authentication failed, user cancel authentication process!", ex);
						if(ex is ProxyConnectionException)
							rendavanLogger.Severe("Failed to download update from support center: failed to connect to proxy!", ex);
					}
					if(this.CurrentProcess is HelpCenterIndexRepositoryProcess)
						rendavanLogger.Severe("Failed to download update from local repository", ex);

					// IsContinued is called once per failure, since subclasses count the calls.
					// The GUI gets the exception after a 1.5 second wait. Otherwise the exception
					// ends Start and is logged again by StartExecution.
					if(IsContinued(process)){
						if(this.seDelegate != null){
							System.Threading.Thread.Sleep(1500);
							this.seDelegate.Invoke(ex);
						}
					}else{
						throw ex;
					}					
				}
			}
			
			// After a cancel this is the response of the last process started.
			this.Response = new ArrayList(CurrentProcess.session.UpdateResponse);
		}

		private IProcess currentProcess;
		private IList request;
		private IList response;
		
		private bool running;
		private IList processList;

		/// <summary>
		/// variable to restore the session
		/// </summary>
		private Session session;

		/// <summary>
		/// Indicates the index of the process that is running
		/// </summary>
		private int processRunning;

		/// <summary>
		/// Container with the deferred updates
		/// </summary>
		private IList deferred;

        private bool cancel;
	}

}
