/*
 * Creates, moves, restyles, shows or hides named world navigation markers when warden events fire.
 * Markers are kept by name in navMarkers. The first event with a name builds a GameObject with an
 * LG_WorldEventNavMarker at the event's position, and later events with that name change the same
 * marker. On level cleanup every stored marker's GameObject is destroyed and the map is emptied.
 */
using FluffyUnderware.DevTools.Extensions;
using LevelGeneration;
using UnityEngine;
using UpdatedExtraSettings.ConfigFiles;
using UpdatedExtraSettings.Patches.ActionClasses;

namespace UpdatedExtraSettings.PluginInfo.Handlers
{
    public class ToggleNavMarker : ICustomEventHandler
    {
        public ToggleNavMarker()
        {
            BuilderActions.OnLevelCleanup += OnLevelCleanup;
            PluginSetup.LogSource.LogDebug($"{nameof(ToggleNavMarker)} has been created");
        }
        Dictionary<string, LG_WorldEventNavMarker> navMarkers = new();

        public void OnLevelCleanup() 
        {
            foreach (var item in navMarkers)
            {
                item.Value.gameObject.Destroy();
            }
            navMarkers.Clear();
        }
        public void Trigger(ExtendedWardenData data)
        {
            var item = data.ExtraData.NavMarkerInfo;
            if (navMarkers.ContainsKey(item.NavMarkerName))
            {
                var existing = navMarkers[item.NavMarkerName];
                // The tracked dimension is reset on every trigger, whatever the other flags say.
                Dimension.GetDimension(data.DimensionIndex, out var dimension);
                existing.m_placeNavMarkerOnGo.m_marker.TrackingDimension = dimension;
                if (!existing)
                {
                    PluginSetup.LogSource.LogError("ERROR: NAVE MARKER COMPONENET WAS NULL!");
                    return;
                }
                // An existing marker only moves when ChangeExistingMarkerPosition is set; a new
                // marker always starts at the event's position.
                if (item.ChangeExistingMarkerPosition) existing.transform.position = data.Position;
                if (item.ChangeStyle)
                {
                    existing.m_placeNavMarkerOnGo.UpdatePlayerColor(item.NavMarkerColor);
                    existing.m_placeNavMarkerOnGo.m_marker.SetStyle(item.NavMarkerStyle);
                }
                // Visibility is applied on every trigger, so an event meant only to restyle also
                // shows or hides the marker according to EnabledNavMarker.
                if (item.EnabledNavMarker) existing.ShowMarker();
                else existing.HideMarker();
            }
            else 
            {
                var navMarkerObj = new GameObject(item.NavMarkerName);
                navMarkerObj.transform.position = data.Position;
                var navMarkerComp = navMarkerObj.AddComponent<LG_WorldEventNavMarker>();
                navMarkerComp.SetupWorldEventComponent();
                Dimension.GetDimension(data.DimensionIndex, out var dimension);
                navMarkerComp.m_placeNavMarkerOnGo.m_marker.TrackingDimension = dimension;
                // The name check above means Add cannot meet a duplicate key here.
                navMarkers.Add(item.NavMarkerName, navMarkerComp);
                if (item.ChangeStyle)
                {
                    navMarkerComp.m_placeNavMarkerOnGo.UpdatePlayerColor(item.NavMarkerColor);
                    navMarkerComp.m_placeNavMarkerOnGo.m_marker.SetStyle(item.NavMarkerStyle);
                }
                if (item.EnabledNavMarker) navMarkerComp.ShowMarker();
                else navMarkerComp.HideMarker();
            }
        }
    }
}
