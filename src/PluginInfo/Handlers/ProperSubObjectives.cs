/*
 * Shows, updates or removes an extra progression objective in the player's warden objective HUD.
 * Duration, cast to int, is the slot key in the HUD's progression objective map, and Enabled
 * chooses between removing that slot and showing it. The header and text first get fragment
 * replacement for the event's layer and its current chain index, then styling, before they are
 * set.
 */
using UnityEngine;
using UpdatedExtraSettings.ConfigFiles;

namespace UpdatedExtraSettings.PluginInfo.Handlers
{
    public class ProperSubObjectives : ICustomEventHandler
    {
        public ProperSubObjectives()
        {
            PluginSetup.LogSource.LogDebug($"{nameof(ProperSubObjectives)} has been created");
        }
        public void Trigger(ExtendedWardenData data)
        {
            string header = data.CustomSubObjectiveHeader.ToString();
            string text = data.CustomSubObjective.ToString();

            var m_wardenObjective = GuiManager.PlayerLayer.m_wardenObjective;

            // The cast truncates, so a Duration of 2.7 uses key 2.
            if (m_wardenObjective.m_progressionObjectiveMap.ContainsKey((int)data.Duration) && !data.Enabled)
                m_wardenObjective.RemoveProgressionObjective((int)data.Duration, false);

            // A new entry is cloned from the HUD's prefab under its parent. It is then registered
            // in the list, the map and the priority map like the HUD's own entries.
            if (!m_wardenObjective.m_progressionObjectiveMap.ContainsKey((int)data.Duration) && data.Enabled)
            {
                PUI_ProgressionObjective pUI_ProgressionObjective = GameObject.Instantiate(m_wardenObjective.m_progressionObjectivePrefab, m_wardenObjective.m_progressionObjectivesParent);
                m_wardenObjective.m_progressionObjectives.Add(pUI_ProgressionObjective);
                m_wardenObjective.m_progressionObjectiveMap[(int)data.Duration] = pUI_ProgressionObjective;
                m_wardenObjective.m_progressionObjectivePriorityMap[pUI_ProgressionObjective] = 1;

                pUI_ProgressionObjective.m_header.text = m_wardenObjective.StyleMainObjText(WardenObjectiveManager.ReplaceFragmentsInString(data.Layer, WardenObjectiveManager.GetCurrentChainIndex(data.Layer), header, true), false, "");
                pUI_ProgressionObjective.m_text.text = m_wardenObjective.StyleSubObjText(WardenObjectiveManager.ReplaceFragmentsInString(data.Layer, WardenObjectiveManager.GetCurrentChainIndex(data.Layer), text, true), default, 5);

                pUI_ProgressionObjective.ResizeAccordingToText();
                // The blink-ins are staggered: the whole entry at 0 seconds, the header at 0.1 and
                // the text at 0.5.
                CoroutineManager.BlinkIn(pUI_ProgressionObjective.gameObject, 0f);
                CoroutineManager.BlinkIn(pUI_ProgressionObjective.Header, 0.1f);
                CoroutineManager.BlinkIn(pUI_ProgressionObjective.SubObjective, 0.5f);
            }

            // This also runs straight after the creation block, so a new entry gets its text set
            // and resized a second time. For an existing entry this is the only update, and the
            // entry as a whole does not blink in.
            if (m_wardenObjective.m_progressionObjectiveMap.ContainsKey((int)data.Duration) && data.Enabled)
            {
                var m_progressionObjective = m_wardenObjective.m_progressionObjectiveMap[(int)data.Duration];
                m_progressionObjective.m_header.text = m_wardenObjective.StyleMainObjText(WardenObjectiveManager.ReplaceFragmentsInString(data.Layer, WardenObjectiveManager.GetCurrentChainIndex(data.Layer), header, true), false, "");
                m_progressionObjective.m_text.text = m_wardenObjective.StyleSubObjText(WardenObjectiveManager.ReplaceFragmentsInString(data.Layer, WardenObjectiveManager.GetCurrentChainIndex(data.Layer), text, true), default, 5);

                m_progressionObjective.ResizeAccordingToText();
                CoroutineManager.BlinkIn(m_progressionObjective.Header, 0.1f);
                CoroutineManager.BlinkIn(m_progressionObjective.SubObjective, 0.5f);
            }
        }
    }
}
