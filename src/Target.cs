using UnityEngine;

namespace ClickableTerminal;

/// <summary>What one buying command (BUY, STORE, INFO) is aimed at: the bare command, the noun, the keyword and, for a buy, its price and confirmation node.</summary>
internal class Target
{
	internal string Command;
	internal string Noun;
	internal TerminalKeyword Keyword;
	internal int Price;
	internal TerminalNode Confirm;
}
