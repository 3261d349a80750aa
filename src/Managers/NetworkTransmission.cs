/*
 * Registers handlers that turn named network events into local calls: checkpoint reload and save,
 * random values, hunter counts and bool variables. NetworkVariable<T> wraps a value and raises
 * OnValueChanged when it changes. Bool variables add themselves to NetworkBools under a sequential
 * ID, so an incoming IntBool packet can be routed to the matching variable. The registry is
 * emptied at level cleanup.
 */
using System.Text.Json.Serialization;
using GTFO.API;
using SNetwork;
using static UpdatedExtraSettings.ConfigFiles.Extras;
using UpdatedExtraSettings.Patches.ActionClasses;
using UpdatedExtraSettings.GameScripts.WardenObjectives;
using UnityEngine;
using static UpdatedExtraSettings.PluginInfo.PluginSetup;
using LevelGeneration;
using GameData;

namespace UpdatedExtraSettings.Managers;

// ------------------------------------- NETWORK TRANSMISSION ------------------------------------- //
public class NetworkTransmission
{
    /// <summary>
    /// IDs are handed out from Count in creation order, so each machine must create its bool
    /// variables in the same order for the IDs to match.
    /// </summary>
    public static Dictionary<int, NetworkVariable<bool>> NetworkBools = new();

    public static void SetupNetworkEvents()
    {
        // Handlers call SyncInvoke instead of the Harmony postfix, so a received checkpoint event
        // is not sent out again.
        NetworkAPI.RegisterEvent<DummyStruct>("Sync_Checkpoint_Reload", (ulong senderId, DummyStruct packet) => OnCheckPointLoad.SyncInvoke());
        NetworkAPI.RegisterEvent<DummyStruct>("Sync_Checkpoint_Saved", (ulong senderId, DummyStruct packet) => OnCheckPointSaved.SyncInvoke());
        NetworkAPI.RegisterEvent<int>("Sync_RandomNumber", (ulong senderId, int packet) => ExtraManager.SyncedNumber = packet);
        NetworkAPI.RegisterEvent<uint>("Sync_RandomUInt", (ulong senderId, uint packet) => ExtraManager.SetSyncedUIntValue(packet));
        NetworkAPI.RegisterEvent<int>("Sync_HunterCount", (ulong senderId, int packet) => EnemyActions.SyncIncreaseObjective(packet));
        // Indexing throws KeyNotFoundException if no variable with that ID is registered here.
        NetworkAPI.RegisterEvent<IntBool>("NetworkVariable_Sync_Bool", (ulong senderId, IntBool packet) => NetworkBools[packet.ID].SyncVariable(packet.Value));

        // Clearing resets Count, so the next level's variables are numbered from 0 again.
        BuilderActions.OnLevelCleanup += () => NetworkBools.Clear();
    }
}

public struct IntBool
{
    public int ID { get; set; }
    public bool Value { get; set; }
    public IntBool(int id, bool value) { ID = id; Value = value; }
}

[System.Serializable]
public class NetworkVariable<T>
{
    public int syncID;
    public virtual T Value
    {
        get => this.internalValue;
        set
        {
            // Assigning an equal value does nothing and raises no OnValueChanged.
            if(!this.internalValue.Equals(value))
                Set(value);
        }
    }

    private protected T internalValue;

    public Action<T> OnValueChanged;

    private void Set(T value)
    {
        this.internalValue = value;
        OnValueChanged?.Invoke(value);
    }

    /// <summary>
    /// Unlike the Value setter, this always stores the value and raises OnValueChanged, even when
    /// it is unchanged.
    /// </summary>
    public void SyncVariable(T value) => Set(value);

    public NetworkVariable(T value = default)
    {
        this.internalValue = value;

        // syncID is taken before the add, so bool variables get IDs 0, 1, 2 and so on.
        syncID = NetworkTransmission.NetworkBools.Count;

        if (typeof(T) == typeof(bool)) NetworkTransmission.NetworkBools.Add(syncID, this as NetworkVariable<bool>);
    }
}
