/*
 * Extends GeneralStatus with a download size held in a long, which stays 0 until a caller sets it.
 */
namespace UNCRemoting
{
    using System;
    using System.Windows.Forms;

    [Serializable]
    public class DownloadStatus : GeneralStatus
    {

        public long DownloadSize
        {
            get { return size; }
            set { size = value; }
        }
        private long size = 0;
    }
}
