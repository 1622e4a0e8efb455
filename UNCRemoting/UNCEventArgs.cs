/*
 * Defines the actions a Connector event can carry and the event arguments that pair one action
 * with its payload object.
 */
namespace UNCRemoting
{
    using System;

    public enum UNCAction
    {
        Connect,
        DownloadBean,
        DownloadFile,
        IsFileExist,
        IsFolderExist,
        GetFilesInFolder,
        GetSubFolder,
        QueryFile,
        LaunchIE,
        CheckFileOrFolderExist,

        None,

        /// <summary>
        /// These aliases reuse earlier members' values; for example CheckFile, PathExist and
        /// IsFileExist are all 3, so code cannot tell them apart at runtime.
        /// </summary>
        UNCDOWNLOAD = DownloadBean,
        Download = DownloadFile,
        PathExist = IsFileExist,
        CheckFile = IsFileExist,
        CheckFolder = IsFolderExist,
        Files = GetFilesInFolder,
        Folders = GetSubFolder,
        FileStatus = QueryFile,
        RUN_URL = LaunchIE,
        ACT_NONE = LaunchIE
    }

    [Serializable]
    public class UNCEventArgs : EventArgs
    {

        public UNCAction CurrentAction
        {
            get { return currentAction; }
        }

        public object CurrentEventObject
        {
            get { return eventObject; }
        }

        private object eventObject = null;


        private UNCAction currentAction = UNCAction.None;


        /// <summary>
        /// Both values are fixed here, since the properties have no setters; Serializable lets the
        /// arguments cross a remoting boundary by copy.
        /// </summary>
        public UNCEventArgs(UNCAction action, object obj)
        {
            this.eventObject = obj;
            this.currentAction = action;
        }
    }
}
