/*
 * Declares the game-server module's settings model: a root store holding a server section and an
 * updates section. Each section is a set of public fields. The field initializers give the
 * defaults, and the ModuleShared attributes supply labels, descriptions, units and provisioning
 * details. Nested enums define the allowed values for the choice settings; only some of them are
 * marked WriteAsString. The single method, WorldTypesSelectionSource, supplies suggested names for
 * the free-text GameWorld field, and the attribute on that field refers to the method by name.
 */
using System;
using System.Linq;
using ModuleShared;

namespace SevenDaysModule
{
    /// <summary>
    /// Both sections are created by field initializers, so Server and Updates are non-null on a
    /// fresh instance, and any settings read starts from one of these two fields.
    /// </summary>
    public class SevenDaysConfig : SettingStore
    {
        public ServerConfig Server = new ServerConfig();
        public UpdatesConfig Updates = new UpdatesConfig();

        /// <summary>
        /// Only the two bool fields carry WebSetting; the two URL strings below have plain defaults
        /// and no attributes.
        /// </summary>
        public class UpdatesConfig : SettingSectionStore
        {
            [WebSetting("Use experimental release stream", "Uses the experimental release stream when updating the server via steamcmd", false)]
            public bool UseExperimentalBeta = false;

            [WebSetting("Install UMod", "Auto-installs UMod when the server is updated", false)]
            public bool InstallUMod = false;
            public string UModDownloadURL = "https://umod.org/games/7-days-to-die/download";
            public string UModCompilerURL = "https://umod-01.nyc3.digitaloceanspaces.com/Compiler.x86_x64";
        }

        /// <summary>
        /// Holds the game-server options as a flat field list. Enum-typed fields limit a setting to
        /// the members of the nested enums below, while string and int fields accept any value of
        /// their type.
        /// </summary>
        public class ServerConfig : SettingSectionStore
        {
            /// <summary>
            /// GameModeSetting has a single member, so GameMode can only hold GameModeSurvival
            /// unless members are added.
            /// </summary>
            [WriteAsString]
            public enum GameModeSetting
            {
                GameModeSurvival
            }

            /// <summary>
            /// GameWorlds is not the type of GameWorld; it only seeds that string field's default
            /// and, through Enum.GetNames, its list of suggestions, so adding a member here adds a
            /// suggestion.
            /// </summary>
            [WriteAsString]
            public enum GameWorlds
            {
                Navezgane,
                RWG,
            }

            /// <summary>
            /// Implicit values run from Easiest = 0 to Hardest = 5 in declaration order, so the
            /// GameDifficulty default Normal is 2; inserting or reordering members shifts the
            /// number behind every later name.
            /// </summary>
            public enum GameDifficultySetting
            {
                Easiest,
                Easier,
                Normal,
                Hard,
                Harder,
                Hardest
            }

            /// <summary>
            /// DropOnQuitSetting and DropOnDeathSetting share their first four members with the
            /// same values (Nothing = 0 through BackpackOnly = 3); only the death variant adds
            /// DeleteAll = 4, and the two remain separate, non-interchangeable types.
            /// </summary>
            public enum DropOnQuitSetting
            {
                Nothing,
                Everything,

                [EnumDisplayName("Toolbelt Only")]
                ToolbeltOnly,

                [EnumDisplayName("Backpack Only")]
                BackpackOnly,
            }

            public enum DropOnDeathSetting
            {
                Nothing,
                Everything,

                [EnumDisplayName("Toolbelt Only")]
                ToolbeltOnly,

                [EnumDisplayName("Backpack Only")]
                BackpackOnly,

                [EnumDisplayName("Delete All")]
                DeleteAll,
            }

            /// <summary>
            /// Members take 0 to 3 in declaration order, so the StrangersOnly default used by
            /// PlayerKillingMode is 2.
            /// </summary>
            public enum PlayerKillingModeSetting
            {
                NoKilling,
                AlliesOnly,
                StrangersOnly,
                Everyone,
            }

            /// <summary>
            /// Normal = 0 and Feral = 1 come from declaration order, which is what the
            /// EnemyDifficulty description relies on; reordering these members would make that
            /// description wrong.
            /// </summary>
            public enum EnemyDifficultySetting
            {
                Normal,
                Feral
            }

            /// <summary>
            /// Shared by four speed fields (day, night, feral and blood moon), so adding or
            /// removing a member here changes the choices for all of them; values run from Walk = 0
            /// to Nightmare = 4.
            /// </summary>
            public enum ZombiesRunSetting
            {
                Walk,
                Jog,
                Run,
                Sprint,
				Nightmare
            }

            /// <summary>
            /// Values run from Off = 0 to All = 3 in declaration order; the ZombieFeralSense
            /// default is Off.
            /// </summary>
            public enum ZombieFeralSenseSetting
            {
                Off,
                Day,
                Night,
                All
            }

            /// <summary>
            /// Values are written out explicitly, so reordering the member lines would not change
            /// their numbers.
            /// </summary>
            public enum LandDecay
            {
                Linear = 0,
                Exponential = 1,
                FullProtection = 2
            }

            /// <summary>
            /// Unlisted = 0, FriendsOnly = 1 and Public = 2 by declaration order; ServerVisibility
            /// defaults to FriendsOnly.
            /// </summary>
            public enum ServerVisibilityModes
            {
                Unlisted,
                [EnumDisplayName("Friends Only")]
                FriendsOnly,
                Public,
            }

            /// <summary>
            /// Explicit values 0 to 9 fix each region's number regardless of line order; this is
            /// one of the three enums marked WriteAsString.
            /// </summary>
            [WriteAsString]
            public enum ServerRegion
            {
                NorthAmericaEast = 0,
                NorthAmericaWest = 1,
                CentralAmerica = 2,
                SouthAmerica = 3,
                Europe = 4,
                Russia = 5,
                Asia = 6,
                MiddleEast = 7,
                Africa = 8,
                Oceania = 9,
            }

            /// <summary>
            /// Has no initializer, so it starts as default(GameModeSetting), which is value 0,
            /// GameModeSurvival. It carries no WebSetting attribute.
            /// </summary>
            public GameModeSetting GameMode;

            /// <summary>
            /// A relative path ending in a separator, with no WebSetting attribute; SaveGameFolder
            /// further down is likewise relative.
            /// </summary>
            public string SteamCMDPath = "./7d2d/";

            [WebSetting("Suppress Garbage", "Removes unnecessary data from the main log.")]
            public bool SuppressGarbage = true;

            /// <summary>
            /// The default is the IPv4 wildcard that binds every local interface. The selection
            /// list comes from SelectionSources.IPSelectionSource, which is referenced through
            /// nameof so that renaming it breaks the build rather than silently breaking the
            /// reference.
            /// </summary>
            [ProvisionSetting("IP Binding", "IPAddress")]
            [WebSetting("Server IP Binding", "IP you want the server to listen on.")]
            [StringSelectionSource(typeof(SelectionSources), nameof(SelectionSources.IPSelectionSource))]
            public string ServerIP = "0.0.0.0";

            /// <summary>
            /// The field default and the provisioning default are the same port number and should
            /// be changed together. RelatedSetting names ServerIP through nameof, pairing this port
            /// with the binding address above.
            /// </summary>
            [ProvisionSetting("Game Port", "TCPUDPPort", 26900)]
            [WebSetting("Server Port", "Port you want the server to listen on.", false, "", "TCPUDPPort", "", false, "", "UDP")]
            [RelatedSetting(nameof(ServerIP))]
            [ReservedPortRange(5)]
            public int ServerPort = 26900;
			
            [WebSetting("Server Is Visibility", "Should this server register to master server")]
            public ServerVisibilityModes ServerVisibility = ServerVisibilityModes.FriendsOnly;

            [WebSetting("Server Name", "Whatever you want the name to be.")]
            public string ServerName = "My Game Host";

            /// <summary>
            /// Both password fields default to empty and are marked StoreEncrypted(false).
            /// </summary>
            [WebSetting("Server Password", "Password to gain entry to the server", false, "", "Password")]
            [StoreEncrypted(false)]
            public string ServerPassword = "";

            [WebSetting("Custom Telnet Password", "Custom telnet password if needed to connect external services", false, "", "RandomPassword", "rcon")]
            [StoreEncrypted(false)]
            public string CustomTelnetPassword = "";

            [WebSetting("Maximum Players", "Maximum Concurrent Players (8 is the most supported by TFP.)", units: "players")]
            public int ServerMaxPlayerCount = 8;

            [WebSetting("Server Description", "Whatever you want the description to be.")]
            public string ServerDescription = "A 7 Days to Die server - Powered by AMP";

            [WebSetting("Website URL", "Website URL for the server")]
            public string ServerWebsiteURL = "http://caldanix.com/AMP";

            /// <summary>
            /// Typed as a string rather than GameWorlds, so values outside the enum are accepted.
            /// The selection source offers Navezgane and RWG, and the default is
            /// GameWorlds.Navezgane.ToString(), which is "Navezgane".
            /// </summary>
            [StringSelectionSource(typeof(ServerConfig), nameof(WorldTypesSelectionSource))]
            [WebSetting("Game World", "Navezgane, RWG, or your own value", false, "", "Combo")]
            public string GameWorld = GameWorlds.Navezgane.ToString();

            [WebSetting("World Generation Seed")]
            public string WorldGenSeed = "PoweredByAMP";

            [WebSetting("World Generation Size")]
            public int WorldGenSize = 6144;

            [WebSetting("Party shared kill range", "The distance you must be within to receive party shared kill xp and quest party kill objective credit.", units: "units")]
            public int PartySharedKillRange = 100;

            [WebSetting("Game Name", "Whatever you want the game name to be - also controls the random generation seed.")]
            public string GameName = "My Game";

            [WebSetting("Game Difficulty")]
            public GameDifficultySetting GameDifficulty = GameDifficultySetting.Normal;

            /// <summary>
            /// The day speed defaults to Walk (0) and the night speed to Run (2), while the feral
            /// and blood-moon speeds default to Sprint (3).
            /// </summary>
            [WebSetting("Zombie movement speed", "How fast zombies move during the day")]
            public ZombiesRunSetting ZombieMove = ZombiesRunSetting.Walk; // walk, jog, run, sprint

            [WebSetting("Zombie night movement speed", "How fast zombies move during the night")]
            public ZombiesRunSetting ZombieMoveNight = ZombiesRunSetting.Run; // same options as ZombieMove

            [WebSetting("Feral Zombie movement speed", "How fast feral zombies move")]
            public ZombiesRunSetting ZombieFeralMove = ZombiesRunSetting.Sprint;

            [WebSetting("Zombie blood moon speed", "How fast zombies move during a blood moon")]
            public ZombiesRunSetting ZombieBMMove = ZombiesRunSetting.Sprint; // same options as ZombieMove

            [WebSetting("Build Create", "Cheat mode on/off")]
            public bool BuildCreate = false;

            [WebSetting("Day Night Length", "real time minutes per in game day: 60 minutes", units: "minutes")]
            public int DayNightLength = 60; // real time minutes per in game day

            [WebSetting("Day Light Length", "in game hours the sun shines per day: 18 hours day light per day", units: "in-game hours")]
            public int DayLightLength = 18; // in game hours the sun shines per day

            [WebSetting("Drop On Quit", "What players should drop when they quit the game")]
            public DropOnQuitSetting DropOnQuit = DropOnQuitSetting.Nothing; // Nothing, Everything, Toolbelt Only, Backpack Only
            /// <summary>
            /// This control-panel flag, and several control-panel, telnet and terminal fields
            /// below, carry no WebSetting attribute, unlike their neighbours; only their initial
            /// values define them.
            /// </summary>
            public bool ControlPanelEnabled = false;

            [WebSetting("Player Killing Mode", "Can friendly players damage each other (PvP)")]
            public PlayerKillingModeSetting PlayerKillingMode = PlayerKillingModeSetting.StrangersOnly;

            [WebSetting("Persistent Player Profiles", "If disabled a player can join with any selected profile. If true they will join with the last profile they joined with")]
            public bool PersistentPlayerProfiles = true;

            [WebSetting("Enemy Difficulty", "0 = Normal, 1 = Feral")]
            public EnemyDifficultySetting EnemyDifficulty = EnemyDifficultySetting.Normal; // 0 = Normal, 1 = Feral

            [WebSetting("Player Safe Zone Level", "If a player is less or equal this level he will create a safe zone (no enemies) when spawned")]
            public int PlayerSafeZoneLevel = 5;

            [WebSetting("Player Safe Zone Hours", "Hours in world time this safe zone exists", units: "hours")]
            public int PlayerSafeZoneHours = 5;

            public int ControlPanelPort = 8080;
            public string ControlPanelPassword = "";
            public bool TelnetEnabled = true;

            /// <summary>
            /// As with ServerPort and WebServicePort, the provisioning default and the field
            /// default are the same number; keep them equal when changing either.
            /// </summary>
            [ProvisionSetting("RCON Port", "TCPPort", 27000)]
            [WebSetting("Telnet Port", "Port of the telnet server", units: "TCP")]
            public int TelnetPort = 27000;

            public int TelnetFailedLoginsBlocktime = 10;
            public int TelnetFailedLoginLimit = 10;
            public bool TerminalWindowEnabled = true;

            [ProvisionSetting("Map Web Service Port", "TCPPort", 8082)]
            [WebSetting("Map Web Service Port", "Which port should be used for the map viewer service", units: "TCP")]
            public int WebServicePort = 8082;

            /// <summary>
            /// Separate from CustomTelnetPassword above: this field has a non-empty literal default
            /// and no attributes at all.
            /// </summary>
            public string TelnetPassword = "CHANGEME";

            public string AdminFileName = "serveradmin.xml";

            [WebSetting("Restart on failure", "Automatically restart the server if it stops unexpectedly")]
            public bool RestartOnFailure = true;

            [WebSetting("Drop On Death", "What players should drop when they die")]
            public DropOnDeathSetting DropOnDeath = DropOnDeathSetting.Everything;

            /// <summary>
            /// These two bedroll settings are the only ones in the class that pass enableHotConfig:
            /// true.
            /// </summary>
            [WebSetting("Bedroll Deadzone Size", "Size of bedroll deadzone, no zombies will spawn inside this area.", units: "units", enableHotConfig: true)]
            public int BedrollDeadZoneSize = 15;

            [WebSetting("Bedroll Expiry Time", "Number of days a bedroll stays active after owner was last online", units: "stays", enableHotConfig: true)]
            public int BedrollExpiryTime = 45;

            [WebSetting("EnemySpawnMode", "Whether or not enemies can spawn")]
            public bool EnemySpawnMode = true;

            [WebSetting("Loot Abundance", "Percentage in whole numbers", units: "%")]
            public int LootAbundance = 100;

            [WebSetting("Loot Respawn Days", "Days in whole numbers", units: "days")]
            public int LootRespawnDays = 30;

            [WebSetting("Land Claim Size", "Size in blocks that is protected by a keystone (Must be an odd number)")]
            public int LandClaimSize = 7;

            [WebSetting("Land Claim Dead Zone", "Keystones must be this many blocks apart (unless you are friends with the other player)")]
            public int LandClaimDeadZone = 30;

            [WebSetting("Land Claim Expiry Time", "The number of days a player can be offline before their claims expire and are no longer protected", units: "days")]
            public int LandClaimExpiryTime = 3;

            /// <summary>
            /// The Linear default has the explicit value 0, so it is also default(LandDecay).
            /// </summary>
            [WebSetting("Land Claim Decay Mode", "Controls how offline players land claims decay.")]
            public LandDecay LandClaimDecayMode = LandDecay.Linear;

            /// <summary>
            /// An int multiplier whose description gives 0 a special meaning instead of a zero
            /// factor, so any code that reads it has to treat 0 as its own case rather than
            /// multiply by it. The offline modifier below follows the same rule.
            /// </summary>
            [WebSetting("Land Claim Online Durability Modifier", "How much protected claim area block hardness is increased when a player is online. 0 means infinite (no damage will ever be taken)", units: "x")]
            public int LandClaimOnlineDurabilityModifier = 4;

            [WebSetting("Land Claim Offline Durability Modifier", "How much protected claim area block hardness is increased when a player is offline. 0 means infinite (no damage will ever be taken)", units: "x")]
            public int LandClaimOfflineDurabilityModifier = 4;

            [WebSetting("Air Drop Frequency", "How often airdrop occur in game-hours", units: "hours")]
            public int AirDropFrequency = 72; // in game hours per airdrop

            [WebSetting("Air Drop Marker", "Sets if a marker is added to map/compass for air drops.")]
            public bool AirDropMarker = false;

            [WebSetting("Max Spawned Zombies", "Making this number too large (more than about 80) may cause servers to run at poor framerates which will effect lag and play quality for clients.", units: "zombies")]
            public int MaxSpawnedZombies = 60;

            [WebSetting("Max Spawned Animals", "If your server has a large number of players you can increase this limit to add more wildlife", units: "animals")]
            public int MaxSpawnedAnimals = 50;

            /// <summary>
            /// The only WebSetting in the class whose third positional argument is true.
            /// </summary>
            [WebSetting("Maxmimum allowed view distance", "Max viewdistance a client may request (6 - 12). High impact on memory usage and performance.", true, units: "sectors")]
            public int ServerMaxAllowedViewDistance = 12;

            /// <summary>
            /// With the defaults of 7 here and 0 for BloodMoonRange, blood moons fall on every 7th
            /// day without deviation.
            /// </summary>
            [WebSetting("Blood Moon Frequency", "What frequency (in days) should a blood moon take place", units: "days")]
            public int BloodMoonFrequency = 7;

            [WebSetting("Blood Moon Range", "How many days can the actual blood moon day randomly deviate from the above setting. Setting this to 0 makes blood moons happen exactly each Nth day as specified by the Blood Moon Frequency", units: "days")]
            public int BloodMoonRange = 0;

            [WebSetting("Blood Moon Warning", "The Hour number that the red day number begins on a blood moon day. Setting this to -1 makes the red never show")]
            public int BloodMoonWarning = 8; // -1 makes the red day not show

            [WebSetting("Blood Moon Enemy Count", units: "enemies")]
            public int BloodMoonEnemyCount = 8;

            /// <summary>
            /// Slot counts default to 0, the admin-slot permission defaults to 0 and the
            /// reserved-slot permission to 100; all of these are plain ints with no enum behind
            /// them.
            /// </summary>
            [WebSetting("Server Admin Slots", units: "slots")]
            public int ServerAdminSlots = 0;

            [WebSetting("Server Admin Slots Permission")]
            public int ServerAdminSlotsPermission = 0;

            [WebSetting("Server Reserved Slots", units: "slots")]
            public int ServerReservedSlots = 0;

            [WebSetting("Server Reserved Slots Permission")]
            public int ServerReservedSlotsPermission = 100;

            [WebSetting("Server Server Confirmation Text", "", false, "Textarea")]
            public string ServerLoginConfirmationText = "Powered by AMP";

            [WebSetting("Land Claim Count", "Maximum allowed land claims per player", units: "claims")]
            public int LandClaimCount = 1;

            [WebSetting("Block Damage by Players", "How much damage players to blocks as a percentage", units: "%")]
            public int BlockDamagePlayer = 100;

            [WebSetting("Block Damage by AIs", "How much damage AIs to blocks as a percentage", units: "%")]
            public int BlockDamageAI = 100;

            [WebSetting("Blood Moon Block Damage by AIs", "How much damage AIs to blocks as a percentage during blood moons", units: "%")]
            public int BlockDamageAIBM = 100;

            [WebSetting("XP Multiplier", "XP gain multiplier as a percentage", units: "%")]
            public int XPMultiplier = 100;

            public string SaveGameFolder = "./saves";

            [WebSetting("Max World Transfer Speed (KiB/s)", "Maximum (!) speed in kiB/s the world is transferred at to a client on first connect if it does not have the world yet. Maximum is about 1300 kiB/s, even if you set a higher value.", units: "KiB/sec")]
            public int ServerMaxWorldTransferSpeedKiBs = 512;

            [WebSetting("Anticheat Enabled", "Enables/Disables EasyAntiCheat")]
            public bool EACEnabled = true;

            /// <summary>
            /// An empty string by default, meaning no protocol is listed.
            /// </summary>
            [WebSetting("Disabled Network Protocols", "Which networking protocols should be disabled. Dedicated servers without a NAT should disable SteamNetworking")]
            public string ServerDisabledNetworkProtocols = "";

            /// <summary>
            /// The three DynamicMesh fields that follow belong to the same feature, which is off by
            /// default.
            /// </summary>
            [WebSetting("Enable Dynamic Imposters", "Dynamic Imposters increases the range at which changes (bases, POIs, etc) are visible from.")]
            public bool DynamicMeshEnabled = false;

            [WebSetting("Claimed Land Only", "Only use Dynamic Imposters in player Land Claimed areas")]
            public bool DynamicMeshLandClaimOnly = true;

            [WebSetting("Land Claim Chunk Radius", "Dynamic Mesh Land Claim Base chunk radius size", units: "chunks")]
            public int DynamicMeshLandClaimBuffer = 3;

            [WebSetting("Concurrently processed imposters", "How many items can be processed concurrently, higher values use more RAM", units: "imposters")]
            public int DynamicMeshMaxItemCache = 3;

            [WebSetting("Zombie Feral Sense", "When zombies have Feral Sense enabled.")]
            public ZombieFeralSenseSetting ZombieFeralSense = ZombieFeralSenseSetting.Off;

            /// <summary>
            /// NorthAmericaEast has the explicit value 0, so this default also equals
            /// default(ServerRegion).
            /// </summary>
            [WebSetting("Server Region", "Where in the world the server is located")]
            public ServerRegion Region = ServerRegion.NorthAmericaEast;

            [WebSetting("Twitch Server Permission",
                "Required permission level to use twitch integration on the server")]
            public int TwitchServerPermission = 90;

            [WebSetting("Twitch Blood Moon Allowed",
                "If the server allows twitch actions during a blood moon. This could cause server lag with extra zombies being spawned during blood moon.")]
            public bool TwitchBloodMoonAllowed = true;

            /// <summary>
            /// A plain string with no selection source, so any text is accepted.
            /// </summary>
            [WebSetting("Server Language",
                "The primary spoken language of the server, " +
                "should be the English name of the language, " +
                " e.g. not 'Deutsch' but 'German'. This is a filter name only and DOES NOT SET the language for players.")]
            public string Language = "English";

            /// <summary>
            /// Takes context and app but uses neither. Enum.GetNames returns the names ordered by
            /// value, here Navezgane (0) then RWG (1), as a new array on each call.
            /// </summary>
            public static System.Collections.Generic.IEnumerable<string> WorldTypesSelectionSource(object context, IApplicationWrapper app)
            {
                return Enum.GetNames(typeof(GameWorlds));
            }
        }
    }
}
