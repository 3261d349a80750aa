/*
 * Activates the dimension portal in a zone and aims it at a target dimension and zone when a
 * warden event fires. Portals is a static map from global zone index to portal, and level cleanup
 * empties it through BuilderActions.OnLevelCleanup. Trigger looks up the zone's portal and
 * rewrites its target and the event it will run. It then stores a closed, sequence-complete state
 * and marks the key as inserted.
 */
using GameData;
using LevelGeneration;
using Player;
using UpdatedExtraSettings.ConfigFiles;
using UpdatedExtraSettings.Managers;
using UpdatedExtraSettings.Patches.ActionClasses;

namespace UpdatedExtraSettings.PluginInfo.Handlers
{
    public class PortalActivatorEventHandler : ICustomEventHandler
    {
        public PortalActivatorEventHandler()
        {
            BuilderActions.OnLevelCleanup += OnLevelCleanup;
            PluginSetup.LogSource.LogDebug($"{nameof(PortalActivatorEventHandler)} has been created");
        }
        public void Trigger(ExtendedWardenData data)
        {
            LG_Zone zone = ExtraManager.GetZone(data.DimensionIndex, data.Layer, data.LocalIndex);
            // The key is built from the found zone's own values. If there is no entry, portal
            // stays null and the check below returns early.
            Portals.TryGetValue(new(zone.DimensionIndex, zone.Layer.m_type, zone.LocalIndex), out LG_DimensionPortal portal);

            if (!portal)
            {
                PluginSetup.LogSource.LogWarning("WARNING: The portal does not exist!");
                return;
            }

            portal.m_targetDimension = data.ExtraData.PortalInfo.TargetDimensionIndex;
            portal.m_targetZone = data.ExtraData.PortalInfo.TargetZoneIndex;
            // The new event reuses the portal's own chain puzzle and teleport delay and targets
            // the dimension and zone set just above.
            portal.m_portalEventData = new WardenObjectiveEventData
            {
                ChainPuzzle = portal.PortalChainPuzzle,
                UseStaticBioscanPoints = false,
                Type = eWardenObjectiveEventType.ActivateDimensionPortal,
                DimensionIndex = portal.m_targetDimension,
                LocalIndex = portal.m_targetZone,
                Delay = portal.m_teleportDelay,
            };

            pDimensionPortalState state = portal.m_stateReplicator.State;
            state.isSequenceIncomplete = false;
            state.status = eDimensionPortalStatus.Closed;
            // The state is read, changed and then assigned back through the replicator.
            portal.m_stateReplicator.State = state;
            Player.pItemData_Custom pItemData_Custom = default(Player.pItemData_Custom);
            portal.SetPortalKeyInserted(ref pItemData_Custom);
            PluginSetup.LogSource.LogDebug("Activating portal");
            PluginSetup.LogSource.LogDebug($"Targeting dimension: {portal.m_targetDimension} | Zone: {portal.m_targetZone}");
        }
        public static Dictionary<GlobalZoneIndex, LG_DimensionPortal> Portals = new();
        /// <summary>
        /// Portals is static, so every instance clears the same map. Each new handler adds one more
        /// subscription, and clearing an empty map again changes nothing.
        /// </summary>
        private static void OnLevelCleanup()
        {
            Portals.Clear();
            Portals.TrimExcess();
        }
    }
}
