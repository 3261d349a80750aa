/*
 * Raises BuilderActions.OnBuildDone after Builder.BuildDone has run.
 */
using LevelGeneration;

namespace UpdatedExtraSettings.Patches.ActionClasses;

[HarmonyPatch(typeof(Builder), nameof(Builder.BuildDone))]
internal class Build_BuildDone_Pf
{
    public static void Postfix()
    {
        BuilderActions.OnBuildDone?.Invoke();
    }
}
