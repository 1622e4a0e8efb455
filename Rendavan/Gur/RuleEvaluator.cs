/*
 * Evaluates a rule tree recursively to a boolean. EvaluateRule dispatches rule elements by
 * RuleType, either to And/Or/Not handling or to a DetectionMethodEvaluator built on the same
 * parser. Wrapper elements are unwrapped to their inner rule, and a missing rule counts as true.
 * And and Or stop at the first deciding child, so skipped children cause no side effects. A
 * matching _Coreq element records the candidate update it names in parentUpdates, which
 * GetCoreqUpdates returns and Reset clears between evaluations.
 */
using System;
using System.Collections;
using Telrevex.XmlPackageProcessor;
using Rendavan.Egather;
using Telrevex.Util;
using Telrevex.Util.Log;
using Rendavan.Util.Log;

using Rendavan.Beans;

namespace Rendavan.Gur
{
	/// <summary>
	/// RuleEvaluator
	/// </summary>

	public class RuleEvaluator
	{
        #region Constant
        //SCR CALI-358
        private const string DETECT_INSTALL = "DetectInstall";
        /// <summary>
        /// Names of the wrapper elements that EvaluateRule unwraps when the element is not itself a
        /// rule.
        /// </summary>
        private const string DEPENDENCIES = "Dependencies";
        private const string SEVERITY_OVERRIDE = "SeverityOverride";
        #endregion

		private const string OR = "Or";
		private const string NOT = "Not";
		private const string AND = "And";
		private const string COREQ = "_Coreq";
		/// <summary>
		/// Only labels log lines; Reset does not clear it, so IDs keep rising for the life of the
		/// instance.
		/// </summary>
		private int booleanID = 0;

		private static RendavanLogger logger = RendavanLogger.Instance;
		private DetectionMethodEvaluator detectionMethodEvaluator = null;
		private EgatherParser parser = null;
		private bool useCoreqs = true;

		/// <summary>
		/// Used as a set: keys are Update objects whose coreq matched, and values are null.
		/// </summary>
		private Hashtable parentUpdates = new Hashtable();

		public RuleEvaluator( EgatherParser parser, bool useCoreqs )
		{
			this.parser = parser;
			this.useCoreqs = useCoreqs;
			Reset();
			detectionMethodEvaluator = new DetectionMethodEvaluator( parser );
		}//RuleEvaluator

		public Update[] GetCoreqUpdates()
		{
			// Returns null rather than an empty array when nothing was recorded; the order follows
			// Hashtable key enumeration.
			if( parentUpdates.Keys.Count == 0 )
			{
				return null;
			}

			Update[] coreqs = new Update[parentUpdates.Keys.Count];
			parentUpdates.Keys.CopyTo( coreqs, 0 );
			return coreqs;
		}//GetCoreqUpdates

		public void Reset()
		{
			parentUpdates.Clear();
		}//Reset

		public bool EvaluateRule( Telrevex.XmlPackageProcessor.IElement rule )
		{
			bool val = false;
            string elementName = rule.ElementName;



			if ( rule is Telrevex.XmlPackageProcessor.IRule )
			{
				// Rule types other than the two handled here leave the result false.
				switch( ( (Telrevex.XmlPackageProcessor.IRule) rule ).RuleType )
				{
					case RuleType.Boolean:
					{
						val = EvaluateBoolean ( (Telrevex.XmlPackageProcessor.IRule) rule );
						break;
					}
					case RuleType.DetectionMethod:
					{
						val = EvaluateDetectionMethod( (Telrevex.XmlPackageProcessor.IRule) rule );
						break;
					}
				}
			}
			else
			{
                Telrevex.XmlPackageProcessor.IRule rule1 = null;
                // Any element name other than the three wrappers leaves rule1 null.
                switch (elementName)
				{
                    // SCR CALI-358, rule is not null. retrive Rule element on IElement type
                    case DEPENDENCIES : 
                        rule1 = (rule as DependenciesElement).Rule;
                        break;
                    case DETECT_INSTALL : 
                        rule1 = (rule as DetectInstallElement).Rule;
                        break;
                    case SEVERITY_OVERRIDE : 
                        rule1 = (rule as SeverityOverrideElement).Rule;
                        break;
				}
                // A missing inner rule counts as satisfied.
                if (null == rule1)
				{
					logger.Logger.Log( Level.IMPORTANT, "This is an empty rule" );
					val = true;
				}
				else
				{
					val = EvaluateRule ( rule1 );
				}
			}

			return val;
		}//EvaluateRule

		private bool EvaluateDetectionMethod( Telrevex.XmlPackageProcessor.IRule rule  )
		{
			bool result = false;
			// When StringUtilities.Compare matches the name against "_Coreq", the useCoreqs flag
			// decides: false skips evaluation and reports true.
			if( StringUtilities.Compare( rule.ElementName, COREQ, true ) )
			{
				if( useCoreqs )
				{
					result = detectionMethodEvaluator.EvalDetectionMethod( rule );
					// The exact-name check guards the cast to _CoreqElement.
					if( result && rule.ElementName == COREQ )
					{
						string tmpName = ( rule as _CoreqElement).Name;
						Update u = GetCoreqUpdateByName( tmpName );

						if( u != null )
						{
							// A named update without a detector, or with DetectDependence off,
							// turns a successful coreq into false. If no candidate update has that
							// name, the result is kept.
							if( ( u.Detector == null ) || ( !u.Detector.DetectDependence ) )
							{
								result = false;
							}
							else
							{
								// ContainsKey prevents the ArgumentException that Hashtable.Add
								// throws when the same coreq matches more than once.
								if( !parentUpdates.ContainsKey( u ) )
									parentUpdates.Add( u, null );
							}
						}//if( u != null )
					}//if( result && rule.ElementName == COREQ )
				}//if( useCoreqs )
				else
				{
					logger.Logger.Log( Level.IMPORTANT, "Ignoring coreq" );
					result = true;
				}//else
			}//if( StringUtilities.Compare( rule.ElementName, COREQ, true )
			else
			{
				result = detectionMethodEvaluator.EvalDetectionMethod( rule );
			}//else

			logger.Logger.Log( Level.IMPORTANT, "Detection method evaluated: " + rule.ElementName + " Result-> " + result);
			return result;
		}//EvaluateDetectionMethod

		private Update GetCoreqUpdateByName( string coreqName )
		{
			// Case-insensitive linear scan of GUR2.CandidateUpdates; the first match wins.
			for( int index = 0; index < GUR2.CandidateUpdates.Length; index++ )
			{
				if( GUR2.CandidateUpdates[index].Package.Name.ToLower() == coreqName.ToLower() )
					return GUR2.CandidateUpdates[index];
			}

			return null;
		}//GetCoreqUpdateByName

		private bool EvaluateBoolean( Telrevex.XmlPackageProcessor.IRule booleanElement )
		{
			int id = NextBooleanId();
			bool ans = false;

			logger.Logger.Log( Level.IMPORTANT, "Begin " + booleanElement.ElementName + " ID: " + id );

			switch( booleanElement.ElementName )
			{
				case AND:
				{
					// An empty list gives true. Children after the first false are not evaluated,
					// so they record no coreq updates.
					ans = true;
					AndElement tmpBooleanElement = booleanElement as AndElement;
					RuleList ruleList = tmpBooleanElement.Rules; 
					foreach( Telrevex.XmlPackageProcessor.IRule r in ruleList )
					{
						ans = ans && EvaluateRule( r );
						if( !ans )
						{
							break;
						}
					}

					break;
				}
				case OR:
				{
					// An empty list gives false, and evaluation stops at the first true child.
					ans = false;
					OrElement tmpBooleanElement = booleanElement as OrElement;
					RuleList ruleList = tmpBooleanElement.Rules;
					foreach( Telrevex.XmlPackageProcessor.IRule r in ruleList )
					{
						ans = ans || EvaluateRule( r );
						if( ans )
						{
							break;
						}
					}
					break;
				}
				case NOT:
				{
					NotElement tmpBooleanElement = booleanElement as NotElement;
					RuleList ruleList = tmpBooleanElement.Rules;
					// Only the first child is negated; an empty list leaves the result false, as
					// does an unknown element name.
					foreach( Telrevex.XmlPackageProcessor.IRule r in ruleList )
					{
						ans = !( EvaluateRule( r ) );
						break;
					}

					break;
				}
			}//switch

			return ans;
		}//EvaluateBoolean

		private int NextBooleanId()
		{
			return ++booleanID;
		}//NextBooleanId
	}//RuleEvaluator
}
