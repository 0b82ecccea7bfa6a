// Stand-in for UnpatchSelf, which the mod loader's Harmony fork has and Lib.Harmony lacks.
namespace HarmonyLib {
    public static class HarmonyXExtensions {
        public static void UnpatchSelf(this Harmony harmony) {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
