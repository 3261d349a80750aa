// The stand-ins' own helpers: what the player sees or hears is one console line, and type lookup by name.

/// <summary>The screen of a run: each thing a player sees or hears prints one line.</summary>
public static class Screen
{
    public static void Show(string what, string text) => Console.WriteLine($"[{what}] {text}");
}

internal static class GameTypes
{
    public static Type Find(string name) =>
        AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch { return Type.EmptyTypes; } })
            .First(t => t.Name == name || t.FullName == name);
}
