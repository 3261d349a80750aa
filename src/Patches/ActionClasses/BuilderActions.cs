namespace UpdatedExtraSettings.Patches.ActionClasses;

/// <summary>
/// Level build hooks: OnBuild when a build starts, OnBuildDone when it ends, OnLevelCleanup when the level is left.
/// </summary>
public static class BuilderActions
{
    public static Action OnBuild;
    public static Action OnBuildDone;
    public static Action OnLevelCleanup;
}
