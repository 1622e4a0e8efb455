using System;
using Rendavan.Util.Log;
using Rendavan.Egather;
using Telrevex.Util.Log;
using Telrevex.XmlPackageProcessor;


namespace Rendavan.Gur
{
	public partial class GUR2
	{
		#region Methods (4) 

		/// <summary>
		/// Evaluates the DetectInstall rule of the package: true when the update is already installed.
		/// </summary>
		public bool EvaluateDetectInstall()
		{
			if (package.DetectInstall == null)
				return false;

			RuleEvaluator evaluator = new RuleEvaluator(egatherParser, false);
			bool result = evaluator.EvaluateRule(package.DetectInstall);
			logger.Logger.Log(Level.INFO, "DetectInstall of " + package.Name + ": " + result);
			TraceRule("DetectInstall");
			return result;
		}

		/// <summary>
		/// Evaluates the Dependencies rule of the package: true when the update applies to this system.
		/// The coreqs found by the _Coreq rules are kept in CoreqUpdates.
		/// </summary>
		/// <param name="useCoreqs">false to take every _Coreq rule as true</param>
		public bool EvaluateDependencies(bool useCoreqs)
		{
			RuleEvaluator evaluator = new RuleEvaluator(egatherParser, useCoreqs);
			coreqUpdates = null;
			bool result = true;
			if (package.Dependencies != null)
				result = evaluator.EvaluateRule(package.Dependencies);

			coreqUpdates = evaluator.GetCoreqUpdates();
			logger.Logger.Log(Level.INFO, "Dependencies of " + package.Name + ": " + result);
			TraceRule("Dependencies");
			return result;
		}

		/// <summary>
		/// Evaluates the SeverityOverride rule of the package: true when its severity type replaces the severity of the update.
		/// </summary>
		public bool EvaluateSeverityOverride()
		{
			if (package.SeverityOverride == null)
				return false;

			RuleEvaluator evaluator = new RuleEvaluator(egatherParser, false);
			bool result = evaluator.EvaluateRule(package.SeverityOverride);
			logger.Logger.Log(Level.INFO, "SeverityOverride of " + package.Name + ": " + result);
			TraceRule("SeverityOverride");
			return result;
		}

		/// <summary>
		/// Writes the evaluation tree of a rule to the applicability rules trace (debug mode only).
		/// </summary>
		private void TraceRule(string ruleName)
		{
			if (gD == null || gD.root == null)
				return;

			try
			{
				gD.Parser = egatherParser;
				foreach (Node node in gD.root.GetSons())
				{
					if (node.Type == ruleName)
					{
						gD.EvaluateNode(node, package.compatiblePackage);
						gD.LogIt(gD.root.Id + " " + node.Id + "(" + node.Eval + ")" + System.Environment.NewLine + node.SonsString(0, 2));
					}
				}
				gD.WriteFile();
			}
			catch (Exception e)
			{
				logger.Logger.Log(Level.WARNING, "The rule " + ruleName + " could not be traced: " + e.Message);
			}
		}
		#endregion Methods 
	}
}
