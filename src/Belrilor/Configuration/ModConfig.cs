/*
 * Binds every feature setting into the BepInEx config file and registers each resulting entry with
 * ServerSync, marking it either as synchronized or as client-local. The constructor turns
 * save-on-set off, binds every entry through the two private Bind overloads, registers the lock
 * entry, then saves once and turns save-on-set back on. The file is therefore written only after
 * the whole object has been built. Features read their settings through the read-only properties.
 * These hand out the same ConfigEntry objects that were bound here, so every holder of an entry
 * sees a change made to it.
 */
namespace Belrilor.Configuration
{
    using BepInEx.Configuration;

    using JetBrains.Annotations;

    using ServerSync;

    using UnityEngine;

    /// <summary>
    ///     Feature settings.
    /// </summary>
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    internal sealed class ModConfig
    {
        /// <summary>
        /// Target of every Bind call. The constructor switches its SaveOnConfigSet off for the
        /// binding phase and back on at the end, so constructing this object writes the file once
        /// rather than once per entry.
        /// </summary>
        private readonly ConfigFile _configFile;

        /// <summary>
        /// Every bound entry is added here, the client-local ones included. The synced argument of
        /// Bind only sets the flag on the wrapper this object returns, not whether the entry is
        /// registered.
        /// </summary>
        private readonly ConfigSync _configSync;

        /// <summary>
        /// Registered twice: bound through Bind with the synced default, then passed to
        /// AddLockingConfigEntry near the end of the constructor.
        /// </summary>
        private readonly ConfigEntry<bool> _lockConfiguration;

        /// <summary>
        /// Bound with synced false, unlike the other Server entry, so its SynchronizedConfig flag
        /// is cleared.
        /// </summary>
        private readonly ConfigEntry<bool> _requireMod;

        private readonly ConfigEntry<bool> _instantRestedEnabled;

        private readonly ConfigEntry<float> _instantRestedDelay;

        private readonly ConfigEntry<bool> _keepFoodOnDeathEnabled;

        private readonly ConfigEntry<bool> _fasterStationsEnabled;

        private readonly ConfigEntry<float> _fasterStationsSpeedMultiplier;

        private readonly ConfigEntry<bool> _stationStorageEnabled;

        private readonly ConfigEntry<int> _stationStorageCapacityMultiplier;

        private readonly ConfigEntry<bool> _fasterCropsEnabled;

        private readonly ConfigEntry<float> _fasterCropsSpeedMultiplier;

        private readonly ConfigEntry<bool> _sleepWithFewerEnabled;

        private readonly ConfigEntry<int> _sleepWithFewerRequiredSleepers;

        private readonly ConfigEntry<bool> _itemFinderEnabled;

        private readonly ConfigEntry<int> _itemFinderMaxResults;

        private readonly ConfigEntry<float> _itemFinderServerTimeout;

        private readonly ConfigEntry<bool> _itemFinderAddMapPins;

        /// <summary>
        /// Typed as the game's Minimap.PinType enum, so the value in the file is an enum member
        /// name rather than a number.
        /// </summary>
        private readonly ConfigEntry<Minimap.PinType> _itemFinderPinIcon;

        private readonly ConfigEntry<bool> _itemFinderHighlightChests;

        private readonly ConfigEntry<float> _itemFinderHighlightDuration;

        private readonly ConfigEntry<Color> _itemFinderHighlightColor;

        private readonly ConfigEntry<bool> _itemFinderAllowRemoteSearch;

        private readonly ConfigEntry<bool> _freeCultivatorEnabled;

        /// <summary>
        /// No acceptable-values list is attached, so any string, including an empty one, is stored
        /// exactly as typed.
        /// </summary>
        private readonly ConfigEntry<string> _freeCultivatorTools;

        private readonly ConfigEntry<bool> _autoRepairEnabled;

        private readonly ConfigEntry<float> _autoRepairDelay;

        private readonly ConfigEntry<bool> _portalHarpoonEnabled;

        private readonly ConfigEntry<bool> _deathMessagesEnabled;

        private readonly ConfigEntry<Color> _deathMessagesColor;

        private readonly ConfigEntry<bool> _nearbyChestCountsEnabled;

        private readonly ConfigEntry<bool> _fairWindsEnabled;

        private readonly ConfigEntry<float> _fairWindsMaxWindAngle;

        private readonly ConfigEntry<bool> _globalChatEnabled;

        private readonly ConfigEntry<bool> _recipeSearchEnabled;

        private readonly ConfigEntry<bool> _floatingDropsEnabled;

        private readonly ConfigEntry<bool> _itemLinkEnabled;

        private readonly ConfigEntry<bool> _biggerStacksEnabled;

        private readonly ConfigEntry<int> _biggerStacksMultiplier;

        private readonly ConfigEntry<bool> _biggerStacksIncludeFood;

        private readonly ConfigEntry<bool> _biggerStacksIncludeFoodIngredients;

        /// <summary>
        /// Like the tools list, this is free text with no acceptable-values list, so BepInEx stores
        /// whatever string the file holds.
        /// </summary>
        private readonly ConfigEntry<string> _biggerStacksItems;

        private readonly ConfigEntry<bool> _newRecipeHighlightEnabled;

        private readonly ConfigEntry<Color> _newRecipeHighlightColor;

        /// <summary>
        /// Every field is readonly and assigned only here, so the instance is complete once the
        /// constructor returns. Nothing in this class rebinds an entry afterwards.
        /// </summary>
        internal ModConfig(ConfigFile configFile, ConfigSync configSync)
        {
            // Both collaborators must be stored before the first Bind call, because Bind uses the
            // file and the sync object on every call.
            _configFile = configFile;
            _configSync = configSync;

            // Batch all binds into a single file load/save instead of rewriting the file per entry.
            _configFile.SaveOnConfigSet = false;

            // Omits the synced argument, so it takes the default true like the gameplay entries
            // below that also leave it out.
            _lockConfiguration = Bind(
                "Server",
                "LockConfiguration",
                true,
                "If on, the configuration is locked and can only be changed by server admins. " +
                "Clients receive the server's values.");

            // The trailing false clears SynchronizedConfig, so ServerSync treats this as a
            // per-machine setting even while the configuration is locked.
            _requireMod = Bind(
                "Server",
                "RequireMod",
                false,
                "Dedicated server / host only: disconnect players who do not have belrilor installed " +
                "(they see Valheim's incompatible version error). Applies to players joining after the change. " +
                "Recommended with BiggerStacks, since a player without the mod trims oversized stacks in any " +
                "chest they open.",
                false);

            _instantRestedEnabled = Bind(
                "InstantRested",
                "Enabled",
                true,
                "Grant the Rested buff almost immediately when the Resting effect is active, instead of " +
                "after the vanilla 20 second wait.");

            // AcceptableValueRange makes BepInEx clamp any value read from the file or assigned in
            // code into 0 to 100. Zero is allowed here, while the speed multipliers below keep a
            // positive floor.
            _instantRestedDelay = Bind(
                "InstantRested",
                "Delay",
                1f,
                new ConfigDescription(
                    "Seconds a player has to be Resting before Rested is granted. Vanilla is 20.",
                    new AcceptableValueRange<float>(0f, 100f)));

            _keepFoodOnDeathEnabled = Bind(
                "KeepFoodOnDeath",
                "Enabled",
                true,
                "Keep the food you have eaten (with its remaining time) when you die, instead of " +
                "respawning on an empty stomach.");

            // Bound with the synced default. The station list in the description is text only and
            // is not checked by this entry.
            _fasterStationsEnabled = Bind(
                "FasterStations",
                "Enabled",
                true,
                "Every production station works faster: smelter, blast furnace, charcoal kiln, spinning " +
                "wheel, windmill, eitr refinery, cooking stations, stone oven, fermenter, beehive and " +
                "sap collector. Fuel used per product is unchanged, and cooked items still take as long " +
                "to burn after they are done as in vanilla.");

            // The floor of 0.1 keeps the multiplier positive. At that floor, by the description's
            // own arithmetic, a 30 s ore would take 300 s; at the ceiling of 10 it would take 3 s.
            _fasterStationsSpeedMultiplier = Bind(
                "FasterStations",
                "SpeedMultiplier",
                2f,
                new ConfigDescription(
                    "Speed multiplier for every station. 2 = twice as fast (a 30 s ore takes 15 s, mead " +
                    "ferments in 20 min instead of 40), 1.5 = 50% faster, 1 = vanilla.",
                    new AcceptableValueRange<float>(0.1f, 10f)));

            _stationStorageEnabled = Bind(
                "StationStorage",
                "Enabled",
                true,
                "Smelter, blast furnace, charcoal kiln, spinning wheel, windmill and eitr refinery hold " +
                "CapacityMultiplier times more items and fuel, and Shift + use adds 10 items at once " +
                "instead of one.");

            // Integer range 1 to 10. At the ceiling, by the description's arithmetic, a smelter
            // would hold 100 ore and 200 coal.
            _stationStorageCapacityMultiplier = Bind(
                "StationStorage",
                "CapacityMultiplier",
                3,
                new ConfigDescription(
                    "Queue and fuel capacity multiplier. 3 = a smelter holds 30 ore and 60 coal instead " +
                    "of 10 and 20. 1 = vanilla.",
                    new AcceptableValueRange<int>(1, 10)));

            _fasterCropsEnabled = Bind(
                "FasterCrops",
                "Enabled",
                true,
                "Crops and tree saplings planted with the cultivator grow faster.");

            // Same 0.1 to 10 range as the station multiplier, and also synchronized by default.
            _fasterCropsSpeedMultiplier = Bind(
                "FasterCrops",
                "SpeedMultiplier",
                2f,
                new ConfigDescription(
                    "Growth speed multiplier. 2 = twice as fast (carrots take ~35 min instead of ~70), " +
                    "1 = vanilla.",
                    new AcceptableValueRange<float>(0.1f, 10f)));

            _sleepWithFewerEnabled = Bind(
                "SleepWithFewer",
                "Enabled",
                true,
                "Skip the night when only some players are in bed instead of all of them. Decided by the " +
                "server (or the hosting player), so the mod must be installed there.");

            // The range only bounds the stored number to 1 through 64. The cap at the current
            // player count mentioned in the description is not part of this entry.
            _sleepWithFewerRequiredSleepers = Bind(
                "SleepWithFewer",
                "RequiredSleepers",
                1,
                new ConfigDescription(
                    "How many players must be in bed to skip the night. Never more than the number of " +
                    "players online.",
                    new AcceptableValueRange<int>(1, 64)));

            // First of the ItemFinder entries. Every one of them passes synced false, so each
            // machine keeps its own search preferences.
            _itemFinderEnabled = Bind(
                "ItemFinder",
                "Enabled",
                true,
                "Console/chat command 'finditem <item> [count]' (alias 'findchest') that lists every chest " +
                "containing an item, pins them on the map and makes loaded ones glow.",
                false);

            // This 1 to 500 range matches the Mathf.Clamp that RPC_Search in SearchNetwork applies
            // to the maxResults it reads, so a limit taken from this entry arrives on the server
            // unchanged.
            _itemFinderMaxResults = Bind(
                "ItemFinder",
                "MaxResults",
                25,
                new ConfigDescription(
                    "Maximum number of chests listed per search (nearest first). Can be overridden per " +
                    "search: finditem <item> <count>",
                    new AcceptableValueRange<int>(1, 500)),
                false);

            // Clamped to 1 through 30 seconds, so a zero or negative timeout cannot be stored.
            _itemFinderServerTimeout = Bind(
                "ItemFinder",
                "ServerTimeout",
                5f,
                new ConfigDescription(
                    "Seconds to wait for a dedicated server to answer before falling back to scanning only " +
                    "the chests loaded on this client.",
                    new AcceptableValueRange<float>(1f, 30f)),
                false);

            _itemFinderAddMapPins = Bind(
                "ItemFinder",
                "AddMapPins",
                true,
                "Add a temporary (unsaved) map pin for every listed chest. Pins are removed by the next " +
                "search or 'finditem clear'.",
                false);

            // Defaults to the Icon3 member of the game's pin enum. Being unsynced, each player can
            // choose a different icon.
            _itemFinderPinIcon = Bind(
                "ItemFinder",
                "PinIcon",
                Minimap.PinType.Icon3,
                "Icon used for the map pins.",
                false);

            _itemFinderHighlightChests = Bind(
                "ItemFinder",
                "HighlightChests",
                true,
                "Make matching chests glow when they are within loading range.",
                false);

            // Clamped to 1 through 600 seconds.
            _itemFinderHighlightDuration = Bind(
                "ItemFinder",
                "HighlightDuration",
                60f,
                new ConfigDescription(
                    "How long (real seconds) chests keep glowing after a search before the glow is removed.",
                    new AcceptableValueRange<float>(1f, 600f)),
                false);

            // The three-component Color constructor sets alpha to 1, so the default glow is fully
            // opaque.
            _itemFinderHighlightColor = Bind(
                "ItemFinder",
                "HighlightColor",
                new Color(1f, 0.8f, 0.15f),
                "Glow colour.",
                false);

            // Although described as a dedicated-server setting, it is bound unsynced, so the
            // server reads the value from its own file. RPC_Search checks it before scanning and
            // replies Denied when it is false.
            _itemFinderAllowRemoteSearch = Bind(
                "ItemFinder",
                "AllowRemoteSearch",
                true,
                "Dedicated server only: answer search requests from clients. When false, clients can only " +
                "search chests loaded near them.",
                false);

            // Both FreeCultivator entries are unsynced, so each player's file decides them.
            _freeCultivatorEnabled = Bind(
                "FreeCultivator",
                "Enabled",
                true,
                "Using the cultivator costs no stamina and works even when exhausted, and the cultivator " +
                "never loses durability (the durability part applies to the Cultivator only, not to other " +
                "Tools).",
                false);

            // The default names a single prefab, and the description shows the comma-separated
            // form for adding more.
            _freeCultivatorTools = Bind(
                "FreeCultivator",
                "Tools",
                "Cultivator",
                "Comma-separated item prefab names that are free to use, e.g. \"Cultivator, Hoe, Hammer\".",
                false);

            // Both AutoRepair entries are unsynced.
            _autoRepairEnabled = Bind(
                "AutoRepair",
                "Enabled",
                true,
                "Repair every repairable equipped/carried item as soon as you open a crafting station " +
                "that can repair, no button clicking needed.",
                false);

            // The range allows exactly 0, which the description treats as repairing everything at
            // once; the ceiling is 2 seconds.
            _autoRepairDelay = Bind(
                "AutoRepair",
                "Delay",
                0.1f,
                new ConfigDescription(
                    "Seconds between each item repair. 0 repairs everything at once.",
                    new AcceptableValueRange<float>(0f, 2f)),
                false);

            // Unsynced, and the description states that a change only applies after a restart.
            _portalHarpoonEnabled = Bind(
                "PortalHarpoon",
                "Enabled",
                true,
                "Add the Portal Harpoon: an Abyssal Harpoon that stores any tameable creature it hits " +
                "(stars, taming and name intact) and puts it back down where you right click. " +
                "Takes effect after a restart.",
                false);

            // The on/off switch is synchronized, but the colour bound next is not, so all players
            // share whether messages appear while each picks their own colour.
            _deathMessagesEnabled = Bind(
                "DeathMessages",
                "Enabled",
                true,
                "Announce every player death in the chat of everyone on the server, Terraria style " +
                "(\"Halvard was slain by a 2-star Greydwarf.\"). Players need the mod to see the messages.");

            // Three-component Color, so alpha is 1.
            _deathMessagesColor = Bind(
                "DeathMessages",
                "Color",
                new Color(0.769f, 0f, 0.039f),
                "Colour of the death messages in chat.",
                false);

            // Unsynced. The description says the entry has no effect without the other mod it
            // names.
            _nearbyChestCountsEnabled = Bind(
                "NearbyChestCounts",
                "Enabled",
                true,
                "When the Nearby Chests mod is installed, show next to each recipe ingredient how many you " +
                "have in your inventory plus the nearby chests, e.g. \"8 (32)\". Does nothing without " +
                "Nearby Chests.",
                false);

            _fairWindsEnabled = Bind(
                "FairWinds",
                "Enabled",
                true,
                "While you are on a ship the wind never blows more than MaxWindAngle degrees off the bow, " +
                "so it is never against you. Only the direction is bent, the wind strength is untouched. " +
                "Works like Moder's power, which bends it all the way.");

            // Clamped to 0 through 180 degrees. The description gives 180 as vanilla and 0 as wind
            // always from behind.
            _fairWindsMaxWindAngle = Bind(
                "FairWinds",
                "MaxWindAngle",
                90f,
                new ConfigDescription(
                    "Largest angle, in degrees, between the ship's heading and the wind. 0 = always " +
                    "straight from behind (like Moder), 90 = at worst a crosswind, 180 = vanilla.",
                    new AcceptableValueRange<float>(0f, 180f)));

            _globalChatEnabled = Bind(
                "GlobalChat",
                "Enabled",
                true,
                "Normal chat messages reach every player on the server instead of only those within " +
                "15 m, without shouting (and without the upper case). Whispers stay local. Players " +
                "without the mod receive them too.");

            // RecipeSearch and both NewRecipeHighlight entries are unsynced, so each player
            // decides them.
            _recipeSearchEnabled = Bind(
                "RecipeSearch",
                "Enabled",
                true,
                "Add a search box next to the CRAFT/UPGRADE tabs of the crafting panel. Typing narrows the " +
                "recipe list to the names containing every word typed, including recipes you cannot craft " +
                "yet. The X in the box or closing the panel clears it.",
                false);

            _newRecipeHighlightEnabled = Bind(
                "NewRecipeHighlight",
                "Enabled",
                true,
                "Recipes unlocked since you last looked at them get a coloured row in the crafting list. " +
                "The mark disappears when you click the recipe (the automatic selection when the panel " +
                "opens does not count). Remembered per character.",
                false);

            // The four-component Color sets alpha to 0.6, making the default highlight
            // translucent.
            _newRecipeHighlightColor = Bind(
                "NewRecipeHighlight",
                "Color",
                new Color(1f, 0.85f, 0.2f, 0.6f),
                "Colour of the new-recipe row highlight.",
                false);

            // ItemLink and FloatingDrops both use the synced default.
            _itemLinkEnabled = Bind(
                "ItemLink",
                "Enabled",
                true,
                "Middle click an item in your inventory to post it to chat as \"[Item name]\". Other " +
                "players running the mod can hover the message to read the item's full tooltip; players " +
                "without the mod just see the name.");

            _floatingDropsEnabled = Bind(
                "FloatingDrops",
                "Enabled",
                true,
                "Dropped items float on water instead of sinking to the bottom, the way wood already " +
                "does. Also keeps them out of tar.");

            // All five BiggerStacks entries use the synced default, so a locked server's values
            // apply to every client.
            _biggerStacksEnabled = Bind(
                "BiggerStacks",
                "Enabled",
                true,
                "Food and the items listed in Items stack StackMultiplier times higher, everywhere " +
                "(inventory, chests, the ground). Every other item keeps its vanilla stack. " +
                "Turning this off or lowering the multiplier never trims stacks you already have. " +
                "WARNING: a player without the mod trims oversized stacks in any chest they open and the " +
                "extra items are lost; see Server.RequireMod.");

            // Clamped to 1 through 10. By the description's arithmetic, 10 would stack wood to 500
            // and cooked meat to 200.
            _biggerStacksMultiplier = Bind(
                "BiggerStacks",
                "StackMultiplier",
                3,
                new ConfigDescription(
                    "Stack size multiplier. 3 = wood stacks to 150 instead of 50, cooked meat to 60 " +
                    "instead of 20. 1 = vanilla.",
                    new AcceptableValueRange<int>(1, 10)));

            _biggerStacksIncludeFood = Bind(
                "BiggerStacks",
                "IncludeFood",
                true,
                "Also raise the stack of every food (anything that gives health, stamina or eitr when " +
                "eaten, including other mods' foods). Meads, potions and raw ingredients are not food.");

            _biggerStacksIncludeFoodIngredients = Bind(
                "BiggerStacks",
                "IncludeFoodIngredients",
                true,
                "Also raise the stack of everything used to make food: raw meat and fish, dough, flour, " +
                "uncooked pies, and whatever recipes or cooking stations turn into food (other mods' " +
                "recipes included). The full list found is written to the BepInEx log at startup.");

            // The default is one long string assembled by concatenation. Its separators follow the
            // comma-separated format the description gives.
            _biggerStacksItems = Bind(
                "BiggerStacks",
                "Items",
                "Wood, FineWood, RoundLog, ElderBark, YggdrasilWood, Blackwood, Frostwood, Resin, Coins, " +
                "Stone, BoneFragments, SurtlingCore, Coal, Flint, BlackMarble, Grausten, Obsidian, " +
                "Crystal, SulfurStone, Tar, Guck, BeechSeeds, BirchSeeds, Acorn, FirCone, PineCone, " +
                "Flax, CarrotSeeds, TurnipSeeds, OnionSeeds, KaleSeeds, PoteitrSeeds, Dandelion, " +
                "LeatherScraps, DeerHide, Feathers, Chitin, Needle, CopperOre, Copper, CopperScrap, " +
                "TinOre, Tin, Bronze, BronzeScrap, BronzeNails, IronOre, IronScrap, Iron, IronNails, " +
                "SilverOre, Silver, BlackMetalScrap, BlackMetal, FlametalOre, FlametalOreNew, Flametal, " +
                "FlametalNew, GoldOre, Gold, MechanicalSpring, CharredCogwheel",
                "Comma-separated item prefab names whose stack is raised (the names used by the spawn " +
                "console command, e.g. RoundLog is Core wood). Unknown names are ignored.");

            // With file locking on, a server pushes its values to clients.
            _configSync.AddLockingConfigEntry(_lockConfiguration);

            // One write covers every entry bound above, including entries written to the file for
            // the first time with their defaults. It must follow the last Bind and the lock
            // registration so that none of them are left out.
            _configFile.Save();
            // Turned back on so that any later change to an entry's Value is saved as it happens.
            _configFile.SaveOnConfigSet = true;
        }

        /// <summary>
        /// Returns the same ConfigSync passed to the constructor.
        /// </summary>
        internal ConfigSync Sync => _configSync;

        // ReSharper disable MemberHidesStaticFromOuterClass
        internal ConfigEntry<bool> InstantRestedEnabled => _instantRestedEnabled;

        /// <summary>
        /// Like the other properties, this returns the stored ConfigEntry itself, so callers read
        /// the current value through Value and can subscribe to SettingChanged.
        /// </summary>
        internal ConfigEntry<float> InstantRestedDelay => _instantRestedDelay;

        internal ConfigEntry<bool> KeepFoodOnDeathEnabled => _keepFoodOnDeathEnabled;

        internal ConfigEntry<bool> FasterStationsEnabled => _fasterStationsEnabled;

        internal ConfigEntry<float> FasterStationsSpeedMultiplier => _fasterStationsSpeedMultiplier;

        internal ConfigEntry<bool> StationStorageEnabled => _stationStorageEnabled;

        internal ConfigEntry<int> StationStorageCapacityMultiplier => _stationStorageCapacityMultiplier;

        internal ConfigEntry<bool> FasterCropsEnabled => _fasterCropsEnabled;

        internal ConfigEntry<float> FasterCropsSpeedMultiplier => _fasterCropsSpeedMultiplier;

        internal ConfigEntry<bool> SleepWithFewerEnabled => _sleepWithFewerEnabled;

        internal ConfigEntry<int> SleepWithFewerRequiredSleepers => _sleepWithFewerRequiredSleepers;

        internal ConfigEntry<bool> ItemFinderEnabled => _itemFinderEnabled;

        internal ConfigEntry<int> ItemFinderMaxResults => _itemFinderMaxResults;

        internal ConfigEntry<float> ItemFinderServerTimeout => _itemFinderServerTimeout;

        internal ConfigEntry<bool> ItemFinderAddMapPins => _itemFinderAddMapPins;

        internal ConfigEntry<Minimap.PinType> ItemFinderPinIcon => _itemFinderPinIcon;

        internal ConfigEntry<bool> ItemFinderHighlightChests => _itemFinderHighlightChests;

        internal ConfigEntry<float> ItemFinderHighlightDuration => _itemFinderHighlightDuration;

        internal ConfigEntry<Color> ItemFinderHighlightColor => _itemFinderHighlightColor;

        internal ConfigEntry<bool> ItemFinderAllowRemoteSearch => _itemFinderAllowRemoteSearch;

        internal ConfigEntry<bool> FreeCultivatorEnabled => _freeCultivatorEnabled;

        internal ConfigEntry<string> FreeCultivatorTools => _freeCultivatorTools;

        internal ConfigEntry<bool> AutoRepairEnabled => _autoRepairEnabled;

        internal ConfigEntry<float> AutoRepairDelay => _autoRepairDelay;

        internal ConfigEntry<bool> PortalHarpoonEnabled => _portalHarpoonEnabled;

        internal ConfigEntry<bool> DeathMessagesEnabled => _deathMessagesEnabled;

        internal ConfigEntry<Color> DeathMessagesColor => _deathMessagesColor;

        internal ConfigEntry<bool> NearbyChestCountsEnabled => _nearbyChestCountsEnabled;

        internal ConfigEntry<bool> FairWindsEnabled => _fairWindsEnabled;

        internal ConfigEntry<float> FairWindsMaxWindAngle => _fairWindsMaxWindAngle;

        internal ConfigEntry<bool> GlobalChatEnabled => _globalChatEnabled;

        internal ConfigEntry<bool> RecipeSearchEnabled => _recipeSearchEnabled;

        internal ConfigEntry<bool> NewRecipeHighlightEnabled => _newRecipeHighlightEnabled;

        internal ConfigEntry<Color> NewRecipeHighlightColor => _newRecipeHighlightColor;

        internal ConfigEntry<bool> ItemLinkEnabled => _itemLinkEnabled;

        internal ConfigEntry<bool> FloatingDropsEnabled => _floatingDropsEnabled;

        internal ConfigEntry<bool> BiggerStacksEnabled => _biggerStacksEnabled;

        internal ConfigEntry<int> BiggerStacksMultiplier => _biggerStacksMultiplier;

        internal ConfigEntry<bool> BiggerStacksIncludeFood => _biggerStacksIncludeFood;

        internal ConfigEntry<bool> BiggerStacksIncludeFoodIngredients => _biggerStacksIncludeFoodIngredients;

        internal ConfigEntry<string> BiggerStacksItems => _biggerStacksItems;

        /// <summary>
        /// Exposes the unsynced Server entry bound second in the constructor.
        /// </summary>
        internal ConfigEntry<bool> RequireMod => _requireMod;

        // ReSharper restore MemberHidesStaticFromOuterClass
        private ConfigEntry<T> Bind<T>(
            string section,
            string key,
            T defaultValue,
            string description,
            bool synced = true) =>
            Bind(section, key, defaultValue, new ConfigDescription(description), synced);

        /// <summary>
        /// Every entry passes through here. The string overload above wraps its text in a
        /// ConfigDescription without acceptable values and forwards to this method, and both
        /// overloads default synced to true.
        /// </summary>
        private ConfigEntry<T> Bind<T>(
            string section,
            string key,
            T defaultValue,
            ConfigDescription description,
            bool synced = true)
        {
            // BepInEx Bind uses a value already present in the file for this section and key, and
            // falls back to defaultValue otherwise. Because SaveOnConfigSet is off during
            // construction, the file is not written here.
            ConfigEntry<T> configEntry = _configFile.Bind(section, key, defaultValue, description);
            // Registers the entry with ServerSync and gets back the typed wrapper that carries the
            // sync flag.
            SyncedConfigEntry<T> syncedConfigEntry = _configSync.AddConfigEntry(configEntry);
            // Entries are synchronized unless the calling line passes false.
            syncedConfigEntry.SynchronizedConfig = synced;

            // Returns the plain ConfigEntry. The wrapper is not kept by this class.
            return configEntry;
        }
    }
}
