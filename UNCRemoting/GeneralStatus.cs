/*
 * Base result type: IsSuccess starts false and Path empty, so a result never filled in reads as
 * failed. Being Serializable, it crosses a remoting boundary as a copy rather than a proxy.
 */
namespace UNCRemoting
{
    using System;
    using System.Windows.Forms;

    [Serializable]
    public class GeneralStatus
    {

        public bool IsSuccess
        {
            get { return isSuccess; }
            set { isSuccess = value; }
        }

        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        private bool isSuccess = false;
        private string path = string.Empty;

    }
}
