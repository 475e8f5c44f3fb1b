using System;
using System.Collections.Generic;

namespace ClickableTerminal;

// Locating another mod's type by its full name, which is what everything optional in this mod
// goes through.
internal static class Reflect
{
    private static readonly Dictionary<string, Type> Known = new Dictionary<string, Type>();

    // Each name is looked up once, in every loaded assembly, and remembered even when nothing was found.
    internal static Type Find(string name)
    {
        if (Known.TryGetValue(name, out Type found)) return found;

        foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            try
            {
                found = assembly.IsDynamic ? null : assembly.GetType(name);
            }
            catch (Exception)
            {
                found = null;
            }
            // The first assembly defining the name wins.
            if (found != null) break;
        }

        // A miss is stored as null, so assemblies loaded after the first lookup are never searched
        // for that name.
        return Known[name] = found;
    }
}
