/*
 * Warps one player to a point in the event's dimension. The player is either a random alive
 * player, drawn with the session seed, or the one at a fixed index. The point is a random position
 * inside the dimension's first valid course node, or a random spawn point of the dimension level.
 */
using GameData;
using LevelGeneration;
using Player;
using System.Linq;
using UnityEngine;
using UpdatedExtraSettings.ConfigFiles.WardenEventInfo;
using Random = UnityEngine.Random;

namespace UpdatedExtraSettings.PluginInfo
{
    public class WarpSinglePlayerEventHandler : ICustomEventHandler
    {
        public WarpSinglePlayerEventHandler()
        {
            PluginSetup.LogSource.LogDebug($"{nameof(WarpSinglePlayerEventHandler)} has been created");
        }
        public void Trigger(ExtendedWardenData data)
        {
            WarpSinglePlayerInfo info = data.ExtraData.SinglePlayerWarpInfo;
            // A random index is drawn over the alive count and picks among the alive players.
            int playerIndex = data.ExtraData.SinglePlayerWarpInfo.RandomPlayer ? Builder.SessionSeedRandom.Range(0, PlayerManager.AlivePlayerAgentsInLevel, "NO_TAG") : info.PlayerIndex;
            // The fixed index reads the full player list, dead players included, while the random
            // index reads the alive-only sequence it was drawn for; an index past the end of
            // either throws.
            PlayerAgent agentToWarp = info.RandomPlayer ? PlayerManager.PlayerAgentsInLevel.ToArray().Where(player => player.Alive).ElementAt(playerIndex) : PlayerManager.PlayerAgentsInLevel[playerIndex];
            PluginSetup.LogSource.LogDebug($"Attempting to warp {agentToWarp.Owner.NickName}");

            if (Dimension.GetDimension(data.DimensionIndex, out var dimension))
            {
                (Vector3 position, Vector3 rotation) = (default, default);
                // With RandomWarpPoint set, the randomness lies only within the node, because the
                // loop stops at the first node whose IsValid is true.
                if (info.RandomWarpPoint && dimension.CourseGraph != null)
                {

                    for (int i = 0; i < dimension.CourseGraph.m_nodes.Count; i++)
                    {
                        if (dimension.CourseGraph.m_nodes[i].IsValid)
                        {
                            position = dimension.CourseGraph.m_nodes[i].GetRandomPositionInside();
                            break;
                        }
                    }
                }
                else 
                {
                    position = dimension.DimensionLevel.GetRandomSpawnPoint().position; 
                }
                // The facing is a random unit vector; IncludeBots is passed to TryWarpTo
                // unchanged.
                rotation = Random.onUnitSphere;
                agentToWarp.TryWarpTo(dimension.DimensionIndex, position, rotation, info.IncludeBots);
            }
            else
                PluginSetup.LogSource.LogWarning("Could not get valid dimension to warp to :(");
        }
    }
}
