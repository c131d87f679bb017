/*
 * Builds a scripted test session for the ZalraRo plug-in. The constructor clears the engine,
 * points BepInEx's config and plug-in paths at the game folder and the host's own output folder,
 * and starts the Chainloader. Only then does it build the world, so plug-in components exist
 * before any character spawns. Run turns one text command into an input change, a GUI action or a
 * game call, and input commands end by running a frame. Dump reads the result back as text, and
 * Dispose destroys the plug-in manager before resetting the engine.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Vikingsoldrepublic;
using Object = UnityEngine.Object;

namespace ZalraRo.Example
{
    /// <summary>
    /// The host's part of the start: loads the plug-ins of its folder through the stand-in Chainloader, builds a world
    /// in which every panel has something to show, runs commands that call the stand-in game's own methods, prints
    /// what the overlay shows, and at the end destroys the plug-ins as the game does on quit.
    /// </summary>
    public sealed class Host : IDisposable
    {
        public const string ZalraRoGuid = "Brivovel.ZalraRo";
        public Player LocalPlayer { get; private set; }
        public Character Enemy { get; private set; }
        public Character Boss { get; private set; }
        public Player Ragnhild { get; private set; }
        public Player Sigurd { get; private set; }

        /// <summary>
        /// The paths are set before Chainloader.Start because each plug-in's constructor opens its
        /// ConfigFile under Paths.ConfigPath at once. With gameDirectory "game", a plug-in's
        /// settings live in game/BepInEx/config/&lt;GUID&gt;.cfg, and its DLL must sit beside the
        /// host's output.
        /// </summary>
        public Host(string gameDirectory, bool optionalMods = true, bool noGraphics = false)
        {
            Engine.Reset();
            SystemInfo.graphicsDeviceType = noGraphics ? GraphicsDeviceType.Null : GraphicsDeviceType.Vulkan;
            Paths.ConfigPath = Path.Combine(gameDirectory, "BepInEx", "config");
            Paths.PluginPath = AppContext.BaseDirectory;
            // A null filter loads every plug-in found; the lambda keeps only the one whose GUID is
            // ZalraRoGuid.
            Chainloader.Start(Paths.PluginPath, optionalMods ? null : metadata => metadata.GUID == ZalraRoGuid);
            BuildWorld();
        }

        private static Sprite Icon(string name) => new Sprite { name = name };

        /// <summary>
        /// Durability starts at the maximum, and m_useDurability is on only when a maximum above
        /// zero is given, so stacks such as food pass 0. The icon drops the '$', so
        /// "$item_axe_bronze" gives a sprite named item_axe_bronze.
        /// </summary>
        private static ItemDrop.ItemData Item(string name, ItemDrop.ItemData.ItemType type, float weight, int stack = 1, float maxDurability = 0f) => new ItemDrop.ItemData
        {
            m_stack = stack,
            m_durability = maxDurability,
            m_shared = new ItemDrop.ItemData.SharedData
            {
                m_name = name, m_itemType = type, m_weight = weight, m_icons = new[] { Icon(name.TrimStart('$')) },
                m_useDurability = maxDurability > 0f, m_maxDurability = maxDurability
            }
        };

        private void BuildWorld()
        {
            World.Build();
            // Each pair is split at '=' into a key without the '$' that names carry and its
            // display text. Split('=')[1] keeps only the text up to any second '='.
            foreach (string pair in new[]
            {
                "item_axe_bronze=Bronze axe", "item_sword_iron=Iron sword", "item_cookedmeat=Cooked meat", "item_greatsword=Greatsword",
                "item_torch=Torch", "item_raspberries=Raspberries", "item_honey=Honey", "item_bow=Bow", "item_arrowwood=Wood arrow",
                "item_shield_wood=Wood shield", "item_wood=Wood", "se_eikthyr=Eikthyr", "se_rested=Rested", "se_wet=Wet",
                "se_shelter=Shelter", "enemy_greydwarf=Greydwarf", "enemy_eikthyr=Eikthyr"
            })
                Localization.instance.m_translations[pair.Split('=')[0]] = pair.Split('=')[1];
            // These are registered by name so the loop below and the effect command can fetch them
            // through GetStatusEffect. GP_Eikthyr is also the name given to SetGuardianPower.
            // Shelter sets no m_ttl.
            ObjectDB.instance.m_StatusEffects.AddRange(new[]
            {
                new StatusEffect { name = "GP_Eikthyr", m_name = "$se_eikthyr", m_icon = Icon("eikthyr"), m_ttl = 60f, m_cooldown = 90f },
                new StatusEffect { name = "Rested", m_name = "$se_rested", m_icon = Icon("rested"), m_ttl = 480f },
                new StatusEffect { name = "Wet", m_name = "$se_wet", m_icon = Icon("wet"), m_ttl = 60f },
                new StatusEffect { name = "Shelter", m_name = "$se_shelter", m_icon = Icon("shelter") }
            });
            EnvMan.instance.m_windDir = new Vector3(1f, 0f, 1f).normalized;

            // Every spawn is placed relative to this point: the enemy 10 and the boss 20 units
            // along z, and the other two players 5 and -6 units along x.
            Vector3 home = new Vector3(100f, 32f, 200f);
            Player p = LocalPlayer = World.SpawnLocalPlayer("Astrid", home);
            // Each pool starts below its maximum so the bars have partial fills: health 87/120 is
            // about 0.725, eitr 30/60 is 0.5 and adrenaline 12/100 is 0.12.
            p.m_maxHealth = 120f; p.m_health = 87f;
            p.m_maxStamina = 110f; p.m_stamina = 74f;
            p.m_maxEitr = 60f; p.m_eitr = 30f;
            p.m_maxAdrenaline = 100f; p.m_adrenaline = 12f;
            ItemDrop.ItemData axe = Item("$item_axe_bronze", ItemDrop.ItemData.ItemType.OneHandedWeapon, 2f, 1, 100f);
            axe.m_durability = 60f;
            ItemDrop.ItemData sword = Item("$item_sword_iron", ItemDrop.ItemData.ItemType.OneHandedWeapon, 1.5f, 1, 200f);
            sword.m_customData["Brivovel.Rarity"] = "Rare";
            ItemDrop.ItemData meat = Item("$item_cookedmeat", ItemDrop.ItemData.ItemType.Consumable, 0.5f, 12);
            ItemDrop.ItemData berries = Item("$item_raspberries", ItemDrop.ItemData.ItemType.Consumable, 0.1f, 20);
            ItemDrop.ItemData honey = Item("$item_honey", ItemDrop.ItemData.ItemType.Consumable, 0.2f, 5);
            // Burn times are set before anything is eaten. Lines below then cut the remaining time
            // of the two eaten foods to 1350 of 1500 (0.9) and 600 of 900 (about 0.667). Honey is
            // never eaten here, so an eat command can still use it.
            meat.m_shared.m_foodBurnTime = 1500f;
            berries.m_shared.m_foodBurnTime = 900f;
            honey.m_shared.m_foodBurnTime = 1200f;
            ItemDrop.ItemData bow = Item("$item_bow", ItemDrop.ItemData.ItemType.Bow, 1f, 1, 100f);
            ItemDrop.ItemData arrows = Item("$item_arrowwood", ItemDrop.ItemData.ItemType.Ammo, 0.1f, 64);
            bow.m_shared.m_ammoType = arrows.m_shared.m_ammoType = "$ammo_arrows";
            ItemDrop.ItemData shield = Item("$item_shield_wood", ItemDrop.ItemData.ItemType.Shield, 4f, 1, 150f);
            // Row 0 takes seven items in columns 0 to 6, and row 1 takes bow, arrows, shield and
            // wood in columns 0 to 3, so no two items share a slot.
            ItemDrop.ItemData[] row0 =
            {
                axe, sword, meat, Item("$item_greatsword", ItemDrop.ItemData.ItemType.TwoHandedWeapon, 4f, 1, 150f),
                Item("$item_torch", ItemDrop.ItemData.ItemType.Torch, 1f, 1, 50f), berries, honey
            };
            for (int x = 0; x < row0.Length; x++) p.m_inventory.AddItem(row0[x], x, 0);
            p.m_inventory.AddItem(bow, 0, 1);
            p.m_inventory.AddItem(arrows, 1, 1);
            p.m_inventory.AddItem(shield, 2, 1);
            p.m_inventory.AddItem(Item("$item_wood", ItemDrop.ItemData.ItemType.Material, 1f, 30), 3, 1);
            p.EquipItem(axe);
            p.EquipItem(shield);
            p.EquipItem(arrows);
            // The order matters, because the lines below write m_foods[0] and m_foods[1] expecting
            // meat first and berries second.
            p.EatFood(meat);
            p.EatFood(berries);
            p.m_foods[0].m_time = 1350f;
            p.m_foods[1].m_time = 600f;
            p.SetGuardianPower("GP_Eikthyr");
            foreach (string effect in new[] { "Rested", "Wet", "Shelter" }) p.m_seman.AddStatusEffect(ObjectDB.instance.GetStatusEffect(effect).Clone());
            // Progress is the share of the way to the next level. The level is set before
            // GetNextLevelRequirement is read, so Swords at 23 with 0.4 gets 0.4 times the
            // requirement for level 23.
            foreach ((Skills.SkillType type, float level, float progress) in new[]
            {
                (Skills.SkillType.Swords, 23f, 0.4f), (Skills.SkillType.Axes, 18f, 0.25f), (Skills.SkillType.Bows, 10f, 0.5f),
                (Skills.SkillType.Blocking, 12f, 0f), (Skills.SkillType.Run, 25f, 0f), (Skills.SkillType.Jump, 15f, 0f),
                (Skills.SkillType.WoodCutting, 20f, 0f)
            })
            {
                p.m_skills.m_skills.Add(new Skills.SkillDef { m_skill = type });
                Skills.Skill skill = p.m_skills.GetSkill(type);
                skill.m_level = level;
                skill.m_accumulator = progress * skill.GetNextLevelRequirement();
            }

            // The third argument is the owner: enemies get this session's ZNetView.s_sessionID,
            // while the two other players get owners 2 and 3.
            Enemy = World.Spawn<Character>("$enemy_greydwarf", home + new Vector3(0f, 0f, 10f), ZNetView.s_sessionID);
            Enemy.m_level = 2;
            Enemy.m_maxHealth = Enemy.m_health = 80f;
            Boss = World.Spawn<Character>("$enemy_eikthyr", home + new Vector3(0f, 0f, 20f), ZNetView.s_sessionID);
            Boss.m_boss = true;
            Boss.m_faction = Character.Faction.Boss;
            Boss.m_maxHealth = Boss.m_health = 500f;
            // No network here: the other players' ZDOs hold what their own copies of the plug-in published. Sigurd's
            // publication names an owner that no longer owns his ZDO, so it is stale.
            Ragnhild = World.Spawn<Player>("Ragnhild", home + new Vector3(5f, 0f, 0f), 2);
            // This publication names owner 2, the owner the player was spawned with. The next
            // names owner 4 against a spawn owner of 3.
            Publish(Ragnhild, 23, 2);
            Sigurd = World.Spawn<Player>("Sigurd", home + new Vector3(-6f, 0f, 0f), 3);
            Publish(Sigurd, 40, 4);
            ForcePath.SetPath(LocalPlayer, ForcePathType.Light, 3);
            ForcePath.SetPath(Ragnhild, ForcePathType.Light, 5);
            ForcePath.SetPath(Sigurd, ForcePathType.Dark, 1);
        }

        /// <summary>
        /// Writes the level, the owner that claims it and version 1 under the three keys that Dump
        /// reads back for each player's zdo line.
        /// </summary>
        private static void Publish(Player player, int level, long owner)
        {
            ZDO zdo = player.m_nview.GetZDO();
            zdo.Set("ZalraRo.Progress.Level", level);
            zdo.Set("ZalraRo.Progress.Owner", owner);
            zdo.Set("ZalraRo.Progress.Version", 1);
        }

        /// <summary>
        /// Frames run back to back with no pause. The wait command counts 60 frames per second, so
        /// "wait 2" runs 120 frames.
        /// </summary>
        public void Frames(int count)
        {
            for (int i = 0; i < count; i++) Engine.Frame();
        }

        private static void Say(string message) => System.Console.WriteLine("[host] " + message);

        /// <summary>
        /// Invariant culture makes "0.5" parse the same on every machine. A missing word throws
        /// IndexOutOfRangeException and unreadable text throws FormatException; Run catches both
        /// and reports them.
        /// </summary>
        private static float Number(string[] parts, int index) => float.Parse(parts[index], CultureInfo.InvariantCulture);

        private static string Localize(string text) => Localization.instance.Localize(text);

        /// <summary>
        /// Matches the translated name or the token without its '$', ignoring case, so "honey" and
        /// "item_honey" both find the honey stack. The first match in inventory order wins, and no
        /// match throws ArgumentException.
        /// </summary>
        private ItemDrop.ItemData FindItem(string name) => LocalPlayer.m_inventory.m_inventory.FirstOrDefault(i =>
                string.Equals(Localize(i.m_shared.m_name), name, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(i.m_shared.m_name.TrimStart('$'), name, StringComparison.OrdinalIgnoreCase))
            ?? throw new ArgumentException("no item named " + name);

        private static Character FindCharacter(string name) => Character.s_characters.FirstOrDefault(c =>
                string.Equals(Localize(c.GetHoverName()), name, StringComparison.OrdinalIgnoreCase))
            ?? throw new ArgumentException("no character named " + name);

        /// <summary>Runs one command; an unknown command or a bad value is said on one line and skipped.</summary>
        public void Run(string line)
        {
            // Runs of spaces collapse, so "  wait   2 " gives [wait, 2]. A blank line returns
            // before anything is echoed.
            string[] parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return;
            Say("> " + line.Trim());
            // Holds every word after the command word, rejoined with single spaces, so a name of
            // several words such as "cooked meat" reaches FindItem whole.
            string rest = string.Join(" ", parts.Skip(1));
            Player p = LocalPlayer;
            // Only the four exception kinds caught below are handled; any other exception leaves
            // Run for the caller.
            try
            {
                switch (parts[0])
                {
                    // Seconds are multiplied by 60 and rounded, so 0.51 gives 30.6, which rounds
                    // to 31 frames.
                    case "wait": Frames(Mathf.RoundToInt(Number(parts, 1) * 60f)); break;
                    case "dump": System.Console.Write(Dump()); break;
                    case "key": Key(rest); break;
                    // Mouse, wheel, button and slider commands each run one frame after changing
                    // the input, so that input is in place for at least one frame.
                    case "mouse": Input.mousePosition = new Vector3(Number(parts, 1), Number(parts, 2), 0f); Frames(1); break;
                    case "down": Input.SetMouseButton(0, true); Frames(1); break;
                    case "up": Input.SetMouseButton(0, false); Frames(1); break;
                    case "wheel": Input.mouseScrollDelta = new Vector2(0f, Number(parts, 1)); Frames(1); break;
                    case "button": GUI.Click(rest); Frames(1); break;
                    case "slider": GUI.SetSlider(Number(parts, 1)); Frames(1); break;
                    case "set": Set(parts[1], parts[2], string.Join(" ", parts.Skip(3))); break;
                    case "damage": p.Damage(Number(parts, 1)); break;
                    case "stamina": p.UseStamina(Number(parts, 1)); break;
                    case "eat":
                        ItemDrop.ItemData food = FindItem(rest);
                        // An item leaves the stack only when EatFood accepts it; a refusal leaves
                        // the inventory as it was.
                        if (p.EatFood(food)) p.m_inventory.RemoveOneItem(food);
                        else Say("cannot eat " + rest + " now");
                        break;
                    case "equip": p.EquipItem(FindItem(rest)); break;
                    case "unequip": p.UnequipItem(FindItem(rest)); break;
                    // Any other word after inventory, or after map, matches no case and is
                    // reported as an unknown command.
                    case "inventory" when rest == "open": InventoryGui.instance.Show(); break;
                    case "inventory" when rest == "close": InventoryGui.instance.Hide(); break;
                    case "power": if (!p.StartGuardianPower()) Say("the Forsaken power is cooling down"); break;
                    case "effect":
                        // A name that ObjectDB does not know still works. A new effect is made
                        // with that name as id and display text, and its lowercased name as icon.
                        StatusEffect se = ObjectDB.instance.GetStatusEffect(parts[1])?.Clone() ??
                            new StatusEffect { name = parts[1], m_name = parts[1], m_icon = Icon(parts[1].ToLowerInvariant()) };
                        se.m_ttl = Number(parts, 2);
                        p.m_seman.AddStatusEffect(se, true);
                        break;
                    case "skill":
                        float level = Number(parts, 2);
                        // Enum.Parse ignores case and throws ArgumentException for an unknown
                        // skill. CheatRaiseSkill gets the difference: "skill swords 30" with
                        // Swords at 23 raises it by 7, and a skill not yet in m_skillData counts
                        // from 0.
                        Skills.SkillType type = Enum.Parse<Skills.SkillType>(parts[1], true);
                        p.m_skills.CheatRaiseSkill(parts[1], level - (p.m_skills.m_skillData.TryGetValue(type, out Skills.Skill s) ? s.m_level : 0f));
                        break;
                    case "hit": FindCharacter(parts[1]).Damage(Number(parts, 2)); break;
                    case "go": p.transform.position = new Vector3(Number(parts, 1), p.transform.position.y, Number(parts, 2)); break;
                    case "map" when rest == "small": Minimap.instance.SetMapMode(Minimap.MapMode.Small); break;
                    case "map" when rest == "large": Minimap.instance.SetMapMode(Minimap.MapMode.Large); break;
                    case "map" when rest == "off": Minimap.instance.SetMapMode(Minimap.MapMode.None); break;
                    case "die": p.Damage(p.GetHealth()); break;
                    // Naming a character that is not a Player throws InvalidCastException, which
                    // is reported below. Only "on" turns PvP on; any other word turns it off.
                    case "pvp": ((Player)FindCharacter(parts[1])).SetPVP(parts[2] == "on"); break;
                    default: Say("unknown command: " + line.Trim()); break;
                }
            }
            catch (FormatException) { Say("bad number in: " + line.Trim()); }
            catch (IndexOutOfRangeException) { Say("missing argument in: " + line.Trim()); }
            catch (Exception e) when (e is ArgumentException || e is InvalidCastException)
            {
                Say("skipped '" + line.Trim() + "': " + e.Message);
            }
        }

        /// <summary>Holds the keys together for 0.1 s, then lets go of them for a frame.</summary>
        private void Key(string spec)
        {
            // Keys are joined with '+' and parsed ignoring case. ToArray parses them all first, so
            // an unknown name throws before any key is pressed.
            KeyCode[] keys = spec.Split('+').Select(k => Enum.Parse<KeyCode>(k, true)).ToArray();
            foreach (KeyCode key in keys) Input.SetKey(key, true);
            Frames(6);
            foreach (KeyCode key in keys) Input.SetKey(key, false);
            Frames(1);
        }

        /// <summary>Sets a loaded plug-in's setting, as editing it in a configuration manager does.</summary>
        private static void Set(string section, string key, string value)
        {
            // Plug-ins are tried in PluginInfos order, and the first whose config holds this
            // section and key takes the value. ContainsKey sees only settings that have been
            // bound, not values merely read from the file.
            var definition = new ConfigDefinition(section, key);
            foreach (PluginInfo info in Chainloader.PluginInfos.Values)
            {
                if (!info.Instance.Config.ContainsKey(definition)) continue;
                ConfigEntryBase entry = info.Instance.Config[definition];
                // FormatException becomes ArgumentException so that Run reports a skipped setting
                // with its reason instead of a bad number. The echo reads the value back, so a
                // bool set as "TRUE" prints true.
                try { entry.SetSerializedValue(value); }
                catch (FormatException e) { throw new ArgumentException(e.Message); }
                Say($"[{section}] {key} = {entry.GetSerializedValue()}");
                return;
            }
            throw new ArgumentException($"no setting [{section}] {key}");
        }

        /// <summary>What the overlay and each nameplate show, the editor toolbar, and each vanilla HUD part.</summary>
        public string Dump()
        {
            var o = new StringBuilder();
            o.AppendLine($"== {Time.unscaledTime:0.00} s, frame {Time.frameCount}");
            // Inactive canvases are included, so an overlay that exists but is switched off is
            // still listed, and Tree marks it inactive.
            Canvas overlay = Object.FindObjectsOfType<Canvas>(true).FirstOrDefault(c => c.name == "BGH_Root");
            Canvas game = Hud.instance != null ? Hud.instance.GetComponentInParent<Canvas>() : null;
            if (overlay == null) o.AppendLine("overlay: none");
            else
            {
                o.AppendLine($"overlay: canvas sorting order {overlay.sortingOrder} (game HUD canvas {game?.sortingOrder})");
                Tree(o, overlay.transform, 0);
            }
            if (EnemyHud.instance != null)
            {
                o.AppendLine("EnemyHud:");
                for (int i = 0; i < EnemyHud.instance.transform.childCount; i++) Tree(o, EnemyHud.instance.transform.GetChild(i), 1);
            }
            o.AppendLine("vanilla HUD (shown/hidden, updated/not updated by the game in the last frame):");
            foreach ((string part, Component component) in VanillaParts())
            {
                // A part counts as updated only if Hud.s_updated holds the current frame number
                // for it; an entry from an earlier frame reads as not updated.
                bool updated = Hud.s_updated.TryGetValue(part, out int frame) && frame == Time.frameCount;
                o.AppendLine($"  {part}: {(Shown(component) ? "shown" : "hidden")}, {(updated ? "updated" : "not updated")}");
            }
            if (LocalPlayer != null)
            {
                PlayerController controller = LocalPlayer.GetComponent<PlayerController>();
                bool camera = GameCamera.instance != null && GameCamera.instance.m_lastUpdateFrame == Time.frameCount;
                o.AppendLine($"input: player {(LocalPlayer.m_inputTaken ? "takes input" : "blocked")}, controller " +
                    $"{(controller != null && controller.m_inputTaken ? "takes input" : "blocked")}, camera {(camera ? "updated" : "not updated")}, " +
                    $"cursor {(Cursor.visible ? "visible" : "hidden")} {Cursor.lockState}");
            }
            foreach (Player player in Character.s_characters.OfType<Player>())
            {
                ZDO zdo = player.m_nview.GetZDO();
                // int.MinValue marks a missing level, so a published 0 still prints as 0. Version
                // and owner print whatever GetInt and GetLong return when nothing was set.
                int published = zdo.GetInt("ZalraRo.Progress.Level", int.MinValue);
                o.AppendLine($"zdo {player.GetHoverName()}: owner {zdo.GetOwner()}, published level " +
                    $"{(published == int.MinValue ? "none" : published.ToString())}, version {zdo.GetInt("ZalraRo.Progress.Version")}, " +
                    $"by owner {zdo.GetLong("ZalraRo.Progress.Owner")}");
            }
            if (GUI.drawn.Count == 0) o.AppendLine("editor: closed");
            else foreach (string drawn in GUI.drawn) o.AppendLine("editor " + drawn);
            return o.ToString();
        }

        /// <summary>
        /// Prints one line per transform, indented two spaces per level. An inactive node prints as
        /// "(inactive)" and its children are left out.
        /// </summary>
        private static void Tree(StringBuilder o, Transform t, int depth)
        {
            var line = new StringBuilder().Append(' ', depth * 2).Append(t.name);
            if (!t.gameObject.activeSelf)
            {
                o.Append(line).AppendLine(" (inactive)");
                return;
            }
            if (t is RectTransform rect)
            {
                if (depth <= 3) line.Append(" at=").Append(rect.anchoredPosition);
                if (rect.localScale != Vector3.one) line.Append($" scale={rect.localScale.x:0.###}");
                float z = rect.localEulerAngles.z;
                // DeltaAngle wraps first, so 359.995 counts as -0.005 and prints nothing, while
                // 350 counts as -10 and prints rot=350.
                if (Mathf.Abs(Mathf.DeltaAngle(0f, z)) > 0.01f) line.Append($" rot={z:0.#}");
            }
            foreach (Component c in t.gameObject.GetComponents<Component>())
            {
                // A CanvasGroup adds a part only when it is not fully opaque, an Outline only when
                // enabled and a GuiBar only when disabled; other component types add nothing.
                switch (c)
                {
                    case CanvasGroup group when group.alpha != 1f: line.Append($" alpha={group.alpha:0.##}"); break;
                    case Image image:
                        line.Append(" image").Append(image.sprite != null ? "[" + image.sprite.name + "]" : string.Empty);
                        if (image.type == Image.Type.Filled) line.Append($" fill={image.fillAmount:0.###}");
                        if (image.color != Color.white) line.Append(' ').Append(image.color);
                        if (!image.enabled) line.Append(" off");
                        break;
                    case TMP_Text text: line.Append(" \"").Append(text.text).Append('"').Append(text.enabled ? string.Empty : " off"); break;
                    case Outline outline when outline.enabled: line.Append($" outline {outline.effectColor} {outline.effectDistance}"); break;
                    case GuiBar bar when !bar.enabled: line.Append(" bar off"); break;
                }
            }
            o.Append(line).AppendLine();
            for (int i = 0; i < t.childCount; i++) Tree(o, t.GetChild(i), depth + 1);
        }

        /// <summary>
        /// With no Hud nothing is listed; with a Hud but no Minimap only the Hud parts are listed.
        /// </summary>
        private static IEnumerable<(string, Component)> VanillaParts()
        {
            Hud hud = Hud.instance;
            Minimap map = Minimap.instance;
            if (hud == null) yield break;
            yield return ("health", hud.m_healthBarRoot);
            yield return ("stamina", hud.m_staminaBar2Root);
            yield return ("eitr", hud.m_eitrBarRoot);
            yield return ("adrenaline", hud.m_adrenalineBarRoot);
            yield return ("food", hud.m_foodBarRoot);
            yield return ("guardian power", hud.m_gpRoot);
            yield return ("status effects", hud.m_statusEffectListRoot);
            yield return ("hotbar", hud.GetComponentsInChildren<HotkeyBar>(true).FirstOrDefault());
            if (map == null) yield break;
            yield return ("minimap biome", map.m_biomeNameSmall);
            yield return ("minimap wind", map.m_windMarker);
        }

        /// <summary>Active, and no CanvasGroup on the way up has faded it out.</summary>
        public static bool Shown(Component component)
        {
            if (component == null || !component.gameObject.activeInHierarchy) return false;
            for (Transform t = component.transform; t != null; t = t.parent)
                if (t.GetComponent<CanvasGroup>() is CanvasGroup group && group.alpha <= 0f) return false;
            return true;
        }

        /// <summary>Destroys the plug-ins as the game does on quit, shows the game HUD after one more frame, then
        /// unloads the world.</summary>
        public void Dispose()
        {
            // ManagerObject is null only if Start never ran. Every plug-in component was added to
            // this one object, so destroying it removes them all before the next frame.
            if (Chainloader.ManagerObject != null) Object.DestroyImmediate(Chainloader.ManagerObject);
            Frames(1);
            Say("plug-ins unloaded; vanilla HUD: " + string.Join(", ", VanillaParts().Select(p => p.Item1 + (Shown(p.Item2) ? " shown" : " hidden"))));
            // The reset comes last because the summary line above still reads Hud.instance and
            // Minimap.instance.
            Engine.Reset();
        }
    }
}
