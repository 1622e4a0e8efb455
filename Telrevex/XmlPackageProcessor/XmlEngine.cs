/*
 * Loads, saves, validates and serializes package descriptors. Loading first scans the file's
 * processing instructions to set the shared descriptor version held in pcd, then parses the text
 * through XmlPackageReader. Saving writes through XmlPackageWriter and then reopens the file to
 * insert a pcdDescriptor processing instruction carrying that version, so a save records whatever
 * version pcd holds at that moment, such as the one from the last load. Both Validate overloads
 * share the static validationErrors flag with ValidationHandler and reset it before reading.
 */
using System;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Schema;

using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Summary description for XmlEngine.
	/// </summary>
	internal class XmlEngine
	{
		#region Properties
		public static Telrevex.Util.Log.ILogger Logger 
		{
			get { return logger; }
			set 
			{ 
				// Rejecting null keeps the static logger non-null for every method that logs.
				if (value == null)
					throw new NullReferenceException("The logger can not be null");
				logger = value; 
			}
		}

		#endregion
		#region Variables

		/// <summary>
		/// Set by ValidationHandler or by a caught exception. Each Validate call resets it to false
		/// before reading.
		/// </summary>
		private static bool validationErrors = false;
		/// <summary>
		/// holds the logger
		/// </summary>
		private static Telrevex.Util.Log.ILogger logger = new Telrevex.Util.Log.NullLogger();
		#endregion

		/// <summary>
		/// Shared singleton that holds the descriptor version. getVersion writes it during a load;
		/// SavePackage and writeVersion read it and may upgrade it.
		/// </summary>
		private static PCDDescriptorVersionValue pcd = PCDDescriptorVersionValue.Instance;

		private static void writeVersion(string file)
		{
			XmlDocument docQuery = new XmlDocument();
			docQuery.XmlResolver = null;
			docQuery.Load(file);
			XmlTextReader reader = new XmlTextReader(file);
			reader.XmlResolver = null;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.XmlDeclaration)
				{
					// Versions 229 and 200 are written as 230. The version gets a leading zero, so
					// 230 becomes version="0230", the form that isValidVersion accepts.
					if ((pcd.PCDDescriptorVersion == "229") || (pcd.PCDDescriptorVersion == "200"))
						pcd.PCDDescriptorVersion = "230";
					string strVersion = "version=\"0" + pcd.PCDDescriptorVersion + "\"";
					XmlProcessingInstruction routingRule = docQuery.CreateProcessingInstruction("pcdDescriptor", strVersion);
					// The instruction is inserted right after the first child, which is the XML
					// declaration the loop waits for. If the file has no declaration, nothing is
					// inserted, but the file is still saved again.
					docQuery.InsertAfter(routingRule, docQuery.FirstChild);
					break;
				}
			}
			reader.Close();
			docQuery.Save(file);
		}

		private static void getVersion(string path)
		{ 
			string file = path;
			string name = null;
			string version = null;

			// Counts the processing instructions in the file. None is recorded as 229, exactly one
			// is parsed for its version, and more than one marks the version invalid. A read
			// failure returns 10, which also lands in the last branch.
			int verNum = versionNumber(file);

			if (verNum == 0)
				pcd.PCDDescriptorVersion = "229";
			else if (verNum == 1)
			{
				XmlTextReader reader = new XmlTextReader(file);
				reader.XmlResolver = null;
			
				while (reader.Read()) 
				{
					if (reader.NodeType == XmlNodeType.ProcessingInstruction) 
					{
						name = reader.Name;
						version = reader.Value;
						// Spaces and tabs are removed first, so version = "0230" becomes
						// version="0230" before the check.
						version = rearrangeVersion(version);
				
						if(isValidVersion(version))
						{
							version = version.ToUpper();
							// For version="0230", which is 14 characters long, Substring(10, 3)
							// skips version=" and the leading 0 and drops the closing quote,
							// leaving 230. version="0230x" becomes 230X after ToUpper.
							setVersion(version.Substring(10, version.Length - 1 - 10));
						}
						else
						{
							// An unrecognized value is still stored, uppercased, and logged as
							// severe.
							pcd.PCDDescriptorVersion = (version.Substring(10, version.Length - 1 - 10)).ToUpper();
							logger.Log(Telrevex.Util.Log.Level.Severe, "version = " + pcd.PCDDescriptorVersion + ", It is not a valid version string");
						}
					}
				}

				reader.Close();
			}
			else if (verNum > 1)
			{
				pcd.PCDDescriptorVersion = "InvalidVersion";
				logger.Log(Telrevex.Util.Log.Level.Severe, "more than one version description");
			}
					
		}

		private static void setVersion(String version)
		{
			// Maps the four accepted forms onto the shared version. Any other value leaves pcd
			// unchanged.
			if (version == "200")
				pcd.PCDDescriptorVersion = "200";
			else if (version == "229")
				pcd.PCDDescriptorVersion = "229";
			else if (version == "230")
				pcd.PCDDescriptorVersion = "230";
			else if (version == "230X" || version == "230x")
				pcd.PCDDescriptorVersion = "230X";

		}

		private static String rearrangeVersion(String version)
		{
			String intVersion = version;
			String[] versionArray;
			int i;

			char[] resultSeperator = {' ', '\t'};
			// Splitting on space and tab and joining the trimmed parts removes all spaces and
			// tabs. Starting from null works because null plus a string yields that string.
			versionArray = intVersion.Split(resultSeperator);
			
			version = null;
			
			for(i = 0; i < versionArray.Length; i++)
			{
				versionArray[i] = versionArray[i].Trim();
				version = version + versionArray[i];
			}

			return version;

		}

		private static int versionNumber(string file)
		{
			int existNum = 0;
		
			XmlTextReader reader = new XmlTextReader(file);
			reader.XmlResolver = null;
			try
			{
				while(reader.Read())
				{
					if (reader.NodeType == XmlNodeType.ProcessingInstruction) 
						existNum ++;
				}
				
				reader.Close();
			}
			catch(Exception e)
			{
				logger.Log(Telrevex.Util.Log.Level.Severe, "The file: " + file + "is invalid, the version sets to invalid version, error message is: " + e.Message);
				pcd.PCDDescriptorVersion = "InvalidVersion";
				// 10 only needs to be above 1, so getVersion treats an unreadable file like one
				// with several version instructions.
				return 10;
			}
			
			return existNum;
		}

		private static bool isValidVersion(String version)
		{
			bool isvalid = false;
			
			version = version.ToLower();

			// The comparison runs on the lowercased text, so both 0230X and 0230x pass.
			if (version == "version=\"0229\"" || version == "version=\"0230\"" ||
				version == "version=\"0230x\"" || version == "version=\"0200\"")
				isvalid = true;
			
			return isvalid;
		}

		private static void ValidationHandler(object sender, ValidationEventArgs args)
		{
			// Called for each schema error or warning while the validating reader is read. It logs
			// the event and marks the run as failed.
			logger.Log(Telrevex.Util.Log.Level.Severe, "Error validating XML descriptor: Severity: " + args.Severity + " Message : " + args.Message);
			validationErrors = true;
		}

		public static void SavePackage(PackageElement package, String fileName)
		{
			try 
			{
				// Upgrades 229 and 200 to 230 before writing, so the saved file carries 230.
				if ((pcd.PCDDescriptorVersion == "229") || (pcd.PCDDescriptorVersion == "200"))
					pcd.PCDDescriptorVersion = "230";


				XmlTextWriter writer = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);
				writer.Formatting = Formatting.Indented;
				
				
				XmlPackageWriter.Write(package, writer);
				writer.Flush();
				// The writer must be closed before writeVersion reloads and rewrites the same
				// file.
				writer.Close();
				writeVersion(fileName);
				
			} 
			catch(System.Exception ex)
			{
				// Any failure, including one in writeVersion, is logged and then rethrown as
				// PackageConversionException with the original as its inner exception.
				logger.Log(Telrevex.Util.Log.Level.Severe, "An error ocurred while saving the XML Descriptor in file " + fileName, ex);
				throw new PackageConversionException("The package could not be saved, error message: " + ex.Message, ex);
			}
		}
		
		public static PackageElement LoadPackageFromXml(String xml)
		{			
			TextReader treader = new StringReader(xml);
			XmlTextReader reader = new XmlTextReader(treader);
			reader.XmlResolver = null;

			// Parsing is handed to XmlPackageReader; no schema validation happens here.
			return XmlPackageReader.Load(reader);

		}

		public static PackageElement LoadPackage(String file)
		{
			// Sets the shared version from the file's processing instructions. The text is then
			// read separately and parsed.
			getVersion(file);
								
			String xml;
			TextReader treader = new StreamReader(file);
			xml = treader.ReadToEnd();
			treader.Close();

			return LoadPackageFromXml(xml);
		}

		/// <summary>
		/// Validates an XML String against an XSD File
		/// </summary>
		/// <param name="xml">XML String</param>
		/// <param name="schemaPath">XSD Schema Path</param>
		/// <returns></returns>
		public static bool Validate(string xml, string schemaPath)
		{
			logger.Log(Telrevex.Util.Log.Level.Fine, "Validating XML");
			XmlTextReader schemaReader = null;
			XmlSchemaCollection myschema = null;
			
			XmlValidatingReader reader = null;
			
			try
			{
			
				schemaReader = new XmlTextReader(schemaPath);
				myschema = new XmlSchemaCollection();
				myschema.Add(null, schemaReader);
			
				// The string is parsed as a whole document. Reading it to the end is what raises
				// the validation events.
				reader = new XmlValidatingReader(xml, XmlNodeType.Document, null);
				reader.Schemas.Add(myschema);
				reader.ValidationType = ValidationType.Schema;

				validationErrors = false;
			
				reader.ValidationEventHandler += new ValidationEventHandler(ValidationHandler);
			
				while(reader.Read()){}
			
				reader.Close();
			} 
			catch(Exception)
			{
				// Any exception, such as a missing schema file or malformed XML, counts as failed
				// validation and makes the method return false.
				validationErrors = true;
			}
			finally
			{
			   if(schemaReader != null) schemaReader.Close();
			}
			return !validationErrors;
		}

		/// <summary>
		/// Receives the XmlReader containing the Document to validate.
		/// </summary>
		public static bool Validate(XmlReader reader, string schemaPath)
		{
			XmlTextReader schemaReader = null;
			XmlSchemaCollection myschema = null;
			
			XmlValidatingReader validatingReader = null;
			
			try
			{
				schemaReader = new XmlTextReader(schemaPath);
				myschema = new XmlSchemaCollection();
				myschema.Add(null, schemaReader);

				// Wraps the caller's reader. Exceptions are logged as warnings and also make the
				// method return false.
				validatingReader = new XmlValidatingReader(reader);
				validatingReader.Schemas.Add(myschema);
				validatingReader.ValidationType = ValidationType.Schema;
			
				validationErrors = false;
			
				validatingReader.ValidationEventHandler += new ValidationEventHandler(ValidationHandler);
			
				while(validatingReader.Read()){}
			
				validatingReader.Close();
			} 
			catch(Exception e)
			{
				logger.Log(Telrevex.Util.Log.Level.Warning, "An error ocurred while validating the XML Descriptor", e);
				validationErrors = true;
			}
			finally
			{
				if (schemaReader != null) schemaReader.Close();
			}
			return !validationErrors;
		}

		/// <summary>
		/// Get the XML from an element.
		/// </summary>
		/// <param name="element">Element to serialize</param>
		/// <returns>a string that represents an element</returns>
		public static string GetXml(IElement element)
		{
			string xml = null;
			try
			{
				System.Text.StringBuilder builder = new System.Text.StringBuilder();
				XmlTextWriter writer = new XmlTextWriter(new StringWriter(builder));
				
				// Writes only this one element, not a full package, into the StringBuilder.
				XmlPackageWriter.writeElement(element, writer);
				
				writer.Close();
				xml = builder.ToString();
			}
			catch(Exception e)
			{
				// Conversion errors are wrapped in PackageConversionException, so ToString on the
				// element classes can throw it.
				throw new PackageConversionException("An error ocurred while converting the element to xml: " + e.Message, e);
			}			
			return xml;
		}
	}
}
