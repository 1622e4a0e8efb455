/*
 * Defines serializable elements that describe an install package: each class holds a few
 * properties, reports a fixed ElementName, compares by content in Equals and builds its text
 * through XmlEngine.GetXml in ToString. The classes that implement IRule form trees. AndElement,
 * OrElement and NotElement report RuleType.LogicalEnclosure and hold nested rules in a RuleList.
 * The underscore-prefixed classes report RuleType.Method and carry the values a check needs.
 * SeverityOverrideElement, DetectInstallElement and DependenciesElement each hold one IRule as the
 * root of such a tree. Several rule classes keep pairs of properties mutually exclusive, so a
 * non-null assignment to one clears the other.
 */
using System;
using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
	#region RMT2 features

	    /// <summary>
	    /// Pairs a severity level with the rule tree it applies to.
	    /// </summary>
	    [Serializable]
		public class SeverityOverrideElement : IElement
		{
			/// <summary>
			/// Starts as Recommended, so an override whose Type is never assigned still carries a
			/// definite severity.
			/// </summary>
			private SeverityType type = SeverityType.Recommended;
			/// <summary>
			/// Root of the rule tree; stays null until a caller assigns one.
			/// </summary>
			private IRule rule = null;

			public SeverityType Type 
			{
				get{return type;}
				set{type=value;}
			}

			#region IRule メンバ

			public IRule Rule
			{
				get{return rule;}
				set{rule=value;}
			}

			#endregion
	
			/// <summary>
			/// Equal only to another SeverityOverrideElement whose Rule matches through
			/// object.Equals and whose Type is the same. object.Equals treats two null rules as
			/// equal and otherwise defers to the rule's own Equals, so two overrides can match
			/// through value-equal trees. A null argument or another type gives false.
			/// </summary>
			public override bool Equals(object obj)
			{
				SeverityOverrideElement t = obj as SeverityOverrideElement; 
				bool ret = false;
				if(t!=null)
					ret = object.Equals(this.Rule,t.Rule) && this.Type==t.Type;
				return ret;
			}
			/// <summary>
			/// Returns whatever XmlEngine.GetXml builds for this instance; every class in this file
			/// delegates the same way, so a change in that engine changes the text of all of them.
			/// </summary>
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}


			#region IElement メンバ

			/// <summary>
			/// The tag is a constant and never depends on property values.
			/// </summary>
			public string ElementName
			{
				get
				{
					return "SeverityOverride";
				}
			}

			#endregion
		}
        

		[Serializable]
		public class VendorElement : IElement
		{
			/// <summary>
			/// Holds the single value that equality looks at; it may be null.
			/// </summary>
			private string vendorValue;
			public string VendorValue
			{
				get{return vendorValue;}
				set{vendorValue=value;}
			}


			/// <summary>
			/// Two vendors match when VendorValue matches through object.Equals. That compares
			/// strings by content, so separately built "X" strings match, and two null values also
			/// match.
			/// </summary>
			public override bool Equals(object obj)
			{
				VendorElement t = obj as VendorElement; 
				bool ret = false;
				if(t!=null)
					ret = object.Equals(this.VendorValue,t.VendorValue);
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}

			#region IElement メンバ

			public string ElementName
			{
				get
				{
					return "Vendor";
				}
			}

			#endregion
		}

		[Serializable]
		public class ExtractCommandElement : IElement
		{
			/// <summary>
			/// Plain text with no validation; null is allowed and matches only another null in
			/// Equals.
			/// </summary>
			private string command;
			public string Command
			{
				get{return command;}
				set{command=value;}
			}

			#region IElement メンバ

			/// <summary>
			/// Command is the only field compared; a null argument or a different element type
			/// yields false.
			/// </summary>
			public override bool Equals(object obj)
			{
				ExtractCommandElement t = obj as ExtractCommandElement; 
				bool ret = false;
				if(t!=null)
					ret = object.Equals(this.Command,t.Command);
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			public string ElementName
			{
				get
				{
					return "ExtractCommand";
				}
			}

			#endregion
		}

		[Serializable]
		public class ReleaseDateElement : IElement
		{
			/// <summary>
			/// Seeded with the local clock at construction, so two fresh instances may hold
			/// different ticks and compare unequal until Date is assigned.
			/// </summary>
			private DateTime date = DateTime.Now;
			public DateTime Date
			{
				get{return date;}
				set{date=value;}
			}

			/// <summary>
			/// object.Equals on the boxed DateTime values uses DateTime.Equals, which compares
			/// ticks only, so equal ticks with a different DateTimeKind still count as equal.
			/// </summary>
			public override bool Equals(object obj)
			{
				ReleaseDateElement t = obj as ReleaseDateElement; 
				bool ret = false;
				if(t!=null)
					ret = object.Equals(this.Date,t.Date);
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			#region IElement メンバ

			public string ElementName
			{
				get
				{
					return "ReleaseDate";
				}
			}

			#endregion
		}

		[Serializable]
		public class DiskSpaceNeededElement : IElement
		{
			/// <summary>
			/// A 64-bit count accepted as given; no unit or range is enforced here, so zero or
			/// negative values pass through unchanged.
			/// </summary>
			private long space;
			public long Space
			{
				get{return space;}
				set{space=value;}
			}


			/// <summary>
			/// Equal when the two Space values are numerically identical.
			/// </summary>
			public override bool Equals(object obj)
			{
				DiskSpaceNeededElement t = obj as DiskSpaceNeededElement; 
				bool ret = false;
				if(t!=null)
					ret = this.Space==t.Space;
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			#region IElement メンバ

			public string ElementName
			{
				get
				{
					return "DiskSpaceNeeded";
				}
			}

			#endregion
		}

		[Serializable]
		public class RebootElement : IElement
		{
			/// <summary>
			/// Begins at RebootType.Default until a caller chooses another mode.
			/// </summary>
			private RebootType type = RebootType.Default;
			public RebootType Type
			{
				get{return type;}
				set{type=value;}
			}

			/// <summary>
			/// Only the reboot mode decides equality.
			/// </summary>
			public override bool Equals(object obj)
			{
				RebootElement t = obj as RebootElement; 
				bool ret = false;
				if(t!=null)
					ret = this.Type==t.Type;
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			#region IElement メンバ

			public string ElementName
			{
				get
				{
					return "Reboot";
				}
			}

			#endregion
		}


		[Serializable]
		public class TargetAppsElement : IElement
		{
			/// <summary>
			/// Array of names; it may be null and is stored by reference, not copied.
			/// </summary>
			private string[] names;
			public string[] Names
			{
				get{return names;}
				set{names=value;}
			}

			/// <summary>
			/// Both arrays go straight to Misc.CompareArrays with false as the flag, and its
			/// verdict becomes the result; no null check happens here first.
			/// </summary>
			public override bool Equals(object obj)
			{
				TargetAppsElement t = obj as TargetAppsElement; 
				bool ret = false;
				if(t!=null)
					ret = Misc.CompareArrays(this.Names,t.Names,false);
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			#region IElement メンバ

			public string ElementName
			{
				get
				{
					return "TargetApps";
				}
			}

			#endregion
		}

		[Serializable]
		public class PreloadElement : IElement
		{
			

			/// <summary>
			/// Free text and the only data this element carries, hence the only thing Equals looks
			/// at.
			/// </summary>
			private string comment;
			public string Comment
			{
				get{return comment;}
				set{comment=value;}
			}


			public override bool Equals(object obj)
			{
				PreloadElement t = obj as PreloadElement; 
				bool ret = false;
				if(t!=null)
					ret = object.Equals(this.Comment,t.Comment);
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			#region IElement メンバ

			public string ElementName
			{
				get
				{
					return "Preload";
				}
			}

			#endregion
		}

		[Serializable]
		public class ExtrasImagesElement : IElement
		{
			/// <summary>
			/// English is the starting default language until assigned.
			/// </summary>
			private Language defaultLanguage = Language.EN;
			/// <summary>
			/// Array of FileElement entries exposed as ImageFiles; it is stored by reference.
			/// </summary>
			private FileElement[] files;
			public Language Default
			{
				get{return defaultLanguage;}
				set{defaultLanguage=value;}
			}
			public FileElement[] ImageFiles
			{
				get{return files;}
				set{files=value;}
			}


			/// <summary>
			/// Compares Default first and calls Misc.CompareArrays on the image arrays only when
			/// the defaults match, so differing languages settle the result without touching the
			/// arrays.
			/// </summary>
			public override bool Equals(object obj)
			{
				ExtrasImagesElement t = obj as ExtrasImagesElement; 
				bool ret = false;
				if(t!=null)
				{
					ret = this.Default==t.Default;
					if(ret)
						ret = Misc.CompareArrays(this.ImageFiles,t.ImageFiles,false);
				}
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			#region IElement メンバ

			public string ElementName
			{
				get
				{
					// The tag is ImageFiles, which differs from the class name, so tag-based
					// lookups must use this string.
					return "ImageFiles";
				}
			}

			#endregion
		}

		[Serializable]
		public class URLElement : IElement
		{
			/// <summary>
			/// English is the starting default language.
			/// </summary>
			private Language def = Language.EN;
			/// <summary>
			/// Array of UrlTextElement entries exposed through Descs.
			/// </summary>
			private UrlTextElement[] url;
			public Language Default
			{
				get{return def;}
				set{def=value;}
			}
			public UrlTextElement[] Descs
			{
				get{return url;}
				set{url=value;}
			}
	

			/// <summary>
			/// Same two-step test as the images element: the default language must match before the
			/// Descs arrays are compared.
			/// </summary>
			public override bool Equals(object obj)
			{
				URLElement t = obj as URLElement; 
				bool ret = false;
				if(t!=null)
				{
					ret = this.Default==t.Default;
					if(ret)
						ret = Misc.CompareArrays(this.Descs,t.Descs,false);
					
				}
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			#region IElement メンバ

			public string ElementName
			{
				get
				{
					return "URL";
				}
			}

			#endregion
		}

		[Serializable]
		public class ManualInstallElement : IElement
		{
			/// <summary>
			/// Starts as the cmd install type.
			/// </summary>
			private ManualInstallType type = ManualInstallType.cmd;
			private Language def = Language.EN;
			/// <summary>
			/// Command lines exposed through Cmdline; the array is kept by reference.
			/// </summary>
			private CmdlineElement[] cmdLine;

			public ManualInstallType Type
			{
				get{return type;}
				set{type=value;}
			}
			public Language Default
			{
				get{return def;}
				set{def=value;}
			}
			public CmdlineElement[] Cmdline
			{
				get{return cmdLine;}
				set{cmdLine=value;}
			}
			

			/// <summary>
			/// Type and Default must both match before the Cmdline arrays are compared; any
			/// mismatch returns false early.
			/// </summary>
			public override bool Equals(object obj)
			{
				ManualInstallElement t = obj as ManualInstallElement; 
				bool ret = false;
				if(t!=null)
				{
					ret = this.Type==t.Type && this.Default==t.Default;
					if(ret)
						ret = Misc.CompareArrays(this.Cmdline,t.Cmdline,false);
				}
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			#region IElement メンバ

			public string ElementName
			{
				get
				{
					return "ManualInstall";
				}
			}

			#endregion
		}

		[Serializable]
		public class InstallElement : IElement
		{
			/// <summary>
			/// Starts as the cmd type; the Type value also decides which command array Equals
			/// inspects.
			/// </summary>
			private InstallType type = InstallType.cmd;
			private Language def = Language.EN;
			/// <summary>
			/// Starts as an empty string rather than null, so a fresh instance compares by value
			/// with the string == operator.
			/// </summary>
			private string rc = "";
            /// <summary>
            /// Also starts empty; it is stored but not consulted by Equals.
            /// </summary>
            private string rcfailure = "";
			/// <summary>
			/// Starts at nulltype; like RCfailure it plays no part in equality.
			/// </summary>
			private ReturnCodeType returntype = ReturnCodeType.nulltype;
			private CmdlineElement[] cmdLine;
			/// <summary>
			/// Holds the INF commands; Equals consults it only when Type is inf.
			/// </summary>
			private INFCmdElement[] infCmd;
			

			public InstallType Type
			{
				get{return type;}
				set{type=value;}
			}
			public ReturnCodeType ReturnType
			{
				get{return returntype;}
				set{returntype=value;}
			}
			public Language Default
			{
				get{return def;}
				set{def=value;}
			}
			public string RC
			{
				get{return rc;}
				set{rc=value;}
			}
			public string RCfailure
			{
				get{return rcfailure;}
				set{rcfailure=value;}
			}
			public CmdlineElement[] Cmdline
			{
				get{return cmdLine;}
				set{cmdLine=value;}
			}
			public INFCmdElement[] INFCmd
			{
				get{return infCmd;}
				set{infCmd=value;}
			}
			

			/// <summary>
			/// First requires equal Type, Default and RC, with RC compared by string value. It then
			/// compares only the array matching Type: INFCmd when Type is inf, Cmdline otherwise.
			/// For example, two cmd installs with the same Cmdline but different INFCmd arrays are
			/// equal.
			/// </summary>
			public override bool Equals(object obj)
			{
				InstallElement t = obj as InstallElement; 
				bool ret = false;
				if(t!=null)
				{
					ret = this.Type==t.Type && this.Default==t.Default && this.RC==t.RC;
					if(ret)
						if(this.Type==InstallType.inf)
							ret = Misc.CompareArrays(this.INFCmd,t.INFCmd,false);
						else
							ret = Misc.CompareArrays(this.Cmdline,t.Cmdline,false);
				}
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			#region IElement メンバ

			public string ElementName
			{
				get
				{
					return "Install";
				}
			}

			#endregion
		}

		[Serializable]
		public class UninstallElement : IElement
		{
			/// <summary>
			/// Starts as cmd; Type picks which of the three arrays Equals compares.
			/// </summary>
			private UninstallType type = UninstallType.cmd;
			private Language def = Language.EN;
			/// <summary>
			/// Empty by default, so string == compares two fresh instances as equal.
			/// </summary>
			private string rc = "";
			private CmdlineElement[] cmdLine;
			private string[] pnpId;
			/// <summary>
			/// Commands compared only when Type is arp.
			/// </summary>
			private string[] command;
			

			public UninstallType Type
			{
				get{return type;}
				set{type=value;}
			}
			public Language Default
			{
				get{return def;}
				set{def=value;}
			}
			public string RC
			{
				get{return rc;}
				set{rc=value;}
			}
			public CmdlineElement[] Cmdline
			{
				get{return cmdLine;}
				set{cmdLine=value;}
			}
			public string[] PNPID
			{
				get{return pnpId;}
				set{pnpId=value;}
			}
			public string[] Command
			{
				get{return command;}
				set{command=value;}
			}
			

			/// <summary>
			/// Requires equal RC, Type and Default. It then checks one array chosen by Type:
			/// Command for arp, Cmdline for cmd, and PNPID for any other type. For example, two arp
			/// uninstalls with equal Command arrays match even if their Cmdline arrays differ.
			/// </summary>
			public override bool Equals(object obj)
			{
				UninstallElement t = obj as UninstallElement; 
				bool ret = false;
				if(t!=null)
				{
					ret = this.RC==t.RC && this.Type == t.Type && this.Default==t.Default;
					if(ret && this.Type==UninstallType.arp)
						ret = Misc.CompareArrays(this.Command,t.Command,false);
					else if(ret && this.Type == UninstallType.cmd)
						ret = Misc.CompareArrays(this.Cmdline,t.Cmdline,false);
					else if(ret)
						ret = Misc.CompareArrays(this.PNPID,t.PNPID,false);
					return ret;
				}
				else
					return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			#region IElement メンバ

			public string ElementName
			{
				get
				{
					return "Uninstall";
				}
			}

			#endregion
		}


		[Serializable]
		public class DetectInstallElement : IElement
		{
			/// <summary>
			/// Root of the detection rule tree, null until assigned.
			/// </summary>
			private IRule rule;
			/// <summary>
			/// Free-form notes; Equals ignores them.
			/// </summary>
			private string[] comment;

			#region IRule メンバ

			public IRule Rule
			{
				get
				{
					return rule;
				}
				set
				{
					rule = value;
				}
			}

			#endregion

			public string[] Comment
			{
				get
				{
					return comment;
				}
				set
				{
					comment = value;
				}
			}

			/// <summary>
			/// Detection elements match when their rule trees match through object.Equals; comments
			/// never affect the result.
			/// </summary>
			public override bool Equals(object obj)
			{
				DetectInstallElement t = obj as DetectInstallElement; 
				bool ret = false;
				if(t!=null)
					ret = object.Equals(this.Rule,t.Rule);
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			#region IElement メンバ

			public string ElementName
			{
				get
				{
					return "DetectInstall";
				}
			}

			#endregion
		}

		[Serializable]
		public class DependenciesElement : IElement
		{
			/// <summary>
			/// Root of the dependency rule tree; it may be null.
			/// </summary>
			private IRule rule;
			private string[] comment;


			#region IRule メンバ

			public IRule Rule
			{
				get
				{
					return rule;
				}
				set
				{
					rule = value;
				}
			}

			#endregion

			public string[] Comment
			{
				get
				{
					return comment;
				}
				set
				{
					comment = value;
				}
			}

			/// <summary>
			/// As with detection, only the rule tree counts, so two dependency elements with
			/// different comments but equal rules are equal.
			/// </summary>
			public override bool Equals(object obj)
			{
				DependenciesElement t = obj as DependenciesElement; 
				bool ret = false;
				if(t!=null)
					ret = object.Equals(this.Rule,t.Rule);
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			#region IElement メンバ

			public string ElementName
			{
				get
				{
					return "Dependencies";
				}
			}

			#endregion
		}

		[Serializable]
		public class FilesElement : IElement
		{
			/// <summary>
			/// Each of the four lists may be null independently.
			/// </summary>
			private FileList installers;
			private FileList readmes;
			private FileList licenses;
			private FileList externals;

			public FileList Installers
			{
				get{return installers;}
				set{installers=value;}
			}
			public FileList Readmes
			{
				get{return readmes;}
				set{readmes=value;}
			}
			public FileList Licenses
			{
				get{return licenses;}
				set{licenses=value;}
			}
			public FileList Externals
			{
				get{return externals;}
				set{externals=value;}
			}

			/// <summary>
			/// All four FileList properties must match through object.Equals, so FileList's own
			/// Equals decides each pair. Two null lists count as a match, while null against a
			/// non-null list does not.
			/// </summary>
			public override bool Equals(object obj)
			{
				FilesElement t = obj as FilesElement; 
				bool ret = false;
				if(t!=null)
					ret = object.Equals(this.Installers,t.Installers) && object.Equals(this.Readmes,t.Readmes) && object.Equals(this.Licenses,t.Licenses) && object.Equals(this.Externals,t.Externals);
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			#region IElement メンバ

			public string ElementName
			{
				get
				{
					return "Files";
				}
			}

			#endregion
		}

		[Serializable]
		public class PublishingInfoElement : IElement
		{
			/// <summary>
			/// Stored by reference; compared through Misc.CompareArrays.
			/// </summary>
			private string[] oss;
			private string[] mtms;
			/// <summary>
			/// The language array is compared here element by element rather than through the
			/// helper.
			/// </summary>
			private Language[] osLangs;

			public string[] OSs
			{
				get{return oss;}
				set{oss=value;}
			}
			public string[] MTMs
			{
				get{return mtms;}
				set{mtms=value;}
			}
			public Language[] OSLangs
			{
				get{return osLangs;}
				set{osLangs=value;}
			}

			/// <summary>
			/// OSs and MTMs go through Misc.CompareArrays; OSLangs is then checked by reference,
			/// length and per-element equality.
			/// </summary>
			public override bool Equals(object obj)
			{
				PublishingInfoElement t = obj as PublishingInfoElement; 
				bool ret = false;
				if(t!=null)
				{
					ret = Misc.CompareArrays(OSs,t.OSs,false) && Misc.CompareArrays(MTMs,t.MTMs,false);
					// Passes when both arrays are the same reference, including both null, or both
					// are non-null with equal length. The loop below relies on this to index
					// t.OSLangs within range.
					ret = ret && (OSLangs==t.OSLangs || (OSLangs!=null && t.OSLangs!=null && OSLangs.Length == t.OSLangs.Length));
					// Skips the loop when both arrays are null, since the reference check has
					// already decided. For example, {EN} against null fails here, while {EN}
					// against a separate {EN} reaches the loop.
					if(ret && OSLangs!=null)
					{
						// Stops at the first pair that differs, leaving ret false.
						for(int i=0;i<OSLangs.Length && ret!=false;i++)
							ret=object.Equals(OSLangs[i],t.OSLangs[i]);
					}
					
				}
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			#region IElement メンバ

			public string ElementName
			{
				get
				{
					return "PublishingInfo";
				}
			}

			#endregion
		}

		[Serializable]
		public class FileElement : IElement
		{
			private string name;
			private string crc;
			/// <summary>
			/// English is the starting language id.
			/// </summary>
			private Language id = Language.EN;
			private long size;
			/// <summary>
			/// Starts at None; Equals does not compare this flag.
			/// </summary>
			private RMLicenseCRCSizeType isExist = RMLicenseCRCSizeType.None;

			public string Name
			{
				get{return name;}
				set{name=value;}
			}
			public string CRC
			{
				get{return crc;}
				set{crc=value;}
			}
			public Language Id
			{
				get{return id;}
				set{id=value;}
			}
			public long Size
			{
				get{return size;}
				set{size=value;}
			}

			public RMLicenseCRCSizeType IsExist
			{
				get{return isExist;}
				set{isExist=value;}
			}
		
			/// <summary>
			/// Name, CRC, Id and Size must all match. Strings are compared by content through
			/// object.Equals, so a null CRC matches only another null CRC.
			/// </summary>
			public override bool Equals(object obj)
			{
				FileElement t = obj as FileElement; 
				bool ret = false;
				if(t!=null)
					ret = object.Equals(this.Name,t.Name) && object.Equals(this.CRC,t.CRC) && this.Id==t.Id && this.Size==t.Size;
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			#region IElement メンバ

			public string ElementName
			{
				get
				{
					return "File";
				}
			}

			#endregion
		}

		[Serializable]
		public class OrElement : IRule,IElement,ILogicalEnclosure
		{
			/// <summary>
			/// Created empty so Rules is non-null on a fresh instance; a caller can replace the
			/// list or assign null.
			/// </summary>
			private RuleList rules = new RuleList();

			/// <summary>
			/// Equality depends entirely on how RuleList implements Equals; comments are ignored.
			/// </summary>
			public override bool Equals(object obj)
			{
				OrElement t = obj as OrElement; 
				bool ret = false;
				if(t!=null)
					ret = object.Equals(this.Rules,t.Rules);
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			#region IElement メンバ

			/// <summary>
			/// Notes attached to the enclosure; they take no part in equality.
			/// </summary>
			private string[] comment;

			public string[] Comment
			{
				get
				{
					return comment;
				}
				set
				{
					comment = value;
				}
			}

			public string ElementName
			{
				get
				{
					return "Or";
				}
			}

			#endregion

			#region IRule メンバ

			/// <summary>
			/// Marks this rule as a grouping of child rules rather than a single check; And and Not
			/// report the same value.
			/// </summary>
			public RuleType RuleType
			{
				get
				{
					return RuleType.LogicalEnclosure;
				}
			}

			#endregion

			#region ILogicalEnclosure メンバ

			public RuleList Rules
			{
				get
				{
					return rules;
				}
				set
				{
					rules = value;
				}
			}

			#endregion
		}

		[Serializable]
		public class AndElement : IRule,IElement,ILogicalEnclosure
		{
			/// <summary>
			/// Starts as an empty list, just as in the Or element.
			/// </summary>
			private RuleList rules = new RuleList();

			/// <summary>
			/// Matches another AndElement when object.Equals finds the two RuleLists equal, so the
			/// result follows RuleList's Equals.
			/// </summary>
			public override bool Equals(object obj)
			{
				AndElement t = obj as AndElement; 
				bool ret = false;
				if(t!=null)
					ret = object.Equals(this.Rules,t.Rules);
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			#region IElement メンバ

			private string[] comment;
			public string ElementName
			{
				get
				{
					return "And";
				}
			}

			public string[] Comment
			{
				get
				{
					return comment;
				}
				set
				{
					comment = value;
				}
			}

			#endregion

			#region IRule メンバ

			public RuleType RuleType
			{
				get
				{
					return RuleType.LogicalEnclosure;
				}
			}
			#endregion

			#region ILogicalEnclosure メンバ

			public RuleList Rules
			{
				get
				{
					return rules;
				}
				set
				{
					rules = value;
				}
			}

			#endregion
		}

		[Serializable]
		public class NotElement : IRule,IElement,ILogicalEnclosure
		{
			/// <summary>
			/// Starts as an empty list. The setter below never stores null, so the list stays
			/// non-null after construction, which the Count check in the setter needs.
			/// </summary>
			private RuleList rules = new RuleList();

			/// <summary>
			/// Reads Rules on both sides, which runs the trimming getter and can shorten either
			/// list to one rule before the comparison.
			/// </summary>
			public override bool Equals(object obj)
			{
				NotElement t = obj as NotElement; 
				bool ret = false;
				if(t!=null)
					ret = object.Equals(this.Rules,t.Rules);
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			#region IElement メンバ

			public string ElementName
			{
				get
				{
					return "Not";
				}
			}

			#endregion

			#region IRule メンバ

			public RuleType RuleType
			{
				get
				{
					return RuleType.LogicalEnclosure;
				}
			}

			#endregion

			/// <summary>
			/// Notes for the negation; not compared in Equals.
			/// </summary>
			private string[] comment;

			public string[] Comment
			{
				get
				{
					return comment;
				}
				set
				{
					comment = value;
				}
			}


			#region ILogicalEnclosure メンバ

			public RuleList Rules
			{
				get
				{
					// Reading Rules trims the list in place down to its first rule, so a getter
					// call changes state.
					if(rules!=null && rules.Count > 1)
					{
						// The index stays at 1 because each RemoveAt shifts later items down. With
						// three rules, the first removal leaves two and the second leaves one,
						// then the loop ends.
						int i=1;
						while (i<rules.Count)
							rules.RemoveAt(i);
					}
					return rules;
				}
				set
				{
					// A null assignment is ignored. When both the incoming and the current list
					// hold rules, only value[0] is copied into slot 0 and the existing list object
					// is kept. Otherwise, when either list is empty, the field takes the incoming
					// list reference.
					if(value!=null)
						if(value.Count>0 && rules.Count>0)
							rules[0]=value[0];
						else
							rules = value;
				}
			}

			#endregion
		}

		[Serializable]
		public class _CPUElement : IRule,IElement
		{
			/// <summary>
			/// CPU type names; the only data Equals compares.
			/// </summary>
			private string[] cpuTypes;
			private string[] comment;

			public string[] CPUTypes
			{
				get
				{
					return cpuTypes;
				}
				set
				{
					cpuTypes = value;
				}
			}

			public string[] Comment
			{
				get
				{
					return comment;
				}
				set
				{
					comment = value;
				}
			}


			public override bool Equals(object obj)
			{
				_CPUElement t = obj as _CPUElement; 
				bool ret = false;
				if(t!=null)
					ret = Misc.CompareArrays(this.CPUTypes,t.CPUTypes,false);
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			#region IElement メンバ

			public string ElementName
			{
				get
				{
					// The tag is _CPUAddressWidth, which differs from the class name, so matching
					// by tag needs this exact string.
					return "_CPUAddressWidth";
				}
			}

			#endregion

			#region IRule メンバ

			public RuleType RuleType
			{
				get
				{
					// Marks this as a single check rather than a group of rules, as every
					// underscore-prefixed class here does.
					return RuleType.Method;
				}
			}

			#endregion

		}

		[Serializable]
		public class _AddRemoveProgramsElement : IRule,IElement
		{
			/// <summary>
			/// Identifiers compared as an array; it may be null.
			/// </summary>
			private string[] id;
			private string[] comment;

			public string[] Id
			{
				get{return id;}
				set{id=value;}
			}
			public string[] Comment
			{
				get{return comment;}
				set{comment=value;}
			}

			
			/// <summary>
			/// Only Id is compared, through Misc.CompareArrays; Comment is ignored.
			/// </summary>
			public override bool Equals(object obj)
			{
				_AddRemoveProgramsElement t = obj as _AddRemoveProgramsElement; 
				bool ret = false;
				if(t!=null)
					ret = Misc.CompareArrays(this.Id,t.Id,false);
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}

			#region IRule メンバ

			public RuleType RuleType
			{
				get
				{
					return RuleType.Method;
				}
			}

			#endregion

			#region IElement メンバ

			public string ElementName
			{
				get
				{
					return "_AddRemovePrograms";
				}
			}

			#endregion

		}

		[Serializable]
		public class _BiosDateElement : IRule,IElement
		{
			/// <summary>
			/// Dates held as an array; no ordering or length rule is enforced.
			/// </summary>
			private DateTime[] date;
			private string[] comment;
			public DateTime[] Date
			{
				get{return date;}
				set{date=value;}
			}
			public string[] Comment
			{
				get{return comment;}
				set{comment=value;}
			}
			
			/// <summary>
			/// Unlike the helper-based comparisons, this method requires both Date arrays to be
			/// non-null, so two elements whose Date is null compare unequal.
			/// </summary>
			public override bool Equals(object obj)
			{
				_BiosDateElement t = obj as _BiosDateElement; 
				bool ret = false;
				if(t!=null)
				{
					// Establishes non-null arrays of equal length before the loop indexes t.Date.
					ret = Date!=null && t.Date!=null && Date.Length == t.Date.Length;
					// Each pair is compared with the DateTime == operator, which compares ticks;
					// the loop stops at the first mismatch.
					if(ret)
						for(int i=0;ret==true && i<Date.Length;i++)
							ret = Date[i] == t.Date[i];
				}
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
		
			#region IRule メンバ

			public RuleType RuleType
			{
				get
				{
					return RuleType.Method;
				}
			}

			#endregion

			#region IElement メンバ

			public string ElementName
			{
				get
				{
					return "_BiosDate";
				}
			}

			#endregion
		}

		[Serializable]
		public class _BiosElement : IRule,IElement
		{
			/// <summary>
			/// Levels kept as an array; the only field Equals inspects.
			/// </summary>
			private string[] level;
			private string[] comment;
			public string[] Level
			{
				get{return level;}
				set{level=value;}
			}
			public string[] Comment
			{
				get{return comment;}
				set{comment=value;}
			}

			
			/// <summary>
			/// Matches on Level arrays through Misc.CompareArrays alone.
			/// </summary>
			public override bool Equals(object obj)
			{
				_BiosElement t = obj as _BiosElement; 
				bool ret = false;
				if(t!=null)
					ret = Misc.CompareArrays(this.Level,t.Level,false);
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}

			#region IRule メンバ

			public RuleType RuleType
			{
				get
				{
					return RuleType.Method;
				}
			}

			#endregion

			#region IElement メンバ

			public string ElementName
			{
				get
				{
					return "_Bios";
				}
			}

			#endregion
		}

		[Serializable]
		public class _CoreqElement : IRule,IElement
		{
			/// <summary>
			/// Level and Version are independent here; unlike the driver or HDD rules, setting one
			/// does not clear the other.
			/// </summary>
			private string level;
			private string version;
			private string name;
			private string[] comment;

			public string Level
			{
				get{return level;}
				set{level=value;}
			}
			public string Version
			{
				get{return version;}
				set{version=value;}
			}
			public string Name
			{
				get{return name;}
				set{name=value;}
			}

			public string[] Comment
			{
				get{return comment;}
				set{comment=value;}
			}

			/// <summary>
			/// Level, Version and Name must all match by content through object.Equals; the comment
			/// array is ignored.
			/// </summary>
			public override bool Equals(object obj)
			{
				_CoreqElement t = obj as _CoreqElement; 
				bool ret = false;
				if(t!=null)
					ret = object.Equals(this.Level,t.Level) && object.Equals(this.Version,t.Version) && object.Equals(this.Name,t.Name);
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}

			#region IRule メンバ

			public RuleType RuleType
			{
				get
				{
					return RuleType.Method;
				}
			}

			#endregion

			#region IElement メンバ

			public string ElementName
			{
				get
				{
					return "_Coreq";
				}
			}

			#endregion
		}

		[Serializable]
		public class _DriverElement : IRule,IElement
		{
			private string file;
			private string serviceName;
			private string level;
			private string version;
			/// <summary>
			/// Seeded with the current time at construction; HasDate holds whether the date is
			/// meant to be used.
			/// </summary>
			private DateTime date = DateTime.Now;
			/// <summary>
			/// A separate flag, so Date keeps a value even when HasDate is false; Equals does not
			/// look at this flag.
			/// </summary>
			private bool hasDate = false;
			private string[] comment;
			/// <summary>
			/// File and ServiceName are mutually exclusive. Assigning a non-null File clears
			/// ServiceName, while assigning null leaves ServiceName untouched. For example, File =
			/// "a" followed by ServiceName = "b" leaves File null.
			/// </summary>
			public string File
			{
				get{return file;}
				set{
					file=value;
					serviceName=(value!=null)?null:serviceName;
				}
			}
			/// <summary>
			/// Mirror of File: a non-null service name clears the file, and null clears nothing.
			/// </summary>
			public string ServiceName
			{
				get{return serviceName;}
				set{
					serviceName=value;
					file=(value!=null)?null:file;
				}
			}
			/// <summary>
			/// Level and Version follow the same exclusion: a non-null Level clears Version.
			/// </summary>
			public string Level
			{
				get{return level;}
				set{
					level=value;
					version=(value!=null)?null:version;
				}
			}
			/// <summary>
			/// A non-null Version clears Level, so at most one of the pair is non-null after a
			/// non-null assignment.
			/// </summary>
			public string Version
			{
				get{return version;}
				set{
					version=value;
					level=(value!=null)?null:level;
				}
			}
			public DateTime Date
			{
				get{return date;}
				set{date=value;}
			}
			public bool HasDate
			{
				get{return hasDate;}
				set{hasDate=value;}
			}
			public string[] Comment
			{
				get{return comment;}
				set{comment=value;}
			}

			/// <summary>
			/// Compares Level, Version, File, ServiceName and Date through object.Equals. Date is
			/// therefore compared even when HasDate is false, and two fresh instances can differ by
			/// construction time.
			/// </summary>
			public override bool Equals(object obj)
			{
				_DriverElement t = obj as _DriverElement; 
				bool ret = false;
				if(t!=null)
					ret = object.Equals(this.Level,t.Level) && object.Equals(this.Version,t.Version) && object.Equals(this.File,t.File) && object.Equals(this.ServiceName,t.ServiceName) && object.Equals(this.Date,t.Date);
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			#region IRule メンバ

			public RuleType RuleType
			{
				get
				{
					return RuleType.Method;
				}
			}

			#endregion

			#region IElement メンバ

			public string ElementName
			{
				get
				{
					return "_Driver";
				}
			}

			#endregion
		}

		[Serializable]
		public class _EmbeddedControllerVersionElement : IRule,IElement
		{
			/// <summary>
			/// Unlike the single-string rules, Level and Version here are arrays with no mutual
			/// exclusion.
			/// </summary>
			private string[] level;
			private string[] version;
			private string[] comment;

			public string[] Comment
			{
				get{return comment;}
				set{comment=value;}
			}

			public string[] Level
			{
				get{return level;}
				set{level=value;}
			}

			public string[] Version
			{
				get{return version;}
				set{version=value;}
			}
			
			/// <summary>
			/// Both Level and Version arrays must match through Misc.CompareArrays; the Level check
			/// runs first and short-circuits.
			/// </summary>
			public override bool Equals(object obj)
			{
				_EmbeddedControllerVersionElement t = obj as _EmbeddedControllerVersionElement; 
				bool ret = false;
				if(t!=null)
				{
					ret = Misc.CompareArrays(this.Level,t.Level,false) && Misc.CompareArrays(this.Version,t.Version,false);
				}
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}

			#region IRule メンバ

			public RuleType RuleType
			{
				get
				{
					return RuleType.Method;
				}
			}

			#endregion

			#region IElement メンバ

			public string ElementName
			{
				get
				{
					return "_EmbeddedControllerVersion";
				}
			}

			#endregion
		}

		[Serializable]
		public class _ExternalDetectionElement : IRule,IElement
		{
			/// <summary>
			/// Named val because Value is the property; it may be null.
			/// </summary>
			private string val;
			/// <summary>
			/// Starts empty, so string == compares fresh instances as equal.
			/// </summary>
			private string rc="";
			private string[] comment;

			public string[] Comment
			{
				get{return comment;}
				set{comment=value;}
			}

			public string Value
			{
				get{return val;}
				set{val=value;}
			}

			public string RC
			{
				get{return rc;}
				set{rc=value;}
			}

			/// <summary>
			/// Value is compared through object.Equals, which allows nulls, and RC through string
			/// ==; both must match.
			/// </summary>
			public override bool Equals(object obj)
			{
				_ExternalDetectionElement t = obj as _ExternalDetectionElement; 
				bool ret = false;
				if(t!=null)
				{
					ret = object.Equals(this.Value, t.Value) && this.RC == t.RC;
				}
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			#region IRule メンバ

			public RuleType RuleType
			{
				get
				{
					return RuleType.Method;
				}
			}

			#endregion

			#region IElement メンバ

			public string ElementName
			{
				get
				{
					return "_ExternalDetection";
				}
			}

			#endregion
		}

		[Serializable]
		public class _FileDateElement : IRule,IElement
		{
			/// <summary>
			/// Sets up a one-entry comparison: operator "EQ", today's local time and a zone offset
			/// of 0. Date and TimeZone start with the same length, and the setters do not check
			/// their lengths against each other afterwards.
			/// </summary>
			public _FileDateElement()
			{
				this.operatorDT = "EQ";
				this.date = new DateTime[1];
				this.timeZone = new Int16[1];
				this.date[0] = System.DateTime.Now;
				this.timeZone[0] = 0;
			} 

			private string file;
			private string operatorDT;
			private DateTime[] date;
			/// <summary>
			/// Offsets are stored as Int16; the setter limits each one to the range -12 to 13.
			/// </summary>
			private Int16[] timeZone;
			private string[] comment;
			public string File
			{
				get{return file;}
				set{file=value;}
			}
			public string OperatorDT
			{
				get{return operatorDT;}
				set{operatorDT=value;}
			}
			public DateTime[] Date
			{
				get{return date;}
				set{date=value;}
			}
			public Int16[] TimeZone
			{
				get{return timeZone;}
				// Checks every entry before storing anything, so one bad entry throws
				// ArgumentException and the previous array stays in place. For example, {-12, 5}
				// is accepted and {14} is rejected. Assigning null makes the foreach throw, so
				// TimeZone cannot be set to null.
				set
				{
					foreach(short val in value)
						if(val < -12 || val > 13)
							throw new ArgumentException("The time zone must be within the values -11 to +13");
					timeZone=value;
				}
			}
			public string[] Comment
			{
				get{return comment;}
				set{comment=value;}
			}
			
			/// <summary>
			/// Equal when File and OperatorDT match by content and both the Date and TimeZone
			/// arrays match element by element through SameArrays.
			/// </summary>
			public override bool Equals(object obj)
			{
				_FileDateElement t = obj as _FileDateElement; 
				bool ret = false;
				if(t!=null)
				{
					ret = object.Equals(this.File,t.File) && this.OperatorDT == t.OperatorDT && SameArrays(this.Date,t.Date) && SameArrays(this.TimeZone,t.TimeZone);
				}
				return ret;
			}
			/// <summary>
			/// Returns true for the same reference, including two nulls, and false when only one is
			/// null or the lengths differ. Otherwise it compares boxed elements with object.Equals,
			/// so {0} and a separate {0} of Int16 are equal.
			/// </summary>
			private static bool SameArrays(Array a, Array b)
			{
				if(a==b)
					return true;
				if(a==null || b==null || a.Length!=b.Length)
					return false;
				for(int i=0;i<a.Length;i++)
					if(!object.Equals(a.GetValue(i),b.GetValue(i)))
						return false;
				return true;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			#region IRule メンバ

			public RuleType RuleType
			{
				get
				{
					return RuleType.Method;
				}
			}

			#endregion

			#region IElement メンバ

			public string ElementName
			{
				get
				{
					return "_FileDate";
				}
			}

			#endregion
		}

		[Serializable]
		public class _FileVersionElement : IRule,IElement
		{
			private string file;
			/// <summary>
			/// A non-null Level clears Version, and a non-null Version clears Level, as in the
			/// driver rule.
			/// </summary>
			private string level;
			private string version;
			private string[] comment;
			public string File
			{
				get{return file;}
				set{file=value;}
			}
			public string Level
			{
				get{return level;}
				set{
					level=value;
					version=(value!=null)?null:version;
				}
			}
			public string Version
			{
				get{return version;}
				set{
					version=value;
					level=(value!=null)?null:level;
				}
			}
			public string[] Comment
			{
				get{return comment;}
				set{comment=value;}
			}
			
			/// <summary>
			/// File, Level and Version must all match by content; the comment array is ignored.
			/// </summary>
			public override bool Equals(object obj)
			{
				_FileVersionElement t = obj as _FileVersionElement; 
				bool ret = false;
				if(t!=null)
				{
					ret = object.Equals(this.File,t.File) && object.Equals(this.Level,t.Level) && object.Equals(this.Version,t.Version);
				}
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			#region IRule メンバ

			public RuleType RuleType
			{
				get
				{
					return RuleType.Method;
				}
			}

			#endregion

			public string ElementName
			{
				get
				{
					return "_FileVersion";
				}
			}
		}

		[Serializable]
		public class _FileExistsElement : IRule,IElement
		{
			private string file;
			private string[] comment;
			/// <summary>
			/// Second comment array, kept apart from Comment; neither is compared in Equals.
			/// </summary>
			private string[] orComment;


			public string File
			{
				get{return file;}
				set{file=value;}
			}
			public string[] Comment
			{
				get{return comment;}
				set{comment=value;}
			}

			public string[] OrComment
			{
				get{return orComment;}
				set{orComment=value;}
			}
			
			/// <summary>
			/// Only the file path decides equality; two null paths match.
			/// </summary>
			public override bool Equals(object obj)
			{
				_FileExistsElement t = obj as _FileExistsElement; 
				bool ret = false;
				if(t!=null)
				{
					ret = object.Equals(this.File,t.File);
				}
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}

			#region IRule メンバ

			public RuleType RuleType
			{
				get
				{
					return RuleType.Method;
				}
			}

			#endregion

			public string ElementName
			{
				get
				{
					return "_FileExists";
				}
			}
		}

		[Serializable]
		public class _HDDElement : IRule,IElement
		{
			/// <summary>
			/// Model is independent of the exclusive Level and Version pair below.
			/// </summary>
			private string model;
			private string level;
			private string version;
			private string[] comment;
			public string Model
			{
				get{return model;}
				set{model=value;}
			}
			public string Level
			{
				get{return level;}
				// A non-null Level clears Version, so assigning Level then Version leaves only
				// Version set.
				set{
					level=value;
					version=(value!=null)?null:version;
				}
			}
			public string Version
			{
				get{return version;}
				set{
					version=value;
					level=(value!=null)?null:level;
				}
			}
			public string[] Comment
			{
				get{return comment;}
				set{comment=value;}
			}
			
			/// <summary>
			/// Model, Level and Version are each compared with object.Equals and all must match.
			/// </summary>
			public override bool Equals(object obj)
			{
				_HDDElement t = obj as _HDDElement; 
				bool ret = false;
				if(t!=null)
				{
					ret = object.Equals(this.Model,t.Model) && object.Equals(this.Level,t.Level) && object.Equals(this.Version,t.Version);
				}
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
			#region IRule メンバ

			public RuleType RuleType
			{
				get
				{
					return RuleType.Method;
				}
			}

			#endregion

			public string ElementName
			{
				get
				{
					return "_HDD";
				}
			}
		}

		[Serializable]
		public class _OSElement : IRule,IElement
		{
					
			/// <summary>
			/// OS names kept as an array by reference.
			/// </summary>
			private string[] osNames;
			private string[] comment;

			public string[] OsNames
			{
				get
				{
					return osNames;
				}
				set
				{
					osNames = value;
				}
			}

			public string[] Comment
			{
				get
				{
					return comment;
				}
				set
				{
					comment = value;
				}
			}

			/// <summary>
			/// Only OsNames counts, through Misc.CompareArrays; comments are ignored.
			/// </summary>
			public override bool Equals(object obj)
			{
				_OSElement t = obj as _OSElement; 
				bool ret = false;
				if(t!=null)
					ret = Misc.CompareArrays(this.OsNames,t.OsNames,false);
				return ret;
			}
			public override string ToString()
			{
				return XmlEngine.GetXml(this);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}

			#region IElement メンバ

			public string ElementName
			{
				get
				{
					return "_OS";
				}
			}

			#endregion

			#region IRule メンバ

			public RuleType RuleType
			{
				get
				{
					return RuleType.Method;
				}
			}

			#endregion

		}
	
	#endregion
}
