// Stand-in for Norse Demigods' base types (gods, abilities, attributes, their status effects), written
// from DemigodPanel's callers; no combat and no real ability effects.
//
// How the roster (stubs/NorseDemigods/Roster/**) plugs in:
// - Each god is a `Demigod` subclass in NorseDemigods.Demigods. The roster implements
//   `static partial void AddGods(List<DemigodDefaults> gods)` of `public static partial class DemigodRoster`
//   and adds one DemigodDefaults per god (Name, Hidden, Type, DefaultAbilities, DefaultAttributes), in
//   the order the Pantheon lists them. It runs once, from the plug-in's Awake, after Configs is bound.
//   Each Awake then sets every god's kit back to the roster's, and an optional Demigods.yaml (DemigodsYaml.cs)
//   may change it.
//   Inside a Demigod subclass the simple name `DemigodDefaults` means the static list; write
//   `global::NorseDemigods.DemigodDefaults` there for the type.
// - Abilities derive DemigodAbility and set AbilityParameters and Icon in their constructor. Their cost
//   line comes from static ConfigEntry fields found by name on the ability's own class (any numeric
//   ConfigEntry): AbilityEnergyCost, AbilityEnergyRequired, AbilityEitrCost, AbilityCooldown,
//   AbilityDuration, EnergyDrainTimePeriod, InfusedAbilityCooldown, InfusedAbilityDuration,
//   InfusedAbilityEitrCostReduction. Bind them with `Configs.Bind(section, key, value)`; keys of costs
//   contain "Energy Cost", "Eitr Cost" or "Cooldown". Every member below is virtual where a god's class
//   may need its own; Execute() is what a cast does (the base spends, activates and cools down around it).
// - Attributes derive DemigodAttribute (levelled ones also implement ILevelableAttribute).
// - A god's infusion item: set DemigodDefaults.InfusionItem (prefab, e.g. "InfusedHammer"),
//   InfusionItemName (English name) and InfusionRecipe (ingredient prefab -> amount). The core makes the
//   item and its recipe in ObjectDB and, when that god's player eats it, adds AttributeInfusedAbilities.
//   Kvasir has none (DemigodKvasir.EnemyTokenToInfuseAbilities, a static ConfigEntry<string>, is read by
//   the core's kill hook). The every-god items (InfusedLiquidFrost, InfusedMorgenHeart) are the core's.
// - Inside any NorseDemigods.* namespace the name `NorseDemigods` means the plug-in class
//   NorseDemigods.NorseDemigods, so name the core's types unqualified (Configs, Resources, DemigodAbility ...).
// - Texts: DemigodDefaults.Overview (the riddle, "§ " bullets) goes into ND's Localization with the name.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using NorseDemigods.StatusEffects;
using UnityEngine;

namespace NorseDemigods
{
    /// <summary>The roster's hook: fills the god list once (implemented in Roster/).</summary>
    public static partial class DemigodRoster
    {
        static partial void AddGods(List<DemigodDefaults> gods);

        internal static void Fill(List<DemigodDefaults> gods) => AddGods(gods);
    }

    public class DemigodDefaults
    {
        public string Name;
        public bool Hidden;
        public Type Type;
        public List<DemigodAbility> DefaultAbilities = new List<DemigodAbility>();
        public List<DemigodAttribute> DefaultAttributes = new List<DemigodAttribute>();
        public string InfusionItem;
        public string InfusionItemName;
        public Dictionary<string, int> InfusionRecipe = new Dictionary<string, int>();
        public string Overview;
    }

    public class Demigod
    {
        /// <summary>
        /// Every god, hidden ones included: the same gods at each start of the plug-in, in a new list, with their
        /// kits as shipped or as Demigods.yaml changes them.
        /// </summary>
        public static List<global::NorseDemigods.DemigodDefaults> DemigodDefaults = new List<global::NorseDemigods.DemigodDefaults>();

        private static readonly List<global::NorseDemigods.DemigodDefaults> Shipped = new List<global::NorseDemigods.DemigodDefaults>();
        private static readonly Dictionary<string, (DemigodAbility[], DemigodAttribute[])> ShippedKits =
            new Dictionary<string, (DemigodAbility[], DemigodAttribute[])>();

        // Each player's god.
        internal static readonly Dictionary<Player, Demigod> Gods = new Dictionary<Player, Demigod>();

        public string DemigodName;
        public Player Owner;
        public Dictionary<Type, DemigodAbility> Abilities = new Dictionary<Type, DemigodAbility>();
        public Dictionary<Type, DemigodAttribute> DefaultAttributes = new Dictionary<Type, DemigodAttribute>();
        public Dictionary<Type, DemigodAttribute> DynamicAttributes = new Dictionary<Type, DemigodAttribute>();

        internal static void BuildDefaults()
        {
            if (Shipped.Count == 0)
            {
                DemigodRoster.Fill(Shipped);
                foreach (var god in Shipped) ShippedKits[god.Name] = (god.DefaultAbilities.ToArray(), god.DefaultAttributes.ToArray());
            }
            foreach (var god in Shipped)
            {
                god.DefaultAbilities = new List<DemigodAbility>(ShippedKits[god.Name].Item1);
                god.DefaultAttributes = new List<DemigodAttribute>(ShippedKits[god.Name].Item2);
            }
            DemigodsYaml.Apply(Shipped, ShippedKits);
            DemigodDefaults = new List<global::NorseDemigods.DemigodDefaults>(Shipped);
        }

        /// <summary>A live god for the player, with fresh ability and attribute instances.</summary>
        internal static Demigod Create(global::NorseDemigods.DemigodDefaults defaults, Player owner)
        {
            var god = (Demigod)Activator.CreateInstance(defaults.Type);
            god.DemigodName = defaults.Name;
            god.Owner = owner;
            foreach (DemigodAbility a in defaults.DefaultAbilities)
            {
                var copy = (DemigodAbility)Activator.CreateInstance(a.GetType());
                copy.AbilityParameters = a.AbilityParameters;
                copy.Demigod = god;
                god.Abilities[copy.GetType()] = copy;
            }
            // Teleport is every god's while it is enabled; no god's list holds it.
            if (global::NorseDemigods.Abilities.AbilityTeleport.EnableTeleport.Value)
                god.Abilities[typeof(global::NorseDemigods.Abilities.AbilityTeleport)] = new global::NorseDemigods.Abilities.AbilityTeleport
                {
                    AbilityParameters = new DemigodAbility.AbilityParametersStruct { AbilityType = DemigodAbility.AbilityType.TELEPORT },
                    Demigod = god,
                };
            foreach (DemigodAttribute t in defaults.DefaultAttributes)
            {
                var copy = (DemigodAttribute)Activator.CreateInstance(t.GetType());
                copy.Demigod = god;
                god.DefaultAttributes[copy.GetType()] = copy;
            }
            return god;
        }

        /// <summary>Hands the god to its owner and, for the local player, shows the tutorial (hooked by DemigodPanel).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GiveDemigodDefaultAbilities(Demigod demigod)
        {
            Gods[demigod.Owner] = demigod;
            if (demigod.Owner != Player.m_localPlayer) return;
            CustomUI.BuildMeters();
            CustomUI.ShowTutorial(demigod.Owner);
        }

        /// <summary>Takes the player's god away (hooked by DemigodPanel).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RevokeDemigod(Player player)
        {
            if (!Gods.TryGetValue(player, out Demigod god)) return;
            foreach (DemigodAbility a in god.Abilities.Values) a.Revoke();
            Gods.Remove(player);
        }
    }

    public class DemigodAbility
    {
        public enum AbilityType
        {
            PASSIVE, QUICK_ACTIVE, DEMIGOD_SPECIAL, QUICK_COMBO, DEMIGOD_SPECIAL_COMBO, TELEPORT,
            BLOCK_QUICK_ACTIVE, AIR_ACTIVE, BLOCK_SPECIAL
        }

        public struct AbilityParametersStruct
        {
            public AbilityType AbilityType;
            public Skills.SkillType[] SkillTypes;
            public object Properties;
        }

        public AbilityParametersStruct AbilityParameters;
        public Texture2D Icon;
        /// <summary>The god this ability belongs to; null on the defaults.</summary>
        public Demigod Demigod;

        protected float ActiveUntil = -1f;
        protected bool Draining;
        private float _drainClock;

        public Player Owner => Demigod != null ? Demigod.Owner : null;
        protected bool Infused => Owner != null && Helper.AreAbilitiesInfused(Owner);

        /// <summary>"AbilityLightningStrike" -> "Lightning Strike".</summary>
        public virtual string DisplayName => Words(GetType().Name, "Ability");

        public virtual int EnergyCost => (int)Setting("AbilityEnergyCost");
        public virtual int EnergyRequired => (int)Setting("AbilityEnergyRequired");
        public virtual int EitrCost =>
            Math.Max(0, (int)Setting("AbilityEitrCost") - (Infused ? (int)Setting("InfusedAbilityEitrCostReduction") : 0));
        public virtual float Cooldown => (float)(Infused && HasSetting("InfusedAbilityCooldown") ? Setting("InfusedAbilityCooldown") : Setting("AbilityCooldown"));
        public virtual float Duration => (float)(Infused && HasSetting("InfusedAbilityDuration") ? Setting("InfusedAbilityDuration") : Setting("AbilityDuration"));
        public virtual float EnergyDrainPeriod => (float)Setting("EnergyDrainTimePeriod");
        public virtual bool DrainsEnergy => EnergyDrainPeriod > 0f;
        public virtual bool IsChanneled => false;

        /// <summary>On for Duration after a cast, or while a draining ability runs.</summary>
        public virtual bool IsActive => Demigod != null && (Draining || Time.time < ActiveUntil);

        /// <summary>The key that casts it, from the hotkey settings.</summary>
        public KeyboardShortcut Hotkey
        {
            get
            {
                switch (AbilityParameters.AbilityType)
                {
                    case AbilityType.QUICK_ACTIVE: return Configs.HotkeyAbilityA.Value;
                    case AbilityType.DEMIGOD_SPECIAL: return Configs.HotkeyAbilityB.Value;
                    case AbilityType.QUICK_COMBO: return Configs.HotkeyAbilityC.Value;
                    case AbilityType.DEMIGOD_SPECIAL_COMBO: return Configs.HotkeyAbilityD.Value;
                    case AbilityType.TELEPORT: return Configs.HotkeyAbilityTeleport.Value;
                    default: return KeyboardShortcut.Empty;
                }
            }
        }

        /// <summary>What the cast does; the base spends, activates and cools down around it.</summary>
        public virtual void Execute() { }

        /// <summary>Called when the god is taken away.</summary>
        public virtual void Revoke() { ActiveUntil = -1f; Draining = false; }

        public virtual string GetTooltip()
        {
            var sb = new StringBuilder(DisplayName);
            if (EnergyCost > 0) sb.Append("\nEnergy: ").Append(EnergyCost);
            if (EitrCost > 0) sb.Append("\nEitr: ").Append(EitrCost);
            if (Cooldown > 0f) sb.Append("\nCooldown: ").Append(Cooldown).Append('s');
            if (Duration > 0f) sb.Append("\nDuration: ").Append(Duration).Append('s');
            return sb.ToString();
        }

        public virtual string GetStatusTooltip() =>
            Owner == null ? null : "Level " + Mathf.FloorToInt(Helper.DemigodLevel(Owner));

        public virtual string GetInfusedTooltip()
        {
            if (!HasSetting("InfusedAbilityCooldown") && !HasSetting("InfusedAbilityDuration")) return null;
            var sb = new StringBuilder("Infused:");
            if (HasSetting("InfusedAbilityCooldown")) sb.Append("\nCooldown: ").Append((float)Setting("InfusedAbilityCooldown")).Append('s');
            if (HasSetting("InfusedAbilityDuration")) sb.Append("\nDuration: ").Append((float)Setting("InfusedAbilityDuration")).Append('s');
            return sb.ToString();
        }

        /// <summary>
        /// One cast: refused while cooling down or short of energy or eitr; spends both, runs
        /// Execute, sets IsActive for Duration, then adds the cooldown status effect.
        /// </summary>
        public bool TryCast()
        {
            Player player = Owner;
            if (player == null || player.IsDead()) return false;
            if (DrainsEnergy && Draining) { Draining = false; return true; }   // a second press stops a drain
            SEMan seman = player.GetSEMan();
            if (seman.HaveStatusEffect((GetType().Name + "Cooldown").GetStableHashCode())) return false;
            if (!Helper.TryGetDemigodStatusEffect(player, out SE_Demigod energy)) return false;
            if (energy.Energy < Math.Max(EnergyRequired, EnergyCost) || player.m_eitr < EitrCost) return false;

            energy.Energy -= EnergyCost;
            player.m_eitr -= EitrCost;
            Execute();
            if (Duration > 0f) ActiveUntil = Time.time + Duration;
            if (DrainsEnergy) { Draining = true; _drainClock = 0f; }
            if (Cooldown > 0f) seman.AddStatusEffect(SE_Ability_Cooldown.CreateAbilityCooldownStatusEffect(this));
            return true;
        }

        /// <summary>Per frame: drains a draining ability's energy, one point per EnergyDrainPeriod.</summary>
        internal void Tick(float dt, SE_Demigod energy)
        {
            if (!Draining) return;
            if (EnergyDrainPeriod <= 0f) { Draining = false; return; }
            _drainClock += dt;
            while (Draining && _drainClock >= EnergyDrainPeriod)
            {
                _drainClock -= EnergyDrainPeriod;
                if (energy == null || energy.Energy <= 0) Draining = false;
                else energy.Energy--;
            }
        }

        // ---- settings found by name on the concrete class ----

        public bool HasSetting(string field) => Entry(GetType(), field) != null;

        /// <summary>A numeric static ConfigEntry of this class by field name; 0 when there is none.</summary>
        public double Setting(string field)
        {
            ConfigEntryBase entry = Entry(GetType(), field);
            object value = entry?.BoxedValue;
            return value == null ? 0d : value is bool b ? (b ? 1d : 0d) : Convert.ToDouble(value);
        }

        internal static ConfigEntryBase Entry(Type type, string field)
        {
            for (; type != null; type = type.BaseType)
            {
                FieldInfo f = type.GetField(field, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null && typeof(ConfigEntryBase).IsAssignableFrom(f.FieldType)) return f.GetValue(null) as ConfigEntryBase;
            }
            return null;
        }

        internal static string Words(string name, string prefix)
        {
            if (name.StartsWith(prefix)) name = name.Substring(prefix.Length);
            return Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ");
        }
    }

    public class DemigodAttribute
    {
        public Demigod Demigod;

        public virtual string DisplayName => DemigodAbility.Words(GetType().Name, "Attribute");

        public virtual string GetTooltip() => DisplayName;

        /// <summary>The trait as it stands: its level when it has one, then each of its settings; null when it has neither.</summary>
        public virtual string GetStatusTooltip()
        {
            var sb = new StringBuilder();
            if (this is ILevelableAttribute l) sb.Append(DisplayName).Append(' ').Append(l.AttributeLevel).Append('/').Append(l.AttributeMaxLevel);
            foreach (FieldInfo f in GetType().GetFields(BindingFlags.Static | BindingFlags.Public))
                if (f.GetValue(null) is ConfigEntryBase entry)
                    sb.Append(sb.Length > 0 ? "\n" : string.Empty).Append(DemigodAbility.Words(f.Name, string.Empty)).Append(": ").Append(Convert.ToString(entry.BoxedValue, System.Globalization.CultureInfo.InvariantCulture));
            return sb.Length > 0 ? sb.ToString() : null;
        }
    }

    public interface ILevelableAttribute
    {
        int AttributeLevel { get; }
        int AttributeMaxLevel { get; }
    }

    /// <summary>The demigod's status effect: it holds the energy.</summary>
    public class SE_Demigod : StatusEffect
    {
        public const string EffectName = "SE_Demigod";

        public int Energy;
        private float _regenClock;

        public static int GetMaxEnergy(Player player)
        {
            int energy = Helper.EnergyFromLevel(Helper.DemigodLevel(player));
            if (player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectInfusedBeltStrength))
                energy += Configs.InfusedMegingjordIncreasedEnergy.Value;
            return energy;
        }

        /// <summary>Seconds per regenerated point: the setting, 0 when regeneration is off.</summary>
        public static float GetEnergyPassiveRegenerationTimePeriod(Player player) =>
            Math.Max(0f, Configs.EnergyRegenerationPeriod.Value);

        /// <summary>Per frame: one point back every period, up to the maximum.</summary>
        internal void Regenerate(Player player, float dt)
        {
            int max = GetMaxEnergy(player);
            float period = GetEnergyPassiveRegenerationTimePeriod(player);
            if (Energy >= max || period <= 0f) { _regenClock = 0f; Energy = Math.Min(Energy, max); return; }
            _regenClock += dt;
            while (_regenClock >= period && Energy < max) { _regenClock -= period; Energy++; }
        }
    }
}

namespace NorseDemigods.StatusEffects
{
    public class SE_Ability_Cooldown : StatusEffect
    {
        /// <summary>The cooldown of one cast, named &lt;AbilityClass&gt;Cooldown; the caller adds it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SE_Ability_Cooldown CreateAbilityCooldownStatusEffect(DemigodAbility ability)
        {
            var se = ScriptableObject.CreateInstance<SE_Ability_Cooldown>();
            se.name = ability.GetType().Name + "Cooldown";
            se.m_name = ability.DisplayName;
            se.m_ttl = ability.Cooldown;
            se.m_icon = Helper.Sprite(ability.Icon ?? Resources.IconValkyrie);
            return se;
        }
    }
}
