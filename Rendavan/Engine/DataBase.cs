/*
 * Keeps the program's update records in two keyed tables and saves both to one binary file in the
 * session folder. The persistent table holds updates past selection, and the temporary table holds
 * candidate and pick-list entries; ChangeStatus moves records between them as their status
 * changes. Instance builds the single object on first use and initializes it in order: load the
 * file, reload each update's package from disk, drop temporary entries, settle pending installs by
 * detection, then expire old deferrals. ShutDownDataBase clears the temporary table, strips
 * packages, saves, and resets the singleton so the next access reads the file again.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Rendavan.Engine.DataBaseExceptions;
using Rendavan.Environment;
using Rendavan.Beans;
using Rendavan.Gur;
using Rendavan.Egather;
using Rendavan.Util.Log;
using System.Security.Cryptography;

namespace Rendavan.Engine
{
	/// <summary>
	/// Class to manage the updates read from configuration file.
	/// 
	/// </summary>
	public class DataBase
	{
		#region Constants
		private const string dbFile = "updates.ser";		// the name of the file with the persistent data
		private const string SCHEMA229 = "PCDSchema2_29.xsd";
		private const string SCHEMA230 = "PCDSchema2_30.xsd";
		private const string SCHEMA230X = "PCDSchema2_30X.xsd";
		#endregion
		#region variables
		/// <summary>
		/// Persistent table, keyed by Id + Package.Version, holding every status other than
		/// CANDIDATE and PICK_LIST.
		/// </summary>
		private IDictionary updateValues;
		/// <summary>
		/// Candidate and pick-list table, same key format; it is saved to the file but cleared at
		/// initialization and shutdown, so its entries only last for one run.
		/// </summary>
		private IDictionary updateValuesTemp;
		private RendavanLogger rendavanLogger = RendavanLogger.Instance;
		/// <summary>
		/// Created by InitializeDataBase if it does not exist.
		/// </summary>
		private string dbDirectory = EnvironmentManager.InstallDirectory + @"\session\";
		#endregion

		#region Singleton
		private static DataBase instance = null;

		private DataBase()
		{	}
		
		/// <summary>
		/// After ShutDownDataBase sets the field to null, the next access builds a new object and
		/// reads the file again.
		/// </summary>
		public static DataBase Instance
		{

			get 
			{
				if (instance == null)
				{
					instance = new DataBase();
					instance.InitializeDataBase();
				}
				return instance;
			}
		}
		#endregion

		#region private methods - fs operations

		/// <summary>
		/// Deleting the file makes the next start reopen it empty through FileMode.OpenOrCreate; a
		/// failed delete is only logged.
		/// </summary>
		private void RecoverDataBase(string file)
		{
			try
			{
				// try to delete th db file
				File.Delete(file);
			}
			catch(Exception ex)
			{
				rendavanLogger.Severe("Unable to delete the file", ex);
			}
		}

		/// <summary>
		/// Reads the array written by SaveDatabase: index 0 becomes the persistent table and index
		/// 1 the temporary one, so the order must match. Any failure, including one inside
		/// LoadUpdateData, is logged, the file is closed and deleted, and the exception is not
		/// passed on, so initialization goes on with whatever the tables hold.
		/// </summary>
		private void LoadSerializedDataBase(FileStream file)
		{
			try
			{
				BinaryFormatter bformatter = new BinaryFormatter();
				// The binder rejects types outside the set that StoredTypesBinder allows, so such
				// a file ends in the catch block and is deleted.
				bformatter.Binder = new StoredTypesBinder();
				object[] getObject = ((object[])bformatter.Deserialize(file));
				updateValues = (Hashtable)getObject[0];
				updateValuesTemp = (Hashtable)getObject[1];
				
				file.Close();

				LoadUpdateData();
			}
			catch(Exception ex)
			{
				rendavanLogger.Severe("An error ocurred while loading the data base", ex);
				if (file != null)
					file.Close();

				RecoverDataBase(file.Name);
			}
		}

		#endregion

		#region DB Operations
		private void InitializeDataBase()
		{	
			rendavanLogger.Info("Initializing the DataBase from file: " + dbFile);
			FileStream file = null;
			
			try
			{
				updateValues = new Hashtable();
				updateValuesTemp=new Hashtable();

				//Verify Directory Exits
				if(!Directory.Exists(dbDirectory))
					Directory.CreateDirectory(dbDirectory);

				// Open file
				file = new FileStream(dbDirectory + dbFile, FileMode.OpenOrCreate);

				// if the file is not empty
				if(file.Length > 0)
					LoadSerializedDataBase(file);
				else
				{
					// A new or empty file returns here, skipping cleaning, pending-install checks
					// and deferral expiry.
					file.Close();
					return;
				}

				// Cleaning database
				CleanDatabase();

				// get the pending updates to verify its installation
				IList l = this.GetUpdateWithStatus(UpdateStatus.INSTALL_PENDING);
				// GetUpdateWithStatus returns clones, so ChangeStatus can change the tables while
				// this loop runs.
				if (l.Count > 0)
				{
					GUR2 gur = new GUR2();
					string sCD;
					EgatherParser egatherParser = EgatherManager.Egather;
					foreach(Update u in l)
					{
						// Each detection runs with the process current directory set to the
						// update's LocalPath, and the previous directory is restored afterwards;
						// one GUR2 object is reused with its descriptor swapped per update.
						sCD = System.Environment.CurrentDirectory;
						System.Environment.CurrentDirectory = u.LocalPath;
						gur.SetXmlDescriptor(u);
						gur.EGatherParser = egatherParser;
						// ChangeStatus saves the whole file once for each pending update.
						if (gur.EvaluateDetectInstall())
							this.ChangeStatus(u, UpdateStatus.INSTALL_SUCCESSFUL);
						else
							this.ChangeStatus(u, UpdateStatus.INSTALL_FAILED);
						System.Environment.CurrentDirectory = sCD;
					}
				}

                // Deferral expiry runs only after pending installs have been resolved.
                ChangeDeferredStatus();
			}
			catch(Exception ex)
			{
				rendavanLogger.Severe("The database could not be initialized.", ex);
				throw(ex);
			}	
		}

		/// <summary>
		/// FileMode.Create truncates, so each call rewrites both tables in full; errors are only
		/// logged, so callers cannot tell that a save failed.
		/// </summary>
		private void SaveDatabase()
		{
			FileStream file = null;
			try
			{
				// Persistent table first, temporary second, matching the indexes
				// LoadSerializedDataBase reads.
				Hashtable[] hArr = {(Hashtable)updateValues, (Hashtable)updateValuesTemp};
				// Open file
				file = new FileStream(dbDirectory + dbFile, FileMode.Create);
				// Serialize data

				BinaryFormatter bformatter = new BinaryFormatter();
				bformatter.Serialize(file, hArr);
			}
			catch(Exception ex)
			{
					this.rendavanLogger.Severe("Error saving the database", ex);
			}
			finally
			{
				// close the file
				if(file != null)
					file.Close();
			}
		}

		/// <summary>
		/// Order: clear temporary entries, drop packages, then save, so the file holds only
		/// persistent updates without package data.
		/// </summary>
		public void ShutDownDataBase()
		{
			this.rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Shutting down the DataBase, saving any data into file: " + dbFile);
			
			try
			{
				this.CleanDatabase();
				this.DeleteUpdateXmlInformation();
				this.SaveDatabase();
			}
			catch(Exception ex)
			{
					this.rendavanLogger.Severe("Error shutting down the database", ex);
			}
			finally
			{
				// Runs even when saving fails, so the next Instance access always reinitializes.
				instance = null;
			}
		}


		#endregion 

		#region Updates Operations

		/// <summary>
		/// Adds an update into the database container.
		/// </summary>
		/// <param name="updateInfo">The information about the update</param>
		public void Add(Update updateInfo)
		{
			if (updateInfo == null)
				throw new ArgumentNullException("The update information cannot be null");
			// Only CANDIDATE updates are accepted, into the temporary table; a duplicate key is
			// ignored, yet the file is still saved.
			if(updateInfo.Status == UpdateStatus.CANDIDATE)
			{
				if(!updateValuesTemp.Contains(updateInfo.Id + updateInfo.Package.Version))
					updateValuesTemp.Add(updateInfo.Id + updateInfo.Package.Version, updateInfo);
			}
			else
				throw new UpdateStatusNotSupportedException("The status '" + updateInfo.Status + "' is not supported");
			
			this.SaveDatabase();
		}

		/// <summary>
		/// Delete an update into the database container.
		/// </summary>
		/// <param name="updateInfo">The information about the update</param>
		public void Delete(Update updateInfo)
		{
			// The table is chosen by the argument's own status, not the stored one; removing an
			// absent key does nothing, and the file is saved either way.
			if (updateInfo == null)
				return;
			if(updateInfo.Status == UpdateStatus.CANDIDATE || updateInfo.Status == UpdateStatus.PICK_LIST)
				updateValuesTemp.Remove(updateInfo.Id + updateInfo.Package.Version);
			else
				updateValues.Remove(updateInfo.Id + updateInfo.Package.Version);

			this.SaveDatabase();
		}

		/// <summary>
		/// Does not save; InitializeDataBase and ShutDownDataBase call it before their own saves or
		/// checks.
		/// </summary>
		public void CleanDatabase()
		{
			updateValuesTemp.Clear();
		}

		/// <summary>
		/// When the argument's path contains the temporary folder name, the stored copies in both
		/// tables lose that folder segment; the argument itself is unchanged and nothing is saved.
		/// </summary>
		public void ChangeUpdatePath(Update updateInfo)
		{
			if (updateInfo.LocalPath.IndexOf("tvsutemp")!=-1)
			{	
				if(updateValuesTemp.Contains(updateInfo.Id + updateInfo.Package.Version) )
				{
					Update tempUpdate = updateValuesTemp[updateInfo.Id + updateInfo.Package.Version] as Update;
					tempUpdate.LocalPath = tempUpdate.LocalPath.Replace(@"\tvsutemp\", @"\");
				}
				if(updateValues.Contains(updateInfo.Id + updateInfo.Package.Version))
				{
					Update tempUpdate = updateValues[updateInfo.Id + updateInfo.Package.Version] as Update;
					tempUpdate.LocalPath = tempUpdate.LocalPath.Replace(@"\tvsutemp\", @"\");
				}
			}	
		}


		/// <summary>
		/// Moves records between tables: leaving CANDIDATE/PICK_LIST puts the argument object into
		/// the persistent table, and entering them puts it into the temporary table. For example, a
		/// CANDIDATE in the temporary table changed to DEFERRED gets DeferredDate set to now, is
		/// stored in the persistent table and removed from the temporary one. If the key is in
		/// neither table nothing happens and nothing is saved.
		/// </summary>
		public void ChangeStatus(Update updateInfo, UpdateStatus status)
		{
			
			if (updateInfo == null)
				throw new ArgumentNullException("The update information cannot be null");

			if(updateValuesTemp.Contains(updateInfo.Id + updateInfo.Package.Version))
			{
				UpdateStatus copyStatus = ((Update)updateValuesTemp[updateInfo.Id + updateInfo.Package.Version]).Status;
				if(status != UpdateStatus.CANDIDATE && status != UpdateStatus.PICK_LIST)
				{
					if(status == UpdateStatus.DEFERRED)
						updateInfo.DeferredDate = System.DateTime.Now.Ticks;
					((Update)updateValuesTemp[updateInfo.Id + updateInfo.Package.Version]).Status = status;
					updateInfo.Status = status;
					// The argument object, not the stored one, becomes the persistent entry,
					// replacing any entry with the same key.
					if(updateValues.Contains(updateInfo.Id + updateInfo.Package.Version))
						updateValues.Remove(updateInfo.Id + updateInfo.Package.Version);
					updateValues.Add(updateInfo.Id + updateInfo.Package.Version, updateInfo);		
					updateValuesTemp.Remove(updateInfo.Id + updateInfo.Package.Version);
				}
				else 
				{	
					// A key in both tables is resolved by ManageDeclined, and the temporary
					// entry's status stays as it was.
					if(updateValues.Contains(updateInfo.Id + updateInfo.Package.Version))
						ManageDeclined(updateInfo);
					else
					{
						if(status == UpdateStatus.DEFERRED)
							((Update)updateValuesTemp[updateInfo.Id + updateInfo.Package.Version]).DeferredDate = System.DateTime.Now.Ticks;
						((Update)updateValuesTemp[updateInfo.Id + updateInfo.Package.Version]).Status = status;
						updateInfo.Status = status;
					}
				}				

				this.SaveDatabase();
			}
			
			else if(updateValues.Contains(updateInfo.Id + updateInfo.Package.Version))
			{
				// Returning to CANDIDATE or PICK_LIST moves the argument object into the temporary
				// table.
				if(status == UpdateStatus.CANDIDATE || status == UpdateStatus.PICK_LIST)
				{
					((Update)updateValues[updateInfo.Id + updateInfo.Package.Version]).Status = status;
					updateInfo.Status = status;
					if(updateValuesTemp.Contains(updateInfo.Id + updateInfo.Package.Version))
						updateValuesTemp.Remove(updateInfo.Id + updateInfo.Package.Version);
					updateValuesTemp.Add(updateInfo.Id + updateInfo.Package.Version, updateInfo);		
					updateValues.Remove(updateInfo.Id + updateInfo.Package.Version);
				}
				else
				{
					// Here DeferredDate is set on the stored object, not on the argument.
					if(status == UpdateStatus.DEFERRED)
						((Update)updateValues[updateInfo.Id + updateInfo.Package.Version]).DeferredDate = System.DateTime.Now.Ticks;
					
					((Update)updateValues[updateInfo.Id + updateInfo.Package.Version]).Status = status;
					updateInfo.Status = status;
				}
				this.SaveDatabase();
			}

		}


		/// <summary>
		/// Removes the persistent entry only when its stored status is DECLINED; any exception is
		/// swallowed.
		/// </summary>
		private void ManageDeclined(Update updateInfo)
		{
			try
			{
				if(((Update)updateValues[updateInfo.Id + updateInfo.Package.Version]).Status == UpdateStatus.DECLINED)
					updateValues.Remove(updateInfo.Id + updateInfo.Package.Version);
			}
			catch(System.Exception)
			{}
		}
		
		
		/// <summary>
		/// An update expires once DeferredDate plus Valid_TimeSpan days, parsed as a double, is
		/// earlier than now; with a span of "7", a deferral made at noon on one day expires after
		/// noon seven days later.
		/// </summary>
		public void ChangeDeferredStatus()
		{
			IList deferred = this.GetUpdateWithStatus(UpdateStatus.DEFERRED);	
			
			foreach(Update u in deferred)
			{		
				DateTime dt = new DateTime(u.DeferredDate);
				//check if the updates, considering their deferred date plus the valid time span, are still valid.
				if (DateTime.Compare(dt.AddDays(double.Parse(EnvironmentManager.Instance.Valid_TimeSpan)), System.DateTime.Now) < 0)
					this.ChangeStatus(u, UpdateStatus.EXPIRED);
			}
			
		}
	
		/// <summary>
		/// Both statuses live in the persistent table, so Delete removes them there, saving the
		/// file once per update.
		/// </summary>
		public void DeleteExpiredAndNotSupportedUpdates()
		{
			try
			{
				// gets all the expired updates
				IList expired = this.GetUpdateWithStatus(UpdateStatus.EXPIRED);

				// gets all the not supported updates
				IList not_supported = this.GetUpdateWithStatus(UpdateStatus.NOT_SUPPORTED);
			
				// concat the results
				ArrayList els = new ArrayList(expired);
				els.AddRange(not_supported);
			
				// delete the result
				foreach(Update u in els)
					this.Delete(u);
			
			}
			catch(Exception ex)
			{
					rendavanLogger.Severe("Cannot delete expired and not supported updates", ex);
			}
		}

		/// <summary>
		/// Change the install date of some update
		/// </summary>
		/// <param name="updateInfo">The update info</param>
		public void ChangeInstallDate(Update updateInfo)
		{
			// Only the persistent table is searched; an update found only among candidates is left
			// unchanged and nothing is saved.
			if(updateValues.Contains(updateInfo.Id + updateInfo.Package.Version))
			{
				rendavanLogger.Info(" Change install date to: " + updateInfo.InstallDate);
				((Update)updateValues[updateInfo.Id + updateInfo.Package.Version]).InstallDate = updateInfo.InstallDate;
				this.SaveDatabase();
			}
		}

		/// <summary>
		/// Gets a update, includes all the details.
		/// </summary>
		/// <param name="updateInfo">The information about the update</param>
		/// <returns>A copy of the update no modifiable</returns>
		public Update GetUpdate(Update updateInfo)
		{
			if (updateInfo == null)
				throw new ArgumentNullException("The update information cannot be null");
			Update updateResult = null;
			// The temporary table is checked first, so it wins when a key is in both tables.
			if(updateValuesTemp.Contains(updateInfo.Id + updateInfo.Package.Version))
				updateResult = updateValuesTemp[updateInfo.Id + updateInfo.Package.Version] as Update;
			else if(updateValues.Contains(updateInfo.Id + updateInfo.Package.Version))
				updateResult = updateValues[updateInfo.Id + updateInfo.Package.Version] as Update;

			if (updateResult == null)
				throw new UpdateNotFoundException("The update " + updateInfo + "' was not found in the database");
			
			return updateResult.CloneUpdate();
		}

		/// <summary>
		/// Gets all the update with a specific status
		/// </summary>
		/// <param name="status">The update status</param>
		/// <returns>All the updates with the specific status</returns>
		public IList GetUpdateWithStatus(UpdateStatus status)
		{
			IList lstResult = new ArrayList();
			IDictionary values = new Hashtable();
			// CANDIDATE and PICK_LIST are searched only in the temporary table, and every other
			// status only in the persistent one.
			if((status == UpdateStatus.CANDIDATE) || (status == UpdateStatus.PICK_LIST))
				values = updateValuesTemp;
			else
				values = updateValues;

			foreach(DictionaryEntry d in values)
			{
				Update u = (Update)d.Value;
				if(u.Status == status)
				{
					// Clones keep callers from changing stored records and make the list
					// independent of later table changes.
					lstResult.Add(u.CloneUpdate());
				}
			}

			return lstResult;
		}

		/// <summary>
		/// Rebuilds each persistent update's Package from its file on disk; entries whose file is
		/// missing are collected and removed after the loop, because a Hashtable cannot be changed
		/// while it is enumerated.
		/// </summary>
		public void LoadUpdateData()
		{
			if (this.updateValues == null)
				rendavanLogger.Info("There is no data to load");
			else
			{
				
				//List of station descriptor values
				IList invalidEntries = new ArrayList();
				IDictionary values = new Hashtable();

				//Value = Update
				values = this.updateValues;
				
				//iterate throught the values
				foreach(DictionaryEntry de in values)
				{
					Update u = (Update)de.Value;
					
					if(u == null)
						continue;

					try
					{
						// if update exists
						string fileName = u.LocalPath + u.FileName;
						if(fileName == null || fileName.Trim().Length < 2 || !File.Exists(fileName))
						{
							invalidEntries.Add(de);
							continue;
						}

						rendavanLogger.Severe("Loading the Update: " + fileName);

            // loads and parses data with the PCD descriptor in different versions 2.0, 2.29, 2.30 and 2.30X
						Telrevex.XmlPackageProcessor.PackageProcessor pp = new Telrevex.XmlPackageProcessor.PackageProcessor();
						pp.File = fileName;
						pp.LoadFromFile();
						if (pp.Package != null)
						{
							// ToUpper lets "230x" match the "230X" case.
							switch(pp.Package.PCDDescriptorVersion.ToUpper())
							{
									//version 2.0
								case "200":
									// "200" uses the same schema file as "229".
									pp.Schema = EnvironmentManager.InstallDirectory + SCHEMA229;
									break;
									//version 2.29
                                case "229":
									pp.Schema = EnvironmentManager.InstallDirectory + SCHEMA229;
									break;
									//version 2.30
                                case "230":
									pp.Schema = EnvironmentManager.InstallDirectory + SCHEMA230;
									break;
									//version 2.30X
                                case "230X":
									pp.Schema = EnvironmentManager.InstallDirectory + SCHEMA230X;
									break;
									// any other version gets no schema file
								default:
									// Unknown versions get only the install directory as the
									// schema path.
									pp.Schema = EnvironmentManager.InstallDirectory;
									break;
							}
						}
						// Assigned even when pp.Package is null.
						u.Package = pp.Package;
					}
					catch(System.Exception ex)
					{
						// A failure here is logged and the entry is kept.
						rendavanLogger.Severe("Unable to load the update" + u.LocalPath + u.FileName, ex);
					}
				}
			
				//delete invalid entries
				foreach(DictionaryEntry de in invalidEntries)
					this.updateValues.Remove(de.Key);
			}

		}
	
		/// <summary>
		/// Setting Package to null keeps package data out of the saved file; LoadUpdateData
		/// rebuilds it on the next load.
		/// </summary>
		private void DeleteUpdateXmlInformation()
		{
			//List of station descriptor values
			IList invalidEntries = new ArrayList();
			IDictionary values = new Hashtable();
				
			//Value = Update
			values = this.updateValues;
				
			//iterate throught the values
			foreach(DictionaryEntry de in values)
			{
				Update u = (Update)de.Value;
					
				if(u == null)
					continue;

				rendavanLogger.Severe("Processing the Update: " + u.Id);
				u.Package = null;

			}
		}

		/// <summary>
		/// Adds each update missing from the persistent table and keeps existing entries; nothing
		/// is saved.
		/// </summary>
		public void ReloadUpdates(Update[] updArr)
		{
			foreach(Update a in updArr)
				if(!updateValues.Contains(a.Id + a.Package.Version))
					updateValues.Add(a.Id + a.Package.Version, a);
		}


		/// <summary>
		/// Both pause-cancel statuses are moved to PICK_LIST, which ChangeStatus turns into a move
		/// from the persistent table to the temporary one, saving once per update.
		/// </summary>
		public void DeletePauseUpdates()
		{
			try
			{
				// gets all the canceled updates
				IList canceled = this.GetUpdateWithStatus(UpdateStatus.INSTALL_PAUSE_CANCEL);

				// gets all the canceled and deferred updates
				IList canceled_deferred = this.GetUpdateWithStatus(UpdateStatus.INSTALL_PAUSE_CANCEL_DEFERRED);
			
				// concat the results
				ArrayList canceledAus = new ArrayList(canceled);
				canceledAus.AddRange(canceled_deferred);
			
				// move the result back to the pick list
				foreach(Update u in canceledAus)
					ChangeStatus(u, UpdateStatus.PICK_LIST);
			}
			catch(Exception ex)
			{
				rendavanLogger.Severe("Cannot delete paused updates", ex);
			}
		}

		#endregion

		/// <summary>
		/// Lets the file name only the types that the data base stores: the updates with their
		/// packages, and the tables and lists that hold them.
		/// </summary>
		private class StoredTypesBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				// Accepts types from this assembly plus Hashtable and ArrayList; an unresolvable
				// or other type throws SerializationException.
				Type type = Type.GetType(typeName + ", " + assemblyName);
				if (type == null || (type.Assembly != typeof(DataBase).Assembly && type != typeof(Hashtable) && type != typeof(ArrayList)))
					throw new SerializationException("The data base does not store " + typeName);
				return type;
			}
		}
	}
}
