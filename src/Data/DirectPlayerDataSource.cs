/*
 * Reads the local player's game state directly from its fields and methods and packs it into
 * snapshot objects for a HUD. It covers resources, the eight slots of inventory row zero as a
 * hotbar, an off-hand context slot, the forsaken power, foods, carry load, XP, HUD status effects
 * and navigation. A null player yields an empty snapshot. Fill methods first reset every entry of
 * the caller's array or list, so stale data never survives a refill.
 * ComputeHotbarVisualFingerprint hashes the same hotbar and context-slot data, so a caller can
 * compare two integers before refilling. The only state kept between calls is the cached biome
 * name; the config supplies the status-effect cap.
 */
using System.Collections.Generic;
using ZalraRo.Compatibility;
using ZalraRo.Config;
using UnityEngine;

namespace ZalraRo.Data
{
    internal sealed class DirectPlayerDataSource
    {
        private readonly GalaxyHudConfig _config;
        /// <summary>
        /// Caches the biome and its string so ReadNavigation calls ToString only when the biome
        /// changes. A null name means nothing has been cached yet.
        /// </summary>
        private Heightmap.Biome _lastBiome;
        private string _biomeName;

        public DirectPlayerDataSource(GalaxyHudConfig config)
        {
            _config = config;
        }

        public ResourceSnapshot ReadResources(Player player)
        {
            if (player == null) return new ResourceSnapshot();
            // Max health and stamina are floored at 1, so current/max is always defined. Eitr and
            // adrenaline maxima are floored at 0 instead, so a reader must treat a zero maximum as
            // "no such resource".
            return new ResourceSnapshot
            {
                Health = player.GetHealth(),
                MaxHealth = Mathf.Max(1f, player.GetMaxHealth()),
                Stamina = player.GetStamina(),
                MaxStamina = Mathf.Max(1f, player.GetMaxStamina()),
                Eitr = player.GetEitr(),
                MaxEitr = Mathf.Max(0f, player.GetMaxEitr()),
                Adrenaline = player.GetAdrenaline(),
                MaxAdrenaline = Mathf.Max(0f, player.GetMaxAdrenaline())
            };
        }

        public void FillHotbar(Player player, HotbarSlotSnapshot[] destination)
        {
            // Every slot is reset before the early return, so a null player or inventory leaves
            // all slots empty.
            for (int i = 0; i < destination.Length; i++) destination[i] = new HotbarSlotSnapshot();
            if (player == null || player.m_inventory == null ||
                player.m_inventory.m_inventory == null) return;

            var raw = player.m_inventory.m_inventory;
            // The destination needs at least eight entries, because any column 0–7 is written by
            // index. If two items share a grid cell, the later one in the list wins.
            for (int i = 0; i < raw.Count; i++)
            {
                ItemDrop.ItemData item = raw[i];
                if (item == null) continue;
                Vector2i grid = item.m_gridPos;
                // Only row 0, columns 0–7, count as hotbar. An item at (3,0) fills slot 3; an item
                // at (3,1) is ignored.
                if (grid.y != 0 || grid.x < 0 || grid.x >= 8) continue;
                ItemDrop.ItemData.SharedData shared = item.m_shared;
                bool durability = shared != null && shared.m_useDurability;
                // A slot is highlighted if its item is equipped, or is the current weapon, blocker
                // or ammo.
                bool selected = item.m_equipped || item == player.GetCurrentWeapon() ||
                    item == player.GetCurrentBlocker() || item == player.GetAmmoItem();
                // Items without durability report 1 (full), so a bar reading Durability01 needs no
                // special case.
                destination[grid.x] = new HotbarSlotSnapshot
                {
                    Item = item,
                    Icon = item.GetIcon(),
                    Stack = item.m_stack,
                    Durability01 = durability ? Mathf.Clamp01(item.GetDurabilityPercentage()) : 1f,
                    UsesDurability = durability,
                    Selected = selected,
                    HasItem = true,
                    Rarity = BrivovelItemRarityCompat.GetRarity(item)
                };
            }
        }

        /// <summary>
        /// Builds a 31-multiplier rolling hash over every field the hotbar draws. Int overflow
        /// wraps in C#'s default unchecked context, which is harmless for a change check.
        /// </summary>
        public int ComputeHotbarVisualFingerprint(Player player)
        {
            // Seeding with the palette revision changes the result when rarity colours change,
            // even if the items do not. Example: with revision 0 and an empty hotbar the result is
            // 17.
            int fingerprint = 17 + BrivovelItemRarityCompat.PaletteRevision;
            if (player == null || player.m_inventory == null ||
                player.m_inventory.m_inventory == null) return fingerprint;
            List<ItemDrop.ItemData> raw = player.m_inventory.m_inventory;
            for (int i = 0; i < raw.Count; i++)
            {
                ItemDrop.ItemData item = raw[i];
                if (item == null) continue;
                Vector2i grid = item.m_gridPos;
                if (grid.y != 0 || grid.x < 0 || grid.x >= 8)
                    continue;
                // Worked step: from 17, an item in column 2 gives 17*31+2 = 529 before its hash is
                // mixed in.
                fingerprint = fingerprint * 31 + grid.x;
                fingerprint = fingerprint * 31 + item.GetHashCode();
                fingerprint = fingerprint * 31 + item.m_stack;
                ItemDrop.ItemData.SharedData shared = item.m_shared;
                if (shared != null && shared.m_useDurability)
                    fingerprint = fingerprint * 31 +
                        Mathf.RoundToInt(item.GetDurabilityPercentage() * 1000f);
                fingerprint = fingerprint * 31 + (item.m_equipped ? 1 : 0);
                fingerprint = fingerprint * 31 + BrivovelItemRarityCompat.GetRarity(item);
            }
            // Uses ReadContextSlot itself, so the hash follows exactly the same visibility rules
            // as the drawn context slot.
            ContextSlotSnapshot context = ReadContextSlot(player);
            if (context.Visible && context.Item != null)
            {
                fingerprint = fingerprint * 31 + context.Item.GetHashCode();
                fingerprint = fingerprint * 31 + context.Stack;
                fingerprint = fingerprint * 31 + context.Rarity;
                fingerprint = fingerprint * 31 + Mathf.RoundToInt(context.Durability01 * 1000f);
            }
            return fingerprint;
        }

        /// <summary>
        /// Chooses what sits beside the hotbar: ammo for a ranged weapon, or a shield for a
        /// one-handed melee weapon. It shows nothing for two-handed melee, and nothing when the
        /// chosen item already sits in the hotbar.
        /// </summary>
        public ContextSlotSnapshot ReadContextSlot(Player player)
        {
            if (player == null) return new ContextSlotSnapshot();
            ItemDrop.ItemData weapon = player.GetCurrentWeapon();
            if (weapon == null || weapon.m_shared == null) return new ContextSlotSnapshot();
            ItemDrop.ItemData.SharedData shared = weapon.m_shared;
            // A weapon counts as ranged if it is a bow, uses the crossbow skill, or declares any
            // ammo type.
            bool ranged = shared.m_itemType == ItemDrop.ItemData.ItemType.Bow ||
                shared.m_skillType == Skills.SkillType.Crossbows ||
                !string.IsNullOrEmpty(shared.m_ammoType);
            ItemDrop.ItemData source;
            if (ranged)
            {
                // Falls back to the m_ammoItem field when GetAmmoItem returns null.
                source = player.GetAmmoItem() ?? player.m_ammoItem;
            }
            else
            {
                if (weapon.IsTwoHanded()) return new ContextSlotSnapshot();
                source = player.GetCurrentBlocker();
                // The blocker is kept only if it is a shield. Any other blocking item, such as a
                // weapon, is treated as no off-hand item.
                if (source != null &&
                    (source.m_shared == null ||
                     source.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Shield))
                    source = null;
            }
            // Items already in the primary hotbar are drawn there, so showing them again here
            // would duplicate them.
            if (source == null || IsInPrimaryHotbar(source)) return new ContextSlotSnapshot();
            bool durability = source.m_shared != null && source.m_shared.m_useDurability;
            return new ContextSlotSnapshot
            {
                Item = source,
                Icon = source.GetIcon(),
                Stack = source.m_stack,
                Durability01 = durability
                    ? Mathf.Clamp01(source.GetDurabilityPercentage()) : 1f,
                UsesDurability = durability,
                Visible = true,
                Rarity = BrivovelItemRarityCompat.GetRarity(source)
            };
        }

        /// <summary>
        /// Uses the same bounds as the FillHotbar filter. Change both together, or an item could
        /// show in both places or in neither.
        /// </summary>
        private static bool IsInPrimaryHotbar(ItemDrop.ItemData item)
        {
            if (item == null) return false;
            Vector2i grid = item.m_gridPos;
            return grid.y == 0 && grid.x >= 0 &&
                grid.x < 8;
        }

        public ForsakenPowerSnapshot ReadForsakenPower(Player player)
        {
            if (player == null) return new ForsakenPowerSnapshot();
            // The game fills the effect and its remaining cooldown through out parameters.
            player.GetGuardianPowerHUD(out StatusEffect effect, out float cooldown);
            return new ForsakenPowerSnapshot
            {
                Effect = effect,
                Icon = effect != null ? effect.m_icon : null,
                Name = effect != null ? Localize(effect.m_name) : string.Empty,
                CooldownRemaining = Mathf.Max(0f, cooldown),
                CooldownMaximum = effect != null ? Mathf.Max(0f, effect.m_cooldown) : 0f,
                Visible = effect != null || !string.IsNullOrEmpty(player.m_guardianPower)
            };
        }

        public void FillFoods(Player player, FoodSnapshot[] destination)
        {
            for (int i = 0; i < destination.Length; i++)
                destination[i] = new FoodSnapshot();
            if (player == null || player.m_foods == null) return;
            // Copies at most destination.Length foods. Extra foods are dropped, and slots left
            // over stay empty.
            int count = Mathf.Min(destination.Length, player.m_foods.Count);
            for (int i = 0; i < count; i++)
            {
                var food = player.m_foods[i];
                // A null food or a food without an item gives an invisible slot at that index,
                // keeping later foods in their positions.
                ItemDrop.ItemData item = food != null ? food.m_item : null;
                destination[i] = new FoodSnapshot
                {
                    Food = food,
                    Icon = item != null ? item.GetIcon() : null,
                    Visible = item != null
                };
            }
        }

        public CarrySnapshot ReadCarry(Player player)
        {
            if (player == null) return new CarrySnapshot();
            Inventory inventory = player.GetInventory();
            if (inventory == null) return new CarrySnapshot();
            return new CarrySnapshot
            {
                Weight = Mathf.Max(0f, inventory.GetTotalWeight()),
                MaxWeight = Mathf.Max(0f, player.GetMaxCarryWeight()),
                OccupiedSlots = inventory.GetAllItems().Count,
                TotalSlots = Mathf.Max(0, inventory.GetWidth() * inventory.GetHeight())
            };
        }

        public XpSnapshot ReadXp(Player player)
        {
            // Returns an empty snapshot when the plugin has no progress tracker or the tracker
            // returns null.
            return ZalraRoPlugin.Progress?.GetLocal(player) ?? new XpSnapshot();
        }

        public void FillHudStatusEffects(Player player, List<StatusEffect> destination)
        {
            // Cleared first, so a null player or status manager leaves the list empty.
            destination.Clear();
            if (player == null || player.m_seman == null) return;
            player.m_seman.GetHUDStatusEffects(destination);
            // The cap is at least 1, even if the config holds 0 or less. With a limit of 6 and 9
            // effects, indices 6–8 are removed.
            int limit = Mathf.Max(1, _config.MaxStatusEffects.Value);
            if (destination.Count > limit) destination.RemoveRange(limit, destination.Count - limit);
        }

        public NavigationSnapshot ReadNavigation(Player player)
        {
            if (player == null) return new NavigationSnapshot();
            Heightmap.Biome biome = player.GetCurrentBiome();
            Vector3 position = player.transform.position;
            float wind = 0f;
            if (EnvMan.instance != null)
            {
                Vector3 direction = EnvMan.instance.GetWindDir();
                // A near-zero wind vector leaves the angle at 0 rather than taking Atan2 of noise.
                if (direction.sqrMagnitude > 0.0001f)
                    wind = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
            }
            if (_biomeName == null || _lastBiome != biome)
            {
                _lastBiome = biome;
                _biomeName = biome.ToString();
            }
            return new NavigationSnapshot
            {
                Biome = biome,
                BiomeName = _biomeName,
                X = Mathf.RoundToInt(position.x),
                Y = Mathf.RoundToInt(position.y),
                MinuteOfDay = EnvMan.instance != null
                    ? Mathf.FloorToInt(Mathf.Repeat(EnvMan.instance.GetDayFraction(), 1f) * 1440f)
                    : -1,
                Z = Mathf.RoundToInt(position.z),
                WindAngle = wind
            };
        }

        public static string Localize(string value)
        {
            // Null input becomes an empty string, and an empty input is returned as is. Without a
            // localization instance the raw key is returned.
            if (string.IsNullOrEmpty(value) || Localization.instance == null) return value ?? string.Empty;
            string localized = Localization.instance.Localize(value);
            // Falls back to the raw key when localization yields nothing, so the HUD never shows a
            // blank name.
            return string.IsNullOrEmpty(localized) ? value : localized;
        }
    }
}
