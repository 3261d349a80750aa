/*
 * A throwable consumable that becomes a deployed sentry gun where it first hits something. Harmony
 * patches change spawning and lifetime for such sentries. Start takes ammo values and sentry gear
 * from the item's extension data, or uses built-in defaults. On collision, the master spawns the
 * sentry gear at the contact point and despawns the consumable. The SentryGunInstance patches do
 * three things: they replace OnSpawn handling for consumable sentries, hide pickup, recolour and
 * then hide the owner's nav marker, and despawn the sentry once its ammo runs out.
 */
using System;
using Agents;
using GameData;
using Gear;
using GTFO.API.Components;
using UpdatedExtraSettings.ConfigFiles;
using Player;
using UnityEngine;
using System.Collections;
using HarmonyLib;
using UpdatedExtraSettings.PluginInfo;
using BepInEx.Unity.IL2CPP.Utils.Collections;
using ExtraConfigInfo = UpdatedExtraSettings.ConfigFiles.ExtraConfigInfo;

namespace UpdatedExtraSettings.GameScripts.Misc
{
    public class ConsumableSentry : ConsumableInstance
    {
        public GearIDRange SentryGunGear;
        float StartingAmmo;
        float MaxAmmo;
        Rigidbody rigidBody;
        public ConsumableSentry(IntPtr hdl) : base(hdl){}

        private void Start()
        {
            // An ItemDataBlock extension entry supplies the ammo and the gear to spawn.
            if (ExtraConfigInfo.ItemDataBlockExtensions.TryGetData(ItemDataBlock, out var ItemDataBlockInfo))
            {
                StartingAmmo = ItemDataBlockInfo.StartingAmmo;
                MaxAmmo = ItemDataBlockInfo.MaxAmmo;
                SentryGunGear = new(ItemDataBlockInfo.GearIdForSentry);
                PluginSetup.LogSource.LogDebug("Got custom itemdatablock entry");
            }
            else
            {
                // With no extension entry, the sentry uses 500 starting and maximum ammo and a
                // fixed gear string.
                StartingAmmo = 500f;
                MaxAmmo = 500f;
                SentryGunGear = new("{\"Ver\":1,\"Name\":\"Mechatronic SGB3\",\"Packet\":{\"Comps\":{\"Length\":12,\"a\":{\"c\":1,\"v\":12},\"b\":{\"c\":2,\"v\":12},\"c\":{\"c\":3,\"v\":97},\"d\":{\"c\":4,\"v\":11},\"e\":{\"c\":5,\"v\":3},\"f\":{\"c\":12,\"v\":22},\"g\":{\"c\":16,\"v\":8},\"h\":{\"c\":27,\"v\":9},\"i\":{\"c\":39,\"v\":1},\"j\":{\"c\":40,\"v\":4},\"k\":{\"c\":42,\"v\":2}},\"MatTrans\":{\"tDecalA\":{\"scale\":0.1},\"tDecalB\":{\"scale\":0.1},\"tPattern\":{\"scale\":0.1}},\"publicName\":{\"data\":\"Mechatronic SGB3\"}}}");
                PluginSetup.LogSource.LogDebug("No datablock entry, defaulting");
            }
            rigidBody = GetComponent<Rigidbody>();
        }
        private void OnCollisionEnter(Collision collision)
        {
            // Only the first contact point is used.
            var contactpoint = collision.contacts[0].point;
            // The rotation comes from the local player's facing, not from the surface that was
            // hit.
            var contactnormal = Quaternion.Euler(Player.PlayerManager.GetLocalPlayerAgent().transform.eulerAngles);

            DeploySentry(contactpoint, contactnormal);
        }

        void DeploySentry(Vector3 position, Quaternion rotation)
        {
            // Only the master spawns the sentry. On other clients the consumable is left for
            // replication to remove.
            if (!SNetwork.SNet.IsMaster)
                return;

            // The sentry belongs to the course node where it landed; off the course graph it takes the host's.
            if (!AIGraph.AIG_CourseNode.TryGetCourseNode(Owner.DimensionIndex, position, 1f, out var courseNode))
                courseNode = Player.PlayerManager.GetLocalPlayerAgent().CourseNode;
            // The starting and maximum ammo values from Start become the sentry's ammo.
            ItemReplicationManager.SpawnGear(SentryGunGear, null, ItemMode.World, position, rotation, courseNode, Owner, StartingAmmo, MaxAmmo);
            // The consumable despawns right after the sentry is spawned.
            ReplicationWrapper.Replicator.Despawn();
            
        }
    }
    [HarmonyPatch(typeof(SentryGunInstance), nameof(SentryGunInstance.Update))]
    public static class SentryGunInstance_Update
    {
        public static void Postfix(SentryGunInstance __instance)
        {
            // Sentries that are not consumable keep their normal Update.
            if (!__instance.IsConsumableSentry()) return;


            // The sentry despawns once its ammo is at or below 1, not only at exactly 0.
            if(__instance.Ammo <= 1f)
            {
                __instance.Replicator.Despawn();
            }

        }
    }

    [HarmonyPatch(typeof(SentryGunInstance), nameof(SentryGunInstance.OnSpawn))]

    public static class SavingGrace
    {
        /// <summary>
        /// Changes the entire functionality of the sentryspawn for consumable sentries.
        /// </summary>
       public static bool Prefix(ref pGearSpawnData spawnData, SentryGunInstance __instance)
        {
            // For consumable sentries the original OnSpawn is skipped by returning false. Only the
            // sync, course node, backpack link and owner are set.
            if (__instance.IsConsumableSentry())
            {
               

                __instance.m_sync.OnSpawn(spawnData);
                AIGraph.AIG_CourseNode courseNode = __instance.CourseNode;
                // The current node is passed by ref, so if TryGet fails the sentry keeps its
                // existing CourseNode.
                spawnData.courseNode.TryGet(ref courseNode);
                __instance.CourseNode = courseNode;
                __instance.m_belongsToBackpack = null;
                // The owner becomes the local player agent of whichever machine runs this.
                __instance.Owner = PlayerManager.GetLocalPlayerAgent();

                PluginSetup.LogSource.LogDebug("SentryGun: OnSpawn Prefix");

                return false;
            }

            return true;
        }

        public static void Postfix(SentryGunInstance __instance)
        {
            if (!__instance.IsConsumableSentry())
                return;

            PluginSetup.LogSource.LogDebug("SentryGun: OnSpawn Postfix");

            // Only the owner's machine runs the marker coroutine.
            if(PlayerManager.GetLocalPlayerAgent() == __instance.Owner)
                CoroutineManager.StartCoroutine(SetupConsumableSentry(__instance).WrapToIl2Cpp(), null);

            // Pickup is disabled on every machine.
            __instance.m_interactPickup.SetActive(false);
        }

        /// <summary>
        /// Waits 1.5 s and turns the nav marker blue. It then waits another 1.5 s and hides the
        /// marker, 3 s in total.
        /// </summary>
        public static IEnumerator SetupConsumableSentry(SentryGunInstance instance)
        {
            yield return new WaitForSeconds(1.5f);
            instance.m_navMarkerPlacer.UpdatePlayerColor(Color.blue);
            yield return new WaitForSeconds(1.5f);
            instance.m_navMarkerPlacer.SetMarkerVisible(false);
        }
    }
}
