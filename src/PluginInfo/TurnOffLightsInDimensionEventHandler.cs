/*
 * Passes the event's Enabled flag to SetLightsInZone for every zone in every layer of the event's
 * dimension; when the dimension cannot be resolved, nothing happens.
 */
using GameData;
using LevelGeneration;

namespace UpdatedExtraSettings.PluginInfo
{
    public class TurnOffLightsInDimensionEventHandler : ICustomEventHandler
    {
        public TurnOffLightsInDimensionEventHandler()
        {
            PluginSetup.LogSource.LogDebug($"{nameof(TurnOffLightsInDimensionEventHandler)} has been created");
        }

        public void Trigger(ExtendedWardenData data)
        {
            if (Dimension.GetDimension(data.DimensionIndex, out var dimension))
            {
                foreach (LG_Layer zone in dimension.Layers)
                {
                    foreach(LG_Zone lzone in zone.m_zones)
                    {
                        lzone.SetLightsInZone(data.Enabled);
                    }
                }
            }
        }
    }
}
