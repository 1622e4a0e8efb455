/*
 * Shows the end-of-session summary of an update run, with counts of installed, failed, deferred,
 * download-failed and hidden updates taken from a ResultsInfo. The constructor builds fixed
 * placeholder controls. AdjustComponent then logs the counts, swaps in localized texts, adds one
 * row per failed update and hides categories whose count is zero. A failed row whose package has a
 * manual installer gets a link that runs that installer from the update's directory. The working
 * directory is restored afterwards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Rendavan.Engine;
using Rendavan.Util.Log;
using Rendavan.Beans;
using Rendavan.Egather;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.Util;  
using Rendavan.GenericPackageInstaller;
using TelrevexLevel = Telrevex.Util.Log.Level;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// Implements FocusScreen with empty members, so the screen only displays results and exposes
	/// no actions.
	/// </summary>
	public class Results : Panel, FocusScreen
	{
		#region properties

		private Panel resultspanel = null;
		private Panel resultLabelPanel =  null;
        private Panel hiddenPanel = null;
        private Panel deferredPanel = null;
        private Panel downloadFailedPanel = null;
		private Panel installedPanel = null;
		private Panel failedPanel = null;
        private Panel failedLabelPanel =  null;

        private SULabel hiddenupdates = null;
        private SULabel deferredupdates = null;
        private SULabel downloadFialedUpdates = null;
        private SULabel failedupdates = null;        
        private SULabel installedupdates = null;
        private SULabel resultslabel =  null;

        private SULabel heading = null;


		/// <summary>
		/// Only read here; every count, label text and panel visibility comes from it.
		/// </summary>
		private ResultsInfo info =  null;
		
		//obtain logger instance
		private RendavanLogger logger = RendavanLogger.Instance;
		private DataBase database = null;

		#endregion

		
		/// <summary>
		/// InitializeComponent must run first because AdjustComponent writes texts into the labels
		/// it creates.
		/// </summary>
		public Results( ResultsInfo info)
		{
			this.info = info;
			this.database = DataBase.Instance;
			InitializeComponent();						
			AdjustComponent();
		}


		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.resultspanel = new Panel();
            this.hiddenupdates = new SULabel();
            this.deferredupdates = new SULabel();
            this.downloadFialedUpdates = new SULabel();
            this.failedupdates = new SULabel();
            this.installedupdates = new SULabel();
            this.resultslabel = new SULabel();
            this.heading = new SULabel();
            this.resultLabelPanel = new Panel();
            this.hiddenPanel = new Panel();
            this.deferredPanel = new Panel();
            this.downloadFailedPanel = new Panel();
            this.installedPanel = new Panel();            
            this.failedPanel = new Panel();
            this.failedLabelPanel = new Panel();

            this.resultLabelPanel.SuspendLayout();
            this.hiddenPanel.SuspendLayout();
            this.deferredPanel.SuspendLayout();
            this.downloadFailedPanel.SuspendLayout();            
            this.installedPanel.SuspendLayout();            
            this.failedPanel.SuspendLayout();
            this.failedLabelPanel.SuspendLayout();
            this.resultspanel.SuspendLayout();
            this.SuspendLayout();            
            // 
            // resultslabel
            // 
            this.resultslabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.resultslabel.Location = new System.Drawing.Point(20, 20);
            this.resultslabel.Name = "resultslabel";
            this.resultslabel.Size = new System.Drawing.Size(384, 16);
            this.resultslabel.TabIndex = 0;
            this.resultslabel.Text = "Results from this session:";
            // 
            // heading
            // 
            this.heading.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.heading.Location = new System.Drawing.Point(20, 30);
            this.heading.Name = "heading";
            this.heading.Size = new System.Drawing.Size(463, 16);
            this.heading.TabIndex = 0;
            this.heading.Text = "System Update has finished updating your system";
            // 
            // resultspanel
            // 
            this.resultspanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.resultspanel.AutoScroll = true;
            this.resultspanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.resultspanel.Controls.Add(this.failedPanel);
            this.resultspanel.Controls.Add(this.installedPanel);
            this.resultspanel.Controls.Add(this.deferredPanel);
            this.resultspanel.Controls.Add(this.downloadFailedPanel);
            this.resultspanel.Controls.Add(this.hiddenPanel);
            this.resultspanel.Controls.Add(this.resultLabelPanel);
            this.resultspanel.Location = new System.Drawing.Point(30, 60);
            this.resultspanel.Name = "resultspanel";
            this.resultspanel.Size = new System.Drawing.Size(440, 300);
            this.resultspanel.TabIndex = 1;
            // 
            // resultLabelPanel
            // 
            this.resultLabelPanel.Controls.Add(this.resultslabel);
            this.resultLabelPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.resultLabelPanel.Location = new System.Drawing.Point(0, 100);
            this.resultLabelPanel.Name = "resultLabelPanel";
            this.resultLabelPanel.Size = new System.Drawing.Size(400, 50);
            this.resultLabelPanel.TabIndex = 2;
            // 
            // hiddenPanel
            // 
            this.hiddenPanel.Controls.Add(this.hiddenupdates);
            this.hiddenPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.hiddenPanel.Location = new System.Drawing.Point(0, 100);            
            this.hiddenPanel.Name = "hiddenPanel";
            this.hiddenPanel.Size = new System.Drawing.Size(400, 20);
            this.hiddenPanel.TabIndex = 2;
            // 
            // deferredPanel
            // 
            this.deferredPanel.Controls.Add(this.deferredupdates);
            this.deferredPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.deferredPanel.Location = new System.Drawing.Point(0, 100);            
            this.deferredPanel.Name = "deferredPanel";
            this.deferredPanel.Size = new System.Drawing.Size(400, 20);
            this.deferredPanel.TabIndex = 3;
            // 
            // downloadFailedPanel
            // 
            this.downloadFailedPanel.Controls.Add(this.downloadFialedUpdates);
            this.downloadFailedPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.downloadFailedPanel.Location = new System.Drawing.Point(0, 100);            
            this.downloadFailedPanel.Name = "downloadFailedPanel";
            this.downloadFailedPanel.Size = new System.Drawing.Size(400, 20);
            this.downloadFailedPanel.TabIndex = 3;            
            // 
            // installedPanel
            // 
            this.installedPanel.Controls.Add(this.installedupdates);
            this.installedPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.installedPanel.Location = new System.Drawing.Point(0, 100);
            this.installedPanel.Name = "installedPanel";
            this.installedPanel.Size = new System.Drawing.Size(400, 20);
            this.installedPanel.TabIndex = 4;            
            // 
            // failedPanel
            // 
            this.failedPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.failedPanel.Location = new System.Drawing.Point(0, 100);
            this.failedPanel.Name = "failedPanel";
            this.failedPanel.Size = new System.Drawing.Size(400, 20);
            this.failedPanel.TabIndex = 5;
            // 
            // failedLabelPanel
            // 
            this.failedLabelPanel.Controls.Add(this.failedupdates);
            this.failedLabelPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.failedLabelPanel.Location = new System.Drawing.Point(0, 100);
            this.failedLabelPanel.Name = "failedLabelPanel";
            this.failedLabelPanel.Size = new System.Drawing.Size(400, 20);
            this.failedLabelPanel.TabIndex = 5;
			// 
            // hiddenupdates
            // 
            this.hiddenupdates.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.hiddenupdates.Location = new System.Drawing.Point(40, 0);
            this.hiddenupdates.Name = "hiddenupdates";
            this.hiddenupdates.Size = new System.Drawing.Size(384, 16);
            this.hiddenupdates.TabIndex = 4;
            this.hiddenupdates.Text = "2 Packages were declined";
            // 
            // deferredupdates
            // 
            this.deferredupdates.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.deferredupdates.Location = new System.Drawing.Point(40, 0);
            this.deferredupdates.Name = "deferredupdates";
            this.deferredupdates.Size = new System.Drawing.Size(384, 16);
            this.deferredupdates.TabIndex = 3;
            this.deferredupdates.Text = "2 Packages were deferred";
            // 
            // downloadFialedUpdates
            // 
            this.downloadFialedUpdates.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.downloadFialedUpdates.Location = new System.Drawing.Point(40, 0);
            this.downloadFialedUpdates.Name = "downloadFialedUpdates";
            this.downloadFialedUpdates.Size = new System.Drawing.Size(384, 16);
            this.downloadFialedUpdates.TabIndex = 3;
            this.downloadFialedUpdates.Text = "2 Packages were download failed";
            // 
            // failedupdates
            // 
            this.failedupdates.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.failedupdates.Location = new System.Drawing.Point(40, 0);
            this.failedupdates.Name = "failedupdates";
            this.failedupdates.Size = new System.Drawing.Size(384, 16);
            this.failedupdates.TabIndex = 2;
            this.failedupdates.Text = "1 Package did not install";
            // 
            // installedupdates
            // 
            this.installedupdates.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.installedupdates.Location = new System.Drawing.Point(40, 0);
            this.installedupdates.Name = "installedupdates";
            this.installedupdates.Size = new System.Drawing.Size(384, 16);
            this.installedupdates.TabIndex = 1;
            this.installedupdates.Text = "3 Packages were successfully downloaded and installed";
            // 
            // Results
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.resultspanel);
            this.Controls.Add(this.heading);
            this.Name = "Results";
            this.Size = new System.Drawing.Size(505, 404);
            this.resultLabelPanel.ResumeLayout(false);
            this.hiddenPanel.ResumeLayout(false);
            this.deferredPanel.ResumeLayout(false);
            this.downloadFailedPanel.ResumeLayout(false);            
            this.installedPanel.ResumeLayout(false);            
            this.failedPanel.ResumeLayout(false);            
            this.resultspanel.ResumeLayout(false);
            this.ResumeLayout(false);            
        }

		#endregion

		private void AdjustComponent()
		{
			// A null FailedUpdates array is logged as 0; the other counts are logged as they are.
			logger.Info(	"System updated: \n\n\tInstalled=" + info.InstalledUpdates + 
							"\n\tNot Installed=" + ((info.FailedUpdates == null) ? 0 : info.FailedUpdates.Length) + 
							"\n\tDeferred=" + info.DeferredUpdates + 
							"\n\tDownload Failed=" + info.DownloadFailedUpdates +
							"\n\tHidden=" + info.HiddenUpdates);


			this.SetNLSTexts();

			// When FailedUpdates is null, no rows are built and the failed summary label is never
			// attached.
			if ( info.FailedUpdates != null ) 
            {
				foreach (Update update in info.FailedUpdates)
				{					
					AddFailedInstallPanel(update);					
				}

                // Added after the rows. WinForms docks the last-added Top control first, so this
                // label sits above the rows. The rows themselves appear in reverse order of
                // FailedUpdates.
                this.failedPanel.Controls.Add(failedLabelPanel);
			}
			
			this.ArrangeItems();

		}


        private void SetNLSTexts()
        {
            this.heading.Text = ResourceManager.GetString("RESULTS_HEADING_TEXT", new String[0]);
            this.resultslabel.Text = ResourceManager.GetString("RESULTS_SESSION_TEXT", new String[0]);

            // Exactly 1 selects the singular key; 0 and all other counts select the plural one.
            // For example, 3 installed uses RESULTS_INSTALLED_PLURAL_TEXT with "3".
            if (info.InstalledUpdates == 1)
            {   
                this.installedupdates.Text = ResourceManager.GetString("RESULTS_INSTALLED_TEXT", new String[]{(info.InstalledUpdates + "")});
            }
            else
            {
                this.installedupdates.Text = ResourceManager.GetString("RESULTS_INSTALLED_PLURAL_TEXT", new String[]{(info.InstalledUpdates + "")});
            }

            // The failed count is the array length, with null treated as 0, matching the log and
            // ArrangeItems.
            int failed = (info.FailedUpdates == null) ? 0 : info.FailedUpdates.Length;
            if (failed == 1)
            {   
                this.failedupdates.Text = ResourceManager.GetString("RESULTS_FAILED_TEXT", new String[]{(failed + "")});
            }
            else
            {
                this.failedupdates.Text = ResourceManager.GetString("RESULTS_FAILED_PLURAL_TEXT", new String[]{(failed + "")});
            }
            
            if (info.DeferredUpdates == 1)
            {   
                this.deferredupdates.Text = ResourceManager.GetString("RESULTS_DEFERRED_TEXT", new String[]{(info.DeferredUpdates + "")});
            }
            else
            {
                this.deferredupdates.Text = ResourceManager.GetString("RESULTS_DEFERRED_PLURAL_TEXT", new String[]{(info.DeferredUpdates + "")});
            }

            if (info.DownloadFailedUpdates == 1)
            {
                this.downloadFialedUpdates.Text = ResourceManager.GetString("RESULTS_DOWNLOADFAILED_TEXT", new String[]{(info.DownloadFailedUpdates + "")});
            }
            else
            {
                this.downloadFialedUpdates.Text = ResourceManager.GetString("RESULTS_DOWNLOADFAILED_PLURAL_TEXT", new String[]{(info.DownloadFailedUpdates + "")});
            }

            if (info.HiddenUpdates == 1)
            {
                this.hiddenupdates.Text = ResourceManager.GetString("RESULTS_HIDDEN_TEXT", new String[]{(info.HiddenUpdates + "")});
            }
            else
            {
                this.hiddenupdates.Text = ResourceManager.GetString("RESULTS_HIDDEN_PLURAL_TEXT", new String[]{(info.HiddenUpdates + "")});
            }
        }


        private void ArrangeItems()
        {                       
            // Hidden docked panels take no space, so the visible categories close up with no gaps.
            this.deferredPanel.Visible = (info.DeferredUpdates > 0);
            this.downloadFailedPanel.Visible = (info.DownloadFailedUpdates > 0);
            this.hiddenPanel.Visible = (info.HiddenUpdates > 0);
            this.installedPanel.Visible = (info.InstalledUpdates > 0);
            // Needs both a non-null and a non-empty array, since an empty array still reaches the
            // foreach without adding rows.
            this.failedPanel.Visible = (info.FailedUpdates != null && info.FailedUpdates.Length > 0);            	 
        }

		#region FocusScreen Members

		public void SetFocusScreen()
		{
		}

		public void SetActions(EventHandler[] eh)
		{
		}



		#endregion

        #region ManualInstall
        /// <summary>
        /// Builds one docked row for a failed update: the title, plus an install link when a manual
        /// installer exists. The row is 20 high without the link and 40 with it.
        /// </summary>
        private void AddFailedInstallPanel(Update u)
        {
            SULabel updateName = new SULabel();
            SULinkLabel lklInstall = new SULinkLabel();
            

            System.Windows.Forms.Panel manualPanel = new System.Windows.Forms.Panel();
            // 
            // updateName
            // 
            updateName.Location = new System.Drawing.Point(60, 0);
            updateName.Name = "lblUpdateName";
            updateName.Size = new System.Drawing.Size(300, 16);
            updateName.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            updateName.TabIndex = 1;
            updateName.Text = u.Title;
            
            
            //
            // Link
            //
            lklInstall.Location = new System.Drawing.Point(80,20); 
            lklInstall.Name = "lklInstallLink";
            lklInstall.Size = new System.Drawing.Size(300, 16);
            lklInstall.TabIndex = 2;
            lklInstall.TabStop = true;            
            lklInstall.Text = ResourceManager.GetString("RESULTS_MANUALINSTALL_LINK_TEXT", new String[0]);            
            // The update rides on the link so the one shared click handler knows which update to
            // install.
            lklInstall.Tag = u;
            lklInstall.Click += new EventHandler(lklInstallLink_Click);


            int height = 20;
            // Without ManualInstall the link is created but never added, so the row shows only the
            // title.
            if (u.Package.ManualInstall != null)
            {
                manualPanel.Controls.Add(lklInstall);
                height += 20;                
            }
            
            manualPanel.Controls.Add(updateName);
            //
            // manualPanel
            // 
            manualPanel.Location = new System.Drawing.Point(0, 0);
            manualPanel.Name = "manualPanel";
            manualPanel.Size = new System.Drawing.Size(300, (height));
            manualPanel.TabIndex = 0;
            // Docking to Top overrides the Location above and stretches the row to the panel's
            // width.
            manualPanel.Dock = System.Windows.Forms.DockStyle.Top;
			
            // failedPanel starts at 20, enough for the summary label, and grows by each row. For
            // example, one plain row and one linked row give 20 + 20 + 40 = 80.
            failedPanel.Height += manualPanel.Height;
			failedPanel.Controls.Add(manualPanel);			            
        }        

        private void lklInstallLink_Click(object sender, System.EventArgs e)
        {
            SULinkLabel lkl =  (SULinkLabel) sender;
            if (lkl.Tag != null)
            {
                Update u = (Update) lkl.Tag;
                // ManualInstall is checked again at click time before the installer runs.
                if (u != null && u.Package.ManualInstall != null)
                {   
                    ManualInstallUpdate(u);
                }                
            }
        }

        private void ManualInstallUpdate(Update update)
        {
           	// Called outside the try, so an exception thrown while getting the installer is not
           	// caught here.
           	GenericPackageInstaller.GenericPackageInstaller installer =  GenericPackageInstallerFactory.GetManualInstaller(update);
			// The current directory is process-wide, so it is saved here and restored in finally
			// whatever the outcome.
			string oriDir = System.Environment.CurrentDirectory;
			try 
            {
                // PRELOAD updates run from ServerURL; every other repository type runs from
                // LocalPath.
                if (update.RepositoryType == RepositoryTypes.PRELOAD)
				    System.Environment.CurrentDirectory = update.ServerURL;
				else
					System.Environment.CurrentDirectory = update.LocalPath;

				installer.InstallUpdate();
			}
			catch ( System.IO.FileNotFoundException )
			{
				// Install errors are logged at INFO and swallowed, so the screen stays up. This
				// branch logs no file name.
				logger.Logger.Log(TelrevexLevel.INFO, String.Format("File not found") );				
			} 
			catch ( Exception e)
			{
				logger.Logger.Log(TelrevexLevel.INFO, String.Format("Unknown error ocurred while installing {0}", update.Title), e );
			}
			finally
			{
				// Runs on success and on failure alike, before the directory is restored.
				EgatherManager.InvalidateEgather();
				
				System.Environment.CurrentDirectory = oriDir;
			}            
        }

        #endregion
	}
}
