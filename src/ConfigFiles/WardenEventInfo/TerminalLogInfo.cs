/*
 * Wraps one TerminalLogFileData in LogData, which starts null.
 */
using GameData;

namespace UpdatedExtraSettings.ConfigFiles.WardenEventInfo;
public class TerminalLogInfo
{
    public TerminalLogFileData LogData { get; set; }
}
