// Stand-in for LethalCompanyInputUtils (rune580): installed under its GUID, it loads the glyphs of the pad's buttons,
// which ControllerGlyph (stubs/Game) then gives as sprites.
using BepInEx;
using LethalCompanyInputUtils.Glyphs;

namespace LethalCompanyInputUtils
{
    [BepInPlugin("com.rune580.LethalCompanyInputUtils", "LethalCompanyInputUtils", "0.7.7")]
    public class InputUtils : BaseUnityPlugin
    {
        private void Awake() => ControllerGlyph.Load("<Gamepad>/buttonSouth", "<Gamepad>/buttonWest", "<Gamepad>/buttonNorth", "<Gamepad>/buttonEast", "<Gamepad>/select");
    }
}
