/*
 * Shows a multi-line subtitle in the player HUD. The event's SoundSubtitle, as a string, is the
 * localization key, and its Duration is the display time.
 */
using UpdatedExtraSettings.ConfigFiles;

namespace UpdatedExtraSettings.PluginInfo.Handlers
{
    public class ProperSubtitles : ICustomEventHandler
    {
        public ProperSubtitles()
        {
            PluginSetup.LogSource.LogDebug($"{nameof(ProperSubtitles)} has been created");
        }
        public void Trigger(ExtendedWardenData data)
        {
            string locKey = data.SoundSubtitle.ToString();
            float duration = data.Duration;
            GuiManager.PlayerLayer.m_subtitles.ShowMultiLineSubtitle(locKey, duration);
        }
    }
}
