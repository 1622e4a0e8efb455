/*
 * Runs co-requisite processing over the session's update request and passes the resulting pick
 * list on as the response. Start does the work on a separate thread and waits by polling every 300
 * ms, so Cancel can abort that thread. The finished flag set by Cancel makes every later
 * IsFinished check throw UserCancelException. Progress comes from the CoreqProcessor once it
 * exists.
 */
using System;
using System.IO;
using System.Threading;

using System.Collections;
using Telrevex.Util.Log;
using Telrevex.XmlPackageProcessor;

using Rendavan.Beans;
using Rendavan.Coreq;
using Rendavan.Sdk.Event;
using Rendavan.Util.Log;

namespace Rendavan.Engine.Process
{
	public class PackageRecognizerProcess : AbstractProcess
	{		
		private  static RendavanLogger logger = RendavanLogger.Instance;
		
		private const string PROCESS_NAME = "PackageRecognizerProcess";

		private const string GROUP_PROCESS_NAME = "RecognizerGroup";
		

		/// <summary>
		/// Copy of the session request made by PreProcess; when it is null, _Start does nothing.
		/// </summary>
		private ArrayList candidatesAndDeferred = null;
		/// <summary>
		/// Result of CoreqProcessor.ProcessUpdates. If no processing ran it stays null, and
		/// PostProcess then sets no response.
		/// </summary>
		private Update [] pickList = null;

		private CoreqProcessor coreqs = null;

		private bool finished = false;

		private Thread thread = null;	

		public PackageRecognizerProcess()
		{
		}

		public override IEvent progress
		{
			get
			{
				// Reports 0 until _Start creates the processor; after that it takes the
				// processor's event and stamps this process's names on it.
				CommonProcessEvent evt = null;
				if(this.coreqs!=null)
					evt = this.coreqs.Progress;
				else
				{
					evt = new CommonProcessEvent();
					evt.Progress = 0;
				}
				evt.ProcessName = this.processName;
				evt.GroupProcessName = this.GroupProcessName;
				return evt;
			}
		}

		public override void PreProcess()
		{
			if( this.session.UpdateRequest !=null )
			{
				IsFinished();
				this.candidatesAndDeferred = new ArrayList(this.session.UpdateRequest);

				IsFinished();
			}
		}

		public override void PostProcess()
		{
		    IsFinished();
			if(pickList != null)
				this.session.UpdateResponse = new ArrayList(pickList);			
			IsFinished();
		}

		public override void Start()
		{
			IsFinished();
			this.thread = new Thread(new ThreadStart(this._Start));
			IsFinished();
			this.thread.Start();
			IsFinished();
			// Blocks the caller until the worker ends, whether it finished or was aborted by
			// Cancel; the check after the loop then throws if the process was cancelled.
			while(this.thread.IsAlive)
				Thread.Sleep(300);
			IsFinished();
		}

		public void _Start(){
			
			if( this.candidatesAndDeferred !=null )
			{				
				this.coreqs = new CoreqProcessor();
				
				this.pickList = this.coreqs.ProcessUpdates(candidatesAndDeferred.ToArray(typeof(Update)) as Update[]);
			}
		}

		public override void Cancel()
		{
			this.finished = true;
			

			// Aborting needs both the processor and the thread. Otherwise only the flag is set,
			// which still stops the process at the next IsFinished check.
			if(coreqs != null && this.thread != null)
				this.thread.Abort();
			else
				logger.Logger.Log( Level.INFO, "The process cannot be cancelled since it is not running" );
		}

		private void IsFinished()
		{
			if(this.finished)
				throw new UserCancelException("The PackageRecognizer Process has been cancelled");
		}

		public override string processName
		{
			get
			{
				return PROCESS_NAME;
			}
		}

		public override string GroupProcessName
		{
			get
			{
				return GROUP_PROCESS_NAME;
			}
		}

        public static void Main()
        {
            // Builds Update objects from every .xml file in each subfolder of a fixed session
            // folder. It then runs the process on another thread and prints the progress every 500
            // ms until it reaches 100.
            PackageRecognizerProcess pro = new PackageRecognizerProcess();
            Session sess = new Session();
            pro.session = sess;
            string[] dirs = Directory.GetDirectories( @"C:\Archivos de programa\ZalneRia\SystemUpdate\session" );
            ArrayList list = new ArrayList();
            for( int i = 0; i < dirs.Length; i++ )
            {
                DirectoryInfo info = new DirectoryInfo( dirs[i] );
                ArrayList files = new ArrayList( info.GetFiles() );

                foreach( FileInfo file in files )
                {
                    if( file.Extension == ".xml" )
                    {
                        Update up = new Update( dirs[i] + @"\" + file );
                        up.LocalPath = dirs[i];
                        up.FileName = file.Name;
                        list.Add( up );
                    }
                }
            }

            pro.session.UpdateRequest = list;
            pro.PreProcess();
            Thread a = new Thread( new ThreadStart( pro.Start ) );
            a.Start();
            int aux = 0;
            do
            {
                aux = pro.progress.Progress;
                Console.WriteLine( "PROGRESS: " + aux + " %" );
                Thread.Sleep( 500 );
            } while( aux < 100 );

            pro.PostProcess();

            Console.ReadLine();
        }
	}
}
