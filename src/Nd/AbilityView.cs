/*
 * Builds read-only descriptions of live Norse Demigods abilities for the panel: their grouping and
 * hotkey order, eitr, energy, cooldown and duration, the weapon they are cast with, their key
 * labels and their icons. Cost and icon lookups use reflection on the ability types, and the
 * results are kept in static dictionaries keyed by type, resource name or spec string, so each
 * lookup is paid once. Icons are resolved in a fixed order: embedded panel icons, then the
 * ability's own texture, then the themed or plain IconTable entry, then the fallback. The embedded
 * resource list must be read by EnsureOwnIcons before any embedded file is loaded.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using DemigodPanel.Diagnostics;
using DemigodPanel.Logic;
using Jotunn.Managers;
using NorseDemigods;
using NorseDemigods.Abilities;
using UnityEngine;

namespace DemigodPanel.Nd
{
  // Read-only views over a live ability: how it behaves, what it needs, and how it is shown.
  internal static class AbilityView
  {
    // Shown when nothing better is found for an ability.
    private static Sprite _fallback;
    /// <summary>
    /// Keyed by IconTable spec string. Only non-null sprites are stored, so a spec that failed to
    /// resolve is tried again on the next call.
    /// </summary>
    private static readonly Dictionary<string, Sprite> SpriteCache = new Dictionary<string, Sprite>();
    /// <summary>
    /// Keyed by the ability's own texture, so each texture is turned into a sprite once and shared
    /// by every ability that uses it.
    /// </summary>
    private static readonly Dictionary<Texture2D, Sprite> TextureSprites = new Dictionary<Texture2D, Sprite>();
    // Ability type, optionally followed by ":" and a theme, to an ND texture ("nd:") or a status
    // effect whose icon is taken ("se:").
    private static readonly Dictionary<string, string> IconTable = new Dictionary<string, string>
    {
      { "AbilityBlast", "nd:IconAbilityBlast" },
      { "AbilityBlink", "nd:IconAbilityDashPurple" },
      { "AbilityBloodSlash", "nd:IconAbilitySharpSlash" },
      { "AbilityBomb", "nd:IconAbilityBomb" },
      { "AbilityBurningGround", "nd:IconAbilityBurningGround" },
      { "AbilityCharm", "nd:IconAbilityCharm" },
      { "AbilityCleave", "nd:IconAbilityCleave" },
      { "AbilityCombustion", "nd:IconAbilityDashRed" },
      { "AbilityCrush:FIRE", "nd:IconAbilityCrushRed" },
      { "AbilityCrush", "nd:IconAbilityCrushBlue" },
      { "AbilityDarkAura", "nd:IconAbilityDarkAura" },
      { "AbilityDash:NATURE", "nd:IconAbilityDashGreen" },
      { "AbilityDash", "nd:IconAbilityDashBlue" },
      { "AbilityDrainBlood", "nd:IconAbilitySacrifice" },
      { "AbilityElementalGolem", "nd:IconAbilityStoneGolem" },
      { "AbilityElementalShield", "nd:IconAbilityHolyShield" },
      { "AbilityEnergyWisp", "nd:IconAbilityEnergyWisp" },
      { "AbilityFrostNova", "nd:IconAbilityFrostNova" },
      { "AbilityHolyConjuration", "nd:IconAbilityHolyConjuration" },
      { "AbilityHolyHeal", "nd:IconAbilityHolyHeal" },
      { "AbilityHolySun", "nd:IconAbilityHolySun" },
      { "AbilityInfusedArrow", "nd:IconAbilityInfusedArrow" },
      { "AbilityLightningStorm", "nd:IconAbilityLightningStorm" },
      { "AbilityMeteor", "nd:IconAbilityMeteor" },
      { "AbilityMinions", "nd:IconAbilityMinions" },
      { "AbilityNanoCube", "nd:IconAbilityNanoCube" },
      { "AbilityNatureWisp", "nd:IconAbilityNatureWisp" },
      { "AbilityNeck", "nd:IconAbilityNeck" },
      { "AbilityPoisonCloud", "nd:IconAbilityPoisonCloud" },
      { "AbilityRestoration:ARCANE", "nd:IconAbilityRestorationPurple" },
      { "AbilityRestoration", "nd:IconAbilityRestorationBlue" },
      { "AbilitySacrifice", "nd:IconAbilitySacrifice" },
      { "AbilitySenseCreatures", "nd:IconAbilitySenseCreatures" },
      { "AbilitySharpMist:ARCANE", "nd:IconAbilitySharpMistPurple" },
      { "AbilitySharpMist:NATURE", "nd:IconAbilitySharpMistGreen" },
      { "AbilitySharpMist", "nd:IconAbilitySharpMistBlue" },
      { "AbilitySlash:FIRE", "nd:IconAbilitySlashRed" },
      { "AbilitySlash", "nd:IconAbilitySlashBlue" },
      { "AbilitySoar", "nd:IconAbilitySoar" },
      { "AbilityStagger", "nd:IconAbilityStagger" },
      { "AbilityStoneShield", "nd:IconAbilityHolyShield" },
      { "AbilitySurtling", "nd:IconAbilitySurtling" },
      { "AbilityTelekinesis", "nd:IconAbilityTelekinesis" },
      { "AbilityTeleport", "nd:IconAbilityTeleport" },
      { "AbilityTornado", "nd:IconAbilityTornado" },
      { "AbilityVortex", "nd:IconAbilityVortex" },
      { "AbilityWarp", "nd:IconAbilityWarp" },
      { "AbilityWaterSphere", "nd:IconWaterSphere" },
      { "AbilityWhirlwind", "nd:IconAbilityWhirlwind" },
      { "AbilityWindShield", "nd:IconAbilityWindShield" },
      { "AbilityWolf", "nd:IconAbilityWolf" },
      { "AbilityEnraged", "se:Potion_bzerker" },
      { "AbilityHealOverTime", "se:Potion_health_lingering" },
      { "AbilityLightningAura", "se:Lightning" },
      { "AbilityDecayAura", "se:Poison" },
      { "AbilityIceshards", "se:Frost" },
      { "AbilityFireball", "se:Burning" },
      { "AbilityAcidBolt", "se:Poison" },
      { "AbilityArcaneBolt", "se:Spirit" },
      { "AbilityHolyStrike", "se:Spirit" },
      { "AbilityLightningStrike", "se:Lightning" },
      { "AbilityLightningBolt", "se:Lightning" },
      { "AbilityLightningTorpedo", "se:Lightning" },
      { "AbilityPoisonJavelin", "se:Poison" },
    };

    // The attack abilities, whose cost is worked out as an attack (see FromAttack).
    private const string Strike = "AbilityLightningStrike";
    private const string Torpedo = "AbilityLightningTorpedo";
    /// <summary>
    /// Holy Strike is not in AttackEitr: Eitr still reads its cost through GetAbilityEitrCost, but
    /// reports it as a plain cost rather than through FromAttack.
    /// </summary>
    private const string HolyStrike = "AbilityHolyStrike";
    /// <summary>
    /// Matched against the ability's runtime type name, so a subclass with another name is not
    /// treated as an attack.
    /// </summary>
    private static readonly HashSet<string> AttackEitr = new HashSet<string>
    {
      "AbilityAcidBolt", "AbilityArcaneBolt", "AbilityFireball", "AbilityIceshards",
      "AbilityLightningBolt", "AbilityLightningStrike", "AbilityLightningTorpedo", "AbilityPoisonJavelin",
    };

    // The public GetAbilityEitrCost(bool) of each ability type, looked up once per type; null when
    // the type has none.
    private static readonly Dictionary<Type, MethodInfo> EitrGetters = new Dictionary<Type, MethodInfo>();
    /// <summary>
    /// Shared argument arrays for GetAbilityEitrCost(bool), so Eitr does not build a new array on
    /// each call.
    /// </summary>
    private static readonly object[] NotInfused = { false };
    private static readonly object[] Infused = { true };

    /// <summary>
    /// Teleport and the three weapon- or air-bound types get their own kinds; every other type,
    /// PASSIVE included, counts as a slot ability, and Sorted is what removes passives.
    /// </summary>
    public static AbilityKind Kind(DemigodAbility ability)
    {
      switch (ability.AbilityParameters.AbilityType)
      {
        case DemigodAbility.AbilityType.TELEPORT:
          return AbilityKind.Teleport;
        case DemigodAbility.AbilityType.BLOCK_QUICK_ACTIVE:
        case DemigodAbility.AbilityType.AIR_ACTIVE:
        case DemigodAbility.AbilityType.BLOCK_SPECIAL:
          return AbilityKind.Special;
        default:
          return AbilityKind.Slot;
      }
    }

    // Groups bubbles by hotkey: A, B, C, D, block attack, block special, air, teleport.
    public static int Order(DemigodAbility ability)
    {
      switch (ability.AbilityParameters.AbilityType)
      {
        case DemigodAbility.AbilityType.QUICK_ACTIVE:
          return 0;
        case DemigodAbility.AbilityType.DEMIGOD_SPECIAL:
          return 1;
        case DemigodAbility.AbilityType.QUICK_COMBO:
          return 2;
        case DemigodAbility.AbilityType.DEMIGOD_SPECIAL_COMBO:
          return 3;
        case DemigodAbility.AbilityType.BLOCK_QUICK_ACTIVE:
          return 4;
        case DemigodAbility.AbilityType.BLOCK_SPECIAL:
          return 5;
        case DemigodAbility.AbilityType.AIR_ACTIVE:
          return 6;
        case DemigodAbility.AbilityType.TELEPORT:
          return 7;
        default:
          // Any type not listed sorts after teleport.
          return 8;
      }
    }

    /// <summary>
    /// Null input gives an empty list; null entries and PASSIVE abilities are dropped before
    /// sorting.
    /// </summary>
    public static List<DemigodAbility> Sorted(IEnumerable<DemigodAbility> abilities)
    {
      List<DemigodAbility> sorted = new List<DemigodAbility>();
      if (abilities != null)
      {
        foreach (DemigodAbility ability in abilities)
        {
          if (ability != null && ability.AbilityParameters.AbilityType != DemigodAbility.AbilityType.PASSIVE)
            sorted.Add(ability);
        }
      }
      // List.Sort is not stable, so abilities with the same Order value can come out in any
      // relative order.
      sorted.Sort((x, y) => Order(x).CompareTo(Order(y)));
      return sorted;
    }

    // The cost the ability itself reports for a cast, read through its GetAbilityEitrCost(bool) where
    // it has one; the attack abilities go on through FromAttack.
    public static EitrUse Eitr(DemigodAbility ability, Player player, bool infused)
    {
      // A null ability yields the default EitrUse.
      if (ability == null)
        return default(EitrUse);
      Type type = ability.GetType();
      bool attack = AttackEitr.Contains(type.Name);
      // Ordinary abilities take EitrCost as it stands, with no reflection.
      if (!attack && type.Name != HolyStrike)
        return EitrUse.ByNd(ability.EitrCost);
      int cost = ability.EitrCost;
      MethodInfo getter;
      // The lookup result is cached even when it is null, so a type without the method is searched
      // only once.
      if (!EitrGetters.TryGetValue(type, out getter))
      {
        getter = type.GetMethod("GetAbilityEitrCost", BindingFlags.Instance | BindingFlags.Public,
          null, new Type[] { typeof(bool) }, null);
        EitrGetters[type] = getter;
      }
      // If the call throws, or its result is not an int, the exception is swallowed and cost stays
      // at EitrCost.
      try
      {
        if (getter != null)
          cost = (int)getter.Invoke(ability, infused ? Infused : NotInfused);
      }
      catch (Exception) { }
      // Only Holy Strike reaches this point without being an attack, so the getter's value is
      // reported as a plain cost.
      if (!attack)
        return EitrUse.ByNd(cost);
      return FromAttack(type.Name, cost, player);
    }

    // The same outcome from a nominal cost held in settings.
    public static EitrUse EitrFromSetting(string typeName, double cost, Player player)
    {
      // Holy Strike takes this plain branch here too. Only the names in AttackEitr go through
      // FromAttack.
      if (!AttackEitr.Contains(typeName))
        return EitrUse.ByNd(cost);
      return FromAttack(typeName, cost, player);
    }

    // Lightning Strike and Lightning Torpedo charge by the Unarmed skill; Torpedo reserves only its
    // base cost.
    private static EitrUse FromAttack(string typeName, double cost, Player player)
    {
      // A negative cost is treated as zero.
      cost = Math.Max(0, cost);
      // Attacks other than Strike and Torpedo use the nominal cost both as the charge and as the
      // amount reserved.
      if (typeName != Strike && typeName != Torpedo)
        return new EitrUse(cost, cost, true);
      // Without a player, the charge is worked out as if the Unarmed skill were 0.
      double skill = player != null ? NdBridge.SkillLevel(player, Skills.SkillType.Unarmed) : 0;
      double charge = EitrMath.AttackCharge(cost, skill);
      // With a clamped cost of 20, Torpedo gives EitrUse(charge, 20, true), reserving only the
      // base cost. Strike reserves the full skill-based charge.
      return new EitrUse(charge, typeName == Torpedo ? cost : charge, true);
    }

    /// <summary>
    /// The larger of the energy the ability requires and the energy it spends. For example,
    /// required 50 and cost 30 gives 50. An infused Charm needs none.
    /// </summary>
    public static int EnergyNeeded(DemigodAbility ability, bool infused)
    {
      if (infused && ability is AbilityCharm)
        return 0;
      return Math.Max(ability.EnergyRequired, ability.EnergyCost);
    }

    // Infused values come from ND's settings where present.
    public static float Cooldown(DemigodAbility ability, bool infused)
    {
      double value;
      // The key is the runtime type name plus a suffix, for example
      // "AbilityMeteor.InfusedAbilityCooldown". If the cast is not infused or the key is absent,
      // the ability's own cooldown is used.
      if (infused && NdSettings.Instance.TryGet(ability.GetType().Name + ".InfusedAbilityCooldown", out value))
        return (float)value;
      return ability.Cooldown;
    }

    public static float Duration(DemigodAbility ability, bool infused)
    {
      double value;
      // Same lookup as Cooldown, with the ".InfusedAbilityDuration" suffix.
      if (infused && NdSettings.Instance.TryGet(ability.GetType().Name + ".InfusedAbilityDuration", out value))
        return (float)value;
      return ability.Duration;
    }

    // The context an ability is cast in: the air, or for the block abilities the weapon named by
    // their first skill.
    public static string SpecialContext(DemigodAbility ability)
    {
      switch (ability.AbilityParameters.AbilityType)
      {
        case DemigodAbility.AbilityType.AIR_ACTIVE:
          return Loc.T("$dgp_ctx_air");
        case DemigodAbility.AbilityType.BLOCK_QUICK_ACTIVE:
        case DemigodAbility.AbilityType.BLOCK_SPECIAL:
          // Only the first listed skill decides the context. A missing or empty list gives no
          // context.
          Skills.SkillType[] skills = ability.AbilityParameters.SkillTypes;
          if (skills == null || skills.Length == 0)
            return null;
          switch (skills[0])
          {
            case Skills.SkillType.Unarmed:
              // Among Unarmed-keyed abilities, Lightning Strike and Iceshards get the bare-hands
              // label and all others get the unarmed one.
              return Loc.T(ability is AbilityLightningStrike || ability is AbilityIceshards ? "$dgp_ctx_bare" : "$dgp_ctx_unarmed");
            case Skills.SkillType.Bows:
            case Skills.SkillType.Crossbows:
              return Loc.T("$dgp_ctx_bow");
            case Skills.SkillType.Spears:
              return Loc.T("$dgp_ctx_spear");
            case Skills.SkillType.Knives:
              return Loc.T("$dgp_ctx_knife");
            default:
              return null;
          }
        default:
          return null;
      }
    }

    // Whether a block ability can be cast with a weapon of the given skill.
    public static bool WeaponFits(DemigodAbility ability, Skills.SkillType skill)
    {
      switch (ability.AbilityParameters.AbilityType)
      {
        case DemigodAbility.AbilityType.BLOCK_SPECIAL:
        case DemigodAbility.AbilityType.BLOCK_QUICK_ACTIVE:
          Skills.SkillType[] skills = ability.AbilityParameters.SkillTypes;
          // A null skill list means any weapon fits. An empty array matches nothing and returns
          // false.
          if (skills == null)
            return true;
          foreach (Skills.SkillType s in skills)
          {
            // Infused Arrow keys on Bows but is cast with a crossbow too.
            if (s == skill || (s == Skills.SkillType.Bows && skill == Skills.SkillType.Crossbows && ability is AbilityInfusedArrow))
              return true;
          }
          return false;
      }
      // Abilities that are not block abilities fit any weapon.
      return true;
    }

    // The hotkey an ability answers to, as a label; C and D fall back to block plus A and B when unbound.
    public static string KeyLabelOf(DemigodAbility ability)
    {
      switch (ability.AbilityParameters.AbilityType)
      {
        case DemigodAbility.AbilityType.QUICK_ACTIVE:
          return Label(NdBridge.HotkeyA);
        case DemigodAbility.AbilityType.DEMIGOD_SPECIAL:
          return Label(NdBridge.HotkeyB);
        case DemigodAbility.AbilityType.QUICK_COMBO:
          // When hotkey C has no main key, the label becomes the block label plus "+" plus hotkey
          // A's label. D falls back to B in the same way.
          return NdBridge.HotkeyC.MainKey == KeyCode.None ? Loc.T("$dgp_key_block") + "+" + Label(NdBridge.HotkeyA) : Label(NdBridge.HotkeyC);
        case DemigodAbility.AbilityType.DEMIGOD_SPECIAL_COMBO:
          return NdBridge.HotkeyD.MainKey == KeyCode.None ? Loc.T("$dgp_key_block") + "+" + Label(NdBridge.HotkeyB) : Label(NdBridge.HotkeyD);
        case DemigodAbility.AbilityType.TELEPORT:
          return Label(NdBridge.HotkeyTeleport);
        case DemigodAbility.AbilityType.BLOCK_QUICK_ACTIVE:
          // A block quick active is cast with the secondary attack alone. Block special and air
          // prepend the block or air label.
          return SecondaryLabel();
        case DemigodAbility.AbilityType.BLOCK_SPECIAL:
          return Loc.T("$dgp_key_block") + "+" + SecondaryLabel();
        case DemigodAbility.AbilityType.AIR_ACTIVE:
          return Loc.T("$dgp_key_air") + "+" + SecondaryLabel();
      }
      // Passive and any other unlisted type get an empty label.
      return string.Empty;
    }

    public static string Label(KeyboardShortcut shortcut)
    {
      // Modifiers are passed by their KeyCode names, in the order the shortcut lists them.
      List<string> modifiers = new List<string>();
      foreach (KeyCode modifier in shortcut.Modifiers)
        modifiers.Add(modifier.ToString());
      return KeyLabel.Of(shortcut.MainKey.ToString(), modifiers);
    }

    // Attacks ride the game's own SecondaryAttack binding; showing a hardcoded mouse button would be
    // wrong as soon as the player has rebound it.
    private static string SecondaryLabel()
    {
      // With no ZInput instance, bound is null and the label falls back to Mouse2, the same as an
      // empty binding.
      string bound = ZInput.instance != null ? ZInput.instance.GetBoundKeyString("SecondaryAttack", true) : null;
      switch (bound)
      {
        case "$button_mouse0": return KeyLabel.Of("Mouse0");
        case "$button_mouse1": return KeyLabel.Of("Mouse1");
        case "$button_mouse2":
        case "":
        case null:
          return KeyLabel.Of("Mouse2");
      }
      // Any other binding string is passed through Loc.T as a localization token.
      return Loc.T(bound);
    }

    public static int CooldownHash(DemigodAbility ability)
    {
      // Stable hash of the runtime type name plus "Cooldown", for example "AbilityMeteorCooldown",
      // so the value does not depend on the process.
      return (ability.GetType().Name + "Cooldown").GetStableHashCode();
    }

    // The panel's own icon when one ships for this ability, otherwise the ability's own texture, then
    // the table entry for its theme or its type, then the fallback.
    public static Sprite Icon(DemigodAbility ability, string godKey = null)
    {
      if (ability == null)
        return Fallback();
      // Without an explicit god key, the ability's demigod name is used, or null when it has no
      // demigod.
      Sprite own = OwnIcon(ability, godKey ?? (ability.Demigod != null ? ability.Demigod.DemigodName : null));
      if (own != null)
        return own;
      if (ability.Icon != null)
      {
        Sprite sprite;
        // A cached sprite that is now null, for example one that has been destroyed, is rebuilt
        // from the texture.
        if (!TextureSprites.TryGetValue(ability.Icon, out sprite) || sprite == null)
        {
          sprite = ability.Icon.ToSprite();
          TextureSprites[ability.Icon] = sprite;
        }
        return sprite;
      }
      string ability_name = ability.GetType().Name;
      string spec = null;
      string theme = Theme(ability);
      // A themed entry wins. AbilityCrush with theme FIRE looks up "AbilityCrush:FIRE". If a
      // themed entry exists but fails to resolve, the fallback is returned without trying the
      // plain entry.
      if (theme != null && IconTable.TryGetValue(ability_name + ":" + theme, out spec))
        return Resolve(spec) ?? Fallback();
      if (!IconTable.TryGetValue(ability_name, out spec))
        return Fallback();
      return Resolve(spec) ?? Fallback();
    }

    // Icons the panel ships itself, embedded under Assets/Icons as <Ability>_<God>.png,
    // <Ability>_<Theme>.png or <Ability>.png, are used in preference to the game's.
    private const string OwnIconPrefix = "DemigodPanel.Assets.Icons.";
    private const string GodIconPrefix = "DemigodPanel.Assets.GodIcons.";
    /// <summary>
    /// A negative mip bias makes sampling prefer the sharper mip levels when icons are drawn small.
    /// </summary>
    private const float IconMipBias = -0.5f;
    /// <summary>
    /// Keyed by "name|theme|god". Misses are stored as null too, so a failed search is not
    /// repeated.
    /// </summary>
    private static readonly Dictionary<string, Sprite> OwnIcons = new Dictionary<string, Sprite>();
    private static readonly Dictionary<string, Sprite> GodIconCache = new Dictionary<string, Sprite>();
    /// <summary>
    /// Keyed by full resource name and shared by ability, companion and god icons, so each embedded
    /// file is decoded at most once.
    /// </summary>
    private static readonly Dictionary<string, Sprite> OwnIconFiles = new Dictionary<string, Sprite>();
    // The embedded icon names, read once.
    private static HashSet<string> _ownIconResources;

    private static Sprite OwnIcon(DemigodAbility ability, string god)
    {
      EnsureOwnIcons();
      // With no embedded icons, this returns early without touching the cache.
      if (_ownIconResources.Count == 0)
        return null;
      string name = ability.GetType().Name;
      // The "Ability" prefix is dropped to form file names. AbilityCrush with theme FIRE and no
      // god gives the key "Crush||"-style entry "Crush|FIRE|" and tries Crush_FIRE.png, then
      // Crush.png.
      if (name.StartsWith("Ability"))
        name = name.Substring("Ability".Length);
      string theme = Theme(ability);
      string key = name + "|" + theme + "|" + god;
      Sprite sprite;
      if (OwnIcons.TryGetValue(key, out sprite))
        return sprite;
      sprite = null;
      // The order is god-specific file first, then theme file, then plain file, and the first one
      // that loads wins.
      if (god != null)
        sprite = LoadOwnCached(OwnIconPrefix + name + "_" + god + ".png");
      if (sprite == null && theme != null)
        sprite = LoadOwnCached(OwnIconPrefix + name + "_" + theme + ".png");
      if (sprite == null)
        sprite = LoadOwnCached(OwnIconPrefix + name + ".png");
      OwnIcons[key] = sprite;
      return sprite;
    }

    // Companion icons ship as "Companion_<Name>_<God>.png" or "Companion_<Name>.png" under Assets/Icons.
    public static Sprite CompanionIcon(string name, string god)
    {
      // The resource list must exist before LoadOwnCached reads it. Unlike OwnIcon, there is no
      // early return on an empty list, because LoadOwnCached already returns null for names that
      // are not listed.
      EnsureOwnIcons();
      string key = "Companion|" + name + "|" + god;
      Sprite sprite;
      if (OwnIcons.TryGetValue(key, out sprite))
        return sprite;
      sprite = god != null ? LoadOwnCached(OwnIconPrefix + "Companion_" + name + "_" + god + ".png") : null;
      if (sprite == null)
        sprite = LoadOwnCached(OwnIconPrefix + "Companion_" + name + ".png");
      OwnIcons[key] = sprite;
      return sprite;
    }

    /// <summary>
    /// Cached by the key exactly as given, including null results, while the file name uses the
    /// lowercased key. Keys that differ only in case therefore share a file but have separate cache
    /// entries.
    /// </summary>
    public static Sprite GodIcon(string godKey)
    {
      if (string.IsNullOrEmpty(godKey))
        return null;
      Sprite cached;
      if (GodIconCache.TryGetValue(godKey, out cached))
        return cached;
      EnsureOwnIcons();
      Sprite sprite = LoadOwnCached(GodIconPrefix + godKey.ToLowerInvariant() + ".png");
      GodIconCache[godKey] = sprite;
      return sprite;
    }

    /// <summary>
    /// Reads the assembly's resource names once, keeping only PNGs under the two icon prefixes.
    /// Every loader depends on this set being built first.
    /// </summary>
    private static void EnsureOwnIcons()
    {
      if (_ownIconResources == null)
      {
        _ownIconResources = new HashSet<string>();
        foreach (string given in Assembly.GetExecutingAssembly().GetManifestResourceNames())
        {
          if ((given.StartsWith(OwnIconPrefix) || given.StartsWith(GodIconPrefix)) && given.EndsWith(".png"))
            _ownIconResources.Add(given);
        }
      }
    }

    /// <summary>
    /// A file whose decode fails is cached as null, so it is attempted only once. Decode time and
    /// memory are recorded under the icon-load scope.
    /// </summary>
    private static Sprite LoadOwnCached(string resource)
    {
      if (!_ownIconResources.Contains(resource))
        return null;
      Sprite sprite;
      if (!OwnIconFiles.TryGetValue(resource, out sprite))
      {
        long begin = Perf.Begin();
        long mem = Perf.BeginMem();
        sprite = LoadOwn(resource);
        Perf.End(Perf.Scope.IconLoad, begin, mem);
        OwnIconFiles[resource] = sprite;
      }
      return sprite;
    }

    /// <summary>
    /// The membership check repeats LoadOwnCached's, so a direct call also ignores unlisted names.
    /// </summary>
    private static Sprite LoadOwn(string resource)
    {
      if (!_ownIconResources.Contains(resource))
        return null;
      // A 2x2 target, since LoadImage resizes whatever it is given.
      byte[] data = Utils.ReadResource(resource);
      if (data == null)
        return null;
      // Mipmaps are enabled so trilinear filtering has levels to blend between, and clamping stops
      // edge pixels from bleeding across.
      Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, true) { name = resource, wrapMode = TextureWrapMode.Clamp };
      // A texture that fails to decode is destroyed rather than left behind, and null is returned.
      if (!Jotunn.Utils.AssetUtils.LoadImage(texture, data))
      {
        Plugin.Log.LogWarning("Could not read icon " + resource + ".");
        UnityEngine.Object.Destroy(texture);
        return null;
      }
      texture.filterMode = FilterMode.Trilinear;
      texture.mipMapBias = IconMipBias;
      return texture.ToSprite();
    }

    /// <summary>
    /// Created on first use, and created again if the sprite has since been destroyed.
    /// </summary>
    public static Sprite Fallback()
    {
      if (_fallback == null)
        _fallback = NorseDemigods.Resources.IconValkyrie.ToSprite();
      return _fallback;
    }

    // The AbilityTheme field of the ability's properties; the field is looked up once per
    // properties type, its value read on every call.
    private static readonly Dictionary<Type, FieldInfo> ThemeFields = new Dictionary<Type, FieldInfo>();
    /// <summary>
    /// The properties type's field is cached even when it is null, so the reflection search runs
    /// once per type. The value is turned into text with ToString, for example an enum member such
    /// as FIRE, which matches the ":" suffixes in IconTable.
    /// </summary>
    private static string Theme(DemigodAbility ability)
    {
      object properties = ability.AbilityParameters.Properties;
      if (properties == null)
        return null;
      Type type = properties.GetType();
      FieldInfo field;
      if (!ThemeFields.TryGetValue(type, out field))
      {
        field = type.GetField("AbilityTheme", BindingFlags.Instance | BindingFlags.Public);
        ThemeFields[type] = field;
      }
      if (field == null)
        return null;
      object value = field.GetValue(properties);
      return value != null ? value.ToString() : null;
    }

    // "nd:IconName" for a texture field on NorseDemigods.Resources, "se:name" for a status effect by
    // name, resolved to its icon.
    private static Sprite Resolve(string spec)
    {
      Sprite sprite;
      // Only non-null sprites are ever cached, so a hit is returned at once.
      if (SpriteCache.TryGetValue(spec, out sprite) && sprite != null)
        return sprite;
      sprite = null;
      if (spec.StartsWith("nd:"))
      {
        // Removing the three-character "nd:" prefix leaves the static field name. A missing field
        // or a value that is not a Texture2D gives null.
        Texture2D texture = typeof(NorseDemigods.Resources).GetField(spec.Substring(3), BindingFlags.Public | BindingFlags.Static)
          ?.GetValue(null) as Texture2D;
        sprite = texture != null ? texture.ToSprite() : null;
      }
      else if (spec.StartsWith("se:"))
      {
        // Before ObjectDB exists, nothing resolves and nothing is cached, so a later call can
        // still succeed.
        if (ObjectDB.instance != null)
        {
          // Status effects are looked up by the stable hash of their name, the same hashing used
          // by CooldownHash.
          StatusEffect se = ObjectDB.instance.GetStatusEffect(spec.Substring(3).GetStableHashCode());
          sprite = se != null ? se.m_icon : null;
        }
      }
      if (sprite != null)
        SpriteCache[spec] = sprite;
      return sprite;
    }

    // Null for an empty or untranslated text, or when reading it throws.
    public static string Safe(Func<string> getter)
    {
      // Any exception from the getter also yields null, so callers need only one null check for
      // absent, empty or untranslated text.
      try
      {
        string value = getter();
        return string.IsNullOrEmpty(value) || Loc.Missing(value) ? null : value;
      }
      catch (Exception)
      {
        return null;
      }
    }
  }
}
