using System;
using System.ComponentModel;
using System.Xml;
using System.Windows.Forms;
using Telrevex.XmlPackageProcessor.Util;
using Telrevex.Util.Log;


namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// This class is responsible for Load the XML Descriptors from a file and 
	/// Save it if necessary, it is generic, so it serves for all kind of PCD 
	/// Descriptors.
	/// It will load XML by default, but it can schema validate the XML, it 
	/// processes the XML to the *.pkg file structure.
	/// </summary>
	public class PackageProcessor : System.ComponentModel.Component
	{
		#region Variables

		/// <summary>
		/// Holds the file name
		/// </summary>
		private string file;
		/// <summary>
		/// Holds the file path
		/// </summary>
		private string path;
		/// <summary>
		/// Holds the schema path
		/// </summary>
		private string schema;
		/// <summary>
		/// Holds the package loaded or the one to save
		/// </summary>
		private PackageElement package;
		/// <summary>
		/// holds the logger
		/// </summary>
		private Telrevex.Util.Log.ILogger logger = new NullLogger();

		#endregion
		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		public PackageProcessor(System.ComponentModel.IContainer container)
		{
			// Registers with the container so the container disposes this component. A null
			// container throws here.
			container.Add(this);
			InitializeComponent();
		}
		public PackageProcessor()
		{
			InitializeComponent();		
		}

		private System.ComponentModel.Container components = null;

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
	

		#endregion
		#region Properties
		public Telrevex.Util.Log.ILogger Logger 
		{
			get { return logger;  }
			set 
			{ 
				// Besides this instance, the setter replaces the static loggers of XmlEngine,
				// XmlPackageReader and XmlPackageWriter, so it affects every processor in the
				// process.
				if (value == null)
					throw new NullReferenceException("The logger can not be null");
				logger = value; 
				
				XmlEngine.Logger = logger;
				XmlPackageReader.Logger = logger;
				XmlPackageWriter.Logger = logger;
			}
		}
		public PackageElement Package 
		{ 
			// Both the getter and the setter pass the package through Misc.Clone instead of
			// handing out or keeping the caller's reference. Edits to a package that was read must
			// be assigned back to take effect.
			get { return (PackageElement)Misc.Clone(package); }
			set 
			{
				if(value == null)
					throw new NullReferenceException("The package value is null");
				package = (PackageElement)Misc.Clone(value);
			}
		}
		public string File 
		{
			get { return file; }
			set 
			{
				if(value == null)
					throw new NullReferenceException("The file name is null");
				file = value; 
				// The directory is recomputed on every set. FillFileInfo looks up listed files in
				// that directory.
				extractPathFromFile();
			}
		}
		public string Schema 
		{
			get { return schema; } 
			set 
			{ 	
				if(value == null)
					throw new NullReferenceException("The schema path file is null");
				schema = value; 
			}
		}
		public bool Valid 
		{ 
			// Works again on every read: it serializes the loaded package and checks it against
			// Schema. Returns false when no package is loaded.
			get{ return validate(); }
		}
		/// <summary>
		/// Get the property files of the PCD_OSD_v10_configure.xml file
		/// </summary>
		public bool HasRequireFiles 
		{ 
			// Returns true when there is no package or no Files element. The lists are combined
			// with &&, so after the first missing file the remaining files keep their previous CRC
			// and size.
			get { return fillFilesInfo(); }
		}
		#endregion
		#region Private Methods
		private bool validate()
		{
			if(package == null)
				new NullReferenceException("The package is null");
			if(schema == null)
				new NullReferenceException("The file name is null");
			logger.Log(Telrevex.Util.Log.Level.Info, "Validating the XML Descriptor " + file + " against the schema " + schema);
			bool result = false;
			if (package != null)
				result = XmlEngine.Validate(package.ToString(), schema);
			return result;
		}

		private void extractPathFromFile()
		{
			if (file != null)
			{
				System.IO.FileInfo f = new System.IO.FileInfo(file);
				// A relative file name is resolved against the current directory.
				path = f.Directory.FullName;
			}
		}

		private bool fillFilesInfo()
		{
			bool result = true;
			if (package != null && package.Files != null)
			{
				result = result && fillFileInfoFromList(package.Files.Installers);
				result = result && fillFileInfoFromList(package.Files.Readmes);
				result = result && fillFileInfoFromList(package.Files.Licenses);
				result = result && fillFileInfoFromList(package.Files.Externals);
			}
			return result;
		}

		private bool fillFileInfoFromList(FileList list)
		{
			bool result = true;
			if (list != null)
			{
				foreach (FileElement fileElem in list) 
					result = result && FillFileInfo(fileElem);
			}
			return result;
		}
		#endregion
		#region Public Methods
		
		public void LoadFromFile()
		{
			if(file == null)
				new NullReferenceException("The file name is null");
			logger.Log(Telrevex.Util.Log.Level.Info, "Loading XML Descriptor from " + file);
			// A failed load is logged and leaves the stored package null instead of throwing, so
			// callers see no exception.
			try 
			{
				package = XmlEngine.LoadPackage(file);
				logger.Log(Telrevex.Util.Log.Level.Info, "XML Descriptor loaded");
			}
			catch(System.Exception ex)
			{
				package = null;
				logger.Log(Telrevex.Util.Log.Level.Severe, "Error loading the XML Descriptor", ex);
			}
		}
		public void SaveToFile()
		{
			if(file == null)
				new NullReferenceException("The file name is null");
			logger.Log(Telrevex.Util.Log.Level.Info, "Saving XML Descriptor to " + file);
			// Unlike loading, an exception from saving reaches the caller.
			XmlEngine.SavePackage(package, file);
			logger.Log(Telrevex.Util.Log.Level.Info, "XML Descriptor saved");
		}
		public bool FillFileInfo(FileElement fileElement)
		{
			if (fileElement != null && fileElement.Name != null)
			{
				// Example: path C:\pkg and name setup.exe give C:\pkg\setup.exe. If File was never
				// set, path is null and the result is \setup.exe.
				string filePath = path + @"\" + fileElement.Name;
				if (FileManager.FileExists(filePath))
				{
					// The CRC field receives the result of GetSHA1.
					fileElement.CRC = FileManager.GetSHA1(filePath);
					fileElement.Size = FileManager.GetSize(filePath);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// This method validates the PCD_OSD_v10_configure.xml file against the schema sent as parameter
		/// </summary>
		/// <param name="descriptorPath">The absolute path of the XML descriptor</param>
		/// <param name="schemaPath">The absolute path of the XSD Schema</param>
		/// <returns>true if the PCD_OSD_v10_configure.xml validates against the schema</returns>
		public static bool ValidateDescriptor(string descriptorPath, string schemaPath)
		{
			// Works on the file as stored on disk, not on a loaded package, so no processor
			// instance is needed.
			XmlTextReader reader = new XmlTextReader(descriptorPath);
			return XmlEngine.Validate(reader, schemaPath);
		}
		#endregion

	}
}
