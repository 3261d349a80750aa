/*
 * Harmony postfixes that raise the BuilderActions cleanup and build events after the level
 * builder's own OnLevelCleanup and Build have run, so subscribers can react without patching the
 * builder.
 */
using HarmonyLib;
using LevelGeneration;
using UpdatedExtraSettings.Patches.ActionClasses;

namespace UpdatedExtraSettings.Patches
{
    [HarmonyPatch(typeof(LevelGeneration.Builder), nameof(LevelGeneration.Builder.OnLevelCleanup))]
    internal class BuilderCleanup
    {
        public static void Postfix()
        {
            BuilderActions.OnLevelCleanup?.Invoke();
        }
    }
    [HarmonyPatch(typeof(Builder), nameof(Builder.Build))]
    class Builder_Build_PF
    {
        public static void Postfix()
        {
            BuilderActions.OnBuild?.Invoke();
        }
    }
}
