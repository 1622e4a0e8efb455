/*
 * Turns candidate updates into an ordered pick list. LoadCoreqsProcessor reorders them, then the
 * set is published to GUR2, each detector is loaded, and RemovedInstalledCoreqs is called on
 * updates that are not installed. A depth-first walk over each update's coreqs and children then
 * collects those that are not installed and have their dependence met, and moves them from
 * CANDIDATE to PICK_LIST. The cancel flag is checked between stages and returns null. Progress
 * reports the current stage as a percentage of five, and any exception yields an empty array.
 */
using System;
using System.Collections;
using Rendavan.Sdk.Event;
using Rendavan.Beans;
using Rendavan.Gur;
using Rendavan.Engine;
using Telrevex.Util.Log;
using Rendavan.Util.Log;

namespace Rendavan.Coreq
{
	public class CoreqProcessor : AbstractUpdateProcessor
	{
		private static RendavanLogger rendavanLog = RendavanLogger.Instance;
		/// <summary>
		/// Set by Cancel and read only between stages, so a stage that has started always finishes.
		/// </summary>
		private bool cancel = false;
		private const int numberOfSteps = 5;
		/// <summary>
		/// Set to 2, 3 and 5 as stages finish; Progress turns these into 40, 60 and 100.
		/// </summary>
		private int currentStep = 0;

		private void UpdateDatabaseStatus(System.Collections.ArrayList updatesInPickList)
		{
			Update[] ups = updatesInPickList.ToArray(typeof(Update)) as Update[];
			foreach (Update u in ups)
				if (u.Status.Equals(UpdateStatus.CANDIDATE))
				{
					try
					{
						// The status in memory changes before the database call, so if
						// ChangeStatus throws, the object still says PICK_LIST and the error is
						// only logged.
						u.Status = UpdateStatus.PICK_LIST;
						DataBase.Instance.ChangeStatus(u, UpdateStatus.PICK_LIST);
					}
					catch (Exception e)
					{
						rendavanLog.Logger.Log(Level.ERROR, "Error changing update status: " + u.Id, e);
					}
				}
		}

		private void UpdateDatabaseStatus(Update update)
		{
			if (update.Status.Equals(UpdateStatus.CANDIDATE))
			{
				try
				{
					update.Status = UpdateStatus.PICK_LIST;
					DataBase.Instance.ChangeStatus(update, UpdateStatus.PICK_LIST);
				}
				catch (Exception e)
				{
					rendavanLog.Logger.Log(Level.ERROR, "Error changing update status: " + update.Id, e);
				}
			}
		}

		/// <summary>
		/// updatelists2 is the visited set and updatelists the output. An update is marked visited
		/// before its coreqs are walked, so coreq cycles stop, and coreqs are output before the
		/// update, children after it. Example: A with coreq B and child C gives B, A, C. Updates
		/// that are installed or fail DetectDependence are not marked, so they are checked again if
		/// reached another way.
		/// </summary>
		private void AddUpdateList(Update update, System.Collections.ArrayList updatelists, System.Collections.ArrayList updatelists2)
		{
			if (-1 == updatelists2.IndexOf(update))
			{
				if (!update.Detector.DetectInstalled && update.Detector.DetectDependence)
				{
					updatelists2.Add(update);
					UpdateDatabaseStatus(update);

					if (update.Detector.CoreqUpdates != null)
					{
						for(int n = 0; n < update.Detector.CoreqUpdates.Length; n++)
							AddUpdateList(update.Detector.CoreqUpdates[n], updatelists, updatelists2);
					}

					updatelists.Add(update);
					Update[] childUpdates = update.Detector.ChildUpdates;
					if (childUpdates != null)
					{
						for (int z = 0; z < childUpdates.Length; z++)
							AddUpdateList(childUpdates[z], updatelists, updatelists2);
					}
				}
			}
		}

		public void Cancel()
		{
			cancel = true;
		}

		public Rendavan.Sdk.Event.CommonProcessEvent Progress
		{
			get
			{
				CommonProcessEvent progress = new CommonProcessEvent();
				// Example: currentStep 3 gives 100 * 3 / 5 = 60.
				progress.Progress = (int)(((((double)100 * (double)currentStep) / (double)numberOfSteps)));
				return progress;
			}

		}


		protected override Rendavan.Beans.Update[] ProcessUpdatesImplementation(Rendavan.Beans.Update[] updates)
		{
			Update[] returnValue = null;
			try
			{
			// GUR2.CandidateUpdates is set again below to this reordered array.
			updates = new LoadCoreqsProcessor().ProcessUpdates(updates);

			rendavanLog.Logger.Log(Level.DEBUG, "Beginning Coreq process: Recieved " + updates.Length + "Updates");

				// Cancellation returns null, while the error path returns an empty array; callers
				// must handle both.
				if (cancel) return null;

				GUR2.CandidateUpdates = updates;
				for (int i = 0; i < updates.Length; i++)
				{
					// Detectors must be loaded here because every later stage reads Detector.
					updates[i].LoadUpdateDetector();
				}

				if (cancel) return null;


				for (int i = 0; i < updates.Length; i++)
				{
					if (!updates[i].Detector.DetectInstalled)
					{
						updates[i].Detector.RemovedInstalledCoreqs();
					}
				}

				if (cancel) return null;


				currentStep = 2;
				ArrayList list = new ArrayList();
				ArrayList newList = new ArrayList();
				for (int i = 0; i < updates.Length; i++)
				{
					AddUpdateList(updates[i], list, newList);
				}

				currentStep = 3;
				Update[] updatesInPickList = list.ToArray(typeof(Update)) as Update[];


				if (cancel) return null;

				// The returned array is ignored; in the shown SeverityCascadeProcessor this call
				// returns its input unchanged.
				new SeverityCascadeProcessor().ProcessUpdates(updatesInPickList);

				currentStep = 5;

				rendavanLog.Logger.Log(Level.DEBUG, "Ending Coreq process: Return" + updatesInPickList.Length + "Updates");
				returnValue = updatesInPickList;

			} 
			catch (Exception e)
			{
				rendavanLog.Logger.Log(Level.ERROR, "Error processing updates", e);
				// Errors give an empty array, so the log line below can read Length safely.
				returnValue = new Update[0];
			}

			rendavanLog.Logger.Log(Level.DEBUG, "Ending Coreq process: Return" + returnValue.Length + "Updates");
			return returnValue;
		}

		/// <summary>
		/// Console driver that makes an Update from each .xml file in the subfolders of a fixed
		/// session directory. It runs this processor on them and prints each result's package name,
		/// title and id.
		/// </summary>
		public static void Main()
		{
			String[] folders = System.IO.Directory.GetDirectories("C:\\Archivos de programa\\ZalneRia\\SystemUpdate\\session");
			ArrayList list = new ArrayList();
			for (int i = 0; i < folders.Length; i++)
			{
				System.IO.DirectoryInfo folder = new System.IO.DirectoryInfo(folders[i]);
				System.Collections.ArrayList candidatephase = new System.Collections.ArrayList(folder.GetFiles());
				foreach (System.IO.FileInfo file in candidatephase)
				{
					if (file.Extension.Equals(".xml"))
					{
						Update update = new Update(folders[i] + "\\" + file);
						update.LocalPath = folders[i];
						update.FileName = file.Name;
						list.Add(update);
					}
				}
			}

			Rendavan.Coreq.CoreqProcessor processor = new CoreqProcessor();
			Rendavan.Beans.Update[] updates = processor.ProcessUpdates(list.ToArray(typeof(Update)) as Update[]);
			System.Console.WriteLine(updates);
			foreach (Rendavan.Beans.Update up in updates)
			{
				System.Console.WriteLine(up.Package.Name + ", " + up.Title + ", " + up.Id);
			}
			System.Console.ReadLine();
		}
	}
}
