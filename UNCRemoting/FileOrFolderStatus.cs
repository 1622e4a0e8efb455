/*
 * Extends GeneralStatus with lists of file and folder names. Both start as empty arrays, so
 * readers get no null unless a caller assigns one.
 */
namespace UNCRemoting
{
    using System;
    using System.Windows.Forms;

    [Serializable]
    public class FileOrFolderStatus : GeneralStatus
    {
        public string[] Files
        {
            get { return files; }
            set { files = value; }
        }

        public string[] Folders
        {
            get { return folders; }
            set { folders = value; }
        }

        private string[] files = new string[0];
        private string[] folders = new string[0];

    }
}
