using System.Collections.Generic;

namespace Pathos
{
    /// <summary>
    /// The game's content: fills a new manifest with named records through the registers' editors,
    /// sets the named entries and rule sets the engine reads, and makes the manifest final. Each
    /// page is made after the pages it refers to.
    /// </summary>
    internal sealed class Codex
    {
        public Codex()
        {
            this.Manifest = new Manifest("Opus");
            this.GlyphDictionary = new Dictionary<string, Glyph>();

            Sonics = new CodexSonics(this);
            Tracks = new CodexTracks(this);
            Elements = new CodexElements(this);
            Materials = new CodexMaterials(this);
            Anatomies = new CodexAnatomies(this);
            Attributes = new CodexAttributes(this);
            Skills = new CodexSkills(this);
            Qualifications = new CodexQualifications(this);
            Atmospheres = new CodexAtmospheres(this);
            Grounds = new CodexGrounds(this);
            Barriers = new CodexBarriers(this);
            Blocks = new CodexBlocks(this);
            Gates = new CodexGates(this);
            Portals = new CodexPortals(this);
            Platforms = new CodexPlatforms(this);
            Volatiles = new CodexVolatiles(this);
            Sanctities = new CodexSanctities(this);
            Slots = new CodexSlots(this);
            Properties = new CodexProperties(this);
            Traits = new CodexTraits(this);
            Kinds = new CodexKinds(this);
            Entities = new CodexEntities(this);
            Stocks = new CodexStocks(this);
            Items = new CodexItems(this);
            Devices = new CodexDevices(this);
            Features = new CodexFeatures(this);
            Eggs = new CodexEggs(this);
            Hordes = new CodexHordes(this);
            Shops = new CodexShops(this);
            Zoos = new CodexZoos(this);
            Tricks = new CodexTricks(this);
            Heroes = new CodexHeroes(this);
            Rules = new CodexRules(this);

            Manifest.Final();
        }

        public Manifest Manifest { get; }
        public readonly CodexSonics Sonics;
        public readonly CodexTracks Tracks;
        public readonly CodexElements Elements;
        public readonly CodexMaterials Materials;
        public readonly CodexAtmospheres Atmospheres;
        public readonly CodexGrounds Grounds;
        public readonly CodexBarriers Barriers;
        public readonly CodexBlocks Blocks;
        public readonly CodexGates Gates;
        public readonly CodexPortals Portals;
        public readonly CodexPlatforms Platforms;
        public readonly CodexVolatiles Volatiles;
        public readonly CodexAnatomies Anatomies;
        public readonly CodexAttributes Attributes;
        public readonly CodexSkills Skills;
        public readonly CodexQualifications Qualifications;
        public readonly CodexSanctities Sanctities;
        public readonly CodexSlots Slots;
        public readonly CodexProperties Properties;
        public readonly CodexTraits Traits;
        public readonly CodexKinds Kinds;
        public readonly CodexEntities Entities;
        public readonly CodexStocks Stocks;
        public readonly CodexItems Items;
        public readonly CodexDevices Devices;
        public readonly CodexFeatures Features;
        public readonly CodexEggs Eggs;
        public readonly CodexHordes Hordes;
        public readonly CodexShops Shops;
        public readonly CodexZoos Zoos;
        public readonly CodexTricks Tricks;
        public readonly CodexHeroes Heroes;
        public readonly CodexRules Rules;

        /// <summary>
        /// The glyph of that name, added on first use.
        /// </summary>
        internal Glyph GetGlyph(string Name) => GlyphDictionary.GetOrAdd(Name, Key => Manifest.Glyphs.Editor.Add(Key));
        /// <summary>
        /// The display name of a code name: "cave_floor" is "cave floor".
        /// </summary>
        internal static string Title(string Code) => Code.Replace('_', ' ');
        /// <summary>
        /// The plain description of a code name: "cave_floor" is "A cave floor.".
        /// </summary>
        internal static string Describe(string Code) => "A " + Title(Code) + ".";

        private readonly Dictionary<string, Glyph> GlyphDictionary;
    }
}
