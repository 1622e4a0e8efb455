using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;


namespace Telrevex.Nls
{
	/// <summary>
	/// Container of translated strings. The repository will contains a hash
	/// table of strings, where the key is the string identified (i.e.
	/// DigitalCertificate) and the value is the text of the string
	/// (i.e. digital certificate)
	/// </summary>
	/// <remarks>The translated strings are loaded from a properties file, which
	/// contains the strings with a format: {StringId} = {StringValue}.
	/// Eg.DigitalCertificate = Digital Certificate. The {StringId} is the Property
	/// name and the {StringValue} is the Property value. This file is loaded and
	/// the stored within the hash table. Once the repository has been initialized
	/// consumers ask to the repository for strings based on the property key,
	/// given as a parameter to the method GetString().
	/// The strings properties file may contain references to other strings,
	/// using a 'wildcard' syntax, i.e NoResultsFoundCircumstance={ServiceName}
	/// returned no results for this query.
	/// </remarks>
	public class StringRepository
	{
		/// <summary>
		/// Keys are trimmed ids; values keep the text after '=' exactly, spaces included.
		/// </summary>
		private IDictionary translatedStrings;				
		private string file = null;				
        private StringRepository wcRepository = null;

        public StringRepository(string file)
		{

			if(file == null)
			{
				throw new System.NullReferenceException("The file name is null");
			}
			this.file = file;		            
			translatedStrings = new Hashtable();	
			loadStringsFromFile();
		}

		/// <summary>
		/// wcRepository resolves named wildcards not found here; without it, every wildcard takes
		/// the next positional argument.
		/// </summary>
		public StringRepository(string file, StringRepository wcRepository)
		{
			if(file == null)
			{
				throw new System.NullReferenceException("The file name is null");
			}
			this.file = file;	
            this.wcRepository = wcRepository;
			translatedStrings = new Hashtable();	
			loadStringsFromFile();
		}
		
		/// <summary>
		/// An unknown key gives "?????"; wildcards are expanded only when wcRepository is set.
		/// </summary>
		public string this[string key]
		{
			get
			{
				
				if(key == null)
					new System.NullReferenceException("The key is null");
				if(translatedStrings.Contains(key))
					return wcRepository != null ? GetString(key) : (string) translatedStrings[key];
				else
					return "?????";
			}
		}
		
		private void loadStringsFromFile()
		{
			try
			{
				FileStream fs = new FileStream(
					file, FileMode.Open, FileAccess.Read);
				
				StreamReader reader = new StreamReader(fs, Encoding.Default);
				string line = "";
				
				translatedStrings = new Hashtable();

				while((line = reader.ReadLine()) != null)
				{
					string [] pair;	

					// remove comments: find # and if it exists, then use substring
					int commentIndex = line.IndexOf("#");
					// A '#' anywhere cuts the rest of the line, so a value cannot hold '#'.
					if(commentIndex >= 0)
					{
						line = line.Substring(0, commentIndex);						
					}

					// A line with a second '=' splits into three parts and is skipped, so values
					// cannot hold '='. The first line for an id wins over later duplicates.
					pair = line.Split('=');							
					if(pair != null && pair.Length == 2 && ! translatedStrings.Contains(pair[0].Trim()))
					{
						translatedStrings.Add(pair[0].Trim(), pair[1]);
					}
					
				}
							
				fs.Flush();
				fs.Close();

			}
			catch(Exception e)
			{
				// Any failure, a missing file included, surfaces as ResourceNotLoadedException
				// with the cause inside.
				throw new ResourceNotLoadedException("The strings could not be loaded from file " + file, e);
			}
		}
		
		// simulates MessageFormat behaviour. Supports at most wildcard usage
		public string GetString(string key, params string [] wildcards)
		{
			if(key == null)
				throw new System.NullReferenceException("The key is null");
			
			string result = "?????";
			
			if(translatedStrings.Contains(key))
			{	
				string str = (string) translatedStrings[key];
				string final = "";

				MatchCollection mc = Regex.Matches(str, "{[a-zA-Z0-9_]*}");
				int lastIndexProccessed = 0;
				int wcCounter = 0;
			
				foreach(Match m in mc)
				{
					String wildcard = m.Value;
					if(wildcard.Length - 2 > 0)
					{
						wildcard = wildcard.Substring(1, wildcard.Length - 2);
					}

					final += str.Substring(lastIndexProccessed,
							m.Index - lastIndexProccessed);
					lastIndexProccessed = m.Index + m.Length;

					// Numeric names, and every name when no wcRepository is set, take the
					// arguments in order of appearance, not by their number: "{1} of {0}" with
					// ("a", "b") gives "a of b". A missing argument becomes "?????".
					if(IsNumeric(wildcard) || (wcRepository == null))
					{
						if(wildcards != null && wcCounter < wildcards.Length)
						{
							final += wildcards[wcCounter];
							wcCounter++;
						}
						else
						{
							final += "?????";
						}
						
					}
					else
					{
                        // A named wildcard is looked up here first, then in wcRepository, and is
                        // expanded without arguments.
                        if (translatedStrings.Contains(wildcard))
						    final += GetString(wildcard);
                        else
                            final += wcRepository.GetString(wildcard);
					}
				}
			
				// Appends the text after the last wildcard.
				if(lastIndexProccessed < str.Length)
				{
					final += str.Substring(lastIndexProccessed);
				}
				result = final;
			}

			return result;
		}

		/// <summary>
		/// True for anything int.Parse accepts, a sign and surrounding spaces included.
		/// </summary>
		public bool IsNumeric(string s)
		{	
			try
			{
				int.Parse(s);			            
			}
			catch
			{
				return false;
			}
			return true;
		}

	}

}
