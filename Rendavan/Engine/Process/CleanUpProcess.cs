using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;
using Rendavan.Beans;
using Rendavan.Environment;
using Rendavan.Sdk.Event;

namespace Rendavan.Engine.Process
{
    /// <summary>
    /// This process delete the low version updates from updates list.
    /// Usually If the updates in eclient repository is more than one. Base on the option of "Gather all Updates", SS Client will present all the updates. If the option of Gather all Updates is unchecked, then SS client will only present the latest version of updates.  
    /// </summary>
    public class CleanUpProcess : AbstractProcess
    {
        private const string PROCESS_NAME = "CleanUpProcess";
        /// <summary>
        /// the group process name of CleanUpProcess
        /// </summary>
        private string GROUPPROCESSNAME
            = "HelpCenterGroup";

        /// <summary>
        /// This method is the contructor of CleanUpProcess class
        /// </summary>
        public CleanUpProcess() { }

        /// <summary>
        /// This method  is used to get IEvent object
        /// </summary>
        public override IEvent progress
        {
            get
            {
                // Each read builds a new event object.
                CommonProcessEvent monitorableCustomEvent = new CommonProcessEvent();
                monitorableCustomEvent.ProcessName = processName;
                monitorableCustomEvent.GroupProcessName = GROUPPROCESSNAME;
                return monitorableCustomEvent;
            }
        }

        /// <summary>
        /// This method is used to get processName
        /// </summary>
        public override string processName
        {
            get { return PROCESS_NAME; }
        }

        /// <summary>
        /// This method is used to get GroupProcessName
        /// </summary>
        public override string GroupProcessName
        {
            get { return GROUPPROCESSNAME; }
        }
        
        /// <summary>
        /// This method is a Prerequisites of the process type.
        /// </summary>
        public override void PreProcess() { }
        
        /// <summary>
        /// This method sets the session's update response
        /// to the update request without the lower versions
        /// </summary>
        public override void PostProcess()
        {
            // All of the work happens here. PreProcess, Start and Cancel do nothing. A failure
            // inside RemoveLowVersionUpdates leaves UpdateResponse null.
            session.UpdateResponse = RemoveLowVersionUpdates(session.UpdateRequest);
        }
        
        /// <summary>
        /// This method is use to start the CleanUpProcess.
        /// </summary>
        public override void Start() { }
        
        /// <summary>
        /// This method is use to cancel the process.
        /// </summary>
        public override void Cancel() { }

        /// <summary>
        /// This method is used to remove LowVersionUpdates
        /// </summary>
        private IList RemoveLowVersionUpdates(IList update)
        {
            try
            {
                // Entries are keyed by lower-cased package name, so names that differ only in case
                // count as the same package.
                Hashtable hash = new Hashtable();
 
                // A null list throws inside the try and ends in a null result.
                int length = update.Count;
                for (int i = 0; i < length; i++)
                {
                    Update temp = (Update)update[i];
                    // Null entries are skipped and never reach the result.
                    if (temp != null)
                    {
                        string name = temp.Package.Name.ToLower();
                        if (hash.ContainsKey(name))
                        {
                            Update tempDup = (Update)hash[name];
                            Console.WriteLine(tempDup.Package.Version);
                            // Version strings are compared without regard to case. When they are
                            // equal, the higher RepositoryType wins, and on a tie the first entry
                            // seen stays.
                            if (string.Compare(tempDup.Package.Version, temp.Package.Version, true, CultureInfo.InvariantCulture) == 0)
                            {
                                if (temp.RepositoryType > tempDup.RepositoryType)
                                {
                                    hash[name] = temp;
                                }
                            }
                            else if (!Rendavan.Gur.LevelVersionParser.parseVersion(temp.Package.Version + '^', tempDup.Package.Version))
                            {
                                // The stored entry is replaced whenever
                                // LevelVersionParser.parseVersion returns false for the new
                                // version with '^' appended against the stored version.
                                hash[name] = temp;
                            }
                        }
                        else
                        {
                            hash.Add(name, temp);
                        }
                    }
                }
                // The result is an array, so its order follows the Hashtable rather than the
                // input. As an IList it is fixed size, and Add or Remove on it throws.
                object[] retValue = new object[hash.Count];
                hash.Values.CopyTo(retValue, 0);
                return retValue;
            }
            catch (Exception e)
            {
                // Any exception is swallowed here and turned into a null return.
                Console.WriteLine(e.ToString());
                return null;
            }
        }
    }
}
