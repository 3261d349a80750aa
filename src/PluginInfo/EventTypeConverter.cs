/*
 * Lets event type fields in JSON be a number or the name of either the custom or the stock event
 * enum. The value is stored as the stock enum's integer, and written back as a plain integer.
 */
using GameData;
using InjectLib.JsonNETInjection.Converter;
using Il2CppJsonNet;
using Il2CppJsonNet.Linq;
using System;

namespace UpdatedExtraSettings.PluginInfo;

internal class EventTypeConverter : Il2CppJsonUnmanagedTypeConverter<eWardenObjectiveEventType>
{
    protected override eWardenObjectiveEventType Read(JToken jToken, eWardenObjectiveEventType existingValue, JsonSerializer serializer)
    {
        int value = 0;


        switch (jToken.Type)
        {
            case JTokenType.Integer:
                value = (int)jToken;
                break;
            case JTokenType.String:
                string stringInput = (string)jToken;
                // Names match without regard to case, and the custom enum is tried first, so a
                // name defined in both resolves to the custom value. A name that neither enum
                // knows yields 0, as does any token that is neither an integer nor a string.
                if (Enum.TryParse(stringInput, true, out eCustomWardenEventType parseCustom))
                {
                    value = (int)parseCustom;
                }
                else if (Enum.TryParse(stringInput, true, out eWardenObjectiveEventType parseStock))
                {
                    value = (int)parseStock;
                }
                else
                    return 0;
                break;
            default:
                return 0;
        }

        return (eWardenObjectiveEventType)value;
    }

    protected override void Write(JsonWriter writer, eWardenObjectiveEventType value, JsonSerializer serializer) => writer.WriteValue((int)value);
 
    protected override Il2CppSystem.Object ToIl2CppObject(eWardenObjectiveEventType value) => new Il2CppSystem.Int32 { m_value = (int)value }.BoxIl2CppObject();
}
