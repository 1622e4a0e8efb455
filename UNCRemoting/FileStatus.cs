/*
 * Extends GeneralStatus with one file's extension, size, full name and short name. The strings
 * start empty and the size starts at 0 until set.
 */
namespace UNCRemoting
{
    using System;
    using System.Windows.Forms;

    [Serializable]
    public class FileStatus : GeneralStatus
    {
        public string Extension
        {
            get { return extension; }
            set { extension = value; }
        }

        public long FileSize
        {
            get { return fileSize; }
            set { fileSize = value; }
        }

        public string FullName
        {
            get { return fullName; }
            set { fullName = value; }
        }

        public string FileShortName
        {
            get { return fileShortName; }
            set { fileShortName = value; }
        }

        /// <summary>
        /// A long, so sizes past the int range still fit.
        /// </summary>
        private long fileSize = 0;
        private string fullName = string.Empty;
        private string fileShortName = string.Empty;
        private string extension = string.Empty;

    }
}
