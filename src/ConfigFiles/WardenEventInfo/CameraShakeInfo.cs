/*
 * Holds plain public fields for a camera shake, each starting at zero or false.
 */
namespace UpdatedExtraSettings.ConfigFiles.WardenEventInfo;

public class CameraShakeInfo
{
    public float Radius;
    public float Duration;
    public float Amplitude;
    public float Frequency;
    public bool Directional;
    public bool PlayOnEnable;
}
