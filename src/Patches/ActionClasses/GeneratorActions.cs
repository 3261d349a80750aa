/*
 * Two checks run on each generator status change, and each one acts only when the generator
 * carries its script and reports PowerOK.
 */
using UpdatedExtraSettings.GameScripts.PowerAllZones;
using UpdatedExtraSettings.GameScripts.ReactorEvents;
using LevelGeneration;

namespace UpdatedExtraSettings.Patches.ActionClasses
{
    public class GeneratorActions
    {
        public static void ReactorGenCheck(LG_PowerGenerator_Core core, pPowerGeneratorState state)
        {
            var reactorGenScript = core.gameObject.GetComponent<ReactorGenScript>();
            // Returns when the script is missing (the || short-circuits before Reactor is read),
            // when the status is not PowerOK, or when the reactor is stopped.
            if (!(reactorGenScript && state.status == ePowerGeneratorStatus.PowerOK) || reactorGenScript.Reactor.m_currentState.status == eReactorStatus.Stopped) return;

            reactorGenScript.OnPowered();
        }

        public static void PowerZoneGenCheck(LG_PowerGenerator_Core core, pPowerGeneratorState state)
        {
            var powerZoneGenScript = core.gameObject.GetComponent<PowerZoneGeneratorScript>();
            if (!powerZoneGenScript || state.status != ePowerGeneratorStatus.PowerOK) return;

            powerZoneGenScript.OnPowered();
        }
    }
}
