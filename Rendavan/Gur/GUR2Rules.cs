using System;
using Rendavan.Util.Log;
using Rendavan.Egather;
using Telrevex.Util.Log;
using Telrevex.XmlPackageProcessor;


namespace Rendavan.Gur
{
	public partial class GUR2
	{
		#region Methods (5) 

		/// <summary>
		/// Evaluates the DetectInstall rule of the package: true when the update is already installed.
		/// </summary>
		public bool EvaluateDetectInstall()
		{
			return EvaluateOptionalRule(package.DetectInstall, "DetectInstall");
		}

		/// <summary>
		/// Evaluates the Dependencies rule of the package: true when the update applies to this system.
		/// The coreqs found by the _Coreq rules are kept in CoreqUpdates.
		/// </summary>
		/// <param name="useCoreqs">false to take every _Coreq rule as true</param>
		public bool EvaluateDependencies(bool useCoreqs)
		{
			RuleEvaluator evaluator = new RuleEvaluator(egatherParser, useCoreqs);
			// Cleared first, so a throwing EvaluateRule leaves no coreqs from an earlier call.
			coreqUpdates = null;
			// A package without a Dependencies rule applies to every system.
			bool result = true;
			if (package.Dependencies != null)
				result = evaluator.EvaluateRule(package.Dependencies);

			coreqUpdates = evaluator.GetCoreqUpdates();
			TraceRule("Dependencies", result);
			return result;
		}

		/// <summary>
		/// Evaluates the SeverityOverride rule of the package: true when its severity type replaces the severity of the update.
		/// </summary>
		public bool EvaluateSeverityOverride()
		{
			return EvaluateOptionalRule(package.SeverityOverride, "SeverityOverride");
		}

		/// <summary>
		/// Evaluates a rule the package may leave out (DetectInstall, SeverityOverride): false when it has none.
		/// </summary>
		private bool EvaluateOptionalRule(IElement rule, string ruleName)
		{
			if (rule == null)
				return false;

			RuleEvaluator evaluator = new RuleEvaluator(egatherParser, false);
			bool result = evaluator.EvaluateRule(rule);
			TraceRule(ruleName, result);
			return result;
		}

		/// <summary>
		/// Logs the result of a rule and writes its evaluation tree to the applicability rules trace (debug mode only).
		/// </summary>
		private void TraceRule(string ruleName, bool result)
		{
			logger.Logger.Log(Level.INFO, ruleName + " of " + package.Name + ": " + result);
			// Tracing runs only in debug mode, and only after Start has built a tree.
			if (gD == null || gD.root == null)
				return;

			try
			{
				// The debugger keeps its parser in a static field, so it is reset to this object's
				// parser before the trace nodes are evaluated.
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
				// Trace failures are only logged as warnings, so tracing never changes or hides
				// the rule result.
				logger.Logger.Log(Level.WARNING, "The rule " + ruleName + " could not be traced: " + e.Message);
			}
		}
		#endregion Methods 
	}
}
