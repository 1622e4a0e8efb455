using System;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Web;

namespace Telrevex.LocalRepositoryDatabase
{
	/// A custom XSLT context providing a case-insensitive equals() function.

	internal class DatabaseCustomContext: XsltContext
	{	
		public DatabaseCustomContext() 
			: base() {}

		public DatabaseCustomContext(NameTable table)
			: base(table) {}


		/// Instantiate an IXsltContextFunction that contains the information for
		/// the custom xslt function

		public override IXsltContextFunction ResolveFunction(
			string prefix, 
			string name, 
			XPathResultType[] ArgTypes)
		{
			// The prefix argument is ignored. Returning null leaves the name unresolved.
			IXsltContextFunction function = null;
			bool useTableNamespace = false;

			// It is enough for any in-scope prefix to map to this namespace, not necessarily the
			// one used in the call. This literal must match EqualsFunction.Namespace.
			foreach(string pre in this)
				if(LookupNamespace(pre)=="http://telrevex.local/")
				{
					useTableNamespace = true;
					break;
				}

			if( useTableNamespace && name == EqualsFunction.FunctionName )
				function = new EqualsFunction();

			return function;
		}

		///Not in use.

		public override IXsltContextVariable ResolveVariable(
			string prefix, 
			string name)
		{
			// Variables are not supported, so every name resolves to null.
			return null;
		}
		
		public override bool Whitespace { get {return true ;}}
		/// <summary>
		/// Every pair of documents is reported as having the same order.
		/// </summary>
		public override int CompareDocument(string baseUri, string nextbaseUri) => 0;
		public override bool PreserveWhitespace(XPathNavigator node) => true;
				
		

		/// Custom function for determining if two strings are equal.
		private class EqualsFunction: IXsltContextFunction
		{
			public const string Namespace = "http://telrevex.local/";
			public const string FunctionName = "equals";

			public XPathResultType[] ArgTypes { get{return m_argTypes;} }
			private XPathResultType[] m_argTypes = 
			{
				XPathResultType.String, 
				XPathResultType.String
			};
			
			/// <summary>
			/// Only a string or a node-set is accepted; numbers and booleans throw.
			/// </summary>
			private string GetStringFromInvokeArgument(object arg)
			{
				string ret;
				if( arg is string)
				{
					ret = (string)arg;
				}
				else if(arg is XPathNodeIterator)
				{
					XPathNodeIterator iterator = (XPathNodeIterator)arg;  
					// Only the first node of a node-set is compared; an empty node-set throws.
					if(iterator.MoveNext() )
					{
						XPathNavigator itemRef = iterator.Current;        
						ret = itemRef.ToString();
					}
					else
					{
						throw new ArgumentException("One of argument doesn't expand as string.");
					}
				}
				else
				{
					throw new ArgumentException("Equals() only support string or node path");
				}
				return ret;
			}

			/// The Invoke method performs the actual processing when the 
			/// function is referenced within the XSLT.
			public object Invoke(XsltContext xsltContext,  object[] args, XPathNavigator 
				docContext)
			{						
				if(args.Length != 2)
					throw new ArgumentException("Equals() only takes two arguments");

				// Comparison ignores case by upper-casing both sides with the invariant culture,
				// so "abc" equals "ABC" under any locale.
				string str1 = GetStringFromInvokeArgument(args[0]).ToUpper(CultureInfo.InvariantCulture);
				string str2 = GetStringFromInvokeArgument(args[1]).ToUpper(CultureInfo.InvariantCulture);
					
				return str1 == str2;
			}
			

			/// int Maxargs to return # of arguments the function requires.
			public int Maxargs{get{return 2;}}

			/// int Minargs to return # mandatory number of arguments the function requires.
			public int Minargs{get{return 2;}}
			
			/// XPathResultType ReturnType to return an XPathResultType representing
			/// the return value of the function.
			public XPathResultType ReturnType{get{return XPathResultType.Boolean;}}
			
		}
	}
}
