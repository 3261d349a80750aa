/*
 * Tracks kills of one configured enemy type for each level layout and turns them into objective
 * progress. SetupActions hooks enemy setup and the dead-state entry. On the host, each matching
 * death becomes a new total, which SyncIncreaseObjective applies locally and NetworkAPI sends to
 * the other players. SyncIncreaseObjective updates the progression text, shows the kill message
 * and fires events whose requirement equals the count. Once enough kills are reached, it completes
 * the targeted layer's objective and resets the count. EnemyDeathCount is shared static state that
 * checkpoint store and reload copy to and from EnemyDeathCountOnCheckpoint.
 */
using GameData;
using SNetwork;
using Il2CppSystem;
using Il2CppSystem.Collections.Generic;
using UpdatedExtraSettings.ConfigFiles;
using UpdatedExtraSettings.Managers;
using UpdatedExtraSettings.PluginInfo;
using Enemies;
using GTFO.API;
using AIGraph;

namespace UpdatedExtraSettings.Patches.ActionClasses
{
    public class EnemyActions
    {
        /// <summary>
        /// Running kill total for the current level. LevelGenActions zeroes it on each build, and
        /// SyncIncreaseObjective zeroes it after completing the objective.
        /// </summary>
        public static int EnemyDeathCount;
        public static int EnemyDeathCountOnCheckpoint;

        public static void SetupActions()
        {
            HuntingEnemiesPatches.OnEnemySetup += OnEnemySetup;
            ES_Dead_CommonEnter.OnCommonEnter += OnCommonEnter;
        }

        private static void OnEnemySetup(EnemyAgent agent)
        {
            if (!HuntEnemiesConfigSetup.EnabledConfigs.ContainsKey(ExtraManager.MainLevelLayout)) return;

            var config = HuntEnemiesConfigSetup.EnabledConfigs[ExtraManager.MainLevelLayout];

            if (config.EnemyID != agent.EnemyData.persistentID) return;

            // The lambda calls GetCourseNode when the enemy dies, not at setup, so the boss-death
            // events come from the zone the enemy died in.
            if (config.UseOnBossDeathEvents) agent.OnDeadCallback += (Il2CppSystem.Action)(() => OnDeadCallEvents(agent, agent.GetCourseNode()));
        }

        private static void OnCommonEnter(ES_Dead dead)
        {
            if (!HuntEnemiesConfigSetup.EnabledConfigs.ContainsKey(ExtraManager.MainLevelLayout)) return;

            // Only the host counts deaths; the other players get the total from the network event
            // below.
            if (!SNet.IsMaster) return;

            var config = HuntEnemiesConfigSetup.EnabledConfigs[ExtraManager.MainLevelLayout];

            if (config.EnemyID != dead.m_enemyAgent.EnemyData.persistentID) return;

            // The total, not an increment, is passed on, so the receiver's count is set to the
            // host's value. Example: a host at 2 kills sends 3.
            int newObjectiveCount = EnemyDeathCount + 1;

            //Update the count on the host and than syncs it with all players
            SyncIncreaseObjective(newObjectiveCount);
            NetworkAPI.InvokeEvent("Sync_HunterCount", newObjectiveCount);
        }

        public static bool IsLayerCompleted(LevelGeneration.LG_LayerType layer)
        {
            var completed = false;

            // Any layer type other than the three listed leaves completed false.
            switch (layer)
            {
                case LevelGeneration.LG_LayerType.MainLayer:
                    completed = (WardenObjectiveManager.CurrentState.main_status == eWardenObjectiveStatus.WardenObjective_Solved) ? true : false;
                    break;
                case LevelGeneration.LG_LayerType.SecondaryLayer:
                    completed = (WardenObjectiveManager.CurrentState.second_status == eWardenObjectiveStatus.WardenObjective_Solved) ? true : false;
                    break;
                case LevelGeneration.LG_LayerType.ThirdLayer:
                    completed = (WardenObjectiveManager.CurrentState.third_status == eWardenObjectiveStatus.WardenObjective_Solved) ? true : false;
                    break;
            }

            return completed;
        }

        public static void SyncIncreaseObjective(int newObjectiveCount)
        {
            // The count is stored before the completed-layer check, so kills keep counting after
            // the layer is solved, but no more messages, events or completion follow.
            EnemyDeathCount = newObjectiveCount;

            var config = HuntEnemiesConfigSetup.EnabledConfigs[ExtraManager.MainLevelLayout];


            //Check if the objective on the targeted layer is complete then don't create anymore warden intels
            if (IsLayerCompleted(config.TargetedObjectiveLayer)) return;

            if (config.ShowCustomProgressionMessage)
                WardenObjectiveManager.UpdateSyncCustomSubObjective(config.ProgressionHeader, config.ProgressionBody);


            //Shows the player that a new enemy has died
            if (config.ShowWardenIntel) GuiManager.PlayerLayer.m_wardenIntel.ShowSubObjectiveMessage("", string.Format(config.MessageOnKill, EnemyDeathCount, config.NumberOfKillsNeeded), false, 200, 2.5f);

            // Requirements are matched by equality, so each entry fires once as the count reaches
            // its value, and again after a reset to 0. Example: requirements 2 and 4 fire on the
            // second and fourth kills.
            if (config.EventsOnKill.Count > 0)
            {
                for (int i = 0; i < config.EventsOnKill.Count; i++)
                    if (config.EventsOnKill[i].KillRequirement == EnemyDeathCount) ExtraManager.CallWardenEventsFromList(config.EventsOnKill[i].Events);
            }

            // Example: with NumberOfKillsNeeded 5, the fifth kill first shows the 5-of-5 message,
            // then completes the objective and returns the count to 0. With CompleteObjective off,
            // the count keeps rising past the target.
            if (EnemyDeathCount >= config.NumberOfKillsNeeded && config.CompleteObjective)
            {
                //Completes the objective, when the player kills the needed enemies
                pWardenObjectiveInteraction wardenObjectiveInteraction = default;
                wardenObjectiveInteraction.type = eWardenObjectiveInteractionType.CompleteWardenObjective;
                wardenObjectiveInteraction.inLayer = config.TargetedObjectiveLayer;

                WardenObjectiveManager.Current.AttemptInteract(wardenObjectiveInteraction);

                //Resets the progression text back to 0
                Localization.LocalizedText newLocalizedText = new() { Id = 0 };
                WardenObjectiveManager.UpdateSyncCustomSubObjective(newLocalizedText, newLocalizedText);

                //Reset the kill count
                EnemyDeathCount = 0;
            }

            PluginSetup.LogSource.LogDebug($"Hunting Enemy Objective: Number of kill: {EnemyDeathCount} | Kills needed: {config.NumberOfKillsNeeded}");
        }

        public static void OnCheckpointStored()
        {
            //Sets the amount of hunting enemy kills on the checkpoint, so it doesn't reset to 0
            EnemyDeathCountOnCheckpoint = EnemyDeathCount;
        }

        public static void OnCheckpointReload()
        {
            //Loads the amount of hunting enemy kills from the checkpoint
            EnemyDeathCount = EnemyDeathCountOnCheckpoint;
        }

        private static void OnDeadCallEvents(EnemyAgent __instance, AIG_CourseNode EnemyNode)
        {
            WardenObjectiveManager.CheckAndExecuteEventsOnTrigger(EnemyNode.m_zone.m_settings.m_zoneData.EventsOnBossDeath, eWardenObjectiveEventTrigger.None, true);
        }
    }
}
