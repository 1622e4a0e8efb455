using System;
using System.Collections.Generic;
using System.Text;

using Rendavan.Util.Log;
using Rendavan.Util;
using Rendavan.Beans;

using System.IO;
using System.Xml;
using Telrevex.Util;
using Rendavan.Gui.FlowScreens;
using Rendavan.Nls;
using Telrevex.XmlPackageProcessor;

namespace Rendavan.Liveupdate
{
    /// <summary>
    /// Reads a parameters xml file. It then runs the install without GUI when Unattended is "true",
    /// or opens the GUI otherwise.
    /// </summary>
    public class LiveUpdate
    {
        /// <summary>
        /// The fixed argument list handed to CommandLineParameters in unattended mode.
        /// </summary>
        static readonly string[] InstallParameters = { "-search", "A", "-action", "INSTALL" };
        static readonly string[] ListParameters = { "-search", "A", "-action", "LIST" };

        private RendavanLogger rendavanLogger = RendavanLogger.Instance;
        
        //this is the root node
        private const string MainNodePackage = "package";
        private const string MainNodeRoot = "root";
        //target app tag
        private const string targetapptag = "/TargetApp";
        //unattended tag
        private const string unattendedtag = "/Unattended";
        //displaytext tag
        private const string displaytexttag = "/DisplayText";
        //processlist tag
        private const string processlisttag = "/ProcessList";
        //sources tag
        private const string repositorylisttag = "/RepositoryList";
        /// <summary>
        /// The first argument starting with this marks where the TELREVEX application path begins.
        /// Everything before it is the xml path.
        /// </summary>
        private const string PATH = "/path";
        /// <summary>
        /// Recognised only as the last argument, and dropped before the paths are built.
        /// </summary>
        private const string NO_POPUP = "/nopopup";


        private string targetapp = null;
        private string unattended = null;
        private string displaytext = null;
        private string[] processlist = null;
        private string[] repositorylist = null;
        private string pathOfXML = null;
        private string pathOfTELREVEX = null;

        public LiveUpdate()
        {

        }

        //unattended property
        public string Unattended
        {
            get { return unattended; }
            set { unattended = value; }
        }

        //targetapp property
        public string TargetApp
        {
            get { return targetapp; }
            set { targetapp = value; }
        }
        //displaytext property
        public string DisplayText
        {
            get { return displaytext; }
            set { displaytext = value; }
        }

        // get/set string array
        public string[] ProcessList
        {
            get { return processlist; }
            set { processlist = value; }
        }

        // get/set string array
        public string[] RepositoryList
        {
            get { return repositorylist; }
            set { repositorylist = value; }
        }

        public string PathOfTELREVEX
        {
            get { return pathOfTELREVEX; }
            set { pathOfTELREVEX = value; }
        }

        /// <summary>Builds the path of the xml file and of the TELREVEX application from the arguments.</summary>
        /// <param name="arguments"></param>
        private void BuildCommandLine(string[] arguments)
        {
            //The xml path may have empty spaces that come like a 
            //sepations for several args, this method was added to resolve this case
            int i = 0;
            bool isPostTELREVEX = false;
            // The shell splits a path containing spaces into several arguments, so they are
            // rejoined with single spaces. For example, {"C:\My", "Files\p.xml", "/path",
            // "C:\App", "x.exe"} gives "C:\My Files\p.xml" and "C:\App x.exe". At least one
            // argument must come before /path, since an empty pathOfXML makes Remove throw.
            for (i = 0; i < arguments.Length; i++)
            {
                if (!arguments[i].StartsWith(PATH))
                {
                    pathOfXML += arguments[i];
                    pathOfXML += " ";
                }
                else
                {
                    isPostTELREVEX = true;
                    break;
                }
            }
            // Drops the space appended after the last part.
            pathOfXML = pathOfXML.Remove(pathOfXML.Length - 1, 1);
            rendavanLogger.Info("The Path of xml File found was:" +pathOfXML);
            
            // Here i is the index of the /path argument.
            if (isPostTELREVEX)
                BuildPathOfTELREVEX(arguments, i);//If the xml path was the last parameter the function will finish here
        }

        /// <summary>
        /// Add the parameters of TVA process to string
        /// </summary>
        /// <param name="args"></param>
        /// <param name="position"></param>
        private void BuildPathOfTELREVEX(string[] args, int position)
        {
            // Skips the /path argument itself. At least one argument must follow it, or the Remove
            // below throws.
            position++;
            for (; position < args.Length; position++)
            {
                PathOfTELREVEX += args[position];
                PathOfTELREVEX += " ";
            }

            PathOfTELREVEX = PathOfTELREVEX.Remove(PathOfTELREVEX.Length - 1, 1);
            rendavanLogger.Info("The Path of TELREVEX application was:" + PathOfTELREVEX);
        }
       
        /// <summary>
        /// This method will return if the an update is the targetapp update and update all the childupdates
        /// </summary>
        /// <param name="update"></param>
        /// <returns></returns>
        private bool IsTargetAppUpdate(Update update)
        {
            bool response = false;
            if (TargetApp != null)
            {
                rendavanLogger.Info("TargetApp filter is on. App name: " + TargetApp);
                try
                {
                    if (update.Package.TargetApps != null)
                        foreach (string s in update.Package.TargetApps.Names)
                        {
                            response = s.Equals(TargetApp);
                            if (response)
                            {
                                //Maybe the declined or defered update could be the
                                //target app update and we need to specify it
                                //to be applied
                                if (update.Status == UpdateStatus.DECLINED ||
                                    update.Status == UpdateStatus.DEFERRED)
                                    update.IsSpecified = true;

                                break;
                            }
                        }
                    //this one check the childrens on targetapp
                    if (!response)
                    {
                        Update[] childUpdates = update.Detector.ChildUpdates;
                        foreach (Update upd in childUpdates)
                        {
                            response = response || IsTargetAppUpdate(upd);
                            if (response)
                            {
                                break;
                            }
                        }
                    }
                }
                catch
                {
                    response = false;
                }

            }
            else
            {
                rendavanLogger.Info("Application ID filter is off. ");
                response = true;//no filter
            }

            return response;
        }


        /// <summary> This method is the main method to make the call commandline or gui.
        /// </summary>
        /// 
        public void StartLiveUpdate(string[] arguments)
        {
            rendavanLogger.Info("Starting TELREVEXLiveUpdate");
            try
            {
                //initialize Gui Resources
                Gui.GUIManager.InitializeGUI();
                // Needs at least one argument. An empty array fails here and ends in the general
                // catch below.
                if (arguments[arguments.Length - 1].StartsWith(NO_POPUP))
                {
                    System.Collections.ArrayList al = new System.Collections.ArrayList(arguments);
                    al.RemoveAt(arguments.Length - 1);
                    arguments = (string[])al.ToArray(typeof(string));
                }
                // Both start as "" because the builders append to them.
                pathOfXML = "";
                PathOfTELREVEX = "";
                BuildCommandLine(arguments);

                //Parse xml document and gets the informations
                rendavanLogger.Info("Starting parse of xml file");
                ParseDocument(pathOfXML);
                rendavanLogger.Info("End parse of xml file");

                // Only "true", in any case, selects unattended mode.
                if (StringUtilities.Compare(Unattended, "true", true))
                {
                    rendavanLogger.Info("Starting Installer Without GUI");

                    //start calls for sdk without gui.                
                    Rendavan.CommandLine.CommandLineParameters cmd = new Rendavan.CommandLine.CommandLineParameters();
                    String[] parameters = null;
                    
                        //Install with popup
                        parameters = InstallParameters;
                    
                    cmd.SetFilterMethods(this.IsTargetAppUpdate);
                    cmd.StartCommanLineParameters(parameters);
                }
                else
                {
                    rendavanLogger.Info("Starting Installer with GUI");

                    //Pass the parameters to the ActiveUpdateMain.
                    Gui.ActiveUpdateMain.TargetApp = TargetApp;
                    Gui.ActiveUpdateMain.DisplayText = DisplayText;
                    Gui.ActiveUpdateMain.ProcessList = ProcessList;
                    Gui.ActiveUpdateMain.RepositoryList = RepositoryList;
                    Gui.ActiveUpdateMain liveUpdateMain = new Gui.ActiveUpdateMain();

                    //start call to gui
                    if (PathOfTELREVEX != "") //If the parameter exist
                        liveUpdateMain.PathOfTELREVEX = PathOfTELREVEX;
                   
                    System.Windows.Forms.Application.Run(liveUpdateMain);
                }


                rendavanLogger.Info("The TELREVEXLiveUpdate process was finished");
            }
            catch (Telrevex.Nls.LanguageNotFoundException lnfe)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.",
                                           "System Update",
                                           "",
                                           Messages.MessageType.ERROR,
                                           false);

                rendavanLogger.Severe("Critical Nls problem detected.", lnfe);
            }
            catch (Telrevex.Nls.ResourceNotLoadedException rnle)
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
                rendavanLogger.Severe("an error was found when the file was processing " + e.Message, e);

                Messages.ShowStaticMessage(Rendavan.Nls.NlsResources.Instance.TranslatedStrings.GetString("MGS_PARAM_RETRIEVED", new string[0]),
                                        Gui.Util.ResourceManager.ProductName,
                                        "",
                                        Messages.MessageType.ERROR,
                                        false);

            }

        }


        /// <summary>
        /// This method parse the file and fill the Update class.
        /// </summary>
        /// <param name="Path"></param>
        private void ParseDocument(string Path)
        {
            XmlNode nodetargetapp = null;
            XmlNode nodeunattended = null;
            XmlNode nodedisplaytext = null;
            XmlNode nodeprocesslist = null;
            XmlNode noderepositorylist = null;

            //create a new xml parser from the path
            XmlDocument par = new XmlDocument();
            // External DTDs and entities are not fetched while loading.
            par.XmlResolver = null;
            String mainNode = null;

            //tag which will be location the informations needed
            String tagtargetapp = null;
            String tagunattended = null;
            String tagdisplaytext = null;
            String tagprocesslist = null;
            String tagrepositorylist = null;

            //do not find the file means nothing
            if (!File.Exists(Path))
                throw new FileNotFoundException();

            par.Load(Path);

            mainNode = par.DocumentElement.LocalName;
            // The root name is case-sensitive, so "Package" or "Root" fail.
            if (!mainNode.Equals(MainNodePackage) && !mainNode.Equals(MainNodeRoot))
                throw new System.Exception("the main tag name is incorrect, it must be Root or Package");

            //It is necessary to get the first tag of the file
            //for test the method we can replace for the valores passed in the correct tag of parametersref.xml
            //I prefered to organize the file in that way because we can easily get the structure else if the file
            //don't have the tags correctly place we would have to look for all sections    
            tagtargetapp = mainNode + targetapptag;
            tagunattended = mainNode + unattendedtag;

            //get the value in the tag passed as parameter in the previews string.
            //in the targetapp
            nodetargetapp = par.SelectSingleNode(tagtargetapp);
            nodeunattended = par.SelectSingleNode(tagunattended);
            //well the application id is required
            if (nodetargetapp == null)
                throw new System.Exception("ApplicationId is Incorrect");

            //gets the valores from the node or set it in null
            TargetApp = nodetargetapp.InnerText;

            if (nodeunattended != null)
            {
                Unattended = nodeunattended.InnerText;
            }

            tagdisplaytext = mainNode + displaytexttag;
            nodedisplaytext = par.SelectSingleNode(tagdisplaytext);
            if (nodedisplaytext != null)
            {
                DisplayText = nodedisplaytext.InnerText;
            }

            tagprocesslist = mainNode + processlisttag;
            nodeprocesslist = par.SelectSingleNode(tagprocesslist);
            if (nodeprocesslist != null)
            {
                // Each child node's InnerText becomes one entry. A present but empty list leaves
                // the property unchanged.
                int count = nodeprocesslist.ChildNodes.Count;
                if (count > 0)
                {
                    ProcessList = new string[count];
                    for (int l = 0; l < count; l++)
                        ProcessList[l] = nodeprocesslist.ChildNodes[l].InnerText;
                }
            }

            //The repositorylist tag 
            tagrepositorylist = mainNode + repositorylisttag;
            noderepositorylist = par.SelectSingleNode(tagrepositorylist);
            if (noderepositorylist != null)
            {
                int count = noderepositorylist.ChildNodes.Count;
                if (count > 0)
                {
                    RepositoryList = new string[count];
                    for (int i = 0; i < count; i++)
                        RepositoryList[i] = noderepositorylist.ChildNodes[i].InnerText;
                }
            }
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment. Runs with one fixed xml path and no
        /// /path.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            //file to do the teste
            String[] arg = { "C:\\DB2LOG\\test21.XML" };

            LiveUpdate lu = new LiveUpdate();
            lu.StartLiveUpdate(arg);

        }
    }
}
