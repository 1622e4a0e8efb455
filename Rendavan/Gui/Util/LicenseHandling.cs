/*
 * Filters a set of updates down to those whose licenses, and those of their corequired updates,
 * are accepted, then pulls corequired updates into the install and deferred lists. Each update is
 * wrapped in a Coreq holding its direct corequisites, and every update in alldetails is indexed by
 * package name plus version. ProcessUpdates runs the steps in a fixed order: prune the install
 * list, add its corequisites, prune the deferred list, add its corequisites, then rebuild arrays
 * from alldetails. Per-position flags cache each license answer, so the user is asked at most once
 * per update.
 */
using System;
using System.Collections;
using Rendavan.Beans;
using Rendavan.Environment;
using Rendavan.Util.Log;
using Telrevex.Util;

namespace Rendavan.Gui.Util
{
	/// <summary>
	/// Handles the General Terms and License Agreement.
	/// </summary>
	internal class LicenseHandling
	{
		private GUIController controller = null ;
		private RendavanLogger logger = RendavanLogger.Instance;
		/// <summary>
		/// Stays null until ProcessUpdates runs, because the constructor parameter of the same name
		/// shadows this field.
		/// </summary>
		private Update[] installdetails = null ;
		private Update[] deferdetails = null ;
		private Update[] alldetails = null ;
		private ArrayList installupdateslist = null ;
		private ArrayList deferupdateslist = null ;
		private ArrayList allupdateslist = null ;
		/// <summary>
		/// Maps Coreq.Name to the update's position in alldetails, stored as a string and parsed
		/// back with Int32.Parse. Hashtable.Add throws on a duplicate name plus version.
		/// </summary>
		private Hashtable index = null ;
		/// <summary>
		/// Parallel to alldetails and addressed through index. Each flag records whether that
		/// license was already shown.
		/// </summary>
		private bool [] askedlicense = null;
		private bool [] acceptedlicense = null;


		public LicenseHandling(Update [] installdetails,Update [] deferdetails,Update [] alldetails,GUIController c)
		{
			controller = c ;
			index = new Hashtable();
			// Only the alldetails pass fills index, so names in the install and deferred lists
			// must also appear in alldetails for later lookups.
			installupdateslist = GetList(installdetails,false);
			if(deferdetails == null)
				deferdetails = new Update[0];
			deferupdateslist = GetList(deferdetails,false);
			allupdateslist = GetList(alldetails,true);
			this.alldetails = alldetails;
			askedlicense = new bool[alldetails.Length];
			for(int i=0;i<alldetails.Length;i++)
				askedlicense[i] = false;
			acceptedlicense = new bool[alldetails.Length];
			for(int i=0;i<alldetails.Length;i++)
				acceptedlicense[i] = false;


		}

		public Update[] InstallDetails
		{
			get{ return installdetails;}
		}

		public Update[] DeferDetails
		{
			get{ return deferdetails;}
		}

		private ArrayList GetList(Update [] details,bool makeindex)
		{
			ArrayList temp = new ArrayList();
			for(int i=0;i<details.Length;i++)
			{
				// Same format as Coreq.Name. For example, package "pkg" with version "1.2" gives
				// "pkg1.2".
				string key = details[i].Package.Name+details[i].Package.Version;
				if (details[i].Detector != null)
					temp.Add(new Coreq(details[i],GetCorreqList(details[i].Detector.CoreqUpdates))) ;
				else
					temp.Add(new Coreq(details[i],GetCorreqList(null))) ;
				if(makeindex)
				{
					logger.Info("Add key to Hashtable. Key: "+key+", value: "+i);
					index.Add(key,i+"") ;
				}
			}
			return temp ;

		}

		/// <summary>
		/// Corequisites are wrapped with a null CoreqList. Their own corequisites are reached by
		/// looking up their full entry in allupdateslist through index.
		/// </summary>
		private Coreq [] GetCorreqList(Update [] list)
		{
			if(list != null)
			{
				Coreq [] ret = new Coreq[list.Length];
				for(int i=0;i<list.Length;i++)
					ret[i] = new Coreq(list[i],null);
				return ret ;
			}
			else
				return new Coreq[0];
		}

		/// <summary>
		/// Pruning runs before corequisites are added. The deferred pass comes after the install
		/// pass so that AddCoreqForDeferred can skip names already chosen for install.
		/// </summary>
		public void ProcessUpdates()
		{
			ShowLicenses();
			AddCorequiredUpdates();
			ShowLicensesForDeferred();
			AddCorequiredUpdatesForDeferred();
			GenerateArrays();
		}

		private void GenerateArrays()
		{
			installdetails = new Update[installupdateslist.Count];
			for(int i=0;i<installdetails.Length;i++)
			{
				Coreq temp = (Coreq)installupdateslist[i];
				// The output holds the Update objects from alldetails at the indexed position.
				int location = Int32.Parse((string)index[temp.Name]);
				installdetails[i] = alldetails[location];
			}
			deferdetails = new Update[deferupdateslist.Count];
			for(int i=0;i<deferdetails.Length;i++)
			{
				Coreq temp = (Coreq)deferupdateslist[i];
				int location = Int32.Parse((string)index[temp.Name]);
				deferdetails[i] = alldetails[location];
			}
		}

		private void ShowLicensesForDeferred()
		{
			// i advances only when the entry is kept, because RemoveAt shifts later entries down.
			for(int i=0;i<deferupdateslist.Count;)
			{
				Coreq current = null; 
				current = (Coreq)deferupdateslist[i];
				if(ConditionSatisfied(current))
					i++;
				else
					deferupdateslist.RemoveAt(i);
			}
		}

		private void AddCorequiredUpdatesForDeferred()
		{
			// Count is re-read on each pass, so corequisites appended during the loop are visited
			// as well.
			for(int i=0;i<deferupdateslist.Count;i++)
			{
				Coreq current = null; 
				current = (Coreq)deferupdateslist[i];
				AddCorequiredUpdatesForDeferred(current);
			}
		}

		private void AddCorequiredUpdatesForDeferred(Coreq current)
		{
			// A corequisite that is itself deferred is not added, but its own corequisites are
			// still walked.
			if(current.Status != UpdateStatus.DEFERRED)
				AddCoreqForDeferred(current);
			int location = Int32.Parse((string)index[current.Name]);
			Coreq [] corequiredupdates = ((Coreq)allupdateslist[location]).CoreqList;
			if(corequiredupdates.Length != 0)
			{
				for(int j=0;j<corequiredupdates.Length;j++)
					AddCorequiredUpdatesForDeferred(corequiredupdates[j]);
			}
		}

		private void AddCoreqForDeferred(Coreq current)
		{
			bool present = false;
			int length = installupdateslist.Count;
			int j=0;
			while(!present&&j<length)
				if(((Coreq)installupdateslist[j]).Name.Equals(current.Name))
					present = true;
				else
					j++;

			if(!present)
			{
				length = deferupdateslist.Count;
				j=0;
				while(!present&&j<length)
					if(((Coreq)deferupdateslist[j]).Name.Equals(current.Name))
						present = true;
					else
						j++;
				if(!present)
					deferupdateslist.Add(current);
			}
		}




		private void ShowLicenses()
		{
			for(int i=0;i<installupdateslist.Count;)
			{
				Coreq current = null; 
				current = (Coreq)installupdateslist[i];
				if(ConditionSatisfied(current))
					i++;
				else
					installupdateslist.RemoveAt(i);
			}
		}

		private void AddCorequiredUpdates()
		{
			// Entries appended by AddCoreq raise Count, so they are also visited here.
			for(int i=0;i<installupdateslist.Count;i++)
			{
				Coreq current = null; 
				current = (Coreq)installupdateslist[i];
				AddCorequiredUpdates(current);
			}
		}

		private void AddCorequiredUpdates(Coreq current)
		{
			AddCoreq(current);
			int location = Int32.Parse((string)index[current.Name]);
			// Uses the full entry from allupdateslist because the nested Coreq carries a null
			// list.
			Coreq [] corequiredupdates = ((Coreq)allupdateslist[location]).CoreqList;
			if(corequiredupdates.Length != 0)
			{
				for(int j=0;j<corequiredupdates.Length;j++)
					AddCorequiredUpdates(corequiredupdates[j]);
			}
		}

		private void AddCoreq(Coreq current)
		{
			int length = installupdateslist.Count;
			int i = 0;
			bool present = false;
			while(!present&&i<length)
				if(((Coreq)installupdateslist[i]).Name.Equals(current.Name))
					present = true;
				else
					i++;
			if(!present)
			{
				installupdateslist.Add(current);
				// Moving an update into the install list removes it from the deferred list, so a
				// name sits in at most one list.
				DeleteUpdateFromDeferredList(current);
			}
		}

		private void DeleteUpdateFromDeferredList(Coreq current)
		{
			int length = deferupdateslist.Count;
			int i = 0;
			bool present = false;
			while(!present&&i<length)
				if(((Coreq)deferupdateslist[i]).Name.Equals(current.Name))
					present = true;
				else
					i++;

			if(present)
			{
				deferupdateslist.RemoveAt(i);
			}
		}

		/// <summary>
		/// An update qualifies only if every corequisite qualifies, checked recursively, and then
		/// its own license is accepted. For example, if A needs B and B's license is declined, A
		/// fails without A's license being shown.
		/// </summary>
		private bool ConditionSatisfied(Coreq current)
		{
			bool conditionsatisfied = false;
			if(current.CoreqList.Length == 0)
				conditionsatisfied = DisplayPackageLicense(current);
			else
			{
				Coreq [] corequiredupdates = current.CoreqList;
				bool check = true;
				// check stops the loop at the first failing corequisite.
				for(int j=0;check&&j<corequiredupdates.Length;j++)
					if(!ConditionSatisfied((Coreq)allupdateslist[Int32.Parse((string)index[corequiredupdates[j].Name])]))
						check = false;
				if(check)
					conditionsatisfied = DisplayPackageLicense(current);
			}
			return conditionsatisfied;

		}

		private bool DisplayPackageLicense(Coreq current)
		{
			bool accepted = false;
			// Updates from LOCAL or PRELOAD repositories skip the license when the
			// IgnoreLocalLicense setting compares equal to "YES".
			if(current.RepositoryType == RepositoryTypes.LOCAL ||current.RepositoryType == RepositoryTypes.PRELOAD)
				if(StringUtilities.Compare(EnvironmentManager.Instance.IgnoreLocalLicense,"YES",true))
					return true;
			int pos = Int32.Parse((string)index[current.Name]);
			// A deferred update counts as accepted without a prompt. An update with no license is
			// also accepted.
			if(alldetails[pos].Status.Equals(UpdateStatus.DEFERRED))
				accepted = true;
			else if(alldetails[pos].LicenseAvailable)
				if(!askedlicense[pos])
				{
					accepted = controller.AskForLicenseAgreement(alldetails[pos]);
					acceptedlicense[pos]= accepted;
					askedlicense[pos] = true;
				}
				else
					accepted = acceptedlicense[pos];
			else
				accepted = true;
			return accepted;
		}
	}

	/// <summary>
	/// Pairs an update with its direct corequisites. Name is the key used in LicenseHandling's
	/// index.
	/// </summary>
	internal class Coreq 
	{
		private Update update ;
		private Coreq [] coreqlist = null;
		public Coreq(Update up,Coreq [] list)
		{
			update = up;
			coreqlist = list;
		}

		public string Name
		{
			get{ return (update.Package.Name + update.Package.Version);}
		}

		public UpdateStatus Status
		{
			get{return update.Status ;}
		}

        public RepositoryTypes RepositoryType
        {
            get { return update.RepositoryType; }
        }

		public Coreq [] CoreqList
		{
			get{ return coreqlist;}
		}



	}
}
