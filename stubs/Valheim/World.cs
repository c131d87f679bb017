// Stand-in world builder: what the game's scene holds (with the cursor locked, as in play). A screen-space GUI canvas with HUD/hudroot and the vanilla
// panels (whose texts use the game's native TMP font), the Minimap, EnemyHud, InventoryGui and Chat; EnvMan, the main
// camera, Localization and ObjectDB; and characters, spawned with a ZNetView and its ZDO.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class World
{
    public static void Build()
    {
        Console.s_visible = TextInput.s_visible = Menu.s_visible = false;
        Hud.s_updated.Clear();
        // In play the game locks and hides the cursor.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        var font = new TMP_FontAsset { name = "Norse", atlasTexture = new Texture { name = "Norse Atlas" } };
        var material = new Material
        {
            name = "Norse Atlas Material",
            shader = new Shader { name = "TextMeshPro/Distance Field", isSupported = true },
            mainTexture = font.atlasTexture
        };

        RectTransform Node(string name, Transform parent, params Type[] components)
        {
            var types = new List<Type> { typeof(RectTransform) };
            types.AddRange(components);
            var go = new GameObject(name, types.ToArray());
            var rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            if (go.GetComponent<TMP_Text>() is TMP_Text text) { text.font = font; text.fontSharedMaterial = material; }
            return rect;
        }
        // A vanilla panel: an image with the text its Update writes.
        RectTransform Panel(string name, Transform parent)
        {
            RectTransform panel = Node(name, parent, typeof(Image));
            Node("Text", panel, typeof(TextMeshProUGUI));
            return panel;
        }

        var gui = new GameObject("GUI", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
        gui.GetComponent<Canvas>().sortingOrder = 1;
        RectTransform hudObject = Node("HUD", gui.transform);
        Hud hud = hudObject.gameObject.AddComponent<Hud>();
        RectTransform root = Node("hudroot", hudObject);
        hud.m_rootObject = root.gameObject;
        RectTransform healthPanel = Node("healthpanel", root);
        hud.m_healthBarRoot = Panel("Health", healthPanel);
        foreach (string icon in new[] { "healthicon", "darken", "foodicon", "foodicon (1)", "food0", "food1", "food2" })
            Node(icon, healthPanel, typeof(Image));
        hud.m_foodBarRoot = Panel("Food", healthPanel);
        Node("FoodText", healthPanel, typeof(TextMeshProUGUI));
        hud.m_staminaBar2Root = Panel("staminapanel", root);
        hud.m_eitrBarRoot = Panel("eitrpanel", root);
        hud.m_adrenalineBarRoot = Panel("adrenalinepanel", root);
        hud.m_gpRoot = Panel("GuardianPower", root);
        hud.m_statusEffectListRoot = Panel("StatusEffects", root);
        RectTransform hotkeys = Node("HotKeyBar", root, typeof(HotkeyBar));
        Node("slots", hotkeys, typeof(Image));

        RectTransform mapObject = Node("Minimap", gui.transform);
        Minimap minimap = mapObject.gameObject.AddComponent<Minimap>();
        RectTransform small = Node("small", mapObject);
        small.anchorMin = small.anchorMax = small.pivot = Vector2.one;
        small.sizeDelta = new Vector2(256f, 256f);
        small.anchoredPosition = new Vector2(-20f, -20f);
        minimap.m_smallRoot = small.gameObject;
        RectTransform mapImage = Node("map", small, typeof(Image));
        mapImage.sizeDelta = new Vector2(-16f, -16f);
        minimap.m_mapImageSmall = mapImage.GetComponent<Image>();
        minimap.m_biomeNameSmall = Node("biome", small, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        minimap.m_windMarker = Node("WindMarker", small, typeof(Image));
        minimap.m_largeRoot = Node("large", mapObject).gameObject;
        minimap.SetMapMode(Minimap.MapMode.Small);

        Node("EnemyHud", gui.transform).gameObject.AddComponent<EnemyHud>();
        Node("Inventory_screen", gui.transform).gameObject.AddComponent<InventoryGui>();
        Node("Chat", gui.transform).gameObject.AddComponent<Chat>();
        new GameObject("_GameMain").AddComponent<EnvMan>();
        new GameObject("Main Camera", typeof(Camera), typeof(GameCamera));
        Localization.instance = new Localization();
        ObjectDB.instance = new ObjectDB();
    }

    /// <summary>A character owned by the given session.</summary>
    public static T Spawn<T>(string name, Vector3 position, long owner) where T : Character
    {
        var go = new GameObject(name, typeof(ZNetView));
        go.GetComponent<ZNetView>().m_zdo = new ZDO { m_owner = owner };
        go.transform.position = position;
        T character = go.AddComponent<T>();
        character.m_name = name;
        return character;
    }

    /// <summary>This session's player, with its controller; spawning makes it the local player.</summary>
    public static Player SpawnLocalPlayer(string name, Vector3 position)
    {
        Player player = Spawn<Player>(name, position, ZNetView.s_sessionID);
        player.gameObject.AddComponent<PlayerController>();
        player.OnSpawned();
        return player;
    }
}
