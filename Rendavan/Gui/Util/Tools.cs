/*
 * Shared static helpers for the GUI: they size controls from measured text, format byte counts
 * through localized resource strings, tally update results, merge and de-duplicate lists, resolve
 * the machine vendor, close the splash screen and prune a repository folder. Each sizing method
 * creates a temporary Graphics, measures text, disposes the Graphics and then adds fixed padding.
 * ArrangeItem builds on GetOptimumSize to stack controls vertically. No state is kept between
 * calls apart from the shared logger.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Management;
using System.Runtime.InteropServices;
using Rendavan.Gui.CustomComponents;
using Rendavan.Environment;
using Rendavan.Util.Log;
using Rendavan.Beans;
using Telrevex.XmlPackageProcessor;

namespace Rendavan.Gui.Util
{
	public class Tools
	{
		[DllImport("tvsutil.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		extern static int KillProcess(string process);
		private const string SPLASH_PROC_NAME = "rendavan.exe";

		/// <summary>
		/// OTHER is given the value of INVALID, so the two compare equal.
		/// </summary>
		public enum Vendor { INVALID, EVRITRA, THINK, OTHER = INVALID }
		public const int NORMAL = 5;
		public enum YesNo { YES, NO }

		public enum SchedulerLockOption { SHOW, HIDE, DISABLE }

		private static RendavanLogger rendavanLogger = RendavanLogger.Instance;


		public static string GetByteSize(long size)
		{
			string retStr = string.Empty;
			// Example: 1536 is not below 1024 but is below 1048576, so 1536/1024f = 1.5 is
			// formatted as "1.50" and passed to KILOBYTES_TEXT.
			if(size < 1024)
				retStr = ResourceManager.GetString("BYTES_TEXT",new string[] {size+""});
			else if(size < (1024 * 1024))
				retStr = ResourceManager.GetString("KILOBYTES_TEXT",new string[] {String.Format("{0:0.00}", (size/1024f))});
			else if(size < (1024 * 1024 * 1024))
				retStr = ResourceManager.GetString("MEGABYTES_TEXT",new string[] {String.Format("{0:0.00}", (size/(1024f * 1024f)))});
			else
				retStr = ResourceManager.GetString("GIGABYTES_TEXT",new string[] {String.Format("{0:0.00}", (size/(1024f * 1024f * 1024f)))});

			return retStr;
		}

		public static Size GetOptimumSize(Control c)
		{
			Graphics tmp = c.CreateGraphics();
			SizeF maxSize;

			// NavigationItem text wraps at Width-20. UserInfoItem takes whichever is taller: its
			// step text wrapped at StepWidth or its description wrapped at StatusWidth.
			if(c is NavigationItem)
				maxSize = tmp.MeasureString(c.Text,c.Font,c.Width-20);
			else if(c is UserInfoItem)
			{
				UserInfoItem uc = (UserInfoItem)c;
				maxSize = tmp.MeasureString(uc.Text,c.Font,uc.StepWidth);
				SizeF tmpSTxt = tmp.MeasureString(uc.DescriptionText,c.Font,uc.StatusWidth);
				
				if(tmpSTxt.Height > maxSize.Height)
					maxSize = tmpSTxt;
				
			}
			else
				maxSize = tmp.MeasureString(c.Text,c.Font,c.Width);
			
			tmp.Dispose();
			// Width is left unchanged and only the height is fitted. Example: a measured height of
			// 27.3 becomes 28 + 10 = 38.
			return new Size(c.Width,(int)Math.Ceiling(maxSize.Height)+10);
		}

		public static Size GetLineSize(Control c)
		{
			Graphics tmp = c.CreateGraphics();
			SizeF maxSize = new SizeF(0,0);

			if(c is SUComboBox)
			{
				//Tamaño para combo box
				SUComboBox cmb = (SUComboBox)c;
				int cmbWidth = 0;
				// A combo box is sized by its widest item, because its own Text shows only one
				// entry. With no items the measured size stays 0 by 0.
				foreach(string item in cmb.Items)
				{
					SizeF tmpSize = tmp.MeasureString(item,c.Font,SystemInformation.WorkingArea.Width-200);
					if(tmpSize.Width > cmbWidth)
					{
						cmbWidth = (int)tmpSize.Width;
						maxSize = tmpSize;
					}					
				}
			}
			else
				//Tamaño para todos los controles estándar
				maxSize = tmp.MeasureString(c.Text,c.Font,SystemInformation.WorkingArea.Width-200);

			tmp.Dispose();

			// Example: a button whose text measures 52.4 by 13.2 gets 53 + 30 = 83 wide and 14 +
			// 10 = 24 high.
			int cWidth = (int)Math.Ceiling(maxSize.Width);
			int cHeight = (int)Math.Ceiling(maxSize.Height);

			if(c is NavigationItem || c is SUButton || c is SUCheckBox)
			{
				cWidth += 30;
				cHeight += 10;
			}
			else if(c is SUComboBox)
				cWidth += SystemInformation.VerticalScrollBarWidth + 5;
			
			return new Size(cWidth, cHeight);
		}
		public static Size GetLineSize(string c,Font f)
		{
			// The label is created only to obtain a Graphics for measuring. The result is padded
			// like a button.
			SULabel tmpLbl = new SULabel();
			Graphics tmp = tmpLbl.CreateGraphics();
			SizeF maxSize =	tmp.MeasureString(c,f,SystemInformation.WorkingArea.Width-200);
			tmp.Dispose();	
			return new Size((int)Math.Ceiling(maxSize.Width)+30
				,(int)Math.Ceiling(maxSize.Height)+10);
		}

		public static int ArrangeItem(Control c, int y)
		{
			return ArrangeItem(c, y, 0);
		}

		public static int ArrangeItem(Control c, int y, int gap)
		{
			Size itemSize = GetOptimumSize(c);
			c.Size = new Size(c.Size.Width,itemSize.Height);
			c.Location = new Point(c.Location.X,y);
			// The caller adds the return value to y to position the next control. Example: an item
			// of height 38 with gap 4 returns 42.
			return itemSize.Height + gap;
		}

		public static Font PlainFont
		{
			get
			{
				Font menuFont =  SystemInformation.MenuFont;
				return menuFont;					
			}
		}

		public static Font BoldFont
		{
			get
			{
				Font menuFont =  SystemInformation.MenuFont;				
				// Each get builds a new Font, so every caller owns the instance it receives.
				return new Font(menuFont.FontFamily, menuFont.Size, FontStyle.Bold, menuFont.Unit);
			}			
		}
		
		public static Font UpdateFont 
		{
			get
			{
				Font menuFont =  SystemInformation.MenuFont;				
				return new Font(menuFont.FontFamily, menuFont.Size, FontStyle.Bold, menuFont.Unit);
			}			
		}

		public static ResultsInfo ParseResults(Update[] updates, int hidden)
		{
			int successes = 0;
			ArrayList failures = new ArrayList();
			int deferred = 0;
			int downloadFailures = 0;
			bool needReboot = false;

			if(updates != null)
			{
				// Hidden packages are left out of every count. They can still set the reboot flag.
				foreach(Update u in updates)
				{
					if(u.Status.Equals(UpdateStatus.INSTALL_SUCCESSFUL))
					{
						if(!u.Package.Hide)
							successes++;

						// We need to reboot!!
						if(u.Package.Reboot != null && u.Package.Reboot.Type == RebootType.PACKAGE)
							needReboot = true;
					}
					else if(u.Status.Equals(UpdateStatus.INSTALL_FAILED))
					{
						if(!u.Package.Hide)
							failures.Add(u);
					}
					
					else if(u.Status.Equals(UpdateStatus.DEFERRED))
					{
						if(!u.Package.Hide)
							deferred++;
					}
					else if(u.Status.Equals(UpdateStatus.DOWNLOAD_FAILED))
					{
						if(!u.Package.Hide)
							downloadFailures++;
					}
					else
						rendavanLogger.Severe("Update status NOT expected at this point: " + u.Status);
				}
			}
			else
				rendavanLogger.Severe("Error parsing a null Updates[] reference.");

			// A null array is logged and yields zero counts with an empty failure array. The
			// hidden value passes through unchanged.
			return new ResultsInfo(successes,(Update[])failures.ToArray(typeof(Update)),
				deferred, downloadFailures, hidden, needReboot);
		}

		public static bool ParseTrueFalse(string text)
		{
			bool isPositive = false;
			
			try
			{
				// Parsing ignores case. Null, "no" and any text that fails to parse all give
				// false. Enum.Parse also accepts numeric text, so "0" maps to YES.
				YesNo tfResult = (YesNo)Enum.Parse(typeof(YesNo),text,true);
				
				if(tfResult.Equals(YesNo.YES))
					isPositive = true;
			}
			catch(Exception)
			{
				rendavanLogger.Fine("Error parsing a [YesNo] reference: " + text);
			}

			return isPositive;
		}

		public static Update[] JoinLists(Update[] list1, Update[] list2)
		{
			Update[] list;
			int length = 0;

			// When only one array is non-null, that same array is returned rather than a copy.
			// When both are null, an empty array is returned.
			if(list1 == null)
				if(list2 == null)
					list = new Update[length];
				else
					list = list2;
			else
			{
				length += list1.Length;
				if(list2 == null)
					list = list1;
				else
				{
					length += list2.Length;
					// Example: lengths 2 and 3 give a new array of 5, with list2[0] placed at
					// index 2.
					list = new Update[length];
					for(int i=0; i < list1.Length; i++)
						list[i] = list1[i];
					for(int i=0; i < list2.Length; i++)
						list[list1.Length + i] = list2[i];
				}
			}

			return list;
		}
		
		public static UpdateDetails[] JoinLists(UpdateDetails[] list1, UpdateDetails[] list2)
		{
			UpdateDetails[] list;
			int length = 0;

			if(list1 == null)
				if(list2 == null)
					list = new UpdateDetails[length];
				else
					list = list2;
			else
			{
				length += list1.Length;
				if(list2 == null)
					list = list1;
				else
				{
					length += list2.Length;
					list = new UpdateDetails[length];
					for(int i=0; i < list1.Length; i++)
						list[i] = list1[i];
					for(int i=0; i < list2.Length; i++)
						list[list1.Length + i] = list2[i];
				}
			}

			return list;
		}

		public static Vendor SystemVendor
		{
			get
			{
				Vendor vendor = Vendor.INVALID;
				
				string systemManufacturer = EnvironmentManager.Instance.Vendor;
				// Only the exact strings "EVRITRA" and "THINK" match. Anything else, including a
				// different case, resolves to INVALID.
				switch(systemManufacturer)
				{
					case "EVRITRA":
						vendor = Vendor.EVRITRA;
						break;
					case "THINK":
						vendor = Vendor.THINK;
						break;
					default:
						vendor = Vendor.INVALID;
						break;
				}
				rendavanLogger.Warning("The vendor was resolved to " + vendor);

				return vendor;
			}
		}

		public static int KillSplash()
		{
			Splasher.Close();
			return KillProcess(SPLASH_PROC_NAME);
		}

		public static ArrayList RemoveRepeatItem(ArrayList arr)
		{
			// Duplicates are found by ToString and removed in place, keeping the first occurrence.
			// The same list is returned.
			for(int i=0; i<arr.Count; i++)
			{
				for(int j=i+1; j<arr.Count; j++)
					if(arr[i].ToString()==arr[j].ToString()) 
					{
						arr.RemoveAt(j);
						// Stepping j back re-examines the item that shifted into the removed slot.
						// Example: ["a","b","a","a"] becomes ["a","b"].
						j--;
					}
			}			
			return arr;
		}

		public static ArrayList RemoveRepeatItem(ArrayList list1, ArrayList list2)
		{
			for(int i=0; i<list1.Count; i++)
			{
				for(int j=0; j<list2.Count; j++)
					if(list1[i]==list2[j]) 
					{
						list1.RemoveAt(i);
						// Stepping i back compensates for the shift after RemoveAt. The break
						// stops scanning list2 because the item is already gone.
						i--;
						break;
					}
			}
			return list1;
		}

		public static void CleanupRepositorySession(string repo)
		{
			// Nothing is removed when the session is to be kept or the folder is missing.
			if(GUIController.SaveSession || !Directory.Exists(repo))
				return;

			DirectoryInfo rep = new DirectoryInfo(repo);
			DirectoryInfo[] cliDirs = rep.GetDirectories();
			foreach(DirectoryInfo dir in cliDirs)
			{
				try
				{
					// Only the top level of each subfolder is searched. A subfolder holding an exe
					// or a $tmp.cfg file is kept; any other is deleted together with all its
					// contents.
					if((dir.GetFiles("*.exe").Length == 0) && (dir.GetFiles("*.$tmp.cfg").Length == 0))
						Directory.Delete(dir.FullName, true);
				}
				catch(Exception){}
			}
		}
	}
}
