/*
 * Wires this plugin's level-build work into game and build events and carries out the per-layout
 * setups they trigger, using the configs for ExtraManager.MainLevelLayout. On each build the
 * shared counters are cleared. When the build is done, timed doors, power-all-zones managers and
 * world interaction checkers are attached. Custom enemy groups and wave spawn points are created
 * on entering the level, and generator status changes are passed to GeneratorActions. The uplink
 * builders give a terminal a fresh uplink puzzle with its commands, optionally paired with a
 * corrupted receiver and a chained puzzle.
 */
using UpdatedExtraSettings.ConfigFiles;
using static UpdatedExtraSettings.ConfigFiles.Extras;
using AIGraph;
using ChainedPuzzles;
using GameData;
using GTFO.API;
using UnityEngine;
using Random = UnityEngine.Random;
using Enemies;
using UpdatedExtraSettings.GameScripts.TimedDoors;
using static LevelGeneration.LG_ComputerTerminalCommandInterpreter;
using LevelGeneration;
using UpdatedExtraSettings.Managers;
using UpdatedExtraSettings.PluginInfo;
using Localization;
using ES;
using UpdatedExtraSettings.GameScripts.Misc;
using ES.ESCustomBuilder;
using UpdatedExtraSettings.Managers.PowerOnZones;
using UpdatedExtraSettings.Patches.HSUActivatorPatches;
using UpdatedExtraSettings.GameScripts.WardenObjectives;

namespace UpdatedExtraSettings.Patches.ActionClasses
{
    internal partial class LevelGenActions
    {
        /// <summary>
        /// Each call adds the handlers again, so calling this twice would run every handler twice
        /// per event.
        /// </summary>
        public static void SetupActions()
        {
            ReactorEventsPatches.OnReactorBuildDone += ReactorEventsPatches.ReactorEventSetup;
            HackSecurityDoorPatches.OnChainedPuzzleSetup += HackSecurityDoorPatches.SetupHackLocks;
            PortalTerminalCommandPatches.OnPortalSetup += PortalTerminalCommandPatches.PortalSetup;
            GeneratorCore_SyncStatus_PF.OnSyncStatusChanged += OnGenStatusChange;
            ActivatorCore_SetupFromCustomGeomorph_PF.OnSetupFromCustomGeomorph += OnActivatorSetupFromGeomorph;
            BuilderActions.OnBuildDone += SetupTimedDoors;
            BuilderActions.OnBuildDone += PowerAllZonesSetup;
            BuilderActions.OnBuildDone += SetupWorldInteractions;
            // Resets run on OnBuild, while the setups above run on OnBuildDone.
            BuilderActions.OnBuild += ResetValues;
            LevelAPI.OnEnterLevel += SpawnCustomEnemyGroups;
        }

        /// <summary>
        /// Every activator set up from a custom geomorph gets an HSUActivatorScript, which reactor
        /// wave events then find by zone.
        /// </summary>
        private static void OnActivatorSetupFromGeomorph(LG_HSUActivator_Core core) => core.gameObject.AddComponent<HSUActivatorScript>().Setup(core);

        /// <summary>
        /// Clears state left from the previous level: both kill counts and the two scan creation
        /// indexes.
        /// </summary>
        private static void ResetValues()
        {
            EnemyActions.EnemyDeathCount = 0;
            EnemyActions.EnemyDeathCountOnCheckpoint = 0;
            ChainedPuzzleActions.ScanCreationIndex = 0;
            CustomTScansPatches.ScanCreationIndex = 0;
        }

        private static void SetupWorldInteractions()
        {
            if (!PluginInfo.MiscConfigSetup.EnabledConfigs.ContainsKey(ExtraManager.MainLevelLayout)) return;

            var TriggerConfigs = PluginInfo.MiscConfigSetup.EnabledConfigs[ExtraManager.MainLevelLayout].WorldObjectInteractions;

            for (var i = 0; i < TriggerConfigs.Count; i++)
            {
                // Each configured WorldObjectName must be a key of the unique world event object
                // map. The object found gets a checker configured with its entry.
                LG_WorldEventObject worldObject = WorldEventManager.Current.m_uniqueWorldEventObjectMap[TriggerConfigs[i].WorldObjectName];

                worldObject.gameObject.AddComponent<WorldInteractionCheckerScript>().Setup(TriggerConfigs[i]);
            }
        }

        private static void PowerAllZonesSetup()
        {
            if (!PluginInfo.PowerAllZonesConfigSetup.EnabledConfigs.ContainsKey(ExtraManager.MainLevelLayout)) return;

            // The cleanup handler is added on every build whose layout has this config.
            BuilderActions.OnLevelCleanup += PowerZoneObjectiveManager.Current.OnLevelCleanup;
            PowerZoneObjectiveManager.Current.SetData(PluginInfo.PowerAllZonesConfigSetup.EnabledConfigs[ExtraManager.MainLevelLayout]);
            var PowerZoneConfigs = PluginInfo.PowerAllZonesConfigSetup.EnabledConfigs[ExtraManager.MainLevelLayout].ZoneInfo;

            for (var i = 0; i < PowerZoneConfigs.Count; i++)
            {
                LG_Zone TargetZone;
                Builder.CurrentFloor.TryGetZoneByLocalIndex(PowerZoneConfigs[i].TargetZone.DimensionIndex, PowerZoneConfigs[i].TargetZone.Layer, PowerZoneConfigs[i].TargetZone.ZoneIndex, out TargetZone);
                // One new PowerZoneManager is made for each configured zone, set up with the zone
                // found by dimension, layer and local index.
                PowerZoneManager manager = new PowerZoneManager();
                manager.Setup(TargetZone, PowerZoneConfigs[i]);
            }
        }

        private static void SpawnCustomEnemyGroups()
        {
            if (!PluginInfo.CustomEnemySpawnsConfigSetup.EnabledConfigs.ContainsKey(ExtraManager.MainLevelLayout)) return;

            var SpawnConfigs = PluginInfo.CustomEnemySpawnsConfigSetup.EnabledConfigs[ExtraManager.MainLevelLayout];
            for (var i = 0; i < SpawnConfigs.GroupSpawns.Count; i++)
            {
                GroupSpawnInfo info = SpawnConfigs.GroupSpawns[i];
                LG_Zone TargetZone = ExtraManager.GetZone(info.TargetZone);
                // Without RandomSpawn, the area comes from TargetZone.AreaIndex and the spawn
                // point is the configured spawnPosition.
                int AreaIndex = info.TargetZone.AreaIndex;
                LG_Area TargetArea = TargetZone.m_areas[AreaIndex];
                UnityEngine.Vector3 SpawnPos = info.spawnPosition;

                if (info.RandomSpawn)
                {
                    // Uses the synced random number so that every player picks the same area of
                    // PossibleAreas.
                    ExtraManager.SyncGenerateRandomNumber(0, info.PossibleAreas.Length);
                    // Example: PossibleAreas [1, 3, 4] with a synced number of 2 picks area 4, and
                    // the spawn point becomes a random position inside that area's course node
                    // instead of spawnPosition.
                    AreaIndex = info.PossibleAreas[ExtraManager.SyncedNumber];
                    TargetArea = TargetZone.m_areas[AreaIndex];
                    SpawnPos = TargetArea.m_courseNode.GetRandomPositionInside();
                }

                // With SingleEnemy, EnemyGroupDataBlockID is passed straight to SpawnEnemy.
                // Otherwise it is looked up as a group block and spawned through Mastermind with
                // the configured group type, spawn type and population score.
                if (info.SingleEnemy) EnemyAgent.SpawnEnemy(info.EnemyGroupDataBlockID, SpawnPos, TargetArea.m_courseNode, info.EnemyMode);
                else
                {
                    EnemyGroupDataBlock block = GameDataBlockBase<EnemyGroupDataBlock>.GetBlock(info.EnemyGroupDataBlockID);
                    Mastermind.Current.SpawnGroup(SpawnPos, TargetArea.m_courseNode, info.EnemyGroupType, info.EnemyGroupSpawnType,
                        block, info.PopulationScore, info.SpawnOnLineVec, null);
                }
                PluginSetup.LogSource.LogDebug($"Spawning an enemy group with groupID: {info.EnemyGroupDataBlockID}");
            }

            for (var i = 0; i < SpawnConfigs.EnemyWaveSpawnPoints.Count; i++)
            {
                LG_Zone TargetZone = ExtraManager.GetZone(SpawnConfigs.EnemyWaveSpawnPoints[i].TargetZone);
                LG_Area TargetArea = TargetZone.m_areas[SpawnConfigs.EnemyWaveSpawnPoints[i].TargetZone.AreaIndex];
                // The name joins zone alias, list index and dimension number. For example, index 2
                // in dimension 0 gives SpawnPoint_<alias>_2_0.
                GameObject SpawnPointObject = new GameObject($"SpawnPoint_{TargetZone.AliasName}_{i}_{(int)TargetZone.DimensionIndex}");
                SpawnPointObject.transform.parent = TargetArea.transform;
                SpawnPointObject.transform.position = new UnityEngine.Vector3(SpawnConfigs.EnemyWaveSpawnPoints[i].spawnPosition.x, SpawnConfigs.EnemyWaveSpawnPoints[i].spawnPosition.y, SpawnConfigs.EnemyWaveSpawnPoints[i].spawnPosition.z);

                // The object is set up in its area, then registered both as a world event object
                // and as an enemy spawn point of that area.
                LG_WorldEventObject worldEventObject = SpawnPointObject.AddComponent<LG_WorldEventObject>();
                
                worldEventObject.Setup(TargetArea);
                WorldEventManager.RegisterWorldEventObject(worldEventObject);

                TargetArea.RegisterEnemySpawnPoint(SpawnPointObject.transform);

                PluginSetup.LogSource.LogDebug($"Created a spawnpoint for {TargetArea.name}");
            }
        }

        private static void SetupTimedDoors()
        {
            if (!PluginInfo.TimedDoorsConfigSetup.EnabledConfigs.ContainsKey(ExtraManager.MainLevelLayout)) return;

            for (int i = 0; i < PluginInfo.TimedDoorsConfigSetup.EnabledConfigs[ExtraManager.MainLevelLayout].Count; i++)
            {
                TimedDoorsSecondConfig TimedDoorConfig = PluginInfo.TimedDoorsConfigSetup.EnabledConfigs[ExtraManager.MainLevelLayout][i];
                LG_SecurityDoor Door = ExtraManager.GetDoorByPlacement(TimedDoorConfig.DoorLocation);
                // A synced number is drawn for every door, even when TerminalPlacement.Random is
                // false. In that case GenTermIndex is used and the number is ignored.
                ExtraManager.SyncGenerateRandomNumber(0, ExtraManager.GetMaxTerminalsInZone(TimedDoorConfig.TerminalPlacement));
                int Index = (TimedDoorConfig.TerminalPlacement.Random) ? ExtraManager.SyncedNumber : TimedDoorConfig.TerminalPlacement.GenTermIndex;
                LG_ComputerTerminal Terminal = ExtraManager.GetTerminalFromIndex(TimedDoorConfig.TerminalPlacement, Index);

                // The TimedDoorScript sits on the chosen terminal and is given both that terminal
                // and the door it controls.
                Terminal.gameObject.AddComponent<TimedDoorScript>().Setup(Terminal, Door, TimedDoorConfig);
            }
        }

        public static void OnGenStatusChange(LG_PowerGenerator_Core core, pPowerGeneratorState state)
        {
            // Both checks run for each change, and each returns unless the generator carries its
            // own script.
            GeneratorActions.ReactorGenCheck(core, state);
            GeneratorActions.PowerZoneGenCheck(core, state);
        }

        public static void BuildUplinkTerminals(Placements terminalPlacement, UplinkInfo uplinkInfo, Placements receiverPlacement = null)
        {
            LG_Zone targetZone;
            Builder.CurrentFloor.TryGetZoneByLocalIndex(terminalPlacement.DimensionIndex, terminalPlacement.Layer, terminalPlacement.ZoneIndex, out targetZone);

            // The placement's zone must be found, and GenTermIndex indexes that zone's spawned
            // terminals.
            LG_ComputerTerminal terminal = targetZone.TerminalsSpawnedInZone[terminalPlacement.GenTermIndex];

            if (!terminal) return;

            // A warden objective terminal that already has an uplink puzzle is left as it is.
            if (terminal.m_isWardenObjective && terminal.UplinkPuzzle != null) return;

            if (uplinkInfo.IsCorrupted)
            {
                // receiverPlacement is needed here whenever IsCorrupted is set. The synced number
                // picks the receiver only when RandomReceiver is true.
                ExtraManager.SyncGenerateRandomNumber(0, ExtraManager.GetMaxTerminalsInZone(receiverPlacement));
                int Index = (uplinkInfo.RandomReceiver) ? ExtraManager.SyncedNumber : receiverPlacement.GenTermIndex;
                LG_ComputerTerminal termReceiver = ExtraManager.GetTerminalFromIndex(receiverPlacement, Index);

                if (!termReceiver) return;
                // A terminal cannot be its own receiver; comparing Pointer compares the underlying
                // game objects. Either early return leaves the terminal without an uplink.
                if (termReceiver.Pointer == terminal.Pointer) return;

                terminal.CorruptedUplinkReceiver = termReceiver;
                // The pairing is mutual: each terminal records the other as its corrupted uplink
                // receiver.
                termReceiver.CorruptedUplinkReceiver = terminal;
            }

            terminal.UplinkPuzzle = new();
            SetupUplinkPuzzle(terminal.UplinkPuzzle, terminal, uplinkInfo);

            // The connect command uses the corrupted variant when a receiver was paired.
            terminal.m_command.AddCommand(!terminal.CorruptedUplinkReceiver ? TERM_Command.UplinkConnect : TERM_Command.UplinkConnectCORRUPTED, "UPLINK_CONNECT", new LocalizedText() { UntranslatedText = Text.Get(3914968919), Id = 3914968919 }, TERM_CommandRule.NoCommand);
            terminal.m_command.AddCommand(TERM_Command.UplinkVerify, "UPLINK_VERIFY", new LocalizedText() { UntranslatedText = Text.Get(1728022075), Id = 1728022075 }, TERM_CommandRule.NoCommand);

            // A value of 0 means no chained puzzle. Otherwise the block is instantiated at the
            // terminal's warden objective scan anchor and parented to the terminal.
            if (uplinkInfo.ChainedPuzzleToStart != 0)
            {
                var chainedPuzzleToStart = GameDataBlockBase<ChainedPuzzleDataBlock>.GetBlock(uplinkInfo.ChainedPuzzleToStart);
                terminal.m_chainPuzzleForWardenObjective = ChainedPuzzleManager.CreatePuzzleInstance(chainedPuzzleToStart, terminal.SpawnNode.m_area, terminal.m_wardenObjectiveSecurityScanAlign.position, terminal.transform);
            }
        }

        /// <summary>
        /// Same steps as the placement overload, for a terminal already in hand; a null terminal is
        /// rejected first.
        /// </summary>
        public static void BuildUplinkTerminals(LG_ComputerTerminal terminal, UplinkInfo uplinkInfo, Placements receiverPlacement = null)
        {
            if (!terminal) return;

            if (terminal.m_isWardenObjective && terminal.UplinkPuzzle != null) return;

            if (uplinkInfo.IsCorrupted)
            {
                ExtraManager.SyncGenerateRandomNumber(0, ExtraManager.GetMaxTerminalsInZone(receiverPlacement));
                int Index = (uplinkInfo.RandomReceiver) ? ExtraManager.SyncedNumber : receiverPlacement.GenTermIndex;
                LG_ComputerTerminal termReceiver = ExtraManager.GetTerminalFromIndex(receiverPlacement, Index);

                if (!termReceiver) return;
                if (termReceiver.Pointer == terminal.Pointer) return;

                terminal.CorruptedUplinkReceiver = termReceiver;
                termReceiver.CorruptedUplinkReceiver = terminal;
            }

            terminal.UplinkPuzzle = new();
            SetupUplinkPuzzle(terminal.UplinkPuzzle, terminal, uplinkInfo);

            terminal.m_command.AddCommand(!terminal.CorruptedUplinkReceiver ? TERM_Command.UplinkConnect : TERM_Command.UplinkConnectCORRUPTED, "UPLINK_CONNECT", new LocalizedText() { UntranslatedText = Text.Get(3914968919), Id = 3914968919 }, TERM_CommandRule.NoCommand);
            terminal.m_command.AddCommand(TERM_Command.UplinkVerify, "UPLINK_VERIFY", new LocalizedText() { UntranslatedText = Text.Get(1728022075), Id = 1728022075 }, TERM_CommandRule.NoCommand);

            if (uplinkInfo.ChainedPuzzleToStart != 0)
            {
                var chainedPuzzleToStart = GameDataBlockBase<ChainedPuzzleDataBlock>.GetBlock(uplinkInfo.ChainedPuzzleToStart);
                terminal.m_chainPuzzleForWardenObjective = ChainedPuzzleManager.CreatePuzzleInstance(chainedPuzzleToStart, terminal.SpawnNode.m_area, terminal.m_wardenObjectiveSecurityScanAlign.position, terminal.transform);
            }
        }

        /// <summary>
        /// Rebuilds the puzzle's state from scratch: an empty round list, a new IP, round index 0
        /// and a GUI index of -1, then fills the rounds.
        /// </summary>
        private static void SetupUplinkPuzzle(TerminalUplinkPuzzle puzzle, LG_ComputerTerminal terminal, UplinkInfo uplinkInfo)
        {
            puzzle.m_rounds = new Il2CppSystem.Collections.Generic.List<TerminalUplinkPuzzleRound>();
            puzzle.TerminalUplinkIP = SerialGenerator.GetIpAddress();
            puzzle.m_roundIndex = 0;
            puzzle.m_lastRoundIndexToUpdateGui = -1;
            puzzle.m_position = terminal.transform.position;
            // The puzzle is corrupted only when the config asks for it and the terminal actually
            // has a receiver.
            puzzle.IsCorrupted = uplinkInfo.IsCorrupted && terminal.CorruptedUplinkReceiver;
            puzzle.m_terminal = terminal;

            // At least one round is built: NumberOfRounds 0 still builds 1, and 3 builds 3.
            uint RoundCount = Math.Max(uplinkInfo.NumberOfRounds, 1);

            for (var i = 0; i < RoundCount; i++)
            {
                // Each round offers six code words, each with its own prefix, and the correct one
                // is picked with the builder's session-seeded random.
                var numPasswords = 6;
                TerminalUplinkPuzzleRound TermUplinkRound = new TerminalUplinkPuzzleRound()
                {
                    CorrectIndex = LevelGeneration.Builder.SessionSeedRandom.Range(0, numPasswords, "NO_TAG"),
                    Prefixes = new string[numPasswords],
                    Codes = new string[numPasswords]
                };

                for (int j = 0; j < numPasswords; j++)
                {
                    TermUplinkRound.Codes[j] = SerialGenerator.GetCodeWord();
                    TermUplinkRound.Prefixes[j] = SerialGenerator.GetCodeWordPrefix();
                }

                puzzle.m_rounds.Add(TermUplinkRound);
            }
        }
    }
}
