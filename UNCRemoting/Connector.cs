/*
 * Exposes one remotable object through which either side raises UNCEvent, carrying a UNCAction and
 * a payload, and which also holds a shared Current object. Because it derives from
 * MarshalByRefObject, remote callers work through a proxy to a single instance. DoEvent called
 * remotely therefore runs the handlers subscribed in the hosting process.
 */
namespace UNCRemoting
{
    using System;

    [Serializable]
    public class Connector : MarshalByRefObject 
    {
        /// <summary>
        /// At least one handler must be subscribed before DoEvent is called; with none the event is
        /// null and raising it throws NullReferenceException.
        /// </summary>
        public event UNCEventHandler UNCEvent;

        public object Current
        {
            get { return current; }
            set { current = value; }
        }

        /// <summary>
        /// Returning null gives the object no lease, so the remoting runtime does not expire it
        /// while the host runs.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Every branch, default included, raises UNCEvent with the action it received and eventObj
        /// unchanged; CheckFileOrFolderExist and None reach default.
        /// </summary>
        public void DoEvent(UNCAction action, object eventObj)
        {
            switch (action)
            {
                case UNCAction.Connect:
                    this.UNCEvent(this, new UNCEventArgs(UNCAction.Connect, eventObj));
                    break;
                case UNCAction.DownloadBean:
                    this.UNCEvent(this, new UNCEventArgs(UNCAction.DownloadBean, eventObj));
                    break;
                case UNCAction.DownloadFile:
                    this.UNCEvent(this, new UNCEventArgs(UNCAction.DownloadFile, eventObj));
                    break;
                case UNCAction.IsFileExist:
                    this.UNCEvent(this, new UNCEventArgs(UNCAction.IsFileExist, eventObj));
                    break;
                case UNCAction.IsFolderExist:
                    this.UNCEvent(this, new UNCEventArgs(UNCAction.IsFolderExist, eventObj));
                    break;
                case UNCAction.GetFilesInFolder:
                    this.UNCEvent(this, new UNCEventArgs(UNCAction.GetFilesInFolder, eventObj));
                    break;
                case UNCAction.GetSubFolder:
                    this.UNCEvent(this, new UNCEventArgs(UNCAction.GetSubFolder, eventObj));
                    break;
                case UNCAction.QueryFile:
                    this.UNCEvent(this, new UNCEventArgs(UNCAction.QueryFile, eventObj));
                    break;
                case UNCAction.LaunchIE:
                    this.UNCEvent(this, new UNCEventArgs(UNCAction.LaunchIE, eventObj));
                    break;
                default:
                    this.UNCEvent(this, new UNCEventArgs(action, eventObj));
                    break;
            }
        }


        private object current = null;


        public delegate void UNCEventHandler(object sender, UNCEventArgs e);

    }
}
