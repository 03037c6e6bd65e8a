/*
 * Finds which Norse Demigods gods differ from their shipped kits by rebuilding each god's kit from
 * the live defaults list and comparing its powers with the shipped table. Ensure builds the
 * comparison on any query and rebuilds it when Demigod.DemigodDefaults becomes a different list
 * object. Changed and GearCache are cleared together, so they stay in step. A changed god's class
 * predicate drives GearOf and TextGod. After a failed comparison no rebuild is tried, and every
 * god counts as shipped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using DemigodPanel.Logic;
using NorseDemigods;
using NorseDemigods.Abilities;
using NorseDemigods.Attributes;

namespace DemigodPanel.Nd
{
    // Norse Demigods' list may differ from the kit it shipped with; such a
    // god cannot be shown as that kit, but its changed list is shown.
    internal static class KitCheck
    {
        /// <summary>
        /// A changed god's rebuilt kit and the HasClass predicate taken from that kit.
        /// </summary>
        private sealed class GodState
        {
            public Kit Live;
            public Func<string,bool> HasClass;
        }

        /// <summary>
        /// Gods with no shipped kit by that name or whose powers differ from it, keyed by name
        /// ignoring case; a god absent here counts as shipped.
        /// </summary>
        private static readonly Dictionary<string, GodState> Changed = new Dictionary<string, GodState>( StringComparer.OrdinalIgnoreCase );
        // measured gear, per god whose kit has changed
        private static readonly Dictionary<string, GodGear> GearCache = new Dictionary<string, GodGear>( StringComparer.OrdinalIgnoreCase );
        // a property block's fields cost a reflection walk every time they are asked for
        private static readonly Dictionary<Type, FieldInfo[]> PropertyFields = new Dictionary<Type, FieldInfo[]>();
        /// <summary>
        /// The list object last compared. It is matched by reference, so edits inside the same list
        /// do not cause a rebuild.
        /// </summary>
        private static object _builtFor;
        /// <summary>
        /// Set once a comparison throws; after that Ensure never rebuilds, even for a new list.
        /// </summary>
        private static bool _failed;

        // milliseconds the last comparison took
        public static double CompareMs { get; private set; }

        /// <summary>
        /// This does not call Ensure, so it reads 0 until some other call has built the comparison.
        /// </summary>
        public static int ChangedCount { get { return Changed.Count; } }

        // a changed god's class names, for the class checkbox; null when the list is unchanged
        public static Func<string,bool> HasClassOf( string god )
        {
            Ensure();
            GodState live;
            // Null for a null name or an unchanged god, which callers take as using the shipped
            // kit.
            return god != null && Changed.Count > 0 && Changed.TryGetValue( god, out live )
                ? live.HasClass : null;
        }

        public static bool IsChanged( string god ) { Ensure(); return god != null && Changed.Count > 0 && Changed.ContainsKey( god ); }

        // Norse Demigods' own text for the kit it ships with, when this list's
        // god is named differently there
        public static string TextGod( object ndPower, string god )
        {
            // Unchanged gods keep their own name. For a changed god the result is null when the
            // power maps to no entry or reading it throws; the exception is only logged at debug
            // level.
            if( !IsChanged( god ) ) return god;
            try
            {
                KitEntry entry = EntryOf( ndPower );
                return entry != null ? ShippedKits.TextGod( god, entry ) : null;
            }
            catch( Exception e ) { Plugin.Log.LogDebug( "Kit entry of " + (ndPower == null ? "" : ndPower.GetType().Name) + ": " + e.Message ); return null; }
        }

        // A changed god's gear is measured against its own classes; an unchanged
        // god keeps the gear of its shipped kit.
        public static GodGear GearOf( string god )
        {
            // gear is filled below, from the cache or by measuring.
            GodGear baseGear = GearRules.For( god ), gear;
            Func<string,bool> has = HasClassOf( god );
            // A god without a changed kit, or with no base gear rules, gets the base gear as it
            // is.
            if( has == null || baseGear == null ) return baseGear;
            // Measured gear is kept per god until the next rebuild clears GearCache along with
            // Changed.
            if( !GearCache.TryGetValue( god, out gear ) )
            {
                ValueContext context = new ValueContext( 0, 0, false );
                // Each token is localised and checked by KitText.Fits against the god's own
                // classes; the last argument tells whether the kit holds the
                // AttributeCelestialBody class.
                gear = GearRules.ForChangedKit( baseGear,
                    token => KitText.Fits( Loc.T( token ), has, NdSettings.Instance, context ),
                    has( "AttributeCelestialBody" ) );
                GearCache[god] = gear;
            }
            return gear;
        }

        // builds the comparison early; a failure is only logged
        public static void Prepare() { try { Ensure(); } catch( Exception e ) { Plugin.Log.LogDebug( "Kit comparison at load: " + e.Message ); } }

        private static void Ensure()
        {
            // The list is read on every call, so a reload that swaps in a new list object is
            // noticed on the next query.
            List<DemigodDefaults> all = Demigod.DemigodDefaults;
            // _builtFor is set before Build runs, so a null list is not built again until the
            // reference changes.
            if( !ReferenceEquals( all, _builtFor ) && !_failed ) { _builtFor = all; Changed.Clear(); GearCache.Clear(); Build( all ); }
        }

        private static void Build( List<DemigodDefaults> all )
        {
            // A null list leaves Changed empty, so every god reads as shipped.
            if( all == null ) return;
            Stopwatch watch = Stopwatch.StartNew();
            long tableTicks = 0, readTicks = 0;
            try
            {
                // Touching ShippedKits.All first builds the shipped table, so that cost lands in
                // tableTicks and not in the per-god reads.
                tableTicks = watch.ElapsedTicks;
                // the shipped table is built here, so its cost is measured apart
                int shipped = ShippedKits.All.Length; // warms the table the comparison reads
                tableTicks = watch.ElapsedTicks - tableTicks;
                foreach( DemigodDefaults god in all )
                {
                    if( god == null ) continue;
                    // readTicks adds up only the time spent in KitOf, not the shipped lookup or
                    // the comparison.
                    long before = watch.ElapsedTicks;
                    Kit live = KitOf( god );
                    readTicks += watch.ElapsedTicks - before;
                    Kit shipped_kit = ShippedKits.Of( god.Name );
                    // A god counts as changed when the shipped table has no kit under its name or
                    // SamePowers finds a difference.
                    if( shipped_kit == null || !shipped_kit.SamePowers( live ) ) Changed[god.Name] = new GodState { Live = live, HasClass = live.HasClass };
                }
            }
            catch( Exception e )
            {
                // Partial results are dropped so no god is left half-compared, and _failed stops
                // Ensure from trying again.
                Changed.Clear(); _failed = true;
                Plugin.Log.LogWarning( "Could not compare Norse Demigods' god list with its shipped kits; every god is shown as shipped: " + e.Message );
            }
            // Timings are recorded on failure too; a part that was never reached stays at 0 ticks.
            CompareMs = watch.Elapsed.TotalMilliseconds;
            CompareDetail = "table " + Ms( tableTicks ) + " ms, reading ND's list " + Ms( readTicks ) + " ms, of " + CompareMs.ToString( "0.000" ) + " ms";
            // Logged only when at least one god differs.
            if( Changed.Count > 0 ) Plugin.Log.LogInfo( "This server's Demigods.yaml changes " + string.Join( ", ", Changed.Keys ) + ": the panel shows Norse Demigods' own text where ours would not fit." );
        }

        // ticks as milliseconds, for the log
        private static string Ms( long ticks ) { return (ticks * 1000.0 / Stopwatch.Frequency).ToString( "0.000" ); }

        // the comparison's cost, part by part
        public static string CompareDetail { get; private set; }

        // a god's kit with the names the shipped table uses, for comparing the two
        private static Kit KitOf( DemigodDefaults d )
        {
            // Each power becomes a KitEntry. A power that EntryOf cannot map is kept as a
            // placeholder named by its class with input "?", so the kit still has one entry per
            // non-null power.
            List<KitEntry> abilities = new List<KitEntry>();
            if( d.DefaultAbilities != null )
                foreach( DemigodAbility a in d.DefaultAbilities ) if( a != null )
                abilities.Add( EntryOf( a ) ?? KitEntry.Ability( a.GetType().Name, "?", null, null, null ) );
            List<KitEntry> traits = new List<KitEntry>();
            if( d.DefaultAttributes != null )
                foreach( DemigodAttribute t in d.DefaultAttributes ) if( t != null )
                traits.Add( EntryOf( t ) ?? KitEntry.Trait( t.GetType().Name, "?" ) );
            return new Kit( d.Name, d.Hidden, abilities.ToArray(), traits.ToArray() );
        }

        // any ability's kit entry: its input, its arguments, its theme
        // an AttributeTitan with a changed theme is otherwise not equal to the shipped one
        private static KitEntry EntryOf( object power )
        {
            // An ability is described by its class name, input name, skill numbers, theme and, for
            // AbilityWolf, its prefab.
            DemigodAbility ability = power as DemigodAbility;
            if( ability != null )
            {
                DemigodAbility.AbilityParametersStruct p = ability.AbilityParameters;
                int[] skills = null;
                // Skill enums are stored as their numbers; a null skill array stays null rather
                // than becoming empty.
                if( p.SkillTypes != null ) { skills = new int[p.SkillTypes.Length]; for( int i = 0; i < skills.Length; i++ ) skills[i] = (int)p.SkillTypes[i]; }
                string className = ability.GetType().Name, wolfPrefab = null;
                // -1 means no theme was read, and it becomes a null theme in the entry.
                int theme = -1;
                object properties = p.Properties;
                if( properties != null )
                {
                    // ND's ability property blocks share no base type holding the theme
                    if( properties is AbilitySlash.AbilityProperty )          theme = (int)((AbilitySlash.AbilityProperty)properties).AbilityTheme;
                    else if( properties is AbilityCrush.AbilityProperty )     theme = (int)((AbilityCrush.AbilityProperty)properties).AbilityTheme;
                    else if( properties is AbilityDash.AbilityProperty )      theme = (int)((AbilityDash.AbilityProperty)properties).AbilityTheme;
                    else if( properties is AbilityElementalShield.AbilityProperty ) theme = (int)((AbilityElementalShield.AbilityProperty)properties).AbilityTheme;
                    else if( properties is AbilityHealOverTime.AbilityProperty ) theme = (int)((AbilityHealOverTime.AbilityProperty)properties).AbilityTheme;
                    else if( properties is AbilityRestoration.AbilityProperty ) theme = (int)((AbilityRestoration.AbilityProperty)properties).AbilityTheme;
                    else if( properties is AbilitySharpMist.AbilityProperty ) theme = (int)((AbilitySharpMist.AbilityProperty)properties).AbilityTheme;
                    else if( properties is AbilityStagger.AbilityProperty )   theme = (int)((AbilityStagger.AbilityProperty)properties).AbilityTheme;
                    else if( properties is AbilityWolf.AbilityProperty ){ theme = (int)((AbilityWolf.AbilityProperty)properties).AbilityTheme; wolfPrefab = ((AbilityWolf.AbilityProperty)properties).WolfPrefab; }
                    else return KitEntry.Ability( className, Name( ShippedKits.InputNames, (int)p.AbilityType ), skills, Property( p.Properties, "AbilityTheme" ), Property( p.Properties, "WolfPrefab" ) );
                }
                // For a property block of an unlisted type, the final else above reads
                // AbilityTheme and WolfPrefab by reflection and keeps their ToString instead of a
                // ShippedKits theme name. Here a theme of 2 on AbilitySlash becomes
                // ThemeName("AbilitySlash", 2).
                return KitEntry.Ability( className, Name( ShippedKits.InputNames, (int)p.AbilityType ), skills, theme < 0 ? null : ThemeName( className, theme ), wolfPrefab );
            }
            AttributeTitanArms arms = power as AttributeTitanArms;
            // Titan arms and legs are the only traits whose theme is kept; a null property block
            // gives a null theme.
            if( arms != null ) return KitEntry.Trait( "AttributeTitanArms", arms.AbilityProperties != null ? ThemeName( "AttributeTitanArms", (int)arms.AbilityProperties.AttributeTheme ) : null );
            AttributeTitanLegs legs = power as AttributeTitanLegs;
            if( legs != null ) return KitEntry.Trait( "AttributeTitanLegs", legs.AbilityProperties != null ? ThemeName( "AttributeTitanLegs", (int)legs.AbilityProperties.AttributeTheme ) : null );
            DemigodAttribute trait = power as DemigodAttribute;
            // Any other trait is identified by its class name alone.
            if( trait != null ) return KitEntry.Trait( trait.GetType().Name, null );
            // Objects that are neither abilities nor traits give null, which KitOf replaces with a
            // placeholder.
            return null;
        }

        /// <summary>
        /// Out-of-range values fall back to their invariant number; for example, 5 against a
        /// three-name table gives "5", and -1 gives "-1".
        /// </summary>
        private static string Name( string[] names, int value ) { return value >= 0 && value < names.Length ? names[value] : value.ToString( CultureInfo.InvariantCulture ); }
        // a theme's name from ShippedKits.ThemeNames, or its number
        private static string ThemeName( string cls, int value ) { string[] names; return ShippedKits.ThemeNames.TryGetValue( cls, out names ) ? Name( names, value ) : value.ToString( CultureInfo.InvariantCulture ); }

        /// <summary>
        /// Linear search over the cached fields; returns null when no field has exactly that name.
        /// </summary>
        private static FieldInfo Field( Type type, string name )
        {
            foreach( FieldInfo f in AllFields( type ) ) if( f.Name == name ) return f;
            return null;
        }
        private static FieldInfo[] AllFields( Type type )
        {
            FieldInfo[] fields;
            // Fields are fetched once per type and reused, and only public instance fields are
            // seen.
            if( !PropertyFields.TryGetValue( type, out fields ) ) { fields = type.GetFields( BindingFlags.Instance | BindingFlags.Public ); PropertyFields[type] = fields; }
            return fields;
        }
        private static string Property( object props, string name )
        {
            if( props == null ) return null;
            FieldInfo f = Field( props.GetType(), name );
            // Null when there is no block, no such field, or the field holds null; otherwise the
            // value's ToString.
            return f == null ? null : f.GetValue( props ) == null ? null : f.GetValue( props ).ToString();
        }
    }
}
