/*
 * Chooses which billboard the GUI shows for each installer step and loads remote billboards in the
 * background. The singleton creates a live feed on construction and downloads it straight away.
 * Reading CurrentBillboard for a step that has no loaded billboard returns the default one and
 * starts a thread running LoadStep. LoadStep downloads that step's image, builds the billboard,
 * stores it in the step-indexed array and pushes it to the shared BillboardControl. Setting Step
 * records the requested step in TobeStep and may force REGISTERING instead.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Rendavan.Gui;
using Rendavan.Gui.CustomComponents;
using Rendavan.Util.Log;
using Rendavan.Nls;
using Microsoft.Win32;
using Rendavan.Environment;

namespace Rendavan.Billboard
{
	public delegate void AfterClickExit();

	/// <summary>
	/// RegistrationBillboard writes these numbers to the registry as strings, so member order fixes
	/// the stored codes: Laptop is 0 and Desktop is 1.
	/// </summary>
	public enum MachineType
	{
		Laptop, Desktop, Unknown,
	}
	
	/// <summary>
	/// These are also stored by number: Think is 0, the second member is 1 and OEM is 2.
	/// </summary>
	public enum MachineBrand
	{
		Think, Evritra, OEM, Unknown,
	}
	
	/// <summary>
	/// Each value is also an index into the manager's four-slot billboard array, with DEFAULT as
	/// slot 0.
	/// </summary>
	public enum BillBoardStep 
	{
		DEFAULT, REGISTERING, SEARCHING, DOWNLOADING,
    }

	public class BillboardManager
	{
		private BillBoardStep step = BillBoardStep.DEFAULT;
		/// <summary>
		/// The step callers asked for. It is kept while the shown step is forced to REGISTERING so
		/// that it can be restored later.
		/// </summary>
		private BillBoardStep tobestep = BillBoardStep.DEFAULT;
		private static BillboardManager instance;
		/// <summary>
		/// Guards the live feed and the per-step loaders so that only one of them downloads or
		/// reads the feed at a time.
		/// </summary>
		static object lc = new object();
		private EnvironmentManager em = EnvironmentManager.Instance;
		private BillboardLiveFeed lv;
		/// <summary>
		/// Slot 0 always holds the default billboard used as the fallback. The other slots are
		/// filled as LoadStep succeeds and reset to null on failure, so a later read retries.
		/// </summary>
		private Billboard[] bills = new Billboard[]{new DefaultBillboard(), null, null, null};
		/// <summary>
		/// Ends with a separator so that step names can be appended directly as file names.
		/// </summary>
		private static string billboardPath = System.IO.Path.Combine(EnvironmentManager.InstallDirectory, 
			System.IO.Path.Combine("session", "billboard")) + System.IO.Path.DirectorySeparatorChar;

		private BillboardControl bc;

		public BillboardControl BillboardControl
		{
			get
			{
				if (bc == null)
					bc = new BillboardControl();
				return bc;
			}
		}
		public static BillboardManager Instance
		{
			get
			{
				if (instance == null)
					instance = new BillboardManager();
				return instance;
			}
		}

		public BillboardManager()
		{
			lock(lc)
			{
				lv = new BillboardLiveFeed();
			}
			// Runs the feed download synchronously, so the first access to Instance waits for it.
			LoadLiveFeed();
		}

		public Billboard CurrentBillboard
		{
			get
			{
				lock(bills)
				{
					// The billboard is missing, so show the default now and let a background
					// LoadStep replace it. Each read made while the slot is empty starts another
					// loader thread.
					if (bills[(int)step] == null)
					{
						new Thread(new ThreadStart(LoadStep)).Start();
						return bills[0];					
					};
					return bills[(int)step];
				}
			}
		}

		public BillBoardStep TobeStep
		{
			get
			{
				return this.tobestep;
			}
			set
			{
				this.tobestep = value;
			}
		}


		public BillBoardStep Step
		{
			get
			{
				return step;
			}
			set
			{
				// Setting SEARCHING while the environment's registration flag is on leaves step at
				// REGISTERING and tobestep at SEARCHING. The control is refreshed in either case.
				this.tobestep = value;
				if (em.RegistrationBillboard)
					this.step = BillBoardStep.REGISTERING;
				else
					this.step = value;
				BillboardControl.SetBillboard(CurrentBillboard);
			}
		}

		public void LoadLiveFeed()
		{
			lock(lc)
			{
				lv.GetLiveFeed();
			}
		}
		/// <summary>
		/// Acts on step as it is when the thread runs; DEFAULT has no case and does nothing. All
		/// three cases follow the same path under lc: get the image URL from the feed, download it
		/// to the session folder under the step's name, then load the image and publish the
		/// billboard.
		/// </summary>
		public void LoadStep()
		{
			switch (step)
			{
				case BillBoardStep.REGISTERING:
					lock(lc)
					{
						string url1 = lv.GetRemoteImage(step);
						if (url1 != null)
						{
							bool b1 = false;
							try
							{
								Rendavan.FileDownloader.GeneralDownloader.Download(url1, billboardPath + @"REGISTERING", out b1);
							}
							catch (Exception ex)
							{
								// If the download throws, b1 stays false, so nothing is stored and
								// the default billboard remains.
								RendavanLogger.Instance.Severe("error when downloading billboard: " + ex.Message);
							}
							if (b1)
							{
								try
								{
									// The registration billboard gets no URL; its click handler
									// starts the registration tool instead.
									RegistrationBillboard billBoard1 = new RegistrationBillboard();
									billBoard1.BillboardImage = Image.FromFile(billboardPath+ @"REGISTERING");
									bills[(int)BillBoardStep.REGISTERING] = billBoard1;
									// Re-reads CurrentBillboard so the control switches from the
									// default to the new billboard.
									BillboardControl.SetBillboard(CurrentBillboard);
								}
								catch (Exception ex)
								{
									RendavanLogger.Instance.Warning("BillBoard - error setting in" + step.ToString() + ":\n" + ex.Message );
									// Clearing the slot lets a later CurrentBillboard read try the
									// download again.
									bills[(int)step] = null;
								}
							}
						}
					}
					break;
				case BillBoardStep.SEARCHING:
					lock(lc)
					{
						string url2 = lv.GetRemoteImage(step);
						if (url2 != null)
						{

							bool b2 = false;    
							try
							{
								Rendavan.FileDownloader.GeneralDownloader.Download(url2, billboardPath + @"SEARCHING", out b2);
							}
							catch (Exception ex)
							{
								RendavanLogger.Instance.Severe("error when downloading billboard: " + ex.Message);
							}
							if (b2)
							{
								try
								{
									Billboard billBoard2 = new Billboard();
									billBoard2.BillboardImage = Image.FromFile(billboardPath+ @"SEARCHING");
									// May be null when the feed has no valid http or https link
									// for this step.
									billBoard2.URL = lv.GetUrlCmd(BillBoardStep.SEARCHING);
									bills[(int)BillBoardStep.SEARCHING] = billBoard2;
									BillboardControl.SetBillboard(CurrentBillboard);
								}
								catch (Exception ex)
								{
									RendavanLogger.Instance.Warning("BillBoard - error setting in" + step.ToString() + ":\n" + ex.Message );
									bills[(int)step] = null;
								}
							}
						}
					}
					break;
				case BillBoardStep.DOWNLOADING:
					lock(lc)
					{
						string url3 = lv.GetRemoteImage(step);
						if (url3 != null)
						{                            
							bool b3 = false;    
							try
							{
								Rendavan.FileDownloader.GeneralDownloader.Download(url3, billboardPath + @"DOWNLOADING", out b3);
							}
							catch (Exception ex)
							{
								RendavanLogger.Instance.Severe("error when downloading billboard: " + ex.Message);
							}                         

							if (b3)
							{
								try
								{
									Billboard billBoard3 = new Billboard();
									billBoard3.BillboardImage = Image.FromFile(billboardPath + @"DOWNLOADING");
									billBoard3.URL = lv.GetUrlCmd(BillBoardStep.DOWNLOADING);
									bills[(int)BillBoardStep.DOWNLOADING] = billBoard3;
									BillboardControl.SetBillboard(CurrentBillboard);
								}
								catch (Exception ex)
								{
									RendavanLogger.Instance.Warning("BillBoard - error setting in" + step.ToString() + ":\n" + ex.Message );
									bills[(int)step] = null;
								}
							}
						}
					}
					break;
			}
		}
	}
}
