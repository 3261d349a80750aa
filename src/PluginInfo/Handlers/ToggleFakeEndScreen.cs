/*
 * Shows a fake end screen for a set time when a warden event fires, or else briefly opens and
 * closes the lobby page. Enabled chooses PlaySequence, which enters the menu page and blocks map
 * and menu toggling. It then waits Duration seconds, leaves the menu, returns to the gameplay
 * focus state and unblocks toggling. Both paths run as coroutines wrapped for IL2CPP.
 */
using BepInEx.Unity.IL2CPP.Utils.Collections;
using System.Collections;
using UnityEngine;
using UpdatedExtraSettings.ConfigFiles;

namespace UpdatedExtraSettings.PluginInfo.Handlers
{
    public class ToggleFakeEndScreen : ICustomEventHandler
    {
        private const eCM_MenuPage FakeEndScreenPage = (eCM_MenuPage)17;
        private const eCM_MenuPage LobbyPage = (eCM_MenuPage)13;
        private const eFocusState GameplayFocusState = (eFocusState)4;

        public ToggleFakeEndScreen()
        {
            PluginSetup.LogSource.LogDebug($"{nameof(ToggleFakeEndScreen)} has been created");
        }
        /// <summary>
        /// This flag is static and true for the length of PlaySequence. If a second sequence starts
        /// while one is running, the first to finish sets it false and turns toggling back on
        /// early.
        /// </summary>
        public static bool FakeWinScreenActive = false;
        public void Trigger(ExtendedWardenData data)
        {
            if (data.Enabled) CoroutineManager.StartCoroutine(PlaySequence(data.Duration).WrapToIl2Cpp(), null);
            else CoroutineManager.StartCoroutine(ToggleLobbyFix().WrapToIl2Cpp(), null);
        }
        public IEnumerator PlaySequence(float timeToWaitBeforeFlashBack)
        {
            FakeWinScreenActive = true;
            FocusStateManager.EnterMenu(FakeEndScreenPage, true);
            FocusStateManager.MapToggleAllowed = false;
            FocusStateManager.MenuToggleAllowed = false;

            yield return new WaitForSeconds(timeToWaitBeforeFlashBack);

            FocusStateManager.ExitMenu(true);
            FocusStateManager.ChangeState(GameplayFocusState, true);
            FocusStateManager.MapToggleAllowed = true;
            FocusStateManager.MenuToggleAllowed = true;
            FakeWinScreenActive = false;
        }
        public IEnumerator ToggleLobbyFix()
        {
            FocusStateManager.EnterMenu(LobbyPage, true);
            yield return new WaitForSeconds(0.1f);
            FocusStateManager.ExitMenu(true);
        }
    }
}
