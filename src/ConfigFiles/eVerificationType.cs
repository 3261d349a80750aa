/*
 * Lists the verification kinds, where None is 0 and is the default value.
 */
namespace UpdatedExtraSettings.ConfigFiles;

public enum eVerificationType
{
    None = 0,
    TerminalCommand = 1,
    VerificationCode = 2
}
