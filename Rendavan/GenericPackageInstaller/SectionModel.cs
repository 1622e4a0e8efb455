/*
 * Holds an INF models-section decoration such as NTx86.5.1 as separate architecture, major
 * version, minor version, product type and suite mask fields. A value of -1, or an empty
 * architecture, means that part was not given. The string constructor parses a decoration, while
 * the default constructor fills the same fields from the host through OperatingSystemInfo and the
 * Egather data. INFParser compares decoration models against the host model to pick the applicable
 * section.
 */
using System;
using System.Globalization;
using Rendavan.Egather;
using Rendavan.Util.Log;

namespace Rendavan.GenericPackageInstaller
{
	/// <summary>
	/// Summary description for SectionModel.
	/// </summary>
	public class SectionModel
	{
		private const string X86 = "x86";
		private const string IA64 = "ia64";
		private const string AMD64 = "amd64";
		private const string NT = "NT";
		private const string X64 =  "x64";

		private int majorVersion = -1;
		private int minorVersion = -1;
		private int productType = -1;
		private int suiteMask = -1;

        private string model = "";
		private string architecture = "";
		
		public SectionModel(string model)
		{
			this.model = model.Trim();

			splitDecoration();
		}

		/// <summary>
		/// Throws when Egather is unavailable or reports no architecture or no address width, so
		/// the host model cannot be built without that data.
		/// </summary>
		public SectionModel()
		{
			//setting values from host
			minorVersion = OperatingSystemInfo.OSMinorVersion();
			majorVersion = OperatingSystemInfo.OSMajorVersion();
			suiteMask = OperatingSystemInfo.OSSuiteMask();
			productType = OperatingSystemInfo.OSProductType();

         
			EgatherParser evt = EgatherManager.Egather;
			if(evt != null)
			{
				string arch = evt.CPUArchitecture;
				string cpuArch = evt.CPUAddressWidth;
				
				if(arch == null || arch == "")
					throw new Exception("Unknown architecture");
            
				if(cpuArch == null || cpuArch == "")
					throw new Exception("Unknown cpu address width");

				string a = arch.ToLower();
				string c = cpuArch.ToLower();

				// Address width decides first. "32" gives x86; "64" gives ia64 only when the
				// architecture reads "ipf" and amd64 otherwise; any other width throws.
				if(c.Equals("32"))
					architecture = X86;
				else if(c.Equals("64"))
				{
					if(a.Equals("ipf"))
						architecture = IA64;//ia64
					else
						architecture = AMD64;//amd64
				}
				else
					throw new Exception("Unknown CPU Address Width");
			}
			else
            throw new Exception("SectionModel: Rendavan.Egather.EgatherParser parser==null ");
		}

		public string Architecture
		{
			get{return architecture;}
		}

		public int MajorVersion
		{
			get{return majorVersion;}
		}

		public int MinorVersion
		{
			get{return minorVersion;}
		}

		public int ProductType
		{
			get{return productType;}
		}

		public int SuiteMask
		{
			get{return suiteMask;}
		}

		/// <summary>
		/// Product type and suite mask print in hex, so an unset -1 shows as ffffffff.
		/// </summary>
		public string toString()
		{
			return "Architecture: "+architecture+", Major version: "+majorVersion+", Minor version: "+minorVersion+
				", Product type: "+productType.ToString("x")+", Suite mask: "+suiteMask.ToString("x") ;
		}

		/// <summary>
		/// Returns twice as many slots as split pieces: each non-empty piece followed by the
		/// delimiter, with unused slots left null. For "x86.5.1" on '.', the result is x86 . 5 . 1
		/// . and for ".6" the empty first piece is dropped, giving . 6 . and one null.
		/// </summary>
		public string[] StringTokenizer(string line, char c)
		{
			char[] delimiter = new char[]{c};

			string[] auxiliar = line.Split(delimiter);
			string[] tokenized = new string[auxiliar.Length*2];

			int i = 0;
			foreach(string token in auxiliar)
			{
				if(token != "")
					tokenized[i++] = token;

				tokenized[i++] = c.ToString();
			}
			return tokenized;
		}

		/// <summary>
		/// Walks the token list in a fixed order: architecture, major, minor, product type, suite
		/// mask, with a lone "." standing for a skipped part. For NTx86.5.1 the tokens are x86 . 5
		/// . 1 . so the run sets architecture x86, major 5 and minor 1, then stops when the list
		/// ends after the trailing dot.
		/// </summary>
		private void splitDecoration()
		{
			try
			{
				//split NT from the rest of the decorations
				if(String.Compare(model.Substring(0,2), NT, true) != 0)
          throw new Exception("The string does not starts with NT: "+model);
				
				// An empty rest, as in a bare NT, returns here with every field still unset.
				string data = model.Substring(2);
				
				if(data.Equals(""))
					return;
				
				string token = "";
				
				System.Collections.ArrayList elements = new System.Collections.ArrayList(StringTokenizer(data, '.'));
				System.Collections.IEnumerator enumerator = elements.GetEnumerator();
				
				//Read architecture (if it exists)
				if(enumerator.MoveNext())
				{
					token = (string)enumerator.Current;
					
					if(token.Equals("."))
						architecture = "";
					else
					{
						architecture = token;
						
						// The architecture is compared case-insensitively against x86, ia64 and
						// amd64 only.
						if(String.Compare(architecture, X86, true) != 0 && String.Compare(architecture, IA64, true) != 0 && String.Compare(architecture, AMD64, true) != 0)
							throw new Exception("Invalid architecture value: "+architecture+", in :"+model);
						
						if(enumerator.MoveNext())
							token = (string)enumerator.Current;
						else
							return;
					}
				}
				if(enumerator.MoveNext())
					token = (string)enumerator.Current;
				else
					return;

				//Read major version (if it exists)
				if(!token.Equals("."))
				{
					try
					{
						majorVersion = int.Parse(token);
						
						if(enumerator.MoveNext())
							token = (string)enumerator.Current;
						else
							return;
					}
					catch(FormatException)
					{
						throw new Exception("The major version is not a valid number in: "+model);
					}
				}

				if(enumerator.MoveNext())
					token = (string)enumerator.Current;
				else
					return;
      
				//Read minor version (if it exists)
				if(!token.Equals("."))
				{
					try
					{
						minorVersion = int.Parse(token);
				
						if(enumerator.MoveNext())
							token = (string)enumerator.Current;
						else
							return;
					}
					catch(FormatException)
					{
						throw new Exception("The minor version is not a valid number in: "+model);
					}
				}

				if(enumerator.MoveNext())
					token = (string)enumerator.Current;
				else
					return;

				//Read product type (if it exists)
				if(!token.Equals("."))
				{
					try
					{
						// Product type and suite mask accept a 0x prefix for hex, so 0x3 and 3
						// both give 3.
						if(token.ToLower().StartsWith("0x"))
							productType = int.Parse(token.Substring(2), NumberStyles.AllowHexSpecifier);
						else
							productType = int.Parse(token);
						
						if(enumerator.MoveNext())
							token = (string)enumerator.Current;
						else
							return;
					}
					catch(FormatException)
					{
						throw new Exception("The product type is not a valid number in: "+model);
					}
				}

				if(token.Equals("."))
				{
					if(enumerator.MoveNext())
					{
						token = (string)enumerator.Current;

						//Read suite mask (if it exists)
						try
						{
							if(token.ToLower().StartsWith("0x"))
								suiteMask = int.Parse(token.Substring(2), NumberStyles.AllowHexSpecifier);
							else
								suiteMask = int.Parse(token);
			
							if(enumerator.MoveNext())
								throw new Exception("Unknown elements in: "+model);
							else
								return;
						}
						catch(FormatException)
						{
							throw new Exception("The suite mask is not a valid number in: "+model);
						}
					}
					else
						throw new Exception("Exception, missing suite mask in: "+model);
				}
			}
			catch(Exception e)
			{
				// Parse errors, including a model shorter than two characters, are written to the
				// console and not rethrown. Fields assigned before the failure keep their values
				// and the rest stay -1.
				Console.WriteLine(e.Message);
			}

		}
	}
}
