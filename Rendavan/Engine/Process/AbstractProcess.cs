using Rendavan.Util.Log;
using Rendavan.Environment;
using Rendavan.Sdk.Event;


namespace Rendavan.Engine.Process
{
    /// <summary>
    /// This Process is the abstract class to abstract all kind of process.
    /// </summary>
    public abstract class AbstractProcess : IProcess
    {
        /// <summary>
        /// Stays null until a caller assigns session; nothing in this class sets it.
        /// </summary>
        private Session processSession = null;
        /// <summary>
        /// Stays null until Logger is assigned. Subclasses such as ActiveUpdateHelloProcess log
        /// through their own field instead.
        /// </summary>
        private RendavanLogger rendavanLogger=null;

        /// <summary>
        /// This method is the contructor of AbstractProcess class
        /// </summary>
        public AbstractProcess()
        {
        }

        /// <summary>
        /// This method is used to set rendavanLogger 
        /// </summary>
        public RendavanLogger Logger
        {
            get { return rendavanLogger; }
            set { rendavanLogger = value; }
        }

        /// <summary>
        /// This method is used to set processSession
        /// </summary>
        public Session session
        {
            get { return processSession; }
            set { processSession = value; }
        }
        
        /// <summary>
        /// This method will be use to pause/resume the process.
        /// </summary>
        /// <param name="bPause">true for pause; false for resume </param>
        /// <returns>return true for being paused successfully. </returns>
        public virtual bool Pause(bool bPause)
        {
            // By default a process cannot pause or resume, so callers must be ready for false.
            return false;
        }

        /// <summary>
        /// This method is used to get IEvent processName
        /// </summary>
        public abstract IEvent progress { get; }

        /// <summary>
        /// This method is used to get processName
        /// </summary>
        public abstract string processName { get; }

        /// <summary>
        /// This method is used to get GroupProcessName
        /// </summary>
        public abstract string GroupProcessName { get; }

        /// <summary>
        /// This method is a Prerequisites of the process type.
        /// </summary>
        public abstract void PreProcess();

        /// <summary>
        /// This method is used to get PostProcess object
        /// </summary>
        public abstract void PostProcess();

        /// <summary>
        /// This method is use to start the process.
        /// </summary>
        public abstract void Start();

        /// <summary>
        /// This method is use to cancel the process.
        /// </summary>
        public abstract void Cancel();
    }
}
