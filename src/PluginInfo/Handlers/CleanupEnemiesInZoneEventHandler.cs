/*
 * Kills or despawns the enemies in a zone when a warden event fires. Trigger walks the zone's
 * course nodes and passes each node's enemy list to KillEnemies, skipping empty ones. Enabled
 * chooses despawning over melee damage equal to the enemy's max health. A Duration of zero handles
 * a node at once; any other value spaces the kills by that many seconds in a coroutine.
 */
using AIGraph;
using BepInEx.Unity.IL2CPP.Utils.Collections;
using Enemies;
using LevelGeneration;
using UnityEngine;
using UpdatedExtraSettings.ConfigFiles;
using UpdatedExtraSettings.Managers;

namespace UpdatedExtraSettings.PluginInfo.Handlers
{
    public class CleanupEnemiesInZoneEventHandler : ICustomEventHandler
    {
        public CleanupEnemiesInZoneEventHandler()
        {
            PluginSetup.LogSource.LogDebug($"{nameof(CleanupEnemiesInZoneEventHandler)} has been created");
        }
        public void Trigger(ExtendedWardenData data)
        {
            LG_Zone zone = ExtraManager.GetZone(data.DimensionIndex, data.Layer, data.LocalIndex);

            foreach (var courseNode in zone.m_courseNodes)
            {
                if (courseNode.m_enemiesInNode.Count == 0) continue;
                KillEnemies(courseNode.m_enemiesInNode, data.Enabled, data.Duration);
            }
        }
        void KillEnemies(Il2CppSystem.Collections.Generic.List<EnemyAgent> enemiesToKill, bool despawn, float duration)
        {
            // Only an exact zero takes the instant path; any other value, negative included, goes
            // to the coroutine.
            if (duration == 0)
            {
                // Walking backwards keeps the remaining indices valid if an enemy leaves the list
                // as it dies.
                for (int i = enemiesToKill.Count - 1; i >= 0; i--)
                {
                    if (despawn)
                        enemiesToKill[i].OnDeSpawn();
                    else enemiesToKill[i].Damage.MeleeDamage(enemiesToKill[i].Damage.HealthMax, null, Vector3.zero, Vector3.forward, 0, 1f, 1f, 1f, 1f, false, default, 0u);
                }
            }
            else 
            {
                // Each node gets its own coroutine, so nodes are cleared side by side. With three
                // enemies and a Duration of 2, kills come at 0, 2 and 4 seconds.
                CoroutineManager.StartCoroutine(KillEnemiesDelayed(enemiesToKill, despawn, duration).WrapToIl2Cpp(), null);
            }
        }
        System.Collections.IEnumerator KillEnemiesDelayed(Il2CppSystem.Collections.Generic.List<EnemyAgent> enemiesToKill, bool despawn, float duration)
        {
            // The node's live list is read on each step: the last enemy still in it goes next, so
            // enemies that die during the waits are not looked for again.
            while (enemiesToKill.Count > 0)
            {
                int i = enemiesToKill.Count - 1;
                if (despawn)
                    enemiesToKill[i].OnDeSpawn();
                else enemiesToKill[i].Damage.MeleeDamage(enemiesToKill[i].Damage.HealthMax, null, Vector3.zero, Vector3.forward, 0, 1f, 1f, 1f, 1f, false, default, 0u);

                yield return new WaitForSeconds(duration);
            }
        }
    }
}
