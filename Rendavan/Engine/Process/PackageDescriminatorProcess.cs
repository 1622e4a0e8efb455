/*
 * Merges the session's requested updates with those the DataBase singleton holds as DEFERRED.
 * Start runs the work on a worker thread and polls until it ends, so the caller blocks. The worker
 * copies UpdateRequest and sends it through ManageDeferredPackages. That step marks still-valid
 * deferred entries in the list and moves the rest to NOT_SUPPORTED in the database, advancing the
 * progress figure. PostProcess then marks entries the database holds as DECLINED, appends
 * everything to UpdateResponse and sets the session to APPLICABILITY. After a Cancel it throws
 * instead.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;

using Rendavan.Sdk.Event;
using Rendavan.Beans;
using Rendavan.Util;
using System.Globalization;
using Rendavan.Util.Log;
using Rendavan.Engine.DataBaseExceptions;
using Rendavan.Environment;
using Rendavan.Gur;

using Telrevex.Util;
using Telrevex.Util.Log;
 		
namespace Rendavan.Engine.Process
{
 	/// <summary>
 	/// Description of PackageDescriminatorProcess.
 	/// </summary>
 	
  public class PackageDescriminatorProcess:AbstractProcess {
    /// <summary>
    /// The worker's result; stays null if the worker fails before ManageDeferredPackages returns.
    /// </summary>
    private Update[] uds;
    /// <summary>
    /// Set only by Cancel; PostProcess throws ex when it is true.
    /// </summary>
    private Boolean exception;
    private Exception ex;
    protected Thread lunchPDP = null;
    private int progressPorcent = 0;
    private string ProcessName = "PackageDescriminatorProcess";
    private string GROUPPROCESSNAME = "DownloaderGroup";

    public PackageDescriminatorProcess() {
    }

    private void LaunchPackageDescriminatorProcess() {
      try {
        rendavanLogger.Logger.Log(Level.INFO, "Launching PackageDescriminatorProcess");
        // Entries that are not Update become null through the as cast.
        Update[] updates = new Update[session.UpdateRequest.Count];

        for (int i = 0; i < session.UpdateRequest.Count; i++)
          updates[i] = (session.UpdateRequest[i] as Update);

        uds = ManageDeferredPackages(updates);
        
        // Reached only on success; the steps added inside ManageDeferredPackages need not sum to
        // 100.
        progressPorcent = 100;
      } catch (Exception e) {
        // The error is logged and swallowed, and uds keeps its earlier value.
        rendavanLogger.Severe("There is an error en the process", e);
      }
    }

    private Update[] ManageDeferredPackages(Update[] updates) {
      DataBase UDB = DataBase.Instance;

      // The DEFERRED query runs twice, once to size the array and once to fill it.
      Update[] deferredUpdates = new Update[UDB.GetUpdateWithStatus(UpdateStatus.DEFERRED).Count];
      int index = 0;

      foreach (Update download in UDB.GetUpdateWithStatus(UpdateStatus.DEFERRED)) {
        deferredUpdates[index] = download;
        index++;
      }

      ArrayList pickList = new ArrayList();
      // Integer step of 100 over one more than the request count. With 4 requests it is 20, added
      // once here and once per deferred update, so 2 deferred give 60 before the launch method
      // sets 100. With no requests it is 100.
      int Dene = (updates.Length > 0) ? 100 / (updates.Length + 1) : 100;
      progressPorcent += Dene;

      // Every requested update goes into the pick list; deferred updates only re-mark entries
      // already there and are never appended.
      for (int i = 0; i < updates.Length; i++)
        pickList.Add(updates[i]);

      for (int i = 0; i < deferredUpdates.Length; i++) {
        if (IsUpdateSupported(deferredUpdates[i], updates)) {
          rendavanLogger.Logger.Log(Level.INFO, "The update " + deferredUpdates[i].Id + " is still supported");
          // A supported deferred update found at a lower level than a requested one goes to
          // NOT_SUPPORTED in the database and is left out of the pick list.
          if (IsUpdateAtLowLevel(deferredUpdates[i], updates)) {
            try {
              rendavanLogger.Logger.Log(Level.WARNING, "The update " + deferredUpdates[i].Id +
                                    " is at low level, has a newer version, we will change its status to Not Supported");
              UDB.ChangeStatus(deferredUpdates[i], UpdateStatus.NOT_SUPPORTED);
            } catch (UpdateNotFoundException e) {

              rendavanLogger.Logger.Log(Level.SEVERE, "The update " + deferredUpdates[i].Id + " was not found in the database " + e.Message);
              Console.WriteLine(e.StackTrace);
            }
          } else {
            rendavanLogger.Logger.Log(Level.INFO, "The update " + deferredUpdates[i] + " will be added to the pickList");
            // Matches by Id, ignoring case, and the requested entry gets the DEFERRED status. A
            // deferred update judged supported without being requested has no entry, so only a
            // SEVERE line is logged.
            int position = GetPositionInList(deferredUpdates[i], pickList);
            if (position > -1)
              ((Update)pickList[position]).Status = UpdateStatus.DEFERRED;
            else
              rendavanLogger.Logger.Log(Level.SEVERE, "The update " + deferredUpdates[i].Id + " has not been added to the picklist");
              
          }
        } else {
          try {
            rendavanLogger.Logger.Log(Level.WARNING, "The update " + deferredUpdates[i].Id + " will change its status to Not Supported");
            UDB.ChangeStatus(deferredUpdates[i], UpdateStatus.NOT_SUPPORTED);

          } catch (UpdateNotFoundException e) {
            rendavanLogger.Logger.Log(Level.SEVERE, "The update " + deferredUpdates[i].Id + " was not found in the database " + e.Message);
          }
        }
        progressPorcent += Dene;
      }

      Update[] toReturn = new Update[pickList.Count];
      int ind = 0;
      foreach (Update download in pickList) {
        toReturn[ind] = download;
        ind++;
      }
      return toReturn;
    }


    /// <summary>
    /// True when the Id is in the request list, ignoring case. Otherwise it is true only if no
    /// configured repository both matches the update's location and is missing from
    /// FailedRepository. A false result sends the deferred update to NOT_SUPPORTED.
    /// </summary>
    private bool IsUpdateSupported(Update reviewedUpdate, Update[] updateList) {
      bool listed = false;
      bool result = false;
      for (int i = 0; i < updateList.Length; i++) {
        if (String.Compare(reviewedUpdate.Id, updateList[i].Id, true, CultureInfo.InvariantCulture) == 0) {
          rendavanLogger.Fine("In -> " + updateList[i].Status);
          rendavanLogger.Fine("true will be returned");
          listed = true;
          break;
        }
      }
      if (listed) {
        result = true;
      } else {
        // TENEMOS QUE VERIFICAR QUE EL REPOSITORIO LOCAL CORRESPONDA AL DEL ARCHIVO, SI CORRESPONDE QUIERE DECIR QUE YA ESTÁ SOPORTADO,
        // SINO, ENTONCES MOSTREMOS EL FID EN EL ASISTENTE.
        bool isLocalRepositorySupported = false;

        string updFileRep = reviewedUpdate.RepositoryLocation;

        foreach (String local in EnvironmentManager.Instance.AryStrLocalRepositories) {
          // This branch is taken when the location contains the fixed download host or the entry
          // is SUPPORTCENTER. It matches only if both hold and SUPPORTCENTER has not failed. A
          // mismatch moves on to the next entry without trying the path comparison.
          if (updFileRep.ToLower(CultureInfo.InvariantCulture).IndexOf("download.evritra.com") > -1 ||
              local.ToUpper(CultureInfo.InvariantCulture).Trim().Equals("SUPPORTCENTER"))
          {
            if (updFileRep.ToLower(CultureInfo.InvariantCulture).IndexOf("download.evritra.com") > -1 &&
                local.ToUpper(CultureInfo.InvariantCulture).Trim().Equals("SUPPORTCENTER") &&
                !EnvironmentUtilities.FailedRepository.ContainsKey("SUPPORTCENTER"))
            {
              isLocalRepositorySupported = true;
              break;
            }
          }
          // SI NO ES EL SUPPORT CENTER EL REPOSITORIO APLICABLE, ENTONCES COMPROBAMOS QUE SE DEFINA UN REPOSITORIO COMPLETO (UNC COMPLETO, FILE:// ETC)
          // Y ASÍ SOLO PREGUNTAMOS POR LOS UPDATES EN EL REPOSITORIO ADECUADO Y AL FINAL RETORNEMOS LOS UPDATES EN DICHO REPOSITORIO.
          else
          {
            // An exception from the path handling, such as characters GetDirectoryName rejects,
            // skips this entry silently.
            try
            {
              // Appending a backslash makes GetDirectoryName return the uppercased path itself, so
              // C:\Repo and c:\repo both become C:\REPO and compare equal.
              string localRepository = Path.GetDirectoryName(local.ToUpper(CultureInfo.InvariantCulture) + "\\");
              string updFileRepository =  Path.GetDirectoryName(updFileRep.ToUpper(CultureInfo.InvariantCulture) + "\\");

              if (localRepository.Equals(updFileRepository) && !EnvironmentUtilities.FailedRepository.ContainsKey(updFileRepository))
              {
                isLocalRepositorySupported = true;
                break;
              }
            }
            catch (Exception)
            {
            }
          }
        }

        if (!isLocalRepositorySupported)
          result = true;
      }
      
      if (result) {
        rendavanLogger.Logger.Log(Level.SEVERE, "The update " + reviewedUpdate.Id + " is still supported");
      }
      return result;
    }

    /// <summary>
    /// True for the first requested update with the same Id and package name, ignoring case, where
    /// parseVersion returns false for the reviewed version both with a ^ prefix and without one.
    /// </summary>
    private bool IsUpdateAtLowLevel(Update reviewedUpdate, Update[] updateList) {
      bool result = false;
      for (int i = 0; i < updateList.Length; i++) {
        if (String.Compare(reviewedUpdate.Id, updateList[i].Id, true, CultureInfo.InvariantCulture) == 0 &&
            String.Compare(reviewedUpdate.Package.Name, updateList[i].Package.Name, true, CultureInfo.InvariantCulture) == 0 &&
            !LevelVersionParser.parseVersion("^" + reviewedUpdate.Package.Version, updateList[i].Package.Version) &&
            !LevelVersionParser.parseVersion(reviewedUpdate.Package.Version, updateList[i].Package.Version)) {
          rendavanLogger.Logger.Log(Level.SEVERE, "The reviewed update " + reviewedUpdate.Id + " is at a LOWER level, the status must be changed to NOT_SUPPORTED");
          result = true;
          break;
        }
      }
      return result;
    }


    private int GetPositionInList(Update deferredUpdate, ArrayList list) {
      int result = -1;
      for (int i = 0; i < list.Count; i++) {
        if (String.Compare((list[i] as Update).Id, deferredUpdate.Id, true, CultureInfo.InvariantCulture) == 0) {
          result = i;
          break;
        }
      }
      return result;
    }


    /// <summary>
    /// Copies uds and, for each update stored as DECLINED, removes the first entry whose Id matches
    /// exactly; uds itself is not changed.
    /// </summary>
    private Update[] RemoveDeclinedPackages() {

      DataBase dataBase = DataBase.Instance;
      ArrayList list = new ArrayList(uds);
      IList updates = dataBase.GetUpdateWithStatus(UpdateStatus.DECLINED);
      for (int i = 0; i < updates.Count; i++) {
        for (int j = 0; j < list.Count; j++) {
          if ((updates[i] as Update).Id.Equals((list[j] as Update).Id)) {
            list.Remove(list[j]);
            break;
          }
        }
      }
      return (list.ToArray(typeof(Update)) as Update[]);
    }

    private Update[] RemoveDuplicatePackages(Update[] returnUpDates) {
      /*I have to verify that there is still any package with the same ID, if so
			 * 	 * I remove it undependingly why, if it is not in the list it means that the
      * user already asked the server, this is an acumulative list and if one update
      * is already there it will not be updated.		*/
      ArrayList list = new ArrayList(returnUpDates);
      // Flags that a later entry shared entry i's Id; entry i is then removed too, so a duplicated
      // Id is dropped from both places instead of keeping one copy. Ids compare case-sensitively.
      bool remove = false;
      for (int i = 0; i < list.Count; i++) {
        System.Console.WriteLine();
        for (int j = i; j < list.Count; j++) {
          if (i != j && (list[i] as Update).Id.Equals((list[j] as Update).Id)) {
            string rem = (list[j] as Update).Id;
            rendavanLogger.Severe("Removing duplicate packages: " + i + " and " + j + " has the same Id: (" + rem + "), package with number " + j + " will be romoved.");
            list.Remove(list[j]);
            remove = true;
          }
        }
        if (remove) {
          string rem = (list[i] as Update).Id;
          rendavanLogger.Severe("Removing duplicate packages: " + i + ".-" + rem + ", package will be romoved, all packages with same Id has been removed.");
          list.Remove(list[i]);
          remove = false;
        }
      }

      return (list.ToArray(typeof(Update)) as Update[]);
    }

    private Update[] ChangeStateForPackages() {
      DataBase dataBase = DataBase.Instance;
      // Works on the uds array itself, so the DECLINED marks are on the same objects PostProcess
      // adds to the response; each declined Id marks only its first case-insensitive match.
      Update[] updates = uds;
      IList packages = dataBase.GetUpdateWithStatus(UpdateStatus.DECLINED);
      for (int i = 0; i < packages.Count; i++) {
        for (int j = 0; j < updates.Length; j++) {
          if (String.Compare((packages[i] as Update).Id, updates[j].Id, true, CultureInfo.InvariantCulture) == 0) {
            updates[j].Status = UpdateStatus.DECLINED;
            break;
          }
        }
      }
      return updates;

    }

    public override IEvent progress {
      get {
        CommonProcessEvent event0 = new CommonProcessEvent();
        event0.Progress = progressPorcent;
        event0.ProcessName = this.processName;
        event0.GroupProcessName = GROUPPROCESSNAME;
        return event0;
      }
    }

    public override string processName {
      get {
        return ProcessName;
      }
    }

    public override string GroupProcessName {
      get {
        return GROUPPROCESSNAME;
      }
    }

    public override void PreProcess() {

    }

    public override void Start() {
      ThreadStart ts = new ThreadStart(this.LaunchPackageDescriminatorProcess);
      lunchPDP = new Thread(ts);
      lunchPDP.Start();
      // Polling IsAlive every 300 ms makes Start return only after the worker ends; Cancel does
      // not stop the worker.
      while (lunchPDP.IsAlive)
        Thread.Sleep(300);
    }

    public override void PostProcess() {
      // A Cancel made during Start appears here as UserCancelException, before anything is added
      // to the response.
      if (exception) throw ex;
      Update[] du = ChangeStateForPackages();
      foreach (Update u in du)
        session.UpdateResponse.Add(u);
      // APPLICABILITY makes IndexRepositoryDownloaderProcess sort files by repository type in its
      // PreProcess and Start.
      session.SessionState = Session.State.APPLICABILITY;
    }

    public override void Cancel() {
      rendavanLogger.Logger.Log(Level.INFO, "Canceling Package Descriminator Process");
      // Only records the cancel; the worker keeps running, and PostProcess throws later.
      exception = true;
      ex = new UserCancelException();
    }
    private static RendavanLogger rendavanLogger = RendavanLogger.Instance;
  }
}
