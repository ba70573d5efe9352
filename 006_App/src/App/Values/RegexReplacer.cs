/*
 * Matches a pattern with options decoded from an integer mask and wraps the text and its matches
 * in a RegexMatchSet; Replace returns the input unchanged when B() is false, else S(repl).
 */
using System.Text.RegularExpressions;

namespace App.Values
{
	internal sealed class RegexReplacer
	{
		public RegexReplacer(string pattern) : this(pattern, 0)
		{
		}
		
		public RegexReplacer(string pattern, int options)
		{
			this.options = RegexOptions.None;
			// Bit 1 wins over bit 2, so options 3 yields Singleline only.
			if ((options & 1) == 1)
			{
				this.options |= RegexOptions.Singleline;
			}
			else if ((options & 2) == 2)
			{
				this.options |= RegexOptions.Multiline;
			}
			// Bit 4 is independent: options 6 gives Multiline with IgnoreCase.
			if ((options & 4) == 4)
			{
				this.options |= RegexOptions.IgnoreCase;
			}
			this.options |= RegexOptions.CultureInvariant;
			this.pattern = pattern;
		}
		
		public RegexMatchSet FindMatches(string text)
		{
			return new RegexMatchSet(text, Regex.Matches(text, pattern, options));
		}

		private RegexOptions options = RegexOptions.None;
		
		private string pattern = "";

		public static string Replace(string s, string find, string repl)
		{
			RegexReplacer replacer = new RegexReplacer(find, 0);
			RegexMatchSet matches = replacer.FindMatches(s);
			if (!matches.B()) return s;
			else return matches.S(repl);
		}

	}
}
