// Stand-in for the game's interface, menus, texts and sounds (the player HUD, CellMenu, TMPro,
// Localization, AK): what a player would see or hear prints one line.
using System.Collections;
using System.Reflection;
using CellMenu;
using LevelGeneration;
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// Holds only its string and draws nothing, unlike TextMesh Pro's TextMeshPro, which lays the
    /// text out and renders it as a mesh; here a change of text just prints a line when ShownAs is
    /// set.
    /// </summary>
    public class TextMeshPro : Behaviour
    {
        string shown;
        /// <summary>Set on a text the player sees on the HUD: each change of it prints a line.</summary>
        internal string ShownAs;
        public string text
        {
            get => shown;
            set
            {
                if (ShownAs != null && value != shown) Screen.Show(ShownAs, value);
                shown = value;
            }
        }
    }
}

namespace UnityEngine
{
    /// <summary>A screen-space canvas: what it holds is drawn over the whole view.</summary>
    public class Canvas : Behaviour { }
}

namespace UnityEngine.UI
{
    /// <summary>An image; on a canvas, while enabled, its texture covers the view.</summary>
    public class RawImage : Behaviour
    {
        /// <summary>
        /// A plain Texture2D field here, whereas Unity's RawImage exposes texture as a property of
        /// type Texture.
        /// </summary>
        public Texture2D texture;
        /// <summary>
        /// Hides Behaviour.enabled with new, so only a set made through a RawImage reference
        /// prints; a set through a Behaviour or Component reference skips the line. Unity's
        /// RawImage inherits enabled unchanged, and setting it there toggles drawing rather than
        /// printing.
        /// </summary>
        public new bool enabled
        {
            get => base.enabled;
            set
            {
                base.enabled = value;
                if (GetComponentInParent<Canvas>()) Screen.Show("View", value && texture ? $"the view is covered by a {texture.GetPixel(0, 0)} image" : "the view is uncovered");
            }
        }
    }
}

namespace Localization
{
    public class LocalizedText
    {
        public uint Id { get; set; }
        public string UntranslatedText { get; set; }
        public override string ToString() => Id != 0 ? Text.Get(Id) : UntranslatedText ?? "";
    }

    public static class Text
    {
        public static string Get(uint id) => GameData.TextDataBlock.GetBlock(id)?.English ?? $"<text {id}>";
        public static string Format(uint id, Il2CppSystem.Object[] args) => string.Format(Get(id), args.Select(a => (object)a?.ToString()).ToArray());
    }
}

namespace AK
{
    public static class EVENTS
    {
        public const uint MUSIC_EXPEDITION_SUCCESSFUL = 1001;
        public const uint HACKING_PUZZLE_LOCK_ALARM = 1002;
        public const uint APEX_PUZZLE_START_ALARM = 1003;
        public const uint LIGHTS_OFF_GLOBAL = 1004;
        public const uint LIGHTS_ON_INTENSITY_4 = 1005;
        public const uint DISTANT_EXPLOSION_SEQUENCE = 1006;
        public const uint TERMINAL_INPUT_1ST_PERSON = 1007;

        internal static string NameOf(uint id) =>
            typeof(EVENTS).GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => (uint)f.GetValue(null) == id)?.Name ?? id.ToString();
    }
}

public class CellSoundPlayer
{
    readonly Vector3 position;
    public CellSoundPlayer(Vector3 position) => this.position = position;
    public CellSoundPlayer() { }
    public void Post(uint eventId, bool isGlobal) => Screen.Show("Sound", $"{AK.EVENTS.NameOf(eventId)} at {position}");
    public void Stop() { }
}

public static class CellSound
{
    public static void Post(uint eventId, Vector3 position) => Screen.Show("Sound", $"{AK.EVENTS.NameOf(eventId)} at {position}");
}

public enum ePUIMessageStyle { Default, Warning, Timer }
public enum eNavMarkerStyle { Simple, LocationBeacon, PlayerPingLocation }
public enum eCM_MenuPage { CMP_Rundown = 0, CMP_Lobby = 13, CMP_ExpeditionSuccess = 17 }
public enum eFocusState { None = 0, FPS = 4, MainMenu = 5 }

public static class LayerManager
{
    public static int LAYER_UI = 5;
}

public static class Clock
{
    public static float Time => UnityEngine.Time.time;
}

public class PUI_ProgressionObjective : MonoBehaviour
{
    public TMPro.TextMeshPro m_header;
    public TMPro.TextMeshPro m_text;
    public GameObject Header;
    public GameObject SubObjective;

    void Awake()
    {
        if (m_header != null) return;
        m_header = gameObject.AddComponent<TMPro.TextMeshPro>();
        m_text = new GameObject("Text").AddComponent<TMPro.TextMeshPro>();
        m_text.transform.parent = transform;
        Header = m_header.gameObject;
        SubObjective = m_text.gameObject;
    }

    internal static PUI_ProgressionObjective Make()
    {
        var o = new GameObject("ProgressionObjective").AddComponent<PUI_ProgressionObjective>();
        o.Awake();
        return o;
    }

    public void ResizeAccordingToText() => Screen.Show("Objective", $"{m_header.text} | {m_text.text}");
}

public class PUI_GameObjectives
{
    public enum SubObjectiveStyleType { Normal, Bright, Red5 }

    public List<PUI_ProgressionObjective> m_progressionObjectives = new() { PUI_ProgressionObjective.Make() };
    public Dictionary<int, PUI_ProgressionObjective> m_progressionObjectiveMap = new();
    public Dictionary<PUI_ProgressionObjective, int> m_progressionObjectivePriorityMap = new();
    public PUI_ProgressionObjective m_progressionObjectivePrefab = PUI_ProgressionObjective.Make();
    public Transform m_progressionObjectivesParent = new GameObject("ProgressionObjectives").transform;

    public string StyleSubObjText(string text, SubObjectiveStyleType style, int size) => text;
    public string StyleMainObjText(string text, bool bright, string prefix) => text;

    public void RemoveProgressionObjective(int id, bool blinkOut)
    {
        if (!m_progressionObjectiveMap.Remove(id, out var objective)) return;
        m_progressionObjectives.Remove(objective);
        Screen.Show("Objective", $"sub-objective {id} removed");
    }
}

public class PUI_WardenIntel
{
    public void ShowSubObjectiveMessage(string header, string text, bool forced = false, float width = 200f, float duration = 2f, Il2CppSystem.Action onDone = null) =>
        Screen.Show("Warden intel", string.IsNullOrEmpty(header) ? text : $"{header}: {text}");
}

public class PUI_ObjectiveTimer
{
    public bool Active { get; private set; }
    public string Title { get; private set; }
    public float Seconds { get; private set; }
    int lastShown = -1;

    public void SetTimerActive(bool active)
    {
        if (active != Active) Screen.Show("Timer", active ? "timer shown" : "timer hidden");
        Active = active;
    }
    public void SetTimerTextEnabled(bool enabled) { }
    public void UpdateTimerTitle(string title) => Title = title;
    public void UpdateTimerText(float time, float max, Color color)
    {
        Seconds = time;
        int whole = (int)MathF.Ceiling(Math.Max(0f, time));
        if (Active && whole != lastShown && (whole % 5 == 0 || whole <= 3)) Screen.Show("Timer", $"{Title} {whole}");
        lastShown = whole;
    }
}

public class PUI_Subtitles
{
    public void ShowMultiLineSubtitle(string text, float duration) => Screen.Show("Subtitle", $"{text} ({duration} s)");
}

public class PUI_Inventory
{
    public void UpdateAllSlots(SNetwork.SNet_Player player) => Screen.Show("Inventory", $"{player.NickName}'s inventory updated");
}

public class PlayerGuiLayer
{
    public PUI_WardenIntel m_wardenIntel = new();
    public PUI_GameObjectives m_wardenObjective = new();
    public PUI_ObjectiveTimer m_objectiveTimer = new();
    public PUI_Subtitles m_subtitles = new();
    public PUI_Inventory Inventory = new();

    public PlayerGuiLayer()
    {
        m_wardenObjective.m_progressionObjectives[0].m_header.ShownAs = "Objective";
        m_wardenObjective.m_progressionObjectives[0].m_text.ShownAs = "Sub-objective";
    }
}

public class MainMenuGuiLayer
{
    public List<CM_PageBase> m_pages = new();
}

public static class GuiManager
{
    public static PlayerGuiLayer PlayerLayer = new();
    public static MainMenuGuiLayer MainMenuLayer = new() { m_pages = { new GameObject("CM_PageExpeditionSuccess").AddComponent<CM_PageExpeditionSuccess>(), new GameObject("CM_PageObjectives").AddComponent<CM_PageObjectives>() } };
}

public static class CoroutineManager
{
    public static Coroutine StartCoroutine(Il2CppSystem.Collections.IEnumerator routine, MonoBehaviour owner = null) => EngineLoop.Start(routine.Managed);
    public static void BlinkIn(GameObject go, float delay, Transform parent = null) => go?.SetActive(true);
    public static void BlinkIn(Component component, float delay, Transform parent = null) => component?.gameObject.SetActive(true);
    public static void BlinkOut(GameObject go, float delay) => go?.SetActive(false);
}

public static class FocusStateManager
{
    public static bool MapToggleAllowed = true;
    public static bool MenuToggleAllowed = true;
    public static eFocusState CurrentState = eFocusState.FPS;

    public static void EnterMenu(eCM_MenuPage page, bool force)
    {
        CurrentState = eFocusState.MainMenu;
        Screen.Show("Menu", $"menu page {page} entered");
        if (page == eCM_MenuPage.CMP_ExpeditionSuccess) GuiManager.MainMenuLayer.m_pages.OfType<CM_PageExpeditionSuccess>().First().Open();
    }

    public static void ExitMenu(bool force)
    {
        CurrentState = eFocusState.FPS;
        Screen.Show("Menu", "menu left");
    }

    public static void ChangeState(eFocusState state, bool force)
    {
        CurrentState = state;
        Screen.Show("Menu", $"focus {state}");
    }
}

namespace CellMenu
{
    public class CM_PageBase : MonoBehaviour
    {
        public static void PostSound(uint eventId, string debug) => Screen.Show("Sound", AK.EVENTS.NameOf(eventId));
    }

    public class CM_PageObjectives : CM_PageBase
    {
        public Dictionary<LG_LayerType, PUI_GameObjectives> m_objectivePerLayer = new()
        {
            [LG_LayerType.MainLayer] = new(), [LG_LayerType.SecondaryLayer] = new(), [LG_LayerType.ThirdLayer] = new(),
        };
    }

    public class CM_PreSuccessScreen_FadeOut : MonoBehaviour
    {
        public float m_time;
        public void Awake() => Screen.Show("Screen", $"fading out over {m_time} s");
    }

    public class CM_TimedButton : MonoBehaviour { }

    public class CM_ExpeditionSectorIcon : MonoBehaviour
    {
        public bool Visible { get; private set; }
        public Vector2 Position { get; private set; }
        public void SetupAsFinishedAll(Transform parent, float scale, bool visible) { }
        public void SetPosition(Vector2 position) => Position = position;
        public void SetVisible(bool visible) => Visible = visible;
        public void BlinkIn(float delay) => Visible = true;
    }

    public class CM_PlayerReport : MonoBehaviour
    {
        public TMPro.TextMeshPro m_name, m_gear, m_eval;
        public bool Visible { get; private set; }
        public void SetVisible(bool visible) => Visible = visible;
        public void SetColor(Color color) { }
    }

    public class CM_PageExpeditionSuccess : CM_PageBase
    {
        public CM_PlayerReport[] m_playerReports;
        public CM_TimedButton m_btnLeaveExpedition;
        public bool m_lobbyButtonVisible;
        public float m_showLobbybuttonTimer;
        public float m_time_btnGotoLobby = 5f, m_time_playerReports = 1f, m_time_header = 0.5f, m_time_expeditionName = 0.7f, m_time_sectorBox = 1f, m_time_sectorHeader = 1.2f, m_time_allSectorsCleared = 2f;
        public TMPro.TextMeshPro m_expeditionName;
        public GameObject m_header, m_sectorsWhiteBox, m_sectorHeader;
        public TMPro.TextMeshPro m_checkpointUsage;
        public CM_ExpeditionSectorIcon m_sectorIconMain, m_sectorIconSecond, m_sectorIconThird, m_sectorIconAllCompleted;
        readonly System.Random random = new();

        void Awake()
        {
            T Part<T>(string partName) where T : Component
            {
                var go = new GameObject(partName);
                go.transform.parent = transform;
                return go.AddComponent<T>();
            }
            m_playerReports = Enumerable.Range(0, 4).Select(i =>
            {
                var report = Part<CM_PlayerReport>("PlayerReport_" + i);
                report.m_name = report.gameObject.AddComponent<TMPro.TextMeshPro>();
                report.m_gear = Part<TMPro.TextMeshPro>("Gear");
                report.m_eval = Part<TMPro.TextMeshPro>("Eval");
                return report;
            }).ToArray();
            m_btnLeaveExpedition = Part<CM_TimedButton>("LeaveButton");
            m_expeditionName = Part<TMPro.TextMeshPro>("ExpeditionName");
            m_checkpointUsage = Part<TMPro.TextMeshPro>("CheckpointUsage");
            m_header = new GameObject("Header");
            m_sectorsWhiteBox = new GameObject("SectorsWhiteBox");
            m_sectorHeader = new GameObject("SectorHeader");
            m_sectorIconMain = Part<CM_ExpeditionSectorIcon>("SectorMain");
            m_sectorIconSecond = Part<CM_ExpeditionSectorIcon>("SectorSecond");
            m_sectorIconThird = Part<CM_ExpeditionSectorIcon>("SectorThird");
            m_sectorIconAllCompleted = Part<CM_ExpeditionSectorIcon>("SectorAll");
        }

        /// <summary>The page opens: OnEnable builds it, then it shows what it holds.</summary>
        public void Open()
        {
            if (m_playerReports == null) Awake();
            OnEnable();
            Screen.Show("Success page", m_expeditionName.text);
            for (int i = 0; i < m_playerReports.Length; i++)
                if (m_playerReports[i].gameObject.activeSelf && !string.IsNullOrEmpty(m_playerReports[i].m_name.text))
                    Screen.Show("Success page", $"{m_playerReports[i].m_name.text} | {m_playerReports[i].m_gear.text.Replace('\n', ' ')} | {m_playerReports[i].m_eval.text.Replace('\n', ' ')}");
            Screen.Show("Success page", $"sectors: main {m_sectorIconMain.Visible}, secondary {m_sectorIconSecond.Visible}, overload {m_sectorIconThird.Visible}, all cleared {m_sectorIconAllCompleted.Visible}");
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void OnEnable()
        {
            m_expeditionName.text = RundownManager.ActiveExpedition.GetShortName(RundownManager.GetActiveExpeditionData().expeditionIndex) + " - EXPEDITION SUCCESSFUL";
            var report = m_playerReports[0];
            var agent = Player.PlayerManager.GetLocalPlayerAgent();
            report.m_name.text = agent?.Owner.NickName;
            report.m_gear.text = "";
            report.m_eval.text = "";
            report.gameObject.SetActive(true);
        }

        public bool TryGetArchetypeName(Player.PlayerBackpack backpack, Player.InventorySlot slot, ref string name)
        {
            if (!backpack.Slots.TryGetValue(slot, out var item)) return false;
            name = item.GearIDRange.PublicName;
            return true;
        }

        public string RandMedicalStatus() => new[] { "STABLE", "UNKNOWN" }[random.Next(2)];
        public string RandMentalStatus() => new[] { "NOMINAL", "DISTRESSED" }[random.Next(2)];
        public string RandAmount() => random.Next(0, 100) + "%";

        public void PlaceSectorIcon(CM_ExpeditionSectorIcon icon, LG_LayerType layer, bool hasLayer, bool cleared, float width, ref int iconsCounter)
        {
            icon.SetVisible(hasLayer);
            if (!hasLayer) return;
            icon.SetPosition(new Vector2(iconsCounter * width, 0));
            iconsCounter++;
        }
    }
}
