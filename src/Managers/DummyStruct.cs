namespace UpdatedExtraSettings.Managers;

/// <summary>
/// An empty network packet, for events that carry no data.
/// </summary>
public struct DummyStruct
{
}
