// Stand-in for the UnpatchSelf member of the Harmony fork that BepInEx ships; the rest of
// HarmonyLib is the real Lib.Harmony package.
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        // Removes only the patches registered under this instance's id.
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
