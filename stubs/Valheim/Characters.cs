// Stand-in for the game's characters and their state (Character, Humanoid, Player, BaseAI, ZNetView, ZDO, Skills,
// SEMan, StatusEffect, ObjectDB, ItemDrop, Inventory, Heightmap, Localization). Every method that ZalraRo patches
// has a plain body that changes the state its name says and is never inlined, so the patches see each call.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public class Character : MonoBehaviour
{
    protected const MethodImplOptions NoInlining = MethodImplOptions.NoInlining;
    public enum Faction { Players, AnimalsVeg, ForestMonsters, Boss }

    public static readonly List<Character> s_characters = new List<Character>();
    public string m_name = string.Empty;
    public Faction m_faction = Faction.ForestMonsters;
    public bool m_boss;
    public bool m_tamed;
    public float m_health = 100f;
    public float m_maxHealth = 100f;
    public int m_level = 1;
    public ZNetView m_nview;
    public SEMan m_seman;

    protected virtual void Awake()
    {
        s_characters.Add(this);
        m_nview = GetComponent<ZNetView>();
        m_seman = new SEMan(this);
    }

    public virtual void OnDestroy() => s_characters.Remove(this);

    public string GetHoverName() => m_name;
    public float GetHealth() => m_health;
    public float GetMaxHealth() => m_maxHealth;
    public bool IsDead() => m_health <= 0f;
    public int GetLevel() => m_level;
    public bool IsBoss() => m_boss;
    public bool IsTamed() => m_tamed;

    [MethodImpl(NoInlining)] public void SetHealth(float health) => m_health = Mathf.Clamp(health, 0f, m_maxHealth);
    [MethodImpl(NoInlining)] public void SetMaxHealth(float health) { m_maxHealth = health; m_health = Mathf.Min(m_health, health); }
    [MethodImpl(NoInlining)] public void SetLevel(int level) => m_level = level;
    // Creatures have no stamina, eitr or adrenaline; Player overrides these.
    [MethodImpl(NoInlining)] public virtual void UseStamina(float stamina) { }
    [MethodImpl(NoInlining)] public virtual void AddStamina(float stamina) { }
    [MethodImpl(NoInlining)] public virtual void UseEitr(float eitr) { }
    [MethodImpl(NoInlining)] public virtual void AddEitr(float eitr) { }
    [MethodImpl(NoInlining)] public virtual void AddAdrenaline(float adrenaline) { }

    /// <summary>Stands in for the game's Damage(HitData): health drops, and a creature at zero dies and goes.</summary>
    public void Damage(float damage)
    {
        if (IsDead()) return;
        SetHealth(m_health - damage);
        if (IsDead()) OnDeath();
    }

    protected virtual void OnDeath() => Destroy(gameObject);
}

public class Humanoid : Character
{
    public Inventory m_inventory = new Inventory(8, 4);
    public ItemDrop.ItemData m_rightItem;
    public ItemDrop.ItemData m_leftItem;
    public ItemDrop.ItemData m_ammoItem;

    public Inventory GetInventory() => m_inventory;
    public ItemDrop.ItemData GetCurrentWeapon() => m_rightItem ?? (m_leftItem != null && m_leftItem.IsTwoHanded() ? m_leftItem : null);
    public ItemDrop.ItemData GetCurrentBlocker() => m_leftItem ?? GetCurrentWeapon();
    public ItemDrop.ItemData GetAmmoItem() => m_ammoItem;

    /// <summary>Puts the item in its hand or slot, taking out what it replaces; armour is only flagged.</summary>
    [MethodImpl(NoInlining)]
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || !m_inventory.m_inventory.Contains(item)) return false;
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.Torch:
                UnequipItem(m_rightItem);
                if (m_leftItem != null && m_leftItem.IsTwoHanded()) UnequipItem(m_leftItem);
                m_rightItem = item;
                break;
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                UnequipItem(m_rightItem);
                UnequipItem(m_leftItem);
                m_rightItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Bow:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                UnequipItem(m_rightItem);
                UnequipItem(m_leftItem);
                m_leftItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Shield:
                UnequipItem(m_leftItem);
                if (m_rightItem != null && m_rightItem.IsTwoHanded()) UnequipItem(m_rightItem);
                m_leftItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Ammo:
                UnequipItem(m_ammoItem);
                m_ammoItem = item;
                break;
        }
        item.m_equipped = true;
        return true;
    }

    [MethodImpl(NoInlining)]
    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) return;
        if (m_rightItem == item) m_rightItem = null;
        if (m_leftItem == item) m_leftItem = null;
        if (m_ammoItem == item) m_ammoItem = null;
        item.m_equipped = false;
    }

    /// <summary>Wears the item down by one point per second of use.</summary>
    [MethodImpl(NoInlining)]
    public void DrainEquipedItemDurability(ItemDrop.ItemData item, float dt)
    {
        // Drains exactly dt, unlike the game, which scales the loss by the item's own drain rate.
        if (item != null && item.m_shared.m_useDurability) item.m_durability = Mathf.Max(0f, item.m_durability - dt);
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public class Food
    {
        public string m_name;
        public ItemDrop.ItemData m_item;
        public float m_time;
    }

    public float m_stamina = 100f;
    public float m_maxStamina = 100f;
    public float m_eitr;
    public float m_maxEitr;
    public float m_adrenaline;
    public float m_maxAdrenaline;
    public float m_maxCarryWeight = 300f;
    public List<Food> m_foods = new List<Food>();
    public string m_guardianPower = string.Empty;
    public StatusEffect m_guardianSE;
    public float m_guardianPowerCooldown;
    public ItemDrop.ItemData m_weaponLoaded;
    public Skills m_skills;
    public bool m_pvp;
    /// <summary>What TakeInput answered in the last frame.</summary>
    public bool m_inputTaken;

    protected override void Awake()
    {
        base.Awake();
        m_faction = Faction.Players;
        m_skills = new Skills(this);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if (m_localPlayer == this) m_localPlayer = null;
    }

    /// <summary>Counts food, status and Forsaken power times down; the local player uses hotbar keys 1-8 when it
    /// may take input.</summary>
    private void Update()
    {
        float dt = Time.deltaTime;
        if (this == m_localPlayer)
        {
            m_inputTaken = TakeInput();
            for (int i = 1; m_inputTaken && i <= 8; i++) if (Input.GetKeyDown(KeyCode.Alpha1 + (i - 1))) UseHotbarItem(i);
        }
        for (int i = m_foods.Count - 1; i >= 0; i--)
        {
            m_foods[i].m_time -= dt;
            if (m_foods[i].m_time <= 0f) m_foods.RemoveAt(i);
        }
        m_seman.Update(dt);
        m_guardianPowerCooldown = Mathf.Max(0f, m_guardianPowerCooldown - dt);
    }

    /// <summary>The spawned player becomes the local player.</summary>
    [MethodImpl(NoInlining)] public void OnSpawned() => m_localPlayer = this;

    [MethodImpl(NoInlining)]
    public bool TakeInput() => (Chat.instance == null || !Chat.instance.HasFocus()) && !Console.IsVisible() &&
        !TextInput.IsVisible() && !Menu.IsVisible() && !InventoryGui.IsVisible() &&
        (Minimap.instance == null || Minimap.instance.m_mode != Minimap.MapMode.Large);

    public float GetStamina() => m_stamina;
    public float GetMaxStamina() => m_maxStamina;
    public float GetEitr() => m_eitr;
    public float GetMaxEitr() => m_maxEitr;
    public float GetAdrenaline() => m_adrenaline;
    public float GetMaxAdrenaline() => m_maxAdrenaline;
    public float GetMaxCarryWeight() => m_maxCarryWeight;
    public Skills GetSkills() => m_skills;
    public Heightmap.Biome GetCurrentBiome() => Heightmap.FindBiome(transform.position);
    public bool IsPVPEnabled() => m_pvp;
    public void SetPVP(bool enabled) => m_pvp = enabled;

    [MethodImpl(NoInlining)] public override void UseStamina(float stamina) => m_stamina = Mathf.Clamp(m_stamina - stamina, 0f, m_maxStamina);
    [MethodImpl(NoInlining)] public override void AddStamina(float stamina) => m_stamina = Mathf.Clamp(m_stamina + stamina, 0f, m_maxStamina);
    [MethodImpl(NoInlining)] public override void UseEitr(float eitr) => m_eitr = Mathf.Clamp(m_eitr - eitr, 0f, m_maxEitr);
    [MethodImpl(NoInlining)] public override void AddEitr(float eitr) => m_eitr = Mathf.Clamp(m_eitr + eitr, 0f, m_maxEitr);
    [MethodImpl(NoInlining)] public override void AddAdrenaline(float adrenaline) => m_adrenaline = Mathf.Clamp(m_adrenaline + adrenaline, 0f, m_maxAdrenaline);
    /// <summary>
    /// flashBar is ignored here and in SetMaxEitr and SetMaxHealth below, whereas the game flashes
    /// the HUD bar when asked.
    /// </summary>
    [MethodImpl(NoInlining)] public void SetMaxStamina(float stamina, bool flashBar) { m_maxStamina = stamina; m_stamina = Mathf.Min(m_stamina, stamina); }
    [MethodImpl(NoInlining)] public void SetMaxEitr(float eitr, bool flashBar) { m_maxEitr = eitr; m_eitr = Mathf.Min(m_eitr, eitr); }
    [MethodImpl(NoInlining)] public void SetMaxHealth(float health, bool flashBar) => SetMaxHealth(health);
    [MethodImpl(NoInlining)] public void SetWeaponLoaded(ItemDrop.ItemData weapon) => m_weaponLoaded = weapon;

    /// <summary>Hotbar slot 1-8 is row 0, columns 0-7: food is eaten, other items equipped or taken out.</summary>
    [MethodImpl(NoInlining)]
    public void UseHotbarItem(int index)
    {
        ItemDrop.ItemData item = m_inventory.GetItemAt(index - 1, 0);
        if (item == null) return;
        if (item.m_equipped) UnequipItem(item);
        else if (item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable) EquipItem(item);
        else if (EatFood(item)) m_inventory.RemoveOneItem(item);
    }

    /// <summary>At most three foods, each one once.</summary>
    [MethodImpl(NoInlining)]
    public bool EatFood(ItemDrop.ItemData item)
    {
        // Eaten foods here only take up slots and count down; they never raise max health or
        // stamina as they do in the game. A food already eaten is refused until it runs out, where
        // the game lets it be eaten again once it has partly worn off.
        if (item == null || m_foods.Count >= 3 || m_foods.Exists(f => f.m_name == item.m_shared.m_name)) return false;
        m_foods.Add(new Food { m_name = item.m_shared.m_name, m_item = item, m_time = item.m_shared.m_foodBurnTime });
        return true;
    }

    [MethodImpl(NoInlining)] public void ClearFood() => m_foods.Clear();

    [MethodImpl(NoInlining)]
    public bool RemoveOneFood()
    {
        if (m_foods.Count == 0) return false;
        m_foods.RemoveAt(0);
        return true;
    }

    [MethodImpl(NoInlining)]
    public void SetGuardianPower(string name)
    {
        m_guardianPower = name;
        m_guardianSE = ObjectDB.instance?.GetStatusEffect(name);
    }

    /// <summary>Starts the power's cooldown and gives its effect, unless it is cooling down.</summary>
    [MethodImpl(NoInlining)]
    public bool StartGuardianPower()
    {
        if (m_guardianSE == null || m_guardianPowerCooldown > 0f) return false;
        m_guardianPowerCooldown = m_guardianSE.m_cooldown;
        m_seman.AddStatusEffect(m_guardianSE.Clone(), true);
        return true;
    }

    public void GetGuardianPowerHUD(out StatusEffect se, out float cooldown)
    {
        se = m_guardianSE;
        cooldown = m_guardianPowerCooldown;
    }

    // The game shows a message here; the level itself changed in Skills.
    [MethodImpl(NoInlining)] public void OnSkillLevelup(Skills.SkillType skill, float level) { }

    // The player's body stays where it fell.
    protected override void OnDeath() { }
}

public class BaseAI : MonoBehaviour
{
    /// <summary>Other factions are enemies; players fight players only when both have PvP on; tamed creatures side
    /// with players.</summary>
    public static bool IsEnemy(Character a, Character b)
    {
        if (a == null || b == null || a == b) return false;
        if (a.m_faction == b.m_faction) return a is Player pa && b is Player pb && pa.IsPVPEnabled() && pb.IsPVPEnabled();
        if ((a.IsTamed() && b.m_faction == Character.Faction.Players) || (b.IsTamed() && a.m_faction == Character.Faction.Players)) return false;
        return true;
    }
}

public class ZNetView : MonoBehaviour
{
    /// <summary>This machine's session: the owner id of the objects it owns.</summary>
    public static long s_sessionID = 1;
    public ZDO m_zdo;

    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => m_zdo != null && m_zdo.GetOwner() == s_sessionID;
    public ZDO GetZDO() => m_zdo;
}

/// <summary>A networked object's data; the stand-in has no network, so remote players' ZDOs hold what their own
/// sessions would have synced.</summary>
public class ZDO
{
    /// <summary>
    /// Only ints and longs, keyed by string name, are held here; the game's ZDO also stores floats,
    /// strings, vectors and more, keyed by hash.
    /// </summary>
    private readonly Dictionary<string, int> m_ints = new Dictionary<string, int>();
    private readonly Dictionary<string, long> m_longs = new Dictionary<string, long>();
    public long m_owner;

    public long GetOwner() => m_owner;
    public void SetOwner(long owner) => m_owner = owner;
    public void Set(string name, int value) => m_ints[name] = value;
    public void Set(string name, long value) => m_longs[name] = value;
    public int GetInt(string name, int defaultValue = 0) => m_ints.TryGetValue(name, out int v) ? v : defaultValue;
    public long GetLong(string name, long defaultValue = 0L) => m_longs.TryGetValue(name, out long v) ? v : defaultValue;
}

public class Skills
{
    public enum SkillType
    {
        None = 0, Swords = 1, Knives = 2, Clubs = 3, Polearms = 4, Spears = 5, Blocking = 6, Axes = 7, Bows = 8,
        Unarmed = 11, Pickaxes = 12, WoodCutting = 13, Crossbows = 14, Jump = 100, Sneak = 101, Run = 102, Swim = 103, All = 999
    }

    public class SkillDef
    {
        public SkillType m_skill;
    }

    public class Skill
    {
        public float m_level;
        public float m_accumulator;

        public float GetNextLevelRequirement() => MathF.Pow(MathF.Floor(m_level + 1f), 1.5f) * 0.5f + 0.5f;
        public float GetLevelPercentage() => m_level >= 100f ? 0f : Mathf.Clamp01(m_accumulator / GetNextLevelRequirement());
    }

    public Player m_player;
    public List<SkillDef> m_skills = new List<SkillDef>();
    public Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();

    public Skills(Player player) { m_player = player; }

    public Skill GetSkill(SkillType type)
    {
        if (!m_skillData.TryGetValue(type, out Skill skill)) m_skillData[type] = skill = new Skill();
        return skill;
    }

    /// <summary>Raises the named skill by value levels (0-100) and tells the player.</summary>
    public void CheatRaiseSkill(string name, float value)
    {
        // An unknown skill name throws here, whereas the game's cheat only reports that the skill
        // was not found.
        SkillType type = Enum.Parse<SkillType>(name, true);
        Skill skill = GetSkill(type);
        skill.m_level = Mathf.Clamp(skill.m_level + value, 0f, 100f);
        skill.m_accumulator = 0f;
        m_player.OnSkillLevelup(type, skill.m_level);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LowerAllSkills(float factor)
    {
        foreach (Skill skill in m_skillData.Values) { skill.m_level -= skill.m_level * factor; skill.m_accumulator = 0f; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void ResetSkill(SkillType skillType) => m_skillData.Remove(skillType);

    /// <summary>Brings every level back into 0-100.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RebalanceSkills()
    {
        foreach (Skill skill in m_skillData.Values) skill.m_level = Mathf.Clamp(skill.m_level, 0f, 100f);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void Clear() => m_skillData.Clear();
}

public class StatusEffect
{
    /// <summary>The effect's asset name, by which ObjectDB finds it; m_name is the shown, localizable name.</summary>
    public string name = string.Empty;
    public string m_name = string.Empty;
    public Sprite m_icon;
    /// <summary>Seconds it lasts; 0 lasts until removed.</summary>
    public float m_ttl;
    public float m_time;
    public float m_cooldown;

    public float GetRemaningTime() => m_ttl - m_time;
    public StatusEffect Clone() => (StatusEffect)MemberwiseClone();
}

public class SEMan
{
    public Character m_character;
    public List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character) { m_character = character; }

    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false) => Internal_AddStatusEffect(statusEffect, resetTime);

    /// <summary>An effect of the same name is kept (its time restarted when asked) rather than added twice.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public StatusEffect Internal_AddStatusEffect(StatusEffect statusEffect, bool resetTime)
    {
        StatusEffect existing = m_statusEffects.Find(e => e.m_name == statusEffect.m_name);
        if (existing != null)
        {
            if (resetTime) existing.m_time = 0f;
            return existing;
        }
        statusEffect.m_time = 0f;
        m_statusEffects.Add(statusEffect);
        return statusEffect;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool RemoveStatusEffect(StatusEffect se, bool quiet = false) => m_statusEffects.Remove(se);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool RemoveStatusEffect(int nameHash, bool quiet = false) => m_statusEffects.RemoveAll(e => e.m_name.GetHashCode() == nameHash) > 0;

    [MethodImpl(MethodImplOptions.NoInlining)] public void RemoveAllStatusEffects(bool quiet = false) => m_statusEffects.Clear();

    /// <summary>The effects that have an icon to show.</summary>
    public void GetHUDStatusEffects(List<StatusEffect> effects)
    {
        foreach (StatusEffect se in m_statusEffects) if (se.m_icon != null) effects.Add(se);
    }

    public void Update(float dt)
    {
        for (int i = m_statusEffects.Count - 1; i >= 0; i--)
        {
            StatusEffect se = m_statusEffects[i];
            se.m_time += dt;
            if (se.m_ttl > 0f && se.m_time >= se.m_ttl) RemoveStatusEffect(se);
        }
    }
}

public class ObjectDB
{
    public static ObjectDB instance;
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    public StatusEffect GetStatusEffect(string name) => m_StatusEffects.Find(se => se.name == name);
}

public class Attack
{
    public bool m_consumeItem;
}

public class ItemDrop
{
    public class ItemData
    {
        public enum ItemType
        {
            None, Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Ammo, Customization, Legs, Hands,
            Trophy, TwoHandedWeapon, Torch, Misc, Shoulder, Utility, Tool, AttachAtgeir, Fish, TwoHandedWeaponLeft
        }

        public class SharedData
        {
            public string m_name = string.Empty;
            public ItemType m_itemType;
            public Skills.SkillType m_skillType;
            public string m_ammoType = string.Empty;
            public bool m_useDurability;
            public float m_maxDurability = 100f;
            public Sprite[] m_icons = new Sprite[0];
            public float m_weight = 1f;
            public float m_foodBurnTime;
            public Attack m_attack = new Attack();
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public float m_durability = 100f;
        public bool m_equipped;
        public Vector2i m_gridPos;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();

        public Sprite GetIcon() => m_shared.m_icons.Length > 0 ? m_shared.m_icons[0] : null;
        public float GetDurabilityPercentage() => m_shared.m_maxDurability > 0f ? m_durability / m_shared.m_maxDurability : 1f;
        public float GetWeight() => m_shared.m_weight * m_stack;
        public bool IsTwoHanded() => m_shared.m_itemType == ItemType.TwoHandedWeapon ||
            m_shared.m_itemType == ItemType.TwoHandedWeaponLeft || m_shared.m_itemType == ItemType.Bow;
    }
}

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
}

public class Inventory
{
    public int m_width, m_height;
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public Action m_onChanged;

    public Inventory(int width, int height) { m_width = width; m_height = height; }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);

    public float GetTotalWeight()
    {
        float weight = 0f;
        foreach (ItemDrop.ItemData item in m_inventory) weight += item.GetWeight();
        return weight;
    }

    public bool AddItem(ItemDrop.ItemData item, int x, int y)
    {
        if (GetItemAt(x, y) != null) return false;
        item.m_gridPos = new Vector2i(x, y);
        m_inventory.Add(item);
        Changed();
        return true;
    }

    public bool RemoveOneItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Contains(item)) return false;
        if (--item.m_stack <= 0) m_inventory.Remove(item);
        Changed();
        return true;
    }

    public void Changed() => m_onChanged?.Invoke();
}

public class Heightmap
{
    public enum Biome { None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512 }

    /// <summary>The stand-in world's biomes lie in rings around its centre.</summary>
    public static Biome FindBiome(Vector3 point)
    {
        float distance = MathF.Sqrt(point.x * point.x + point.z * point.z);
        return distance < 1000f ? Biome.Meadows : distance < 2000f ? Biome.BlackForest : distance < 3000f ? Biome.Swamp :
            distance < 4000f ? Biome.Plains : distance < 5000f ? Biome.Mistlands : Biome.Ocean;
    }
}

public class Localization
{
    public static Localization instance;
    public Dictionary<string, string> m_translations = new Dictionary<string, string>();

    /// <summary>Replaces each $token with its translation, or with [token] when there is none.</summary>
    public string Localize(string text) => Regex.Replace(text, @"\$[\w.]+",
        m => m_translations.TryGetValue(m.Value.Substring(1), out string t) ? t : "[" + m.Value.Substring(1) + "]");
}
