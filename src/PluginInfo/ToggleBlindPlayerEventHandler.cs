using GameData;
using UnityEngine;

namespace UpdatedExtraSettings.PluginInfo
{
    /// <summary>
    /// Builds a single black pixel texture when created; Trigger covers the view with it while Enabled.
    /// </summary>
    public class ToggleBlindPlayerEventHandler : ICustomEventHandler
    {
        private Texture2D texture;
        public ToggleBlindPlayerEventHandler()
        {
            texture = new Texture2D(1, 1);
            texture.SetPixel(0, 0, Color.black);
            texture.Apply();
            PluginSetup.LogSource.LogDebug($"{nameof(ToggleBlindPlayerEventHandler)} has been created");
        }

        private UnityEngine.UI.RawImage overlay;
        public void Trigger(ExtendedWardenData data)
        {
            if (!overlay) overlay = new GameObject("BlindPlayer").AddComponent<Canvas>().gameObject.AddComponent<UnityEngine.UI.RawImage>();
            overlay.texture = texture;
            overlay.enabled = data.Enabled;
        }
    }
}
