using System;
using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
	[Serializable]
	public class CmdlineElement : IElement
	{
		private string command;

		// When true, the "Execute as" parameter will be 'user (interactive)'. When false, 
		//  the "Execute as" parameter will be 'system (hidden)'
		private bool userContext = false;
		/// <summary>
		/// Defaults to EN until a language is assigned.
		/// </summary>
		private Language id = Language.EN;
		public string Commad 
		{ 
			get { return command; }
			set { command = value; }
		}
		public Language Id 
		{
			get { return id; }
			set { id = value; }
		}
		public bool UserContext 
		{ 
			get { return userContext; }
			set { userContext = value; }
		}

		/// <summary>
		/// Equality covers the command text, language and execution context, so two elements that
		/// differ only in UserContext are not equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			CmdlineElement rule = obj as CmdlineElement;

			if (rule != null)
				return object.Equals(Commad, rule.Commad) && Id == rule.Id && UserContext == rule.userContext;
			else
				return false;
		}
		public override string ToString()
		{
			string result = XmlEngine.GetXml(this);
			return result;
		}
		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		// ISential's implementation
		public string ElementName 
		{
			get
			{
				return "Cmdline";
			}
		}
	}
}
