/*
 * Holds the fixed vocabulary of the generation syntax: token types, lowercase keyword strings, a
 * few special words and hand identifiers, and lookup tables built once at type initialization.
 * TokenArray gathers the token constants for iteration. WallSegmentArray holds the name of each
 * WallSegment value, lowered with the invariant culture so the words never change with the user's
 * culture, in the order Enum.GetValues returns them, sorted by underlying value.
 * QuickOrientationKeywordArray maps each listed quick orientation to its keyword, and Reference is
 * one shared Grammar instance. Tokens and keywords are const, so their values are compiled into
 * every place that uses them, and code built against them must be rebuilt after a change.
 */
using System;
using System.Linq;
using Inv;
using Inv.Syntax;

namespace Pathos
{
    internal static partial class SyntaxGrammar
    {
        // tokens
        public const TokenType WallToken = (TokenType)28;
        /// <summary>
        /// Each token is a fixed integer cast to TokenType; a token constant added here appears in
        /// TokenArray only if it is also listed there.
        /// </summary>
        public const TokenType DoorToken = (TokenType)20;
        public const TokenType FloorToken = (TokenType)18;
        public const TokenType SpillToken = (TokenType)31;
        public const TokenType BridgeToken = (TokenType)40;
        public const TokenType FixtureToken = (TokenType)46;
        public const TokenType PassageToken = (TokenType)39;
        public const TokenType TrapToken = (TokenType)24;
        public const TokenType BoulderToken = (TokenType)43;
        public const TokenType PrisonerToken = (TokenType)41;
        /// <summary>
        /// Kept as its own token value beside PrisonerToken, and both are listed in TokenArray.
        /// </summary>
        public const TokenType LegacyPrisonerToken = (TokenType)25;
        public const TokenType CharacterToken = (TokenType)33;
        public const TokenType StashToken = (TokenType)27;
        /// <summary>
        /// Holds the thirteen token constants declared above, in the same order, and is built when
        /// the class is first initialized.
        /// </summary>
        public static readonly TokenType[] TokenArray = new[] 
        {
            WallToken,
            DoorToken,
            FloorToken,
            SpillToken,
            BridgeToken,
            FixtureToken,
            PassageToken,
            TrapToken,
            BoulderToken,
            PrisonerToken,
            LegacyPrisonerToken,
            CharacterToken,
            StashToken
        };

        // keywords
        public const String ActorKeyword = "actor";
        /// <summary>
        /// Every keyword value is a lowercase string; comparing against these constants matches
        /// only the lowercase spelling unless the caller normalises case.
        /// </summary>
        public const String AdventureKeyword = "adventure";
        public const String AfflictionKeyword = "affliction";
        public const String AliasKeyword = "alias";
        public const String AreaKeyword = "area";
        public const String InscriptionKeyword = "inscription";
        public const String AnimateKeyword = "animate";
        public const String ArtifactsKeyword = "artifacts";
        public const String AssayedKeyword = "assayed";
        public const String AppraisedKeyword = "appraised";
        public const String AssetKeyword = "asset";
        public const String AtmosphereKeyword = "atmosphere";
        public const String SealedKeyword = "sealed";
        public const String BlueprintKeyword = "blueprint";
        public const String BoneKeyword = "bone";
        public const String BoulderKeyword = "boulder";
        public const String BranchKeyword = "branch";
        public const String BrokenKeyword = "broken";
        public const String BusyKeyword = "busy";
        public const String ByKeyword = "by";
        public const String ChallengeKeyword = "challenge";
        public const String ChapterKeyword = "chapter";
        public const String CharacterKeyword = "character";
        public const String ChargesKeyword = "charges";
        public const String ClassKeyword = "class";
        public const String ClockKeyword = "clock";
        public const String ClosedKeyword = "closed";
        public const String ConcealmentKeyword = "concealment";
        public const String ConductKeyword = "conduct";
        public const String ConstructedKeyword = "constructed";
        public const String ContainerKeyword = "container";
        public const String DeceasedKeyword = "deceased";
        public const String DialogueKeyword = "dialogue";
        public const String DifficultyKeyword = "difficulty";
        public const String DivinedKeyword = "divined";
        public const String DormantKeyword = "dormant";
        public const String DownKeyword = "down";
        public const String DungeonKeyword = "dungeon";
        public const String EggKeyword = "egg";
        public const String EmptyKeyword = "empty";
        public const String EngulfmentKeyword = "engulfment";
        public const String EntitiesKeyword = "entities";
        public const String EquipKeyword = "equip";
        public const String EquipmentKeyword = "equipment";
        public const String EventKeyword = "event";
        public const String ExtinctionsKeyword = "extinctions";
        public const String FixtureKeyword = "fixture";
        public const String ForeverKeyword = "forever";
        public const String GlyphKeyword = "glyph";
        public const String HeightKeyword = "height";
        public const String IdentityKeyword = "identity";
        public const String IllusionKeyword = "illusion";
        public const String ImportantKeyword = "important";
        public const String IncomingKeyword = "incoming";
        public const String InfiniteKeyword = "infinite";
        public const String InventoryKeyword = "inventory";
        public const String IsolatedKeyword = "isolated";
        public const String ItemsKeyword = "items";
        public const String InstructKeyword = "instruct";
        public const String JuncturesKeyword = "junctures";
        public const String KarmaKeyword = "karma";
        public const String KeyKeyword = "key";
        public const String KillsKeyword = "kills";
        public const String KnowledgeKeyword = "knowledge";
        public const String LastKeyword = "last";
        public const String LeaderKeyword = "leader";
        public const String LeftKeyword = "left";
        /// <summary>
        /// The numbered left and right words are separate strings, not built from LeftKeyword or
        /// RightKeyword, running left2 to left5 and then right6 to right9.
        /// </summary>
        public const String Left2Keyword = "left2";
        public const String Left3Keyword = "left3";
        public const String Left4Keyword = "left4";
        public const String Left5Keyword = "left5";
        public const String Right6Keyword = "right6";
        public const String Right7Keyword = "right7";
        public const String Right8Keyword = "right8";
        public const String Right9Keyword = "right9";
        public const String RightKeyword = "right";
        public const String LevelKeyword = "level";
        public const String LifeKeyword = "life";
        public const String LightKeyword = "light";
        public const String LockedKeyword = "locked";
        public const String ManaKeyword = "mana";
        public const String MapKeyword = "map";
        /// <summary>
        /// Compound words such as mastermode, noclass, nofirearms and nogender are single lowercase
        /// strings with no separator between their parts.
        /// </summary>
        public const String MasterModeKeyword = "mastermode";
        public const String MasteriesKeyword = "masteries";
        public const String MemoryKeyword = "memory";
        public const String NeutralKeyword = "neutral";
        public const String NoKeyword = "no";
        public const String NoClassKeyword = "noclass";
        public const String AbolitionKeyword = "abolition";
        public const String NodeKeyword = "node";
        public const String NoFirearmsKeyword = "nofirearms";
        public const String NoGenderKeyword = "nogender";
        public const String NutritionKeyword = "nutrition";
        public const String OffKeyword = "off";
        public const String OnKeyword = "on";
        public const String OpenKeyword = "open";
        public const String OutgoingKeyword = "outgoing";
        public const String PartyKeyword = "party";
        public const String PermanentKeyword = "permanent";
        public const String PlayerKeyword = "player";
        public const String PolymorphKeyword = "polymorph";
        public const String PrisonerKeyword = "prisoner";
        public const String PulsationKeyword = "pulsation";
        public const String PunishmentKeyword = "punishment";
        public const String ReinforcedKeyword = "reinforced";
        public const String RequiredKeyword = "required";
        public const String ResidentKeyword = "resident";
        public const String RestrictedKeyword = "restricted";
        public const String AccessKeyword = "access";
        public const String SpawnKeyword = "spawn";
        public const String RevealedKeyword = "revealed";
        public const String RevenantKeyword = "revenant";
        public const String RigidKeyword = "rigid";
        public const String RoomKeyword = "room";
        public const String SpecialKeyword = "special";
        public const String StayKeyword = "stay";
        public const String QuestKeyword = "quest";
        public const String ReplicatedKeyword = "replicated";
        public const String ResistancesKeyword = "resistances";
        public const String RiderKeyword = "rider";
        public const String ScriptKeyword = "script";
        public const String SecretKeyword = "secret";
        public const String SeedKeyword = "seed";
        public const String SelfKeyword = "self";
        public const String SequenceKeyword = "sequence";
        public const String ShopKeyword = "shop";
        public const String ShuffleKeyword = "shuffle";
        public const String ShrineKeyword = "shrine";
        public const String SiteKeyword = "site";
        public const String SkillsKeyword = "skills";
        public const String SleepingKeyword = "sleeping";
        public const String SpellKeyword = "spell";
        public const String SquareKeyword = "square";
        public const String StashKeyword = "stash";
        public const String StartKeyword = "start";
        public const String SteedKeyword = "steed";
        public const String StomachKeyword = "stomach";
        public const String StuckKeyword = "stuck";
        public const String SurplusKeyword = "surplus";
        public const String TalentsKeyword = "talents";
        public const String TerminalKeyword = "terminal";
        public const String TinKeyword = "tin";
        public const String TrapKeyword = "trap";
        public const String TrappedKeyword = "trapped";
        public const String TransientsKeyword = "transients";
        public const String UpKeyword = "up";
        public const String WarpedKeyword = "warped";
        public const String WeightKeyword = "weight";
        public const String WhenKeyword = "when";
        public const String WormKeyword = "worm";
        /// <summary>
        /// The one-letter word x is a keyword like any other in this list.
        /// </summary>
        public const String XKeyword = "x";
        public const String YesKeyword = "yes";
        public const String ZoneKeyword = "zone";
        public const String TriggerKeyword = "trigger";

        // Wall segments.
        public static readonly String[] WallSegmentArray = Enum.GetValues<WallSegment>().Select(S => S.ToString().ToLowerInvariant()).ToArray();

        // special keywords.
        public const String CastleKeyword = "castle";
        /// <summary>
        /// These special keywords are consts like the rest, and none of them is included in any
        /// array of this class.
        /// </summary>
        public const String CavernKeyword = "cavern";
        public const String NetherKeyword = "nether";
        public const String FinaleKeyword = "finale";

        /// <summary>
        /// Hand identifiers are kept apart from the keywords and are single lowercase words,
        /// mainhand and offhand.
        /// </summary>
        public const String MainHandIdentifier = "mainhand";
        public const String OffhandIdentifier = "offhand";

        /// <summary>
        /// One Grammar instance shared by every user of the class, created at type initialization;
        /// nothing in this class configures it further.
        /// </summary>
        public static readonly Grammar Reference = new Grammar();
        /// <summary>
        /// Filled through one collection-initializer Add call per entry, so each of the eight
        /// listed QuickOrientation values maps to exactly one keyword constant.
        /// </summary>
        public static readonly EnumArray<QuickOrientation, String> QuickOrientationKeywordArray = new EnumArray<QuickOrientation, string>()
        {
            { QuickOrientation.East, EastKeyword },
            { QuickOrientation.North, NorthKeyword },
            { QuickOrientation.West, WestKeyword },
            { QuickOrientation.South, SouthKeyword },
            { QuickOrientation.NorthEast, NorthEastKeyword },
            { QuickOrientation.NorthWest, NorthWestKeyword },
            { QuickOrientation.SouthEast, SouthEastKeyword },
            { QuickOrientation.SouthWest, SouthWestKeyword }
        };
    }
}
