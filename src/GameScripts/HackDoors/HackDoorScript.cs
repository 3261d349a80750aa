/*
 * Turns a security door's lock into a hacking puzzle. Setup reads the chained puzzle block and
 * wave settings, adds the script to ResetManager.CheckpointEvents, and builds the hack lock.
 * SetupHackLock hides the open-door interaction and shows the hack interaction. It then adds a new
 * LG_GenericHackable and wires its success and miss events. After a checkpoint, the lock is
 * rebuilt at once. Update builds it once more when the game state reaches InLevel.
 */
using AIGraph;
using ChainedPuzzles;
using GameData;
using LevelGeneration;
using Player;
using SNetwork;
using UnityEngine;
using UpdatedExtraSettings.ConfigFiles;
using UpdatedExtraSettings.Managers;
using UpdatedExtraSettings.PluginInfo;

namespace UpdatedExtraSettings.GameScripts.HackDoors
{
    public class HackDoorScript : MonoBehaviour, ICheckpointEvent
    {
        LG_SecurityDoor_Locks _locks;
        ChainedPuzzleDataBlock puzzleData;
        bool spawnWaves;
        /// <summary>
        /// Set by the checkpoint methods. Update clears it after rebuilding the lock in InLevel, so
        /// each reset causes only one extra rebuild.
        /// </summary>
        bool hasBeenReset = false;
        bool canBypassScan;
        uint waveID;
        uint popID;

        public void Setup(LG_SecurityDoor_Locks locks, HackDoorSecond data)
        {
            _locks = locks;
            puzzleData = GameDataBlockBase<ChainedPuzzleDataBlock>.GetBlock(data.ChainedPuzzleID);
            spawnWaves = data.SpawnEnemyWaveOnHackMiss;
            waveID = data.SurvivalWaveSettingsID;
            popID = data.SurvivalWavePopulationSetting;
            canBypassScan = data.BypassSecurityScan;
            // The script is added here so it can receive checkpoint calls.
            ResetManager.CheckpointEvents.Add(this);

            SetupHackLock();
            PluginInfo.PluginSetup.LogSource.LogDebug($"Creating Hack on SecDoor_{locks.m_door.m_serialNumber}");
        }

        private void Update()
        {
            // The rebuild waits for InLevel, runs once, and then clears the flag.
            if (hasBeenReset && GameStateManager.CurrentStateName == eGameStateName.InLevel)
            {
                SetupHackLock();
                hasBeenReset = false;
            }
        }

        public void OnCheckPoint()
        {
            SetupHackLock();
            hasBeenReset = true;
        }

        private void SetupHackLock()
        {
            _locks.m_intOpenDoor.SetActive(false);
            _locks.m_intHack.SetActive(true);
            // Each call adds another hackable component. The interaction below points at the
            // newest one.
            var genericHack = _locks.gameObject.AddComponent<LG_GenericHackable>();
            CellSoundPlayer soundPlayer = new CellSoundPlayer(_locks.transform.position);

            // With bypass on, a successful hack unlocks the door and marks the chained puzzle as
            // solved, so no scan is needed. Without bypass, success goes to the lock's own
            // intro-solved handler.
            if (canBypassScan)
            {
                genericHack.OnHackSuccess += (Il2CppSystem.Action)(() =>
                {
                    _locks.m_door.m_sync.AttemptDoorInteraction(eDoorInteractionType.Unlock);
                    // The replicated state is read, edited, and written back with
                    // SetStateUnsynced.
                    var chainedState = _locks.ChainedPuzzleToSolve.m_stateReplicator.State;
                    chainedState.status = eChainedPuzzleStatus.Solved;
                    chainedState.isSolved = true;
                    _locks.ChainedPuzzleToSolve.m_stateReplicator.SetStateUnsynced(chainedState);
                });
            }
            else
            {
                genericHack.OnHackSuccess += _locks.OnPuzzleHackIntroSolved;
            }

            // In both branches, the sound player stops on success.
            genericHack.OnHackSuccess += (Il2CppSystem.Action)(() => soundPlayer.Stop());
            genericHack.Setup();
            // Each miss makes an InstaDetect noise with a 9–12 radius at the node's position. The
            // noise reaches neighbouring areas, and a lock alarm sound plays.
            genericHack.OnHackingMiss += (Il2CppSystem.Action<AIG_CourseNode>)((node) =>
            {
                NoiseManager.MakeNoise(new NM_NoiseData
                {
                    noiseMaker = null,
                    node = node,
                    position = node.Position,
                    radiusMin = 9f,
                    radiusMax = 12f,
                    yScale = 1f,
                    type = NM_NoiseType.InstaDetect,
                    includeToNeightbourAreas = true,
                    raycastFirstNode = false
                });
                soundPlayer.Post(AK.EVENTS.HACKING_PUZZLE_LOCK_ALARM, true);
            });

            _locks.m_intHack.Hackable = genericHack.Cast<iHackable>();
            // An alarmed door names the puzzle's public alarm in its message. Otherwise, the plain
            // message is set only when the open-door interaction exists.
            if (_locks.m_hasAlarm)
            {
                _locks.m_intHack.InteractionMessage = "Security Bypass Needed <color=red>[Warning: " + puzzleData.PublicAlarmName + " detected]</color>";
            }
            else if (_locks.m_intOpenDoor)
            {
                _locks.m_intHack.InteractionMessage = "Security Bypass Needed";
            }

            // This second miss handler is added only when waves are enabled. It starts the
            // configured survival wave at the node of the miss.
            if (spawnWaves)
            {
                genericHack.OnHackingMiss += (Il2CppSystem.Action<AIG_CourseNode>)((node) =>
                {
                    soundPlayer.Post(AK.EVENTS.APEX_PUZZLE_START_ALARM, true);
                    Mastermind.Current.TriggerSurvivalWave(node, waveID, popID, out _);
                });
            }
        }

        /// <summary>
        /// Does the same as OnCheckPoint: rebuilds now and again once InLevel is reached.
        /// </summary>
        public void OnCheckpointReload()
        {
            SetupHackLock();
            hasBeenReset = true;
        }

        public void OnCheckpointStored()
        {
        }

    }
}
