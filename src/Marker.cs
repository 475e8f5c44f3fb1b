namespace ClickableTerminal;

/// <summary>The symbol drawn after an entry's label: a pin where the crew is, a padlock where nobody can go yet.</summary>
internal enum Marker { None, Here, Locked }
