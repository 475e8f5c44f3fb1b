using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ClickableTerminal
{
	/// <summary>
	/// Reading what the simulate command wrote about a moon, and ranking risk grades.
	/// </summary>
	internal static class MoonText
	{
		static readonly Regex Grade = new Regex(@"^(F|D|C|B|A|S+)([+\-]*)$", RegexOptions.Compiled);

		/// <summary>The simulation's "name // Chance: x" lines, capturing the name and the chance.</summary>
		static readonly Regex Chance = new Regex(@"^\*?\s*(.+?)\s*//\s*Chance:\s*(\S+)", RegexOptions.Compiled);

		/// <summary>
		/// Lays out each of the simulation's chance lines as the name with the
		/// chance in a column of its own; other lines stay as printed.
		/// </summary>
		internal static string Simulation(string printed, string name)
		{
			IEnumerable<string> lines = Window.Tidy(printed, name).Split('\n')
				.Select(line =>
				{
					// Markup is stripped only for matching; lines that don't match keep their
					// tags.
					Match chance = Chance.Match(Regex.Replace(line, "<[^>]*>", "").Trim());
					return chance.Success ? "  " + chance.Groups[1].Value + "<pos=72%>" + chance.Groups[2].Value : line;
				});
			return string.Join("\n", lines);
		}

		/// <summary>
		/// A risk grade's place in the scale, from F up to S, more S letters ranking
		/// higher and each '+' or '-' moving it a notch up or down. SAFE ranks below
		/// every grade, and anything unreadable above them all.
		/// </summary>
		internal static int RiskRank(string risk)
		{
			// Null is read as empty, which fails the pattern and ranks highest.
			string grade = (risk ?? "").Trim().ToUpperInvariant();
			if (grade == "SAFE")
				return -1;

			Match match = Grade.Match(grade);
			if (!match.Success)
				return int.MaxValue;

			string letter = match.Groups[1].Value;
			string sign = match.Groups[2].Value;
			int delta = 0;
			foreach (char c in sign)
				delta += c == '+' ? 1 : -1;
			// For SS+ this gives 5*10000 + 1*1000 + 500 + 1 = 51501. The 500 keeps up to 499 minus
			// signs from pushing a grade into the one below.
			return "FDCBAS".IndexOf(letter[0]) * 10000 + (letter.Length - 1) * 1000 + 500 + delta;
		}
	}
}
