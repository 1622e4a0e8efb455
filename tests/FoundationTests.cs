/*
 * Tests version and level pattern matching and the logger's level filter. None of these tests uses
 * shared setup. The assembly attribute turns off parallel runs for every test class in the
 * assembly.
 */
using System;
using System.IO;
using Rendavan.Gur;
using Telrevex.Util.Log;
using Xunit;

// The tests share the registry, the install folder and the program's singletons: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Rendavan.Tests
{
	public class FoundationTests
	{
		/// <summary>
		/// Version blocks compare as numbers: 1.10 meets 1.5^ because 10 &gt; 5. 2.0.1 fails ^2.0.
		/// 1.3b falls within 1.2^1.4. 1.2.0 matches v1.2.
		/// </summary>
		[Theory]
		[InlineData("1.5^", "1.10", true)]
		[InlineData("^2.0", "2.0.1", false)]
		[InlineData("1.2^1.4", "1.3b", true)]
		[InlineData("1.2.0", "v1.2", true)]
		public void VersionPatternsCompareBlocksNumerically(string pattern, string version, bool expected)
		{
			Assert.Equal(expected, new Rendavan.Gur.Version(version).CompareTo(pattern));
		}

		/// <summary>
		/// 1.2* matches 1.23 and 1.2.* matches 1.2. A star at either end or both matches inside
		/// 0122 and 3125. Case is ignored, and two empty strings do not match.
		/// </summary>
		[Theory]
		[InlineData("1.2*", "1.23", true)]
		[InlineData("1.2.*", "1.2", true)]
		[InlineData("3.*", "4.1", false)]
		[InlineData("*22", "0122", true)]
		[InlineData("*12*", "3125", true)]
		[InlineData("ABC", "abc", true)]
		[InlineData("", "", false)]
		public void LevelPatternsMatchWildcards(string pattern, string level, bool expected)
		{
			Assert.Equal(expected, LevelVersionParser.parseLevel(pattern, level));
		}

		[Fact]
		public void LoggerWritesRecordsAtAndAboveItsLevel()
		{
			string file = Path.Combine(Path.GetTempPath(), "rendavan-level-test.log");
			using (TelrevexLogger logger = new TelrevexLogger(file))
			{
				logger.CurrentLevel = Level.WARNING;
				logger.Log(Level.INFORMATION, "below the level");
				logger.Log(Level.WARN, "at the level");
				logger.Log(Level.ERROR, "above the level");
				Assert.False(logger.IsLoggeable(Level.Fine));
			}
			string text = File.ReadAllText(file);
			File.Delete(file);
			Assert.DoesNotContain("below the level", text);
			Assert.Contains("at the level", text);
			Assert.Contains("above the level", text);
		}
	}
}
