/*
 * Hooks Json.NET reading of item data blocks. Each block whose name contains "CONSUMABLE" (an
 * ordinal, case-sensitive match) has its raw JSON token re-read with System.Text.Json as
 * ItemDataBlockInfo and attached with PushData. The options are the GTFO.API defaults plus field
 * support and localized text conversion; all other blocks are left as read.
 */
using GameData;
using GTFO.API.JSON;
using GTFO.API.JSON.Converters;
using InjectLib.JsonNETInjection.Handler;
using Il2CppJsonNet.Linq;
using System;
using Il2CppInterop.Runtime;
using UpdatedExtraSettings.ConfigFiles.ExtraConfigInfo;

namespace UpdatedExtraSettings.PluginInfo;

internal class ItemDataHandler : Il2CppJsonReferenceTypeHandler<ItemDataBlock>
{
    private static readonly System.Text.Json.JsonSerializerOptions _JsonOption;

    static ItemDataHandler()
    {
        _JsonOption = new System.Text.Json.JsonSerializerOptions(JsonSerializer.DefaultSerializerSettings);
        _JsonOption.IncludeFields = true;
        _JsonOption.Converters.Add(new LocalizedTextConverter());
    }

    public override void OnRead(in Il2CppSystem.Object result, in JToken jToken)
    {
        var type = result.Cast<ItemDataBlock>();
        if (type.name.Contains("CONSUMABLE"))
        {
            var data = JsonSerializer.Deserialize<ItemDataBlockInfo>(jToken.ToString(), _JsonOption);
            type.PushData(data);
        }
    }
}
