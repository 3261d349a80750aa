/*
 * Plays a camera shake around the local player when a warden event fires. The first trigger makes
 * one GameObject with a CameraShakeEffect, parented to the local player agent at zero offset, and
 * later triggers reuse it. Each trigger copies radius, duration, amplitude, frequency,
 * play-on-enable and direction from the event's shake settings, then plays the effect.
 */
using Player;
using UnityEngine;
using UpdatedExtraSettings.ConfigFiles;
using UpdatedExtraSettings.Managers;
using UpdatedExtraSettings.Patches.ActionClasses;

namespace UpdatedExtraSettings.PluginInfo.Handlers
{
    public class ToggleCameraShakeEventHandler : ICustomEventHandler
    {
        public ToggleCameraShakeEventHandler()
        {
            BuilderActions.OnLevelCleanup += OnLevelCleanup;
            PluginSetup.LogSource.LogDebug($"{nameof(ToggleCameraShakeEventHandler)} has been created");
        }
        public GameObject CameraShake = null;
        public void OnLevelCleanup() {}
        public void Trigger(ExtendedWardenData data)
        {
            PluginSetup.LogSource.LogDebug("Triggering CameraShakeEffect Event | Duration: " + data.ExtraData.CameraShakeInfo.Duration);

            var shakeInfo = data.ExtraData.CameraShakeInfo;

            // Unity's bool check is false both for null and for a destroyed object, so an object
            // lost with the level is built again here.
            if (!CameraShake)
            {
                CameraShake = new GameObject("CameraShake_Player");
                CameraShake.transform.parent = PlayerManager.GetLocalPlayerAgent().transform;
                CameraShake.transform.localPosition = new Vector3(0, 0, 0);
                CameraShake.AddComponent<CameraShakeEffect>();
            }

            CameraShakeEffect cameraShakeEffect = CameraShake.GetComponent<CameraShakeEffect>();
            cameraShakeEffect.Radius = shakeInfo.Radius;
            cameraShakeEffect.Duration = shakeInfo.Duration;
            cameraShakeEffect.Amplitude = shakeInfo.Amplitude;
            cameraShakeEffect.Frequency = shakeInfo.Frequency;
            cameraShakeEffect.PlayOnEnable = shakeInfo.PlayOnEnable;
            cameraShakeEffect.directional = shakeInfo.Directional;
            cameraShakeEffect.Play();
        }
    }
}
