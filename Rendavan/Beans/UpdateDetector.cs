/*
 * Tracks, for one update, whether it is already installed, whether its corequisite updates are
 * satisfied, and which other candidate updates require it. LoadCoreqDependency runs the GUR2
 * evaluations and stores the installed flag, the dependence flag and the corequisite list; it may
 * also rewrite the package severity. DetectDependence then walks the corequisites through their
 * own detectors, and RemovedInstalledCoreqs drops corequisites already installed.
 * CalculateUpdateSeverityOverride uses whatever GUR2 the last Load call stored in gur, so a Load
 * method must run first.
 */
using System;
using System.Collections;
using System.IO;
using Rendavan.Gur;
using Rendavan.Util.Log;
using Telrevex.Util.Log;
using Telrevex.XmlPackageProcessor;

namespace Rendavan.Beans
{
    public class UpdateDetector
    {
        public UpdateDetector(Update aUpdate)
        {
            update = aUpdate;
            rendavanLog = RendavanLogger.Instance;
            // Until LoadCoreqDependency runs, the update counts as installed, and DetectDependence
            // reports false.
            detectInstalled = true;
            detectDependence = false;
        }

        public Update[] ChildUpdates 
        {
            get
            {
                // Keeps the candidates other than this update whose corequisites contain one with
                // this package's name and version. For example, with candidates A, B and C where
                // only B lists this package, the result is [B]. The loop runs backwards so
                // removals don't shift unvisited items.
                ArrayList children = new ArrayList(GUR2.CandidateUpdates);
                for (int i = children.Count-1; i >= 0; i--)
                {
                    Update aUpdate = (Update) children[i];
                    if ((aUpdate != update) && (aUpdate.Detector.CoreqUpdates != null))
                    {
                        bool depFound = false;
                        foreach (Update corUpdate in aUpdate.Detector.CoreqUpdates)
                        {
                            depFound = depFound || ((corUpdate.Package.Name == update.Package.Name) && (corUpdate.Package.Version == update.Package.Version));
                        }

                        if (!depFound)
                        {
                            children.Remove(aUpdate);
                        }
                    }
                    else
                    {
                        children.Remove(aUpdate);
                    }
                }

                return children.ToArray(typeof(Update)) as Update[];
            }
        }

        public Update[] CoreqUpdates
        {
            get {return coreqUpdates;}
        }

        public bool DetectDependence
        {
            get
            {
                // The flag stops endless recursion when corequisites refer back to this update; a
                // re-entrant call just returns the stored value. The result is stored, so once
                // false it stays false. For example, if X is installed but Y is neither installed
                // nor dependence-satisfied, the result becomes false.
                if (!evaluatingDependence && (CoreqUpdates != null) && (CoreqUpdates.Length > 0))
                {
                    evaluatingDependence = true;
                    for (int i = 0; i < CoreqUpdates.Length; i++)
                    {
                        detectDependence = detectDependence && (CoreqUpdates[i].Detector.DetectInstalled || 
                            CoreqUpdates[i].Detector.DetectDependence);
                        if (!detectDependence)
                        {
                            break;
                        }
                    }
                    evaluatingDependence = false;
                }

                return detectDependence;
            }
        }

        public bool DetectInstalled
        {
            get {return detectInstalled;}
        }

        private SeverityType CalculateUpdateSeverityOverride()
        {
            SeverityType updaterSeverity = update.Package.Severity.Type;
            SeverityType severity = updaterSeverity;
            bool overrideApplied = false;
            try
            {
                // Any exception here, including one from building the FileInfo or evaluating the
                // override, is logged, and the package's own severity is returned.
                FileInfo file = new FileInfo(update.LocalPath);

                if (gur.EvaluateSeverityOverride())
                {
                    overrideApplied = true;
                    SeverityOverrideElement severityOverride = update.Package.SeverityOverride;
                    severity = severityOverride.Type;
                }
            }
            catch (Exception ex)
            {
                rendavanLog.Logger.Log(Level.CRITICAL, "Problem processing update. " + update.Id, ex);
            }

            if (overrideApplied)
            {
                rendavanLog.Logger.Log(Level.INFO, "Severity override changed severity. Update: " + update.Package.Name + " id: " + 
                    update.Id + " original severity: " + updaterSeverity + " new severity: " + severity);
            }

            return severity;
        }

        public void LoadSeverityOverride()
        {
            gur = GUR2.CreateGur(update);
            update.Package.Severity.Type = CalculateUpdateSeverityOverride();
        }

        public void LoadCoreqDependency()
        {
            coreqUpdates = null;
            // The process-wide current directory is switched to the update's local path for GUR2
            // creation and evaluation. The finally block restores it even if evaluation throws.
            string backupDir = System.Environment.CurrentDirectory;

            try
            {
                System.Environment.CurrentDirectory = update.LocalPath;
                gur = GUR2.CreateGur(update);
                detectInstalled = gur.EvaluateDetectInstall();

                // When the update is already installed, coreqUpdates stays null and
                // detectDependence keeps its earlier value.
                if (!detectInstalled)
                {
                    detectDependence = gur.EvaluateDependencies(true);
                    if (detectDependence)
                    {
                        coreqUpdates = gur.CoreqUpdates;
                        // The severity override is applied here only when the dependencies
                        // evaluate as satisfied.
                        update.Package.Severity.Type = CalculateUpdateSeverityOverride();
                    }
                    else if (update.Status == UpdateStatus.INSTALL_AFTER_REBOOT)
                    {
                        // there are dependence problem with the update
                        // disable the option to install after reboot
                        detectDependence = true;
                        update.Status = UpdateStatus.INSTALL_FAILED;
                    }
                }
            }
            finally
            {
                System.Environment.CurrentDirectory = backupDir;
            }
        }

        public void LoadCoreqs()
        {
            // Sets the corequisites directly, without the installed or dependence evaluation.
            coreqUpdates = GUR2.GetUpdateCoreqs(update);
        }

        public void RemovedInstalledCoreqs()
        {
            if (coreqUpdates != null)
            {
                ArrayList list = new ArrayList(coreqUpdates);
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    // Corequisites with no detector are kept, since only a detector reporting
                    // installed causes removal.
                    if (((Update)list[i]).Detector != null && ((Update)list[i]).Detector.DetectInstalled)
                        list.RemoveAt(i);
                }
                coreqUpdates = list.ToArray(typeof(Update)) as Update[];
            }
        }

        private Update update;
        private GUR2 gur;
        private Update[] coreqUpdates;
        private bool detectInstalled;
        private bool detectDependence;
        /// <summary>
        /// Set only while DetectDependence walks the corequisites.
        /// </summary>
        private bool evaluatingDependence;
        private RendavanLogger rendavanLog;
    }
}
