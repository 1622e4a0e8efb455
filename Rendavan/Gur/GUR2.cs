/*
 * Prepares a GUR2 evaluator for one update package, tied to the shared egather parser, and starts
 * a GurDebugger for it when DebugEnable is "YES". CreateGur is the factory that sets the package
 * and the parser together. SetXmlDescriptor only swaps the package. GetUpdateCoreqs resolves an
 * update's co-requisites by name against the static CandidateUpdates list, which must be assigned
 * first. Main is a console harness.
 */
using System;
using System.ServiceProcess;
using System.IO;
using Telrevex.Util.Log;
using System.Diagnostics;
using Rendavan.Util;
using Rendavan.Util.Log;
using Rendavan.Egather;
using Rendavan.Environment;
using Rendavan.Beans;
using Telrevex.XmlPackageProcessor;


namespace Rendavan.Gur
{
	public partial class GUR2
	{
		private static RendavanLogger logger = RendavanLogger.Instance;
		#region Fields (6) 

		private EgatherParser egatherParser;
		private PackageElement package;
		private EnvironmentManager em=null;
        private GurDebugger gD;
        /// <summary>
        /// Static, so it is shared by all GUR2 instances; GetUpdateCoreqs returns null until it is
        /// set.
        /// </summary>
        private static Update[] candidateUpdates;
        private Update[] coreqUpdates;

		#endregion Fields 

		#region Constructors (1) 

		/// <summary>
		/// gD is created only when DebugEnable is exactly "YES" (case-sensitive). The later Start
		/// calls use the same check, so they only run when gD exists.
		/// </summary>
		public GUR2()
		{
			em = EnvironmentManager.Instance;
			if(em.DebugEnable.Equals("YES"))
                gD=new GurDebugger(EgatherManager.Egather);
		}
	    public void SetXmlDescriptor(Update ud)
		{
			this.package =ud.Package;
			if(em.DebugEnable.Equals("YES"))
				gD.Start(ud.FileName);
		}

        /// <summary>
        /// Reads the co-requisite names from the update file at LocalPath concatenated with
        /// FileName, so LocalPath needs a trailing separator. For each name, it adds the first
        /// other candidate whose package name matches ignoring case and that is not already listed.
        /// It returns null rather than an empty array when nothing matches.
        /// </summary>
        public static Update[] GetUpdateCoreqs(Update update)
        {
            if (CandidateUpdates != null)
            {
                CoreqLoader coreqLoader = new CoreqLoader(update.LocalPath + update.FileName);

                string[] upCoreqs = coreqLoader.CoreqNames;
                System.Collections.ArrayList coreqList = new System.Collections.ArrayList();

                foreach (string s in upCoreqs)
                {
                    foreach (Update candUpdate in CandidateUpdates)
                    {
                        if ((!object.ReferenceEquals(candUpdate, update))
                            && candUpdate.Package.Name.ToLower() == s.ToLower()
                            && coreqList.IndexOf(candUpdate) < 0)
                        {
                            coreqList.Add(candUpdate);
                            break;
                        }
                    }
                }
                return coreqList.Count > 0 ? (Update[])coreqList.ToArray(typeof(Update)) : null;
            }
            else
                return null;
        }
        
        /// <summary>
        /// Any failure, including the null check in the EGatherParser setter, is logged and
        /// rethrown as a GurException that carries only the stack trace text.
        /// </summary>
        public static GUR2 CreateGur(Update update)
        {
            GUR2 gur = new GUR2();
            try
            {
                gur.package = update.Package;
                gur.EGatherParser = EgatherManager.Egather;
                if (gur.em.DebugEnable.Equals("YES"))
                    gur.gD.Start(System.IO.Path.Combine(update.LocalPath,update.FileName));
            }
            catch (System.Exception e)
            {
                logger.Logger.Log(Level.ERROR,"There was a problem creating the GUR2 object");
                throw new GurException(e.StackTrace);
            }
            return gur;
        }
		#endregion Constructors 
        
		#region Properties (3) 

        public static Update[] CandidateUpdates
        {
            get { return candidateUpdates; }
            set { candidateUpdates = value; }
        }

        public Update[] CoreqUpdates
        {
            get { return coreqUpdates; }
        }

		/// <summary>
		/// Rejects null with NullReferenceException, so a GUR2 built by CreateGur always has a
		/// parser.
		/// </summary>
		public Rendavan.Egather.EgatherParser EGatherParser
		{
			set 
			{
				if (value == null)
					throw new NullReferenceException("Parser cannot be null");

				egatherParser = value; 
			}
			get { return egatherParser; }
		}
		#endregion Properties 

		#region Methods (1) 

		public static void Main(string[] args)
		{
			Update ud = new Update(@"D:\Test\9d1z06us\9d1z06usa_2_.xml");
			ud.LocalPath = @"D:\Test\9d1z06us\9d1z06usa_2_.xml";
			GUR2 gur = GUR2.CreateGur(ud);
			System.Console.WriteLine("Detect Install: " + gur.EvaluateDetectInstall());
			System.Console.WriteLine("Dependencies: "	+ gur.EvaluateDependencies(false));
			System.Console.WriteLine("Severity Override: " + gur.EvaluateSeverityOverride());
		}
		#endregion Methods 
		
	}
}
