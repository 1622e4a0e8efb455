/*
 * Carries the manual install instructions that Update.GetManualInstallCommands builds from a
 * package's ManualInstall element: an optional extract command, the install type, the
 * language-selected command line and its user-context flag.
 */
using System;

namespace Rendavan.Beans
{
    public class ManualInstallCommands
    {
        private String manualInstallCommand = null;
        private Telrevex.XmlPackageProcessor.ManualInstallType type = Telrevex.XmlPackageProcessor.ManualInstallType.other;
        /// <summary>
        /// Starts at -1, and GetManualInstallCommands never assigns it, so it stays -1 unless a
        /// caller sets it.
        /// </summary>
        private int rc = -1;
        private bool userContext = false;
        /// <summary>
        /// Stays null for PRELOAD repositories and for packages without an extract command.
        /// </summary>
        private String extractCommand = null;

        public ManualInstallCommands()
        {

        }

        public String ManualInstallCommand
        {
            get { return manualInstallCommand; }
            set { manualInstallCommand = value; }
        }

        public Telrevex.XmlPackageProcessor.ManualInstallType Type
        {
            get { return type; }
            set { type = value; }
        }

        public int RC
        {
            get { return rc; }
            set { rc = value; }
        }

        public bool UserContext
        {
            get { return userContext; }
            set { userContext = value; }
        }

        public string ExtractCommand
        {
            get
            {
                return extractCommand;
            }
            set
            {
                this.extractCommand = value;
            }
        }
    }
}
