/*
 * Parses a version string into ordered blocks and tests it against a single version or a ^-range.
 * The constructor runs SplitBlocks once. SplitBlocks cuts the text at non-alphanumeric characters
 * and cuts each piece again where digits meet non-digits. It then trims trailing all-zero blocks
 * and leading alphabetic blocks, and keeps the result in blocks. Both CompareTo overloads read
 * only those blocks. The string overload builds temporary Version objects from the pattern and
 * hands them to the Version overload.
 */
using System;
using System.Collections;
using Rendavan;
using Rendavan.Util;

namespace Rendavan.Gur
{
	/// <summary>
	/// 版本號格式
	/// </summary>
	/// <version>1.0</version>

	public class Version
	{
		#region Members
		private string pattern;
		/// <summary>
		/// Starts empty, so a null or blank pattern gives a Version with no blocks, which ranks
		/// below any version that has blocks.
		/// </summary>
		private string[] blocks = new string[0];
		#endregion

		#region Constructors
		public Version(string sVer)
		{
			pattern = sVer;
			if (pattern != null)
				SplitBlocks();
		}
		#endregion

		#region Properties
		public string Pattern
		{
			get { return pattern; }
		}

		public String[] VersionBlocks
		{
			get { return blocks; }
		}
		#endregion

		#region 對象關係判斷方法
        /// <summary>
        /// Example: "v1.2.0" splits at each '.' into "v1", "2" and "0". AddBlock cuts "v1" into "v"
        /// and "1". The trailing "0" and the leading "v" are then dropped, leaving {"1","2"},
        /// provided StringUtil rejects '.' as alphanumeric and accepts "v" as alphabetic.
        /// </summary>
        private void SplitBlocks()
        {
            ArrayList ls = new ArrayList();
            int startPos = 0;
            bool isLastDelimiter = false;
            string tmp = pattern.Replace(" ", ""); //去除版本號中的空格

            if (tmp.Length == 0) return;

            for (int i = 0; i < tmp.Length; i++)
            {
                if (!StringUtil.IsAlphaNumeric(tmp[i]))
                {
                    // Only the first delimiter of a run closes a block, so "1..2" gives "1" and
                    // "2"; the empty piece from a leading delimiter adds nothing in AddBlock.
                    if (!isLastDelimiter)
                    {
                        string s = "";
                        s = tmp.Substring(startPos, i - startPos);
                        AddBlock(s, ls);
                        isLastDelimiter = true;
                    }
                    startPos = i + 1;
                }
                else
                {
                    isLastDelimiter = false;
                }

            }
            AddBlock(tmp.Substring(startPos, tmp.Length - startPos), ls);
            // Trailing zero blocks go first, then leading alphabetic ones, so "1.0" and "1" end up
            // with equal block lists and compare as equal.
            RemoveEndZeroBlock(ls);
            RemoveStartEmptyBlock(ls);
            blocks = ls.ToArray(typeof(string)) as string[];
        }

        /// <summary>
        /// Splits one piece wherever a digit meets a non-digit, e.g. "2b10" becomes "2", "b" and
        /// "10"; an empty piece adds nothing.
        /// </summary>
        private void AddBlock(string sBlock, ArrayList ls)
        {
            if (sBlock.Length > 0)
            {
                bool IsNumeric = StringUtil.IsNumeric(sBlock[0]);
                int startPos = 0;
                for (int i = 1; i < sBlock.Length; i++)
                {
                    bool tmpIsNumeric = StringUtil.IsNumeric(sBlock[i]);
                    if (IsNumeric != tmpIsNumeric)
                    {
                        ls.Add(sBlock.Substring(startPos, i - startPos));
                        startPos = i;
                    }
                    IsNumeric = tmpIsNumeric;
                }
                ls.Add(sBlock.Substring(startPos, sBlock.Length - startPos));
            }
        }

        /// <summary>
        /// Stops at index 1, so the first block survives even when it is all zeros: "0.0" keeps
        /// {"0"}.
        /// </summary>
        private void RemoveEndZeroBlock(ArrayList ls)
        {
            for (int i = ls.Count - 1; i > 0; i--)
            {
                if (((string)ls[i]).Trim( new char[] { '0' } ) == "")
                    ls.RemoveAt(i);
                else
                    break;
            }
        }

        /// <summary>
        /// Drops each leading block that is empty or that StringUtil.IsAlphabetic accepts, and
        /// stops at the first other block.
        /// </summary>
        private void RemoveStartEmptyBlock(ArrayList ls)
        {
            while (ls.Count > 0)
            {
                if (((string)ls[0]) == "" || StringUtil.IsAlphabetic((string)ls[0]))
                    ls.RemoveAt(0);
                else
                    break;
            }
        }
        
        private string RemoveRightZero(string s)
        {
            if (s == null || s == "") return "";
            int index = s.Length - 1;
            for (; index > 0; index--)
            {
                if (s[index] != '0' || index < 1) break;
            }
            return s.Substring(0, index + 1);
        }

        private string RemoveLeftAlpha(string s)
        {
            if (s == null || s == "") return "";
            int index = 0;
            for (; index < s.Length; index++)
            {
                if (!StringUtil.IsAlphabetic(s[index])) break;
            }
            return s.Substring(index, s.Length - index);
        }

        /// <summary>
        /// Pairs where both sides are numeric go through StringUtil.CompareAsNumeric, so "10" ranks
        /// above "9". A pair with a non-numeric side falls back to culture-sensitive
        /// string.CompareTo.
        /// </summary>
        private int CompareBlock(string aBlock, string bBlock)
        {
            if (StringUtil.IsNumeric(aBlock) && StringUtil.IsNumeric(bBlock))
                return StringUtil.CompareAsNumeric(aBlock, bBlock);
            else
                return aBlock.CompareTo(bBlock);
        }


        /// <summary>
        /// Compares block by block over the shorter list and returns the first non-zero result. If
        /// all shared blocks match, the longer list ranks higher and the result is the length
        /// difference. Callers must test the sign, not -1/0/1. Example: 1.2 against 1.2.3 returns
        /// -1.
        /// </summary>
        public int CompareTo(Version bVer)
        {
            int len = VersionBlocks.Length < bVer.VersionBlocks.Length ? VersionBlocks.Length : bVer.VersionBlocks.Length;
            int IsBigger = 0;
            for (int i = 0; i < len; i++)
            {
                IsBigger = CompareBlock(VersionBlocks[i], bVer.VersionBlocks[i]);
                if (IsBigger != 0)
                {
                    return IsBigger;
                }
            }

            return VersionBlocks.Length - bVer.VersionBlocks.Length;
        }

        /// <summary>
        /// 判斷版本號是否滿足特定的匹配要求
        /// </summary>
        /// <param name="pattern">^1.1.5表示小於或等於指定的版本；1.1.5^表示大於或等於指定的版本；
        /// a.b.c^d.e.f表示在a.b.c和d.e.f之間的版本，即該版本高于（或等于）第一個版本但低于（或等于）第二個版本
        /// </param>
        /// <returns>True-符合要求;False-不符合要求</returns>
        public bool CompareTo(string pattern)
        {
            string logicalOperator = "^";
            pattern = (pattern == null) ? "" : pattern;

            bool ret = true;
            
            // Checks run in this order. Null or empty gives false. A leading ^ means this <=
            // bound, and a trailing ^ means this >= bound. An inner ^ means lower <= this <=
            // upper, and no ^ means equality. Example: "1.2^2.0" against 1.5 gives true.
            if (pattern.Length == 0)
                ret = false;
            else if (pattern.StartsWith(logicalOperator))
                ret = CompareTo(new Version(pattern.Substring(1))) <= 0;
            else if (pattern.EndsWith(logicalOperator))
                ret = CompareTo(new Version(pattern.Substring(0, pattern.Length - 1))) >= 0;
            else
            {
                int indexOfLogic = pattern.IndexOf(logicalOperator);
                if (indexOfLogic != -1)
                {
                    // Only the first ^ splits the range; any later ^ stays inside seg2.
                    string seg1 = pattern.Substring(0, pattern.IndexOf("^"));
                    string seg2 = pattern.Substring(pattern.IndexOf("^") + 1);
                    ret = CompareTo(new Version(seg1)) >= 0 && CompareTo(new Version(seg2)) <= 0;
                }
                else ret = CompareTo(new Version(pattern)) == 0;
            }

            return ret;
        }
		#endregion

		#region 重載
		/// <summary>
		/// Joins the parsed blocks with '/' instead of returning the original text: "1.2b" prints
		/// as "1/2/b", and a Version with no blocks prints as an empty string.
		/// </summary>
		public override string ToString()
		{
			string ver = "";
			for (int i = 0; i < VersionBlocks.Length; i++)
				ver += VersionBlocks[i] + "/";
			if (ver.Length > 0)
				ver = ver.Substring(0, ver.Length - 1);
			return ver;
		}
		#endregion
	}
}
