/*
 * Prepares a fade-out screen from an asset bundle prefab and starts it when a warden event fires.
 * Once bundles are loaded, the prefab is instantiated on the UI layer and its
 * CM_PreSuccessScreen_FadeOut component is disabled. Trigger enables the component, sets its time
 * from Duration and calls Awake directly. The bundle callback has to run before any trigger, or
 * FadeoutSuccess is still null.
 */
using CellMenu;
using UnityEngine;
using UpdatedExtraSettings.ConfigFiles;

namespace UpdatedExtraSettings.PluginInfo.Handlers
{
    public class ToggleFadout : ICustomEventHandler
    {
        public ToggleFadout()
        {
            GTFO.API.AssetAPI.OnAssetBundlesLoaded += () =>
            {
                PreScreenWinPrefab = GTFO.API.AssetAPI.GetLoadedAsset<GameObject>("Assets/MyPrefabs/CM_PreSuccessScreen_Fadeout.prefab");
                PreScreenWin = GameObject.Instantiate(PreScreenWinPrefab);
                PreScreenWin.layer = LayerManager.LAYER_UI;
                FadeoutSuccess = PreScreenWin.GetComponent<CM_PreSuccessScreen_FadeOut>();
                FadeoutSuccess.enabled = false;
            };

            PluginSetup.LogSource.LogDebug($"{nameof(ToggleFadout)} has been created");
        }
        public GameObject PreScreenWinPrefab;
        public GameObject PreScreenWin;
        public CM_PreSuccessScreen_FadeOut FadeoutSuccess;
        public void Trigger(ExtendedWardenData data)
        {
            FadeoutSuccess.enabled = true;
            FadeoutSuccess.m_time = data.Duration;
            FadeoutSuccess.Awake();
        }
    }
}
