/*
 * Harmony patches that hook level-generation, enemy, menu and player methods of the game. Most
 * Postfixes hand the patched instance to a static Action field, so other code can react by
 * subscribing, and nothing happens while a field has no subscribers. Three classes also hold a
 * handler whose parameters match their own Action. Each handler reads the config list stored for
 * Managers.ExtraManager.MainLevelLayout and attaches a script component to the matching door,
 * terminal or reactor. Generator cores are grouped by dimension, layer and zone for later lookups.
 * A Prefix can replace the expedition success page, and a player Update Postfix keeps a power-zone
 * objective text current.
 */
using GameData;
using HarmonyLib;
using LevelGeneration;
using System.Collections.Generic;
using UnityEngine;
using static UpdatedExtraSettings.ConfigFiles.Extras;

namespace UpdatedExtraSettings.Patches
{
    /// <summary>
    /// Runs after every LG_PowerGenerator_Core.SyncStatusChanged and passes the core and its new
    /// state to OnSyncStatusChanged.
    /// </summary>
    [HarmonyPatch(typeof(LG_PowerGenerator_Core), nameof(LG_PowerGenerator_Core.SyncStatusChanged))]
    internal class GeneratorCore_SyncStatus_PF
    {
    #pragma warning disable
        public static System.Action<LG_PowerGenerator_Core, pPowerGeneratorState> OnSyncStatusChanged;
        public static void Postfix(LG_PowerGenerator_Core __instance, pPowerGeneratorState state) => OnSyncStatusChanged?.Invoke(__instance, state);
    #pragma warning restore
    }

    [HarmonyPatch(typeof(LG_PowerGenerator_Core), nameof(LG_PowerGenerator_Core.Setup))]
    internal class Generator_Core_Setup_PF
    {
        /// <summary>
        /// Maps a (dimension, layer, local zone) key to the generators set up in that zone. It is
        /// static, so entries outlive a single level unless something removes them, and this class
        /// only ever adds to it.
        /// </summary>
        public static Dictionary<(eDimensionIndex dimensionIndex, LG_LayerType type, eLocalZoneIndex localZoneIndex), GeneratorInfo> GenInfo = new();
    #pragma warning disable
        public static System.Action<LG_PowerGenerator_Core> OnGeneratorSetup;
        /// <summary>
        /// SortGenerator runs before the event on purpose, so subscribers to OnGeneratorSetup can
        /// already find this core through GetCoreByIndex or GetCoresPerZone.
        /// </summary>
        public static void Postfix(LG_PowerGenerator_Core __instance)
        {
            SortGenerator(__instance);
            OnGeneratorSetup?.Invoke(__instance);
            PluginInfo.PluginSetup.LogSource.LogDebug($"{__instance.PublicName} is being setup");
        }
    #pragma warning restore
        /// <summary>
        /// Builds the key from the spawn node's dimension, the core's OriginLayer and the spawn
        /// zone's local index. The first core in a zone creates the GeneratorInfo entry, and later
        /// cores in the same zone are appended to its GenCores.
        /// </summary>
        private static void SortGenerator(LG_PowerGenerator_Core core)
        {
            (eDimensionIndex dimensionIndex, LG_LayerType type, eLocalZoneIndex localZoneIndex) zoneIndex = (core.SpawnNode.m_dimension.DimensionIndex, core.OriginLayer, core.SpawnNode.m_zone.LocalIndex);

            // For a zone with two generators, the first Setup creates the entry and the second is
            // added at list position 1, so list order follows setup order.
            if (GenInfo.ContainsKey(zoneIndex))
                GenInfo[zoneIndex].GenCores.Add(core);
            else
                GenInfo.Add(zoneIndex, new GeneratorInfo(core.SpawnNode.m_zone, core));
        }
        /// <summary>
        /// Builds the key from the zone's dimension, layer type and local index and returns null
        /// for an unknown zone. For a known zone, index goes straight into the setup-ordered list,
        /// so an index outside it throws ArgumentOutOfRangeException. With two cores, index 1 gives
        /// the one set up second.
        /// </summary>
        public static LG_PowerGenerator_Core GetCoreByIndex(LG_Zone genZone, int index)
        {
            var zone = (genZone.DimensionIndex, genZone.Layer.m_type, genZone.LocalIndex);
            if (GenInfo.ContainsKey(zone))
                return GenInfo[zone].GenCores[index];
            return null;
        }
        /// <summary>
        /// Same lookup as the LG_Zone overload, but the caller supplies the three key parts
        /// directly.
        /// </summary>
        public static LG_PowerGenerator_Core GetCoreByIndex(eDimensionIndex dimensionIndex, LG_LayerType layerType, eLocalZoneIndex zoneIndex, int index)
        {
            var zone = (dimensionIndex, layerType, zoneIndex);
            
            if (GenInfo.ContainsKey(zone))
                return GenInfo[zone].GenCores[index];
            return null;
        }
        /// <summary>
        /// Returns the same List object stored in GenInfo, not a copy, so a caller who changes it
        /// changes the registry. Returns null when the zone has no generators.
        /// </summary>
        public static List<LG_PowerGenerator_Core> GetCoresPerZone(LG_Zone genZone)
        {
            var zone = (genZone.DimensionIndex, genZone.Layer.m_type, genZone.LocalIndex);
            if(GenInfo.ContainsKey(zone))
                return GenInfo[zone].GenCores;
            return null;
        }
        public static List<LG_PowerGenerator_Core> GetCoresPerZone(eDimensionIndex dimensionIndex, LG_LayerType layerType, eLocalZoneIndex zoneIndex)
        {
            var zone = (dimensionIndex, layerType, zoneIndex);
            
            if(GenInfo.ContainsKey(zone))
                return GenInfo[zone].GenCores;
            return null;
        }
    }

    /// <summary>
    /// Runs after LG_SecurityDoor_Locks.SetupForChainedPuzzle and passes the puzzle and the door
    /// lock to OnChainedPuzzleSetup.
    /// </summary>
    [HarmonyPatch(typeof(LG_SecurityDoor_Locks), nameof(LG_SecurityDoor_Locks.SetupForChainedPuzzle))]
    internal class HackSecurityDoorPatches
    {
#pragma warning disable
        public static System.Action<ChainedPuzzles.ChainedPuzzleInstance, LG_SecurityDoor_Locks> OnChainedPuzzleSetup;
        public static void Postfix(ChainedPuzzles.ChainedPuzzleInstance puzzleToOpen, LG_SecurityDoor_Locks __instance) => OnChainedPuzzleSetup?.Invoke(puzzleToOpen, __instance);
        /// <summary>
        /// Handler with the signature of OnChainedPuzzleSetup. It scans the hack-door configs for
        /// the current layout and compares each entry's ChainedPuzzleID with the puzzle's
        /// persistentID. Each match adds its own HackDoorScript to the door's GameObject, so two
        /// matching entries give two components.
        /// </summary>
        public static void SetupHackLocks(ChainedPuzzles.ChainedPuzzleInstance instance, LG_SecurityDoor_Locks doorLock)
        {
            PluginInfo.PluginSetup.LogSource.LogDebug("Setting up Chained Puzzle Lock!");

            // A layout with no enabled hack-door configs leaves the door untouched.
            if (!PluginInfo.HackDoorConfigSetup.EnabledConfigs.ContainsKey(Managers.ExtraManager.MainLevelLayout))
                return;

            int count = PluginInfo.HackDoorConfigSetup.EnabledConfigs[Managers.ExtraManager.MainLevelLayout].Count;
            
            for(int i = 0; i < count; i++) 
                if(PluginInfo.HackDoorConfigSetup.EnabledConfigs[Managers.ExtraManager.MainLevelLayout][i].ChainedPuzzleID == instance.Data.persistentID)
                    doorLock.m_door.gameObject.AddComponent<GameScripts.HackDoors.HackDoorScript>().Setup(doorLock, PluginInfo.HackDoorConfigSetup.EnabledConfigs[Managers.ExtraManager.MainLevelLayout][i]);
        }
    #pragma warning restore
    }

    /// <summary>
    /// Runs after every EnemyAgent.Setup and passes the agent to OnEnemySetup.
    /// </summary>
    [HarmonyPatch(typeof(Enemies.EnemyAgent), nameof(Enemies.EnemyAgent.Setup))]
    internal class HuntingEnemiesPatches
    {
#pragma warning disable
        public static System.Action<Enemies.EnemyAgent> OnEnemySetup;
        public static void Postfix(Enemies.EnemyAgent __instance) => OnEnemySetup?.Invoke(__instance);
    #pragma warning restore
    }

    /// <summary>
    /// Runs after ES_Dead.CommonEnter and passes the state instance to OnCommonEnter.
    /// </summary>
    [HarmonyPatch(typeof(ES_Dead), nameof(ES_Dead.CommonEnter))]
    internal class ES_Dead_CommonEnter
    {
    #pragma warning disable
        public static System.Action<ES_Dead> OnCommonEnter;
        public static void Postfix(ES_Dead __instance) => OnCommonEnter?.Invoke(__instance);
    #pragma warning restore
    }

    /// <summary>
    /// Prefix on the expedition success page. When the fake win screen is off it returns true and
    /// the game's OnEnable runs unchanged. When it is on, it builds the page itself and returns
    /// false, so the game's OnEnable is skipped.
    /// </summary>
    [HarmonyPatch(typeof(CellMenu.CM_PageExpeditionSuccess), nameof(CellMenu.CM_PageExpeditionSuccess.OnEnable))]
    public static class PageExpeditionSuccess_OnEnable
    {
        public static bool Prefix(CellMenu.CM_PageExpeditionSuccess __instance) 
        {
            if (!PluginInfo.Handlers.ToggleFakeEndScreen.FakeWinScreenActive) return true;
            
            // Hides every player report first, so only the reports for occupied slots are shown
            // again later, through BlinkIn.
            for (int index = 0; index < __instance.m_playerReports.Length; index++)
                __instance.m_playerReports[index].SetVisible(false);

            CellMenu.CM_PageBase.PostSound(
                AK.EVENTS.MUSIC_EXPEDITION_SUCCESSFUL, string.Empty);
            __instance.m_btnLeaveExpedition.gameObject.SetActive(false);
            __instance.m_lobbyButtonVisible = false;
            // The lobby button timer is an absolute time: the current clock plus the page's
            // configured delay.
            __instance.m_showLobbybuttonTimer = Clock.Time + __instance.m_time_btnGotoLobby;

            if (__instance.m_expeditionName != null 
                && RundownManager.ActiveExpedition != null 
                && RundownManager.ActiveExpedition.Descriptive != null)
            {
                // "???" stands where the expedition title shows its bonus, giving text of the form
                // short name:"public name" - ??? in small grey type.
                string bonus = "???"; 

                string mainExpeditionText = RundownManager.ActiveExpedition.GetShortName(
                        RundownManager.GetActiveExpeditionData().expeditionIndex)
                    + ":\"" 
                    + RundownManager.ActiveExpedition.Descriptive
                        .PublicName + "\"<color=#ccc><size=70%> - " 
                    + bonus 
                    + "</size></color>";
                    __instance.m_expeditionName.text = mainExpeditionText;
            }

            // Read here and used at the end, where the all-sectors icon only appears if this value
            // is zero.
            var checkpointUsage = CheckpointManager.CheckpointUsage;
            __instance.m_checkpointUsage.gameObject.SetActive(false);

            // m_playerReports is indexed with the slot index, so the page must have a report for
            // each player slot.
            if (SNetwork.SNet.Slots.PlayerSlots != null)
                for (int index = 0; index < SNetwork.SNet.Slots.PlayerSlots.Length; index++)
                {
                    SNetwork.SNet_Slot playerSlot = SNetwork.SNet.Slots.PlayerSlots[index];
                    PluginInfo.PluginSetup.LogSource.LogDebug($"Slot {index} {playerSlot} player: {playerSlot.player}");
                    if (playerSlot != null 
                        && playerSlot.player != null 
                        && playerSlot.player.IsInSlot)
                    {
                        // dimmedColor is for a player whose health is at zero or below.
                        Color dimmedColor = new Color(0.3f, 0.3f, 0.3f, 0.4f);
                        // Each shown report starts in the normal colour and is only dimmed below
                        // when the player's health is zero or less.
                        Color normalColor = new Color(1f, 1f, 1f, 0.65f);
                        __instance.m_playerReports[index].SetColor(normalColor);
                        __instance.m_playerReports[index].m_name.text = "<color=red>" 
                            + playerSlot.player.NickName + "</color>";

                        var backpack = 
                            Player.PlayerBackpackManager.GetBackpack(playerSlot.player);
                        // Gear block header. Each archetype found below is appended as its own
                        // line.
                        string gear = 
                            "<size=150%><nobr>" 
                            + Localization.Text.Get(10027)
                            + "</nobr></size>\n<color=white>";

                        if (backpack != null)
                        {
                            string archetypeName = string.Empty;

                            // archetypeName is reused for each slot. Only slots where
                            // TryGetArchetypeName succeeds add a line, so missing gear simply
                            // leaves no line.
                            if (__instance.TryGetArchetypeName(backpack, Player.InventorySlot.GearStandard, ref archetypeName))
                                gear = gear + archetypeName + "\n";
                            if (__instance.TryGetArchetypeName(backpack, Player.InventorySlot.GearSpecial, ref archetypeName))
                                gear = gear + archetypeName + "\n";
                            if (__instance.TryGetArchetypeName(backpack, Player.InventorySlot.GearClass, ref archetypeName))
                                gear = gear + archetypeName + "\n";
                            if (__instance.TryGetArchetypeName(backpack, Player.InventorySlot.GearMelee, ref archetypeName))
                                gear = gear + archetypeName + "\n";
                        }

                        string gearText = gear + "</color></size>";
                        // When the cast fails, the random medical and infection texts chosen just
                        // below stay in place.
                        Player.PlayerAgent playerAgent = playerSlot
                            .player.PlayerAgent.TryCast<Player.PlayerAgent>();
                        string medicalStatus = __instance.RandMedicalStatus();

                        if (playerAgent != null)
                        {
                            // Picks the health text from the relative health. For example, 0.6 is
                            // not above 0.7 but is above 0.5, so it gives text 10032. Zero or less
                            // gives red text 10035 and also dims the report.
                            float healthRel = playerAgent.Damage.GetHealthRel();
                            
                            // A health of exactly 0.7 does not count as above 0.7.
                            if (healthRel > 0.7f)
                                medicalStatus = Localization.Text.Get(10031);
                            else if (healthRel > 0.5f)
                                medicalStatus = Localization.Text.Get(10032);
                            else if (healthRel > 0.3f)
                                medicalStatus = Localization.Text.Get(10033);
                            else if (healthRel > 0f)
                            {
                                medicalStatus = "<color=red>" + Localization.Text.Get(10034) + "</color>";
                            }
                            else
                            {
                                medicalStatus = "<color=red>" + Localization.Text.Get(10035) + "</color>";
                                __instance.m_playerReports[index].SetColor(dimmedColor);
                            }
                        }

                        // Starts from a random amount and replaces it only when an agent exists.
                        string infectionStatus = __instance.RandAmount();

                        if (playerAgent != null)
                        {
                            float infection = playerAgent.Damage.Infection;
                            
                            // The infection bands are: above 0.85 gives 10036, above 0.5 up to
                            // 0.85 gives 10037, above 0 up to 0.5 gives 10038, and 0 or less gives
                            // 10039. For example, exactly 0.5 falls to 10038.
                            if (infection <= 0.85f)
                                infectionStatus = infection <= 0.5f ? 
                                    infection <= 0f ? 
                                        Localization.Text.Get(10039) 
                                        : Localization.Text.Get(10038) 
                                    : Localization.Text.Get(10037);
                            else
                                infectionStatus = Localization.Text.Get(10036);
                        }

                        // Four formatted lines: medical, infection, mental and one more amount.
                        // The last two always come from the page's random helpers, whatever the
                        // player's real state.
                        string evaluation = 
                            "<size=150%><nobr>" 
                            + Localization.Text.Get(10040) 
                            + "</nobr></size>\n" 
                            + Localization.Text.Format(10041U, 
                                new Il2CppSystem.Object[1]
                                {
                                    (Il2CppSystem.Object) ("<color=white>" 
                                    + medicalStatus + "</color>\n")
                                })
                            + Localization.Text.Format(10042U, 
                                new Il2CppSystem.Object[1]
                                {
                                    (Il2CppSystem.Object) ("<color=white>"
                                    + infectionStatus + "</color>\n")
                                })
                            + Localization.Text.Format(10043U, 
                                new Il2CppSystem.Object[1]
                                {
                                    (Il2CppSystem.Object) ("<color=white>" 
                                    + __instance.RandMentalStatus() + "</color>\n")
                                })
                            + Localization.Text.Format(10057U, 
                                new Il2CppSystem.Object[1]
                                {
                                    (Il2CppSystem.Object) ("<color=white>" 
                                    + __instance.RandAmount() + "</color>\n")
                                });
                            __instance.m_playerReports[index].m_gear.text = gearText;
                            __instance.m_playerReports[index].m_eval.text = evaluation;
                            // Reports appear one after another, each 0.2 seconds after the one
                            // before. For example, slot 2 appears at m_time_playerReports + 0.4.
                            CoroutineManager.BlinkIn(
                                __instance.m_playerReports[index].gameObject, 
                                __instance.m_time_playerReports 
                                + index * 0.2f);
                    }
                }

            CoroutineManager.BlinkIn(
                __instance.m_header, __instance.m_time_header, (Transform)null);
            
            if (__instance.m_expeditionName != null)
                CoroutineManager.BlinkIn(__instance.m_expeditionName, 
                    __instance.m_time_expeditionName, (Transform)null);

            // The main layer always counts as present. Only the secondary and third layers are
            // asked about.
            bool hasMain = true;
            bool hasSecond = RundownManager.HasSecondaryLayer(
                RundownManager.ActiveExpedition);
            bool hasThird = RundownManager.HasThirdLayer(
                RundownManager.ActiveExpedition);
            bool clearMain = WardenObjectiveManager.CurrentState.main_status 
                == eWardenObjectiveStatus.WardenObjectiveCompleted;
            bool clearSecond = false;
            bool clearThird = false;
            int iconsCounter = 0;
            // Horizontal spacing per sector icon. iconsCounter goes by ref through each
            // PlaceSectorIcon call and then places the all-completed icon at iconsCounter * width,
            // for example x = 1200 when the counter ends at 3.
            float width = 400f;

            CoroutineManager.BlinkOut(
                __instance.m_sectorsWhiteBox, __instance.m_time_sectorBox);
            CoroutineManager.BlinkIn(
                __instance.m_sectorHeader, __instance.m_time_sectorHeader);

            // A layer that does not exist keeps its clear flag false, so the all-completed icon
            // below needs all three layers present and cleared.
            if (hasSecond)
                clearSecond = WardenObjectiveManager.CurrentState.second_status 
                    == eWardenObjectiveStatus.WardenObjectiveCompleted;
            if (hasThird)
                clearThird = WardenObjectiveManager.CurrentState.third_status 
                    == eWardenObjectiveStatus.WardenObjectiveCompleted;

            PluginInfo.PluginSetup.LogSource
                .LogDebug("CM_PageExpeditionSuccess.OnEnable, hasMain: " 
                + hasMain + " hasSecond: " + hasSecond + " hasThird: " + hasThird 
                + " clearMain: " + clearMain + " clearSecond: " + clearSecond 
                + " clearThird: " + clearThird);

            __instance.PlaceSectorIcon(__instance.m_sectorIconMain, 
                LG_LayerType.MainLayer, hasMain, clearMain, width, ref iconsCounter);
            __instance.PlaceSectorIcon(__instance.m_sectorIconSecond, 
                LG_LayerType.SecondaryLayer, hasSecond, clearSecond, width, ref iconsCounter);
            __instance.PlaceSectorIcon(__instance.m_sectorIconThird, 
                LG_LayerType.ThirdLayer, hasThird, clearThird, width, ref iconsCounter);

            __instance.m_sectorIconAllCompleted.SetupAsFinishedAll(
                __instance.transform, 0.5f, true);
            __instance.m_sectorIconAllCompleted.SetPosition(
                new Vector2(iconsCounter * width, 0.0f));
                // Shown only for a full clear of all three layers with no checkpoint used.
                // Otherwise the icon is hidden.
                if (clearMain && clearSecond && clearThird && checkpointUsage == 0)
                    __instance.m_sectorIconAllCompleted
                        .BlinkIn(__instance.m_time_allSectorsCleared);
                else
                    __instance.m_sectorIconAllCompleted.SetVisible(false);

            // Returning false skips the game's own OnEnable, since the page is fully built above.
            return false;
        }
    }

    /// <summary>
    /// Runs after every PlayerAgent.Update but acts only for the locally owned agent.
    /// </summary>
    [HarmonyPatch(typeof(Player.PlayerAgent), nameof(Player.PlayerAgent.Update))]
    internal class PlayerAgent_Update
    {
        /// <summary>
        /// Static, so one cooldown is shared by every agent. It only counts down for the local one.
        /// </summary>
        private static float _cooldown = 2.5f;
        public static void Postfix(Player.PlayerAgent __instance)
        {
            if (!__instance.IsLocallyOwned) return;
            
            // Counts down by frame time until it goes below zero, so after a reset it takes about
            // 2.5 seconds before the key works again.
            if (_cooldown >= 0) _cooldown -= 1 * Time.deltaTime;
            // When the 9 key check succeeds and the cooldown has run out, this logs the local
            // player's position, rotation, Euler angles and look direction, then restarts the
            // cooldown.
            if (Input.GetKeyInt(KeyCode.Alpha9) && _cooldown <= 0)
            {
                PluginInfo.PluginSetup.LogSource
                    .LogDebug($"\nCURRENT PLAYER POSITION: \nPOSITION: {__instance.transform.position}\nROTATION: {__instance.transform.rotation}\nEULER ANGLES: {__instance.transform.eulerAngles}\nLOOK DIRECTION: {__instance.TargetLookDir}");
                _cooldown = 2.5f;
            }
            
            // The objective text is only refreshed while a power-zone config is loaded and the
            // game is in the InLevel state.
            if (UpdatedExtraSettings.Managers.PowerOnZones
                    .PowerZoneObjectiveManager.Current.configData == null 
                || GameStateManager.CurrentStateName 
                    != eGameStateName.InLevel) return;

            // Updates only for a player whose course node is on the configured layer, and only
            // while the manager reports it is ready.
            if (UpdatedExtraSettings.Managers.PowerOnZones
                    .PowerZoneObjectiveManager.Current.configData
                        .LayerToComplete == __instance.CourseNode.LayerType 
                && UpdatedExtraSettings.Managers.PowerOnZones
                    .PowerZoneObjectiveManager.Current.isReadyToUpdate)
            {
                // The header is the upper-cased config text, with {0} filled by the completed
                // count and {1} by the needed count. A header of "{0}/{1}" with 2 of 5 done
                // becomes "2/5".
                var header = 
                    string.Format(UpdatedExtraSettings
                    .Managers.PowerOnZones.PowerZoneObjectiveManager
                        .Current.configData.ObjectiveHeader.ToUpper(), 
                            UpdatedExtraSettings.Managers.PowerOnZones
                            .PowerZoneObjectiveManager.Current.AmountCompleted, 
                                UpdatedExtraSettings.Managers.PowerOnZones
                                .PowerZoneObjectiveManager.Current
                                    .configData.AmountNeeded);
                // Same placeholders as the header, but each number is wrapped in orange colour
                // tags.
                var subObjective = 
                    string.Format(
                        UpdatedExtraSettings.Managers.PowerOnZones
                        .PowerZoneObjectiveManager.Current.configData
                            .SubObjectiveText.ToUpper(), 
                                $"<color=orange>{UpdatedExtraSettings.Managers.PowerOnZones.PowerZoneObjectiveManager.Current.AmountCompleted}</color>", 
                                    $"<color=orange>{UpdatedExtraSettings.Managers.PowerOnZones.PowerZoneObjectiveManager.Current.configData.AmountNeeded}</color>");
                // Styles the sub-objective with the Red5 style before handing both texts to the
                // manager for the configured layer.
                Managers.ExtraManager.SetSubAndMainObjective(header, 
                    GuiManager.PlayerLayer.m_wardenObjective.StyleSubObjText(
                        subObjective,
                        PUI_GameObjectives.SubObjectiveStyleType.Red5, 5),
                    UpdatedExtraSettings.Managers.PowerOnZones
                        .PowerZoneObjectiveManager.Current.configData
                            .LayerToComplete);
            }
        }
    }

    /// <summary>
    /// Runs after LG_DimensionPortal.Setup. It registers the portal and then passes it to
    /// OnPortalSetup.
    /// </summary>
    [HarmonyPatch(typeof(LG_DimensionPortal), nameof(LG_DimensionPortal.Setup))]
    internal class PortalTerminalCommandPatches
    {
    #pragma warning disable
        public static System.Action<LG_DimensionPortal> OnPortalSetup;
        public static void Postfix(LG_DimensionPortal __instance)
        {
            // Registers the portal under a GlobalZoneIndex built from its spawn zone's dimension,
            // the spawn node's layer type and the zone's local index. This happens before
            // subscribers run, so they can already look it up.
            PluginInfo.Handlers.PortalActivatorEventHandler.Portals.Add(new GlobalZoneIndex(__instance.SpawnNode.m_zone.DimensionIndex, __instance.SpawnNode.LayerType, __instance.SpawnNode.m_zone.LocalIndex), __instance);
            OnPortalSetup?.Invoke(__instance);
        }

        /// <summary>
        /// Handler with the signature of OnPortalSetup. It compares the portal's dimension, origin
        /// layer and zone with each terminal-portal config for the current layout and applies every
        /// entry that matches.
        /// </summary>
        public static void PortalSetup(LG_DimensionPortal portal)
        {
            eLocalZoneIndex localZone = portal.SpawnNode.m_zone.LocalIndex;
            LG_LayerType layer = portal.OriginLayer;
            eDimensionIndex dimension = portal.SpawnNode.m_dimension.DimensionIndex;
            
            if (!PluginInfo.TerminalPortalConfigSetup.EnabledConfigs.ContainsKey(Managers.ExtraManager.MainLevelLayout))
                return;

            var terminalPortalConfigSetup = PluginInfo.TerminalPortalConfigSetup.EnabledConfigs[Managers.ExtraManager.MainLevelLayout];
            int count = terminalPortalConfigSetup.Count;

            for (int i = 0; i < count; i++)
            {
                if (Managers.ExtraManager.DoesObjectiveMatch((dimension, layer, localZone), (terminalPortalConfigSetup[i].PortalPlacement.DimensionIndex, terminalPortalConfigSetup[i].PortalPlacement.Layer, terminalPortalConfigSetup[i].PortalPlacement.ZoneIndex)))
                {
                    if (terminalPortalConfigSetup[i].AddCommandToTerminal)
                    {
                        // The synced random number must be generated before SyncedNumber is read
                        // on the next line. Its range runs from 0 to the terminal count of the
                        // configured zone.
                        Managers.ExtraManager.SyncGenerateRandomNumber(0, Managers.ExtraManager.GetMaxTerminalsInZone(terminalPortalConfigSetup[i].TerminalPlacement));

                        // A random placement uses the synced number. Otherwise the config's fixed
                        // GenTermIndex picks the terminal.
                        int num = terminalPortalConfigSetup[i].TerminalPlacement.Random ? Managers.ExtraManager.SyncedNumber : terminalPortalConfigSetup[i].TerminalPlacement.GenTermIndex;
                        LG_ComputerTerminal terminal = Managers.ExtraManager.GetTerminalFromIndex(terminalPortalConfigSetup[i].TerminalPlacement, num);

                        // Attaches TerminalPortalScript to the chosen terminal and gives it the
                        // portal and this config entry.
                        terminal.gameObject.AddComponent<GameScripts.TerminalPortal.TerminalPortalScript>().Setup(terminal, portal, terminalPortalConfigSetup[i]);
                    }

                    // Retargets the portal whether or not a terminal command was added. With
                    // several matching entries, the last one's target wins.
                    portal.m_targetDimension = terminalPortalConfigSetup[i].TargetedDimension;
                    portal.m_targetZone = terminalPortalConfigSetup[i].TargetedLocalZone;
                    // Rebuilds the portal's event so that activating it uses the new target
                    // dimension and zone, the portal's own chained puzzle and its teleport delay.
                    portal.m_portalEventData = new WardenObjectiveEventData()
                    { 
                        ChainPuzzle = portal.PortalChainPuzzle, 
                        UseStaticBioscanPoints = false, 
                        Type = eWardenObjectiveEventType.ActivatePortal, 
                        DimensionIndex = portal.m_targetDimension, 
                        LocalIndex = portal.m_targetZone, 
                        Delay = portal.m_teleportDelay 
                    };
                }
            }
        }
    #pragma warning restore
    }

    /// <summary>
    /// Runs after LG_WardenObjective_Reactor.OnBuildDone. It registers the reactor by dimension,
    /// origin layer and zone, then passes it to OnReactorBuildDone.
    /// </summary>
    [HarmonyPatch(typeof(LG_WardenObjective_Reactor), nameof(LG_WardenObjective_Reactor.OnBuildDone))]
    internal class ReactorEventsPatches
    {
    #pragma warning disable
        public static System.Action<LG_WardenObjective_Reactor> OnReactorBuildDone;
        public static void Postfix(LG_WardenObjective_Reactor __instance)
        {
            GlobalZoneIndex index = new GlobalZoneIndex(__instance.SpawnNode.m_dimension.DimensionIndex, __instance.OriginLayer, __instance.SpawnNode.m_zone.LocalIndex);
            PluginInfo.ToggleTerminalCommandEventHandler.Reactors.Add(index, __instance);
            OnReactorBuildDone?.Invoke(__instance);
        }

        /// <summary>
        /// Handler with the signature of OnReactorBuildDone. Every reactor-wave config for the
        /// current layout whose placement matches this reactor's dimension, origin layer and zone
        /// adds its own ReactorEventScript.
        /// </summary>
        public static void ReactorEventSetup(LG_WardenObjective_Reactor reactor)
        {
            if (!PluginInfo.ReactorWaveEventsConfigSetup.EnabledConfigs.ContainsKey(Managers.ExtraManager.MainLevelLayout))
                return;

            var reactorEventConfigSetup = PluginInfo.ReactorWaveEventsConfigSetup.EnabledConfigs[Managers.ExtraManager.MainLevelLayout];
            int count = reactorEventConfigSetup.Count;
            
            for(int i = 0; i < count; i++)
                if(Managers.ExtraManager.DoesObjectiveMatch((reactor.SpawnNode.m_dimension.DimensionIndex, reactor.OriginLayer, reactor.SpawnNode.m_zone.LocalIndex), (reactorEventConfigSetup[i].ReactorPlacement.DimensionIndex, reactorEventConfigSetup[i].ReactorPlacement.Layer, reactorEventConfigSetup[i].ReactorPlacement.ZoneIndex)))
                    reactor.gameObject.AddComponent<GameScripts.ReactorEventScript>().Setup(reactor, reactorEventConfigSetup[i]);
        }
    #pragma warning restore
    }

    /// <summary>
    /// Prefix on the same OnBuildDone, so by Harmony's order it runs before the game's method and
    /// before the ReactorEventsPatches Postfix. When the mid-objective align is unset (a Unity
    /// object is false when null or destroyed), it falls back to m_chainedPuzzleAlign.
    /// </summary>
    [HarmonyPatch(typeof(LG_WardenObjective_Reactor), nameof(LG_WardenObjective_Reactor.OnBuildDone))]
    internal class ReactorShutdownFix
    {
        public static void Prefix(LG_WardenObjective_Reactor __instance)
        {
            if(!__instance.m_chainedPuzzleAlignMidObjective)
                __instance.m_chainedPuzzleAlignMidObjective = __instance.m_chainedPuzzleAlign;
        }
    }
}
