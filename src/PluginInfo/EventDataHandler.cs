/*
 * Hooks Json.NET reading of warden event data. After each WardenObjectiveEventData is read, OnRead
 * checks whether its numeric Type is a defined custom event type. If so, it re-reads the same JSON
 * token with System.Text.Json as ExtendedWardenData and attaches the result to the object with
 * PushData.
 */
using GameData;
using GTFO.API.JSON;
using GTFO.API.JSON.Converters;
using InjectLib.JsonNETInjection.Handler;
using Il2CppJsonNet.Linq;
using System;
using Il2CppInterop.Runtime;

namespace UpdatedExtraSettings.PluginInfo;

internal class EventDataHandler : Il2CppJsonReferenceTypeHandler<WardenObjectiveEventData>
{
    private static readonly System.Text.Json.JsonSerializerOptions _JsonOption;

    static EventDataHandler()
    {
        _JsonOption = new System.Text.Json.JsonSerializerOptions(JsonSerializer.DefaultSerializerSettings);
        _JsonOption.IncludeFields = true;
        _JsonOption.Converters.Add(new LocalizedTextConverter());
    }

    public override void OnRead(in Il2CppSystem.Object result, in JToken jToken)
    {
        var type = result.Cast<WardenObjectiveEventData>();
        if (Enum.IsDefined((eCustomWardenEventType)type.Type))
        {
            var data = JsonSerializer.Deserialize<ExtendedWardenData>(jToken.ToString(), _JsonOption);
            type.PushData(data);
        }
    }
}
