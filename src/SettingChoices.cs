namespace ClickableTerminal;

/// <summary>How much MONSTER SCAN tells, in the order the MonsterScan setting describes them.</summary>
internal enum MonsterDetail { Off, Count, Kinds, Places }

/// <summary>When the moons kept off the catalogue are listed, as the ShowHiddenMoons setting describes.</summary>
internal enum ShowHidden { Never, AfterOrbit, Mystery, Always }
