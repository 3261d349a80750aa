namespace UpdatedExtraSettings.PluginInfo
{
    /// <summary>
    /// The custom warden event types. They are injected into the game's event type enum, so their values
    /// sit above every stock event type.
    /// </summary>
    public enum eCustomWardenEventType
    {
        TogglePowerZone = 10000,
        ActivatePortal,
        ToggleCameraShake,
        ToggleFakeEndScreen,
        InstantLoss,
        CreateNavMarker,
        ToggleFadout,
        StopPlayerMovement,
        ProperSubtitle,
        ProperSubObjective,
        CleanupEnemiesInZone,
        AddLogToTerminal,
        ToggleTerminalCommand,
        WarpSinglePlayer,
        EditPlayerInventory,
        TurnOffLightsInDimension,
        ToggleBlindPlayer,
    }

    /// <summary>
    /// Custom terminal commands injected into the game's terminal command enum.
    /// </summary>
    public enum eTERM_Custom_Command
    {
    }
}
