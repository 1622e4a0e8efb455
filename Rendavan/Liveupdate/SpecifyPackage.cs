/*
 * Parses the package ids given on the command line, asks the SDK for the updates that apply to
 * this system, keeps those whose own id or a child's id is listed, and opens the pick list with
 * them. The ids are kept in a lower-case list shared by StartSpecifyPackage and the recursive
 * IsSpecifiedPackage, so the list must be filled before any update is matched. When no id is given
 * nothing is searched. When nothing matches, the application is shut down and an up-to-date
 * message is shown. If the license notice is refused, the run also ends before the pick list.
 */
using System;
using System.Collections;

using Rendavan.Util.Log;
using Rendavan.Beans;
using Rendavan.CommandLine;
using Rendavan.Environment;
using Rendavan.Sdk;
using Rendavan.Gui;
using Rendavan.Gui.FlowScreens;
using Rendavan.Gui.Util;
using Telrevex.Nls;

namespace Rendavan.Liveupdate
{
    /// <summary>
    /// Searches only the packages given by id ("Rendavan.exe /PACKAGE id1 id2 ...")
    /// and shows them in the pick list.
    /// </summary>
    public class SpecifyPackage
    {
        private RendavanLogger rendavanLogger = RendavanLogger.Instance;

        //ids of the packages to search, in lower case
        private ArrayList packageIds = new ArrayList();

        public SpecifyPackage()
        {

        }

        /// <summary>
        /// This method will return if the update is one of the specified packages or has one as a child
        /// </summary>
        /// <param name="update"></param>
        /// <returns></returns>
        private bool IsSpecifiedPackage(Update update)
        {
            // Matching ignores case only because both the ids in packageIds and update.Id are
            // lowered before they are compared. An update matches when its own id is listed or
            // when any child from its detector matches, at any depth.
            bool response = false;
            try
            {
                // An update whose Id is null throws here, and the catch below counts it as not
                // specified instead of stopping the whole search.
                response = packageIds.Contains(update.Id.ToLower());
                if (response)
                {
                    //A declined or deferred update is listed too when it is asked for
                    if (update.Status == UpdateStatus.DECLINED ||
                        update.Status == UpdateStatus.DEFERRED)
                        update.IsSpecified = true;
                }
                else if (update.Detector != null && update.Detector.ChildUpdates != null)
                {
                    // The loop stops at the first matching child. A matched child that is declined
                    // or deferred gets IsSpecified from the recursive call, while the parent is
                    // what the caller receives as the match.
                    foreach (Update upd in update.Detector.ChildUpdates)
                    {
                        response = IsSpecifiedPackage(upd);
                        if (response)
                            break;
                    }
                }
            }
            catch
            {
                // Any exception, including one raised while a child is checked, makes the whole
                // update count as not specified.
                response = false;
            }
            return response;
        }

        /// <summary>
        /// Searches the specified packages and shows the pick list with them.
        /// </summary>
        /// <param name="arguments">The ids of the packages</param>
        public void StartSpecifyPackage(string[] arguments)
        {
            rendavanLogger.Info("Starting the search of the specified packages");
            try
            {
                GUIManager.InitializeGUI();

                // Cleared so that a second call does not keep the ids of an earlier one. Each
                // argument may hold several comma-separated ids; blanks are dropped and the rest
                // are trimmed and lowered, so {"ABC1, def2", ","} gives ["abc1", "def2"].
                packageIds.Clear();
                foreach (string arg in arguments)
                    foreach (string id in arg.Split(','))
                        if (id.Trim() != "")
                            packageIds.Add(id.Trim().ToLower());

                if (packageIds.Count == 0)
                {
                    rendavanLogger.Info("No package was specified");
                    return;
                }
                // ToArray(typeof(string)) turns the ArrayList of objects into the string[] that
                // String.Join takes.
                rendavanLogger.Info("Specified packages: " + String.Join(" ", (string[])packageIds.ToArray(typeof(string))));

                SuSdk sdk = SuSdk.Instance;
                SystemProperties sp = sdk.GetSystemProperties();
                rendavanLogger.Info("The System Properties are:\n" + sp.Mtm + "\n" + sp.Os + "\n" + sp.OsLanguage);
                Update[] updates = sdk.GetApplicableUpdates(null, null);

                ArrayList specified = new ArrayList();
                // Only top-level updates are collected, so a match found on a child adds its
                // parent to the list.
                foreach (Update update in updates)
                    if (IsSpecifiedPackage(update))
                        specified.Add(update);
                rendavanLogger.Info("Specified packages found: " + specified.Count);

                if (specified.Count == 0)
                {
                    // With no match the SDK is shut down and the up-to-date text is shown; the
                    // pick list is never opened.
                    sdk.ShutDownApplication();
                    Messages.ShowStaticMessage(ResourceManager.GetString("UP_TO_DATE_EXP_TEXT"),
                                               ResourceManager.ProductName,
                                               "",
                                               Messages.MessageType.INFORMATION,
                                               false);
                    return;
                }

                //The same license notice the command line shows before its pick list
                rendavanLogger.Info("Display pick list license notice? " + EnvironmentManager.Instance.DisplayLicenseNotice);
                // The notice is shown only when the environment setting compares equal to "yes".
                // When ShowLicense returns false, the SDK is shut down and the run ends without
                // the pick list.
                if (Telrevex.Util.StringUtilities.Compare(EnvironmentManager.Instance.DisplayLicenseNotice, "yes", true) && !new CommandLineParameters().ShowLicense(true))
                {
                    sdk.ShutDownApplication();
                    return;
                }

                // The ArrayList is converted to a typed Update[] for the pick list.
                GUIManager.StartPickListGUI((Update[])specified.ToArray(typeof(Update)));
            }
            catch (LanguageNotFoundException lnfe)
            {
                // These two exceptions concern loading of language resources, so the message is a
                // literal English string rather than a ResourceManager lookup.
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.",
                                           "System Update",
                                           "",
                                           Messages.MessageType.ERROR,
                                           false);

                rendavanLogger.Severe("Critical Nls problem detected.", lnfe);
            }
            catch (ResourceNotLoadedException rnle)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.",
                                           "System Update",
                                           "",
                                           Messages.MessageType.ERROR,
                                           false);

                rendavanLogger.Severe("Critical Nls problem detected.", rnle);
            }
            catch (Exception e)
            {
                // Any other error is only logged: no message is shown and the method returns
                // normally.
                rendavanLogger.Severe("Error searching the specified packages", e);
            }
        }
    }
}
