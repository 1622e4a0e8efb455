using System;

using Rendavan.Beans;
using Rendavan.Environment;
using Rendavan.Gui;
using Rendavan.Sdk;
using Rendavan.Util.Log;

using Telrevex.Util;

namespace Rendavan
{
    /// <summary>
    /// Continues the installation of the updates left pending by a package that forced a reboot.
    /// Started from the Run value ContinueAfterReboot as "Rendavan.exe CONTINUEINSTALL [SHOWGUI]".
    /// </summary>
    public class ContinueAfterReboot
    {
        // Run key and value written by the package installer before the reboot
        private const string RUN_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        private const string CONTINUE_AFTER_REBOOT = "ContinueAfterReboot";

        // The installation was started from the GUI
        private const string SHOWGUI = "SHOWGUI";

        private RendavanLogger rendavanLogger = RendavanLogger.Instance;

        public ContinueAfterReboot()
        {
        }

        /// <summary>
        /// Installs the updates with status INSTALL_AFTER_REBOOT, in the install progress screen
        /// when SHOWGUI is given, silently otherwise.
        /// </summary>
        /// <param name="arguments">The arguments after CONTINUEINSTALL</param>
        public void StartAfterReboot(string[] arguments)
        {
            bool showGui = false;
            // SHOWGUI may appear at any position; each argument is trimmed before comparing.
            foreach (string arg in arguments)
                if (StringUtilities.Compare(arg.Trim(), SHOWGUI, true))
                    showGui = true;

            rendavanLogger.Info("Continuing the installation after the reboot, SHOWGUI: " + showGui);

            // The run value is used once; the installer writes it again if another package forces a reboot
            if (!RegistryUtilities.DeleteRegName(RegistryUtilities.REGUTIL_KEYS.HKLM, RUN_KEY, CONTINUE_AFTER_REBOOT))
                rendavanLogger.Info("Delete Registry Run value " + CONTINUE_AFTER_REBOOT + " failed.");

            // Set before branching so both the GUI and the silent paths see the same value.
            EnvironmentManager.PackageFromUser = showGui;

            if (showGui)
            {
                // The GUI path returns without touching SuSdk, so no shutdown happens here.
                GUIManager.StartInstallProgressGUI();
                return;
            }

            SuSdk sdk = null;
            try
            {
                sdk = SuSdk.Instance;
                Update[] updates = sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_AFTER_REBOOT);
                rendavanLogger.Info("Updates to install after the reboot: " + updates.Length);
                if (updates.Length > 0)
                {
                    // The logged statuses come from the returned array, not from the array passed
                    // in.
                    updates = sdk.InstallUpdates(updates, null, null);
                    foreach (Update update in updates)
                        rendavanLogger.Info("Update " + update.Id + ": " + update.Status);
                }
            }
            catch (Exception e)
            {
                // Errors are only logged; the caller gets no exception.
                rendavanLogger.Severe("Error continuing the installation after the reboot", e);
            }
            finally
            {
                // Runs on failure as well, but only if Instance was obtained.
                if (sdk != null)
                    sdk.ShutDownApplication();
            }
        }
    }
}
