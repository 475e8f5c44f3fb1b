using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace ClickableTerminal
{
    // How many items the dropship takes at once, read out of the game's own LoadNewNodeIfAffordable, so
    // that a mod that changes the twelve leaves us agreeing with the game rather than guessing at it.
    internal static class DropshipLimit
    {
        private const int Vanilla = 12;
        private static int? found;

        internal static int Value
        {
            // The value is read once and kept. Read never throws; it falls back to 12 instead.
            get { return found ?? (found = Read()).Value; }
        }

        private static int Read()
        {
            try
            {
                MethodInfo load = AccessTools.Method(typeof(Terminal), "LoadNewNodeIfAffordable");
                FieldInfo count = AccessTools.Field(typeof(Terminal), "numberOfItemsInDropship");

                List<CodeInstruction> code = PatchProcessor.GetCurrentInstructions(load);
                for (int i = 0; i < code.Count; i++)
                {
                    // The limit is looked for just after the count field is used, in the method's
                    // current instructions, which include other mods' patches.
                    if (!Equals(code[i].operand, count)) continue;
                    // The limit is the first positive number within the next four instructions.
                    for (int j = i + 1; j < code.Count && j <= i + 4; j++)
                    {
                        int? number = NumberIn(code[j]);
                        // Zero and negative numbers are passed over.
                        if (number.HasValue && number.Value > 0)
                        {
                            if (number.Value != Vanilla)
                                Plugin.Log.LogInfo("The dropship takes " + number.Value + " items here (a mod has changed it).");
                            return number.Value;
                        }
                    }
                }
            }
            catch (Exception failure)
            {
                Plugin.WarnOnce("Could not read how many items the dropship takes, counting with " + Vanilla + ": " + failure.Message);
            }
            // This is also reached when no number is found near the field.
            return Vanilla;
        }

        // A number an instruction loads - an int or float constant, a static field's value, or what a
        // parameterless static method returns.
        private static int? NumberIn(CodeInstruction instruction)
        {
            OpCode op = instruction.opcode;
            object operand = instruction.operand;
            // A float limit is cut toward zero: 12.9 counts as 12.
            if (op == OpCodes.Ldc_R4 && operand is float) return (int)(float)operand;
            if (op == OpCodes.Ldc_I4 || op == OpCodes.Ldc_I4_S)
                if (operand != null) return Convert.ToInt32(operand);
            if (op == OpCodes.Ldsfld)
            {
                FieldInfo field = operand as FieldInfo;
                if (field != null && field.IsStatic) return AsNumber(field.GetValue(null));
            }
            if (op == OpCodes.Call || op == OpCodes.Callvirt)
            {
                MethodInfo method = operand as MethodInfo;
                if (method != null && method.IsStatic && method.GetParameters().Length == 0)
                    return AsNumber(method.Invoke(null, null));
            }
            return null;
        }

        private static int? AsNumber(object value)
        {
            // Convert.ToInt32 rounds the other types to the nearest even number, so a double of
            // 12.5 gives 12. A long that is too large throws, and Read then counts with 12.
            if (value is int || value is float || value is double || value is long || value is short || value is byte)
                return Convert.ToInt32(value);
            // A configuration entry reports its number through its Value property.
            object inner = value != null && value.GetType().GetProperty("Value") != null
                ? value.GetType().GetProperty("Value").GetValue(value, null) : null;
            // A Value that returns the object itself is not followed, so the recursion always
            // ends.
            return inner != null && !ReferenceEquals(inner, value) ? AsNumber(inner) : null;
        }
    }
}
