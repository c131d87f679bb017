// Stand-in for the game's HUD and UI singletons (Hud, HotkeyBar, GuiBar, Minimap, InventoryGui, EnemyHud, EnvMan,
// Chat, Console, TextInput, Menu, PlayerController, GameCamera). Instances set themselves in Awake and clear in
// OnDestroy. Hud runs its Update* methods every frame and they write the vanilla panels, so a skipped update shows.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Hud : MonoBehaviour
{
    public static Hud instance;
    /// <summary>The frame in which the game last updated each vanilla HUD part.</summary>
    public static readonly Dictionary<string, int> s_updated = new Dictionary<string, int>();
    public GameObject m_rootObject;
    public RectTransform m_healthBarRoot;
    public RectTransform m_staminaBar2Root;
    public RectTransform m_eitrBarRoot;
    public RectTransform m_adrenalineBarRoot;
    public RectTransform m_foodBarRoot;
    public RectTransform m_gpRoot;
    public RectTransform m_statusEffectListRoot;
    private readonly List<StatusEffect> m_tempStatusEffects = new List<StatusEffect>();

    public void Awake() => instance = this;
    public void OnDestroy() { if (instance == this) instance = null; }

    private void Update()
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        float dt = Time.deltaTime;
        UpdateHealth(player);
        UpdateStamina(player, dt);
        UpdateEitr(player, dt);
        UpdateAdrenaline(player, dt);
        UpdateFood(player);
        UpdateGuardianPower(player);
        m_tempStatusEffects.Clear();
        player.m_seman.GetHUDStatusEffects(m_tempStatusEffects);
        UpdateStatusEffects(m_tempStatusEffects);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateHealth(Player player) => Write(m_healthBarRoot, "health", Mathf.CeilToInt(player.GetHealth()).ToString());
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateStamina(Player player, float dt) => Write(m_staminaBar2Root, "stamina", Mathf.CeilToInt(player.GetStamina()).ToString());
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateEitr(Player player, float dt) => Write(m_eitrBarRoot, "eitr", Mathf.CeilToInt(player.GetEitr()).ToString());
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateAdrenaline(Player player, float dt) => Write(m_adrenalineBarRoot, "adrenaline", Mathf.CeilToInt(player.GetAdrenaline()).ToString());
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateFood(Player player) => Write(m_foodBarRoot, "food", player.m_foods.Count + " foods");
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateGuardianPower(Player player) => Write(m_gpRoot, "guardian power", Mathf.CeilToInt(player.m_guardianPowerCooldown) + "s");
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateStatusEffects(List<StatusEffect> statusEffects) => Write(m_statusEffectListRoot, "status effects", statusEffects.Count + " effects");

    internal static void Write(Component root, string part, string value)
    {
        if (root == null) return;
        foreach (TMP_Text text in root.GetComponentsInChildren<TMP_Text>(true)) text.text = value;
        s_updated[part] = Time.frameCount;
    }
}

public class HotkeyBar : MonoBehaviour
{
    // The game refreshes the bar's slots every frame.
    private void Update() { if (Player.m_localPlayer != null) Hud.s_updated["hotbar"] = Time.frameCount; }
}

/// <summary>
/// Has no body in this stub, unlike the game's GuiBar, which sizes and colours its bar from the
/// values it is given.
/// </summary>
public class GuiBar : MonoBehaviour { }

public class Minimap : MonoBehaviour
{
    public enum MapMode { None, Small, Large }

    public static Minimap instance;
    public GameObject m_smallRoot;
    public GameObject m_largeRoot;
    public Image m_mapImageSmall;
    public TMP_Text m_biomeNameSmall;
    public RectTransform m_windMarker;
    public MapMode m_mode;

    public void Awake() => instance = this;
    public void OnDestroy() { if (instance == this) instance = null; }

    public void SetMapMode(MapMode mode)
    {
        m_mode = mode;
        m_smallRoot.SetActive(mode == MapMode.Small);
        m_largeRoot.SetActive(mode == MapMode.Large);
    }

    /// <summary>The small map's biome name and wind marker follow the local player and the wind.</summary>
    private void Update()
    {
        Player player = Player.m_localPlayer;
        if (player == null || m_mode != MapMode.Small) return;
        Hud.Write(m_biomeNameSmall, "minimap biome", player.GetCurrentBiome().ToString());
        if (EnvMan.instance == null) return;
        Vector3 wind = EnvMan.instance.GetWindDir();
        m_windMarker.localRotation = Quaternion.Euler(0f, 0f, -Mathf.Atan2(wind.x, wind.z) * Mathf.Rad2Deg);
        Hud.s_updated["minimap wind"] = Time.frameCount;
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public bool m_visible;

    public void Awake() => instance = this;
    public void OnDestroy() { if (instance == this) instance = null; }
    public static bool IsVisible() => instance != null && instance.m_visible;
    [MethodImpl(MethodImplOptions.NoInlining)] public void Show() => m_visible = true;
    [MethodImpl(MethodImplOptions.NoInlining)] public void Hide() => m_visible = false;
}

public class EnemyHud : MonoBehaviour
{
    public class HudData
    {
        public Character m_character;
        public GameObject m_gui;
        public TMP_Text m_name;
    }

    public static EnemyHud instance;
    public Dictionary<Character, HudData> m_huds = new Dictionary<Character, HudData>();
    public float m_maxShowDistance = 30f;

    public void Awake() => instance = this;
    public void OnDestroy() { if (instance == this) instance = null; }

    /// <summary>Shows a HUD for each living character near the local player; removes those that died, went or
    /// are too far.</summary>
    private void LateUpdate()
    {
        Player player = Player.m_localPlayer;
        foreach (Character character in Character.s_characters.ToArray())
            if (player != null && character != player && !character.IsDead() && Near(character, player)) ShowHud(character, false);
        foreach (Character character in new List<Character>(m_huds.Keys))
            if (character == null || character.IsDead() || player == null || !Near(character, player)) RemoveCharacterHud(character);
    }

    private bool Near(Character character, Player player) =>
        (character.transform.position - player.transform.position).magnitude <= m_maxShowDistance;

    /// <summary>Makes the character's vanilla gui: its name and a health bar.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowHud(Character c, bool isMount)
    {
        if (c == null || m_huds.ContainsKey(c)) return;
        var gui = new GameObject(c.IsBoss() ? "BossHud" : c is Player ? "PlayerHud" : "Hud", typeof(RectTransform));
        gui.transform.SetParent(transform, false);
        var name = new GameObject("Name", typeof(RectTransform), typeof(TextMeshProUGUI));
        name.transform.SetParent(gui.transform, false);
        var bar = new GameObject("Health", typeof(RectTransform), typeof(Image), typeof(GuiBar));
        bar.transform.SetParent(gui.transform, false);
        var hud = new HudData { m_character = c, m_gui = gui, m_name = name.GetComponent<TMP_Text>() };
        hud.m_name.text = Localization.instance != null ? Localization.instance.Localize(c.GetHoverName()) : c.GetHoverName();
        m_huds[c] = hud;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveCharacterHud(Character character)
    {
        if (!m_huds.TryGetValue(character, out HudData hud)) return;
        Destroy(hud.m_gui);
        m_huds.Remove(character);
    }
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    public float m_dayLengthSec = 1800f;
    public float m_dayFraction = 0.5f;
    public Vector3 m_windDir = new Vector3(0f, 0f, 1f);

    public void Awake() => instance = this;
    public void OnDestroy() { if (instance == this) instance = null; }
    private void Update() => m_dayFraction = Mathf.Repeat(m_dayFraction + Time.deltaTime / m_dayLengthSec, 1f);
    public float GetDayFraction() => m_dayFraction;
    public Vector3 GetWindDir() => m_windDir;
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_focused;

    public void Awake() => instance = this;
    public void OnDestroy() { if (instance == this) instance = null; }
    public bool HasFocus() => m_focused;
}

public class Console
{
    public static bool s_visible;
    public static bool IsVisible() => s_visible;
}

public class TextInput
{
    public static bool s_visible;
    public static bool IsVisible() => s_visible;
}

public class Menu
{
    public static bool s_visible;
    public static bool IsVisible() => s_visible;
}

public class PlayerController : MonoBehaviour
{
    /// <summary>What TakeInput answered in the last frame.</summary>
    public bool m_inputTaken;

    private void Update() => m_inputTaken = TakeInput();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput() => (Chat.instance == null || !Chat.instance.HasFocus()) && !Console.IsVisible() &&
        !TextInput.IsVisible() && !Menu.IsVisible();
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    public Camera m_camera;
    public float m_distance = 6f;
    public float m_height = 1.8f;
    public int m_lastUpdateFrame;

    public void Awake() { instance = this; m_camera = GetComponent<Camera>(); }
    public void OnDestroy() { if (instance == this) instance = null; }
    private void LateUpdate() => UpdateCamera(Time.unscaledDeltaTime);

    /// <summary>Keeps the camera behind the local player, looking along +z.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateCamera(float dt)
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        transform.position = player.transform.position + new Vector3(0f, m_height, -m_distance);
        m_lastUpdateFrame = Time.frameCount;
    }
}
