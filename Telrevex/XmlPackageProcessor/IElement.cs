using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// An element of the XML Descriptor (ISential): every element knows the
	/// name of the XML element that represents it.
	/// </summary>
	public interface IElement
	{
		string ElementName { get; }
	}

	/// <summary>
	/// A rule of the descriptor: a detection method or a logical enclosure
	/// (And, Or, Not) of other rules.
	/// </summary>
	public interface IRule : IElement
	{
		RuleType RuleType { get; }
	}

	/// <summary>
	/// A rule that encloses other rules (And, Or, Not).
	/// </summary>
	public interface ILogicalEnclosure
	{
		RuleList Rules { get; set; }
	}

	/// <summary>
	/// Kind of rule. The element classes name the kinds Method and LogicalEnclosure,
	/// the writer and the evaluator know them as DetectionMethod, Logical and Boolean.
	/// </summary>
	[Serializable]
	public enum RuleType
	{
		/// <summary>
		/// EnumText.Name gives "Method" for 0 and "LogicalEnclosure" for 1. Comparisons go by
		/// value, so any alias matches.
		/// </summary>
		Method = 0,
		DetectionMethod = 0,
		LogicalEnclosure = 1,
		Logical = 1,
		Boolean = 1
	}
}
