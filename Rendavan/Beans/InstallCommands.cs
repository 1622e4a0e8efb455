/*
 * Holds one package's install instructions as plain settable properties, filled by
 * Update.GetInstallCommands. Type decides which group is used: the command-line group
 * (InstallCommand, UserContext) for command installs, or the INF group (InfFile, Manufacturer,
 * DeviceDescriptors) for inf installs. ReturnType decides whether RC or RCfailure holds the
 * expected return code.
 */
using System;

namespace Rendavan.Beans
{
	public class InstallCommands
	{
		private Telrevex.XmlPackageProcessor.InstallType type = Telrevex.XmlPackageProcessor.InstallType.cmd;
		private Telrevex.XmlPackageProcessor.ReturnCodeType returntype = Telrevex.XmlPackageProcessor.ReturnCodeType.retgood;
		private String extractCommand = null;
		/// <summary>
		/// RC and RCfailure start as empty strings, not null. GetInstallCommands sets the one that
		/// matches ReturnType and nulls the other. For any other return type it leaves both empty.
		/// </summary>
		private String rc = "";
		private String rcfailure = "";
		private String localPath = null;
		private String installCommand = null;
		private bool userContext = false;
		private String infFile = null;
		private String mfg = null;
		private String[] deviceDesc = null;

		public InstallCommands()
		{
			
		}

		public string LocalPath
		{
			get { return  localPath; }
			set { localPath = value; }
		}

		public Telrevex.XmlPackageProcessor.ReturnCodeType ReturnType
		{
			get { return  returntype; }
			set { returntype = value; }
		}

		public String[] DeviceDescriptors
		{
			get { return  deviceDesc; }
			set { deviceDesc = value; }
		}

		public String Manufacturer
		{
			get { return  mfg; }
			set { mfg = value; }
		}

		public String InfFile
		{
			get { return  infFile; }
			set { infFile = value; }
		}

		public String InstallCommand
		{
			get { return  installCommand; }
			set { installCommand = value; }
		}

		public String RC
		{
			get { return  rc; }
			set { rc = value; }
		}

		public String RCfailure
		{
			get { return  rcfailure; }
			set { rcfailure = value; }
		}

		public bool UserContext
		{
			get { return  userContext; }
			set { userContext = value; }
		}

		public Telrevex.XmlPackageProcessor.InstallType Type
		{
			get { return  type; }
			set { type = value; }
		}

		public string ExtractCommand
		{
			get
			{
				return extractCommand;
			}
			set
			{
				this.extractCommand = value;
			}
		}
	}

    [System.Serializable()]
    public class CoreqID
    {
    
        public CoreqID(){}
    }
}
