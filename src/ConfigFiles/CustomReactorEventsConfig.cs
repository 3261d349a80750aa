/*
 * Defines the reactor events for one level. A top-level record holds a list of reactor placements.
 * Each placement carries its activator placements, its wave settings, its malfunction settings and
 * its light options. The constructors seed each list with one default entry.
 */
using static UpdatedExtraSettings.ConfigFiles.Extras;
using System.Collections.Generic;
using UpdatedExtraSettings.ConfigFiles.ExtraConfigInfo;
using UpdatedExtraSettings.GameScripts;

namespace UpdatedExtraSettings.ConfigFiles
{
    public class CustomReactorEventsConfig
    {
        public uint LevelID { get; set; }
        public string internalName { get; set; }

        public bool internalEnabled { get; set; }

        public List<ReactorPlacementConfig> ReactorInfos = new List<ReactorPlacementConfig>();

        public CustomReactorEventsConfig()
        {

            LevelID = 0;
            internalName = "Test";
            internalEnabled = false;
            // This replaces the empty list from the field initializer with a list that holds one
            // default placement.
            ReactorInfos = new List<ReactorPlacementConfig>() { new ReactorPlacementConfig() };
        }
    }

    public class ReactorPlacementConfig
    {
      
        public Placements ReactorPlacement { get; set; }

        public List<HSUActivatorPlacement> ActivatorInfo { get; set; }

        /// <summary>
        /// The constructor replaces this empty initializer with a one-entry list.
        /// </summary>
        public List<ReactorEventsConfig> WaveInfo = new List<ReactorEventsConfig>();

        public bool Malfunction { get; set; }
        /// <summary>
        /// Defaults to 0. Malfunction is false by default.
        /// </summary>
        public float ReactorMalfunctionTimer { get; set; }

        public string ReactorMalfunctionGUI { get; set; }

        public bool ChangeLights { get; set; }

        public LightOptions lightOptions { get; set; }

        public ReactorPlacementConfig()
        {
            WaveInfo = new List<ReactorEventsConfig> { new ReactorEventsConfig() };
            ReactorPlacement = new Placements();
            // Each placement starts with one default activator placement.
            ActivatorInfo = new List<HSUActivatorPlacement> { new HSUActivatorPlacement() };
            Malfunction = false;
            ReactorMalfunctionTimer = 0;
            ChangeLights = false;
            lightOptions = new LightOptions();
        }
    }
}
