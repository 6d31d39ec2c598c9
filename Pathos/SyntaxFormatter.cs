/*
 * Turns an adventure or a quest into keyword-based text by passing each value, keyword and
 * punctuation mark to an Inv.Syntax formatter, one call at a time. Each public entry point clears
 * the character table and then writes its content in a fixed order. Within a world, the maps come
 * first, then sites, extinctions and artifacts. The character records follow, and the start square
 * comes last. Writing a map sets the zero-padding formats that every later position reuses, and
 * each character reference registers a six-digit identifier. WriteCharacters later turns every
 * registered identifier into a full record.
 */
using Inv.Support;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
    /// <summary>
    /// Writes adventures, bones and quests as keyword-based text through an Inv.Syntax formatter.
    /// Characters are written as six-digit "~" identifiers assigned on first reference and listed
    /// once in a single block per world.
    /// </summary>
    internal sealed class SyntaxFormatter
    {
        /// <summary>
        /// Keeps the formatter that receives every token and starts with an empty identifier table.
        /// </summary>
        public SyntaxFormatter(Inv.Syntax.Formatter Base, Codex Codex)
        {
            this.Base = Base;
            // The digit formats stay null until the first WriteMap call. Until then, int.ToString
            // with a null format uses the general format, so positions are written without
            // padding.
            this.CharacterDictionary = new Dictionary<Character, string>();
        }

        /// <summary>
        /// Writes the header line with its optional flags, then the seed and quest fields, the
        /// clock, the world, each player, the shuffle pairs and the chapter spans. The shuffle and
        /// chapter sections are each opened by a blank line.
        /// </summary>
        public void WriteAdventure(Adventure Adventure)
        {
            // Reset the identifier table so that numbering does not carry over from an earlier
            // write on the same instance.
            this.Clear();

            // The header keeps its flags on the same line, each after a space. Example: "adventure
            // mastermode nofirearms".
            Base.WriteKeyword("adventure");

            if (Adventure.MasterMode)
            {
                Base.WriteSpace();
                Base.WriteKeyword("mastermode");
            }

            if (Adventure.NoFirearms)
            {
                Base.WriteSpace();
                Base.WriteKeyword("nofirearms");
            }

            // Each seed or quest field ends with its own line break. The clock statement has no
            // line break after it, so the two line breaks WriteWorld writes before each map
            // separate it from the first map.
            Base.WriteLine();

            this.WriteOptionalKeywordStringField("seed", Adventure.Seed);
            this.WriteOptionalKeywordStringField("quest", Adventure.Quest);

            Base.WriteKeyword("clock");
            Base.WriteSpace();
            // The clock is written as its number of turns, followed by a semicolon. Example:
            // "clock 1500;".
            this.WriteClock(Adventure.Clock);
            Base.WriteSemicolon();

            // Register the player characters before anything else, so they always get the lowest
            // identifiers, starting at 000001, whatever order they are met in the world.
            foreach (var Player in Adventure.PlayerList)
                this.ForceCharacterIdentifier(Player.Character);

            // The world output includes the character records block, so the players' full records
            // appear there. The player blocks that follow refer to them only by identifier.
            this.WriteWorld(Adventure.World);

            // Each player's character already has an identifier from the registration loop, so the
            // reference written here reuses that identifier.
            foreach (var Player in Adventure.PlayerList)
                this.WritePlayer(Player);

            if (Adventure.ShuffleList.Count > 0)
            {
                Base.WriteLine();

                foreach (var Shuffle in Adventure.ShuffleList)
                {
                    Base.WriteLine();
                    // Each pair gets its own line in the form "shuffle leftitem : rightitem;",
                    // with both sides written as item names.
                    Base.WriteKeyword("shuffle");
                    Base.WriteSpace();
                    this.WriteItem(Shuffle.LeftItem);
                    Base.WriteSpace();
                    Base.WriteColon();
                    Base.WriteSpace();
                    this.WriteItem(Shuffle.RightItem);
                    Base.WriteSemicolon();
                }
            }

            if (Adventure.ChapterList.Count > 0)
            {
                Base.WriteLine();

                foreach (var Chapter in Adventure.ChapterList)
                {
                    Base.WriteLine();
                    // Each chapter is written as "chapter begin : end;". The formatter decides how
                    // the two DateTimeOffset values are printed.
                    Base.WriteKeyword("chapter");
                    Base.WriteSpace();
                    Base.WriteDateTimeOffset(Chapter.BeginTime);
                    Base.WriteSpace();
                    Base.WriteColon();
                    Base.WriteSpace();
                    Base.WriteDateTimeOffset(Chapter.EndTime);
                    Base.WriteSemicolon();
                }
            }
        }
        /// <summary>
        /// Writes only the "bone" keyword.
        /// </summary>
        public void WriteBone(Bone Bone)
        {
            this.Clear();

            Base.WriteKeyword("bone");
        }
        /// <summary>
        /// The quest name is followed directly by the world without a separator. WriteWorld starts
        /// each map with line breaks, but if there are no maps, the next output depends on the
        /// first block that follows.
        /// </summary>
        public void WriteQuest(Quest Quest)
        {
            // No characters are registered in advance here, so identifiers are numbered in the
            // order characters are first met while the world is written.
            this.Clear();

            Base.WriteKeyword("quest");
            Base.WriteSpace();
            // The quest name is written as a string token, and the world output follows straight
            // after it.
            Base.WriteString(Quest.Name);
            this.WriteWorld(Quest.World);
        }

        private void Clear()
        {
            // Only the identifier table is reset. XDigits and YDigits keep their values from the
            // previous write until the next WriteMap call replaces them.
            this.CharacterDictionary.Clear();
        }
        /// <summary>
        /// Writes one player block: a blank line, the "player" line, a blank line and the "conduct"
        /// line, then one line per conduct field. After those come the optional kills, memories and
        /// events sections.
        /// </summary>
        private void WritePlayer(Player Player)
        {
            Base.WriteLine();
            Base.WriteLine();

            Base.WriteKeyword("player");
            Base.WriteSpace();
            // The reference is the bare six-digit identifier, with no tilde rune written before
            // it.
            this.WriteCharacterReference(Player.Character);
            if (Player.Identity != null)
            {
                Base.WriteSpace();
                Base.WriteString(Player.Identity);
            }
            // The handle is written only when it differs from the character's name, because a
            // matching handle would add nothing.
            if (Player.Handle != null && Player.Handle != Player.Character.Name)
            {
                // The tilde is written straight after the identity, or straight after the
                // identifier when there is no identity, so the handle is attached to the previous
                // token.
                Base.WriteTilde();
                Base.WriteString(Player.Handle);
            }

            Base.WriteLine();
            Base.WriteLine();
            // With an end type, the line reads "conduct : EndType "cause"", where the enum name
            // comes from ToString. With no end type, only the keyword is written, and the cause is
            // never written without an end type.
            Base.WriteKeyword("conduct");
            if (Player.Conduct.EndType != null)
            {
                Base.WriteSpace();
                Base.WriteColon();
                Base.WriteSpace();
                Base.WriteIdentifier(Player.Conduct.EndType.Value.ToString());
                if (Player.Conduct.EndCause != null)
                {
                    Base.WriteSpace();
                    Base.WriteString(Player.Conduct.EndCause);
                }
            }
            // Each conduct field goes on its own line as "Name value;". Example: "Rerolls 3;".
            this.WriteIdentifierIntegerField("Rerolls", Player.Conduct.Rerolls);
            this.WriteIdentifierIntegerField("StartingWorth", Player.Conduct.StartingWorth);
            this.WriteIdentifierIntegerField("StartingKnowledge", Player.Conduct.StartingKnowledge);
            this.WriteIdentifierIntegerField("StartingSpells", Player.Conduct.StartingSpells);
            this.WriteIdentifierIntegerField("Resurrections", Player.Conduct.Resurrections);
            this.WriteIdentifierIntegerField("FamePenalty", Player.Conduct.FamePenalty);
            this.WriteIdentifierIntegerField("EarnedExperience", Player.Conduct.EarnedExperience);
            // The boolean field is written as "yes" or "no" instead of a number.
            this.WriteIdentifierBooleanField("Searched", Player.Conduct.Searched);

            // All kills go on one line, each as count, "x" and entity name. Example: "kills 3 x
            // goblin 1 x orc;". GetKills is enumerated twice, once to test for kills and once to
            // write them.
            if (Player.Conduct.GetKills().Any())
            {
                Base.WriteLine();
                Base.WriteKeyword("kills");
                foreach (var Kill in Player.Conduct.GetKills())
                {
                    Base.WriteSpace();
                    Base.WriteInteger(Kill.Count);
                    Base.WriteSpace();
                    Base.WriteKeyword("x");
                    Base.WriteSpace();
                    this.WriteEntity(Kill.Entity);
                }
                Base.WriteSemicolon();
            }

            if (Player.GetMemories().Any())
            {
                Base.WriteLine();

                // Memories are ordered by map name so the output does not depend on how the
                // collection is enumerated.
                foreach (var Memory in Player.GetMemories().OrderBy(M => M.Map.Name))
                {
                    Base.WriteLine();
                    Base.WriteKeyword("memory");
                    Base.WriteSpace();
                    // The memory line names its map with an identifier. Each remembered location
                    // follows on its own line.
                    Base.WriteIdentifier(Memory.Map.Name);

                    foreach (var Location in Memory.GetLocations())
                    {
                        Base.WriteLine();
                        // The position is padded with the XDigits and YDigits formats, whatever
                        // values they hold at this point.
                        this.WritePosition(Location.Square);

                        // The glyph runs use the same rune tokens and the same order as the square
                        // layers in WriteMap: wall, door, floor, bridge, fixture, passage, trap,
                        // boulder, then character. Each run is left out when its glyph is null.
                        this.WriteOptionalGlyphRun(Inv.Syntax.TokenType.AtRune, Location.Wall);
                        this.WriteOptionalGlyphRun(Inv.Syntax.TokenType.GrilleRune, Location.Door);
                        this.WriteOptionalGlyphRun(Inv.Syntax.TokenType.EqualsRune, Location.Floor);
                        this.WriteOptionalGlyphRun(Inv.Syntax.TokenType.PercentRune, Location.Bridge);
                        this.WriteOptionalGlyphRun(Inv.Syntax.TokenType.CaretRune, Location.Fixture);
                        this.WriteOptionalGlyphRun(Inv.Syntax.TokenType.BackslashRune, Location.Passage);
                        this.WriteOptionalGlyphRun(Inv.Syntax.TokenType.DotRune, Location.Trap);
                        this.WriteOptionalGlyphRun(Inv.Syntax.TokenType.PlusRune, Location.Boulder);
                        this.WriteOptionalGlyphRun(Inv.Syntax.TokenType.TildeRune, Location.Character);

                        // The remembered assets come last, after a comma rune, and the list ends
                        // with a semicolon. A location line therefore ends with a semicolon only
                        // when it has assets.
                        if (Location.AssetArray != null && Location.AssetArray.Length > 0)
                        {
                            Base.WriteSpace();
                            Base.WriteToken(Inv.Syntax.TokenType.CommaRune);
                            // Copy the array without its null entries only when there is a null.
                            // The comma placement in the loop below depends on the length of the
                            // array actually written, so a null must not take up a slot.
                            var WriteGlyphArray = Location.AssetArray.Any(A => A == null) ? Location.AssetArray.ExceptNull().ToArray() : Location.AssetArray;

                            for (int Index = 0; Index < WriteGlyphArray.Length; Index++)
                            {
                                var Asset = WriteGlyphArray[Index];
                                this.WriteGlyph(Asset);

                                // A separator goes after every element except the last. Example:
                                // three assets give "a, b, c".
                                if (Index < WriteGlyphArray.Length - 1)
                                {
                                    Base.WriteComma();
                                    Base.WriteSpace();
                                }
                            }

                            Base.WriteSemicolon();
                        }
                    }
                }
            }

            // Events are written in the order GetEvents returns them, each on its own line, after
            // one blank line.
            if (Player.Log.GetEvents().Any())
            {
                Base.WriteLine();

                foreach (var Event in Player.Log.GetEvents())
                {
                    Base.WriteLine();
                    Base.WriteKeyword("event");
                    Base.WriteSpace();
                    // Each event line is written as "event" followed by the clock turns, the names
                    // of the non-null glyphs and the message string, then a semicolon.
                    this.WriteClock(Event.Clock);
                    foreach (var Glyph in Event.GlyphArray)
                    {
                        // Null glyphs are dropped from the event output rather than written as
                        // empty tokens.
                        if (Glyph == null)
                            continue;

                        Base.WriteSpace();
                        this.WriteGlyph(Glyph);
                    }
                    Base.WriteSpace();
                    Base.WriteString(Event.Message);
                    Base.WriteSemicolon();
                }
            }
        }
        /// <summary>
        /// Writes every map, then the sites, extinctions, artifacts, the character records and
        /// finally the start square. Adventures and quests both use this method, so their world
        /// sections share one layout.
        /// </summary>
        private void WriteWorld(World World)
        {
            foreach (var Map in World.GetMaps())
            {
                // Two line breaks put a blank line before each map.
                Base.WriteLine();
                Base.WriteLine();
                this.WriteMap(Map);
            }

            this.WriteSites(World.GetSites());
            this.WriteExtinctions(World.GetExtinctEntities());
            this.WriteArtifacts(World.GetArtifactItems());
            // Must run after the maps and sites are written, because writing those is what fills
            // the character dictionary through map and square references.
            this.WriteCharacters();

            if (World.Start != null)
            {
                Base.WriteLine();
                Base.WriteLine();
                // The start line uses WriteMapReference rather than WriteAddress, so it is "start
                // mapname (x,y);" with no "map" keyword.
                Base.WriteKeyword("start");
                Base.WriteSpace();
                this.WriteMapReference(World.Start.Map);
                Base.WriteSpace();
                this.WritePosition(World.Start);
                Base.WriteSemicolon();
            }
        }
        /// <summary>
        /// Writes all artifacts on one line as item names. Example: "artifacts sword ring;". An
        /// empty collection writes nothing. The collection is enumerated twice, once by Any and
        /// once by the loop.
        /// </summary>
        private void WriteArtifacts(IEnumerable<Item> Artifacts)
        {
            if (Artifacts.Any())
            {
                Base.WriteLine();
                Base.WriteKeyword("artifacts");
                foreach (var Artifact in Artifacts)
                {
                    Base.WriteSpace();
                    this.WriteItem(Artifact);
                }
                Base.WriteSemicolon();
            }
        }
        /// <summary>
        /// Writes the entities marked extinct in the same one-line form, as "extinctions name
        /// name;". Nothing is written when there are none.
        /// </summary>
        private void WriteExtinctions(IEnumerable<Entity> Extinctions)
        {
            if (Extinctions.Any())
            {
                Base.WriteLine();
                Base.WriteKeyword("extinctions");
                foreach (var Extinction in Extinctions)
                {
                    Base.WriteSpace();
                    this.WriteEntity(Extinction);
                }
                Base.WriteSemicolon();
            }
        }
        /// <summary>
        /// Each site starts after a blank line with its name as a string, an optional "warped"
        /// flag, and then one "level" line per level.
        /// </summary>
        private void WriteSites(IEnumerable<Site> Sites)
        {
            foreach (var Site in Sites)
            {
                Base.WriteLine();
                Base.WriteLine();
                Base.WriteKeyword("site");
                Base.WriteSpace();
                Base.WriteString(Site.Name);

                if (Site.Warped)
                {
                    Base.WriteSpace();
                    Base.WriteKeyword("warped");
                }

                // Levels are written in index order, whatever order GetLevels returns them in.
                foreach (var Level in Site.GetLevels().OrderBy(L => L.Index))
                {
                    Base.WriteLine();
                    // A full level line reads "level mapname blueprint name type W x H up (x,y)
                    // down (x,y), exit, exit;". Every part after "level" is optional.
                    Base.WriteKeyword("level");

                    if (Level.Map != null)
                    {
                        Base.WriteSpace();
                        Base.WriteIdentifier(Level.Map.Name);
                    }

                    if (Level.Blueprint != null)
                    {
                        Base.WriteSpace();
                        Base.WriteKeyword("blueprint");
                        Base.WriteSpace();
                        Base.WriteIdentifier(Level.Blueprint.Name);
                        Base.WriteSpace();
                        // The blueprint type is written as its enum name in lowercase. Width and
                        // height are joined by the keyword "x", as in map headers.
                        Base.WriteKeyword(Level.Blueprint.Type.ToString().ToLowerInvariant());
                        Base.WriteSpace();
                        Base.WriteInteger(Level.Blueprint.Width);
                        Base.WriteSpace();
                        Base.WriteKeyword("x");
                        Base.WriteSpace();
                        Base.WriteInteger(Level.Blueprint.Height);
                    }

                    if (Level.UpSquare != null)
                    {
                        Base.WriteSpace();
                        Base.WriteKeyword("up");
                        Base.WriteSpace();
                        this.WritePosition(Level.UpSquare);
                    }

                    if (Level.DownSquare != null)
                    {
                        Base.WriteSpace();
                        Base.WriteKeyword("down");
                        Base.WriteSpace();
                        this.WritePosition(Level.DownSquare);
                    }

                    // Lists the other maps whose Level is this level, leaving out the level's own
                    // map, as comma-separated exit names.
                    foreach (var ExitLevel in Site.World.GetMaps().Where(M => M != Level.Map && M.Level == Level))
                    {
                        // The comma comes directly after the previous token, so the exits read
                        // "... down (03,04), other1, other2;".
                        Base.WriteComma();
                        Base.WriteSpace();
                        Base.WriteIdentifier(ExitLevel.Name);
                    }

                    Base.WriteSemicolon();
                }
            }
        }
        /// <summary>
        /// Writes a "character" record for every registered identifier, then one "worm" line per
        /// worm found and one "party" line per party found. The whole block is skipped when no
        /// character was referenced.
        /// </summary>
        private void WriteCharacters()
        {
            if (this.CharacterDictionary.Count > 0)
            {
                Base.WriteLine();
                // Start from a copy of the dictionary. The dictionary grows while characters are
                // written, so enumerating it directly would throw.
                var CharacterSourceArray = this.CharacterDictionary.ToArray();
                // The first pass covers every character registered so far, which includes the
                // players and everyone referenced from maps, squares and assets.
                var CharacterTargetArray = CharacterSourceArray;

                // These sets collect each worm and party reached through a written character. They
                // drive the registration of related characters and later decide which worm and
                // party lines are written.
                var TheWormSet = new HashSet<Worm>();
                var ThePartySet = new HashSet<Party>();

                // Writing a character can add more characters to the dictionary: a steed, rider,
                // stomach contents, an asset owner, or a worm or party member. The loop keeps
                // running so that every identifier that was referenced also gets its own
                // "character" record.
                while (CharacterTargetArray.Length > 0)
                {
                    foreach (var CharacterTarget in CharacterTargetArray)
                    {
                        var Character = CharacterTarget.Key;
                        var TargetIdentifier = CharacterTarget.Value;

                        Base.WriteLine();
                        Base.WriteKeyword("character");
                        Base.WriteSpace();
                        // A record starts with the tilde rune and the identifier, as in "character
                        // ~000001". WriteCharacter adds every other field and the closing
                        // semicolon.
                        Base.WriteToken(Inv.Syntax.TokenType.TildeRune);
                        Base.WriteIdentifier(TargetIdentifier);
                        // Writing the record can register new characters through steed, rider,
                        // stomach, stuck, asset and inventory references. The next pass picks
                        // those up.
                        this.WriteCharacter(Character);

                        var Worm = Character.Worm;
                        // HashSet.Add returns false for a worm already seen, so each worm's head
                        // and tails are registered only once, even when several of its segments
                        // are written.
                        if (Worm != null && TheWormSet.Add(Worm))
                        {
                            if (Worm.Head != null)
                                this.ForceCharacterIdentifier(Worm.Head);

                            foreach (var Tail in Worm.GetTails())
                                this.ForceCharacterIdentifier(Tail);
                        }

                        var Party = Character.Party;
                        // Same rule for parties: the leader and allies are registered only the
                        // first time the party is met.
                        if (Party != null && ThePartySet.Add(Party))
                        {
                            if (Party.Leader != null)
                                this.ForceCharacterIdentifier(Party.Leader);

                            // Allies without a character are skipped here, so they never get an
                            // identifier.
                            foreach (var Ally in Party.GetAllies().Where(A => A.Character != null))
                                this.ForceCharacterIdentifier(Ally.Character);
                        }
                    }

                    // Snapshot the dictionary after the pass and keep only entries added during
                    // it. Those are characters first reached through a worm, party or reference
                    // written in this pass. The loop repeats until a pass adds nothing new.
                    // Example: 3 players, then a pass that adds 2 party allies, gives a next pass
                    // of 2 and then 0.
                    var CharacterTemp = this.CharacterDictionary.ToArray();
                    CharacterTargetArray = CharacterTemp.Except(CharacterSourceArray).ToArray();
                    CharacterSourceArray = CharacterTemp;
                }

                // The worm and party lines come after all passes have finished, so every head,
                // tail, leader and ally they name already has its own record above.
                if (TheWormSet.Count > 0)
                {
                    Base.WriteLine();

                    foreach (var Worm in TheWormSet)
                    {
                        Base.WriteLine();
                        Base.WriteKeyword("worm");
                        Base.WriteSpace();
                        // Each worm line is the tail length, the head reference and each tail
                        // reference. Example: "worm 3 000005 000006 000007;".
                        Base.WriteInteger(Worm.TailLength);
                        Base.WriteSpace();
                        this.WriteCharacterReference(Worm.Head);
                        foreach (var Tail in Worm.GetTails())
                        {
                            Base.WriteSpace();
                            this.WriteCharacterReference(Tail);
                        }
                        Base.WriteSemicolon();
                    }
                }

                if (ThePartySet.Count > 0)
                {
                    Base.WriteLine();

                    foreach (var Party in ThePartySet)
                    {
                        Base.WriteLine();
                        // Each party line is the optional leader and then each ally that has a
                        // character. Example: "party leader 000002 000003:120|50 000004;", where
                        // 120 is the loyalty in clock turns and 50 is the duration in delay turns.
                        Base.WriteKeyword("party");
                        if (Party.Leader != null)
                        {
                            Base.WriteSpace();
                            Base.WriteKeyword("leader");
                            Base.WriteSpace();
                            this.WriteCharacterReference(Party.Leader);
                        }
                        foreach (var Ally in Party.GetAllies().Where(A => A.Character != null))
                        {
                            Base.WriteSpace();
                            this.WriteCharacterReference(Ally.Character);

                            // Loyalty and duration are written only when they are non-zero. A zero
                            // value leaves out the ":" or "|" suffix entirely.
                            if (Ally.Loyalty != Clock.Zero)
                            {
                                Base.WriteColon();
                                this.WriteClock(Ally.Loyalty);
                            }

                            if (Ally.Duration != Delay.Zero)
                            {
                                Base.WritePipe();
                                this.WriteDelay(Ally.Duration);
                            }
                        }
                        Base.WriteSemicolon();
                    }
                }
            }
        }
        /// <summary>
        /// A map reference is the map name alone, with no keyword.
        /// </summary>
        private void WriteMapReference(Map Map)
        {
            Base.WriteIdentifier(Map.Name);
        }
        /// <summary>
        /// Writes the map header, the optional character list, one line per square with content,
        /// then the room and zone sections.
        /// </summary>
        private void WriteMap(Map Map)
        {
            // Zero-pad width equal to the number of decimal digits in the map width, with a
            // minimum of 1. A width of 80 gives "00", so X = 7 is written "07". A width of 100
            // gives "000". These formats belong to the map being written last, so positions
            // written later (sites, characters, start, memories) reuse the formats of the last
            // map.
            this.XDigits = new string('0', Map.Region.Width <= 0 ? 1 : (int)Math.Floor(Math.Log10(Map.Region.Width) + 1));
            // Same rule for the Y axis. A height of 21 gives "00", so Y = 3 is written "03".
            this.YDigits = new string('0', Map.Region.Height <= 0 ? 1 : (int)Math.Floor(Math.Log10(Map.Region.Height) + 1));

            Base.WriteKeyword("map");
            Base.WriteSpace();
            // The header has no closing semicolon. Example: "map mine important difficulty 4 80 x
            // 21". Each section after it starts on a new line.
            Base.WriteIdentifier(Map.Name);
            Base.WriteSpace();
            if (Map.Important)
            {
                Base.WriteKeyword("important");
                Base.WriteSpace();
            }
            Base.WriteKeyword("difficulty");
            Base.WriteSpace();
            Base.WriteInteger(Map.Difficulty);
            Base.WriteSpace();
            Base.WriteInteger(Map.Region.Width);
            Base.WriteSpace();
            Base.WriteKeyword("x");
            Base.WriteSpace();
            Base.WriteInteger(Map.Region.Height);

            // The list registers an identifier for each character on the map in enumeration order,
            // with a tilde rune before each one and no spaces between them. Example: "character
            // ~000003~000004;".
            var MapCharacterArray = Map.GetCharacters().ToArray();
            if (MapCharacterArray.Length > 0)
            {
                Base.WriteLine();
                Base.WriteKeyword("character");
                Base.WriteSpace();
                foreach (var Character in MapCharacterArray)
                {
                    Base.WriteToken(Inv.Syntax.TokenType.TildeRune);
                    this.WriteCharacterReference(Character);
                }
                Base.WriteSemicolon();
            }

            // The scan runs row by row, with Y in the outer loop, so square lines are sorted by
            // row and then by column.
            for (var Y = 0; Y < Map.Region.Height; Y++)
            {
                for (var X = 0; X < Map.Region.Width; X++)
                {
                    // Null and void squares are skipped, so only squares with content produce a
                    // line.
                    var Square = Map[X, Y];
                    if (Square == null || Square.IsVoid())
                        continue;

                    Base.WriteLine();
                    this.WritePosition(Square);

                    // Exactly one character follows the position: "!" when the square is lit,
                    // otherwise a space. This keeps the columns aligned.
                    if (Square.Lit)
                        Base.WriteExclamationPoint();
                    else
                        Base.WriteSpace();

                    // A wall is written as "@name segment", with "illusion" or "permanent" added
                    // for those structures. Other structures add nothing.
                    if (Square.Wall != null && Square.Wall.Barrier != null)
                    {
                        Base.WriteSpace();
                        Base.WriteToken(Inv.Syntax.TokenType.AtRune);
                        Base.WriteIdentifier(Square.Wall.Barrier.Name);
                        Base.WriteSpace();
                        // The segment is written as its enum name in lowercase. The door
                        // orientation and state, and the bridge orientation, are written the same
                        // way below.
                        Base.WriteKeyword(Square.Wall.Segment.ToString().ToLower());

                        if (Square.Wall.Structure == WallStructure.Illusionary)
                        {
                            Base.WriteSpace();
                            Base.WriteKeyword("illusion");
                        }
                        else if (Square.Wall.Structure == WallStructure.Permanent)
                        {
                            Base.WriteSpace();
                            Base.WriteKeyword("permanent");
                        }
                    }

                    // A door is written as "#name orientation [reinforced] [secret] state". An
                    // optional "key item" or "trapped device count [revealed]" follows.
                    if (Square.Door != null && Square.Door.Gate != null)
                    {
                        Base.WriteSpace();
                        Base.WriteToken(Inv.Syntax.TokenType.GrilleRune);
                        Base.WriteIdentifier(Square.Door.Gate.Name);
                        Base.WriteSpace();
                        Base.WriteKeyword(Square.Door.Orientation.ToString().ToLower());
                        if (Square.Door.Reinforced)
                        {
                            Base.WriteSpace();
                            Base.WriteKeyword("reinforced");
                        }
                        if (Square.Door.Secret)
                        {
                            Base.WriteSpace();
                            Base.WriteKeyword("secret");
                        }
                        Base.WriteSpace();
                        Base.WriteKeyword(Square.Door.State.ToString().ToLower());

                        if (Square.Door.Key != null)
                        {
                            Base.WriteSpace();
                            Base.WriteKeyword("key");
                            Base.WriteSpace();
                            this.WriteItem(Square.Door.Key);
                        }

                        if (Square.Door.Trap != null)
                        {
                            Base.WriteSpace();
                            Base.WriteKeyword("trapped");
                            Base.WriteSpace();
                            // Door traps use the same WriteTrap layout as square traps.
                            this.WriteTrap(Square.Door.Trap);
                        }
                    }

                    if (Square.Floor != null && Square.Floor.Ground != null)
                    {
                        Base.WriteSpace();
                        Base.WriteToken(Inv.Syntax.TokenType.EqualsRune);
                        // The floor is written as "=groundname" with an optional ":segment"
                        // straight after it.
                        Base.WriteIdentifier(Square.Floor.Ground.Name);

                        // Cross is the segment that is left out. Every other segment is written
                        // after a colon.
                        if (Square.Floor.Segment != FloorSegment.Cross)
                        {
                            Base.WriteColon();
                            Base.WriteKeyword(Square.Floor.Segment.ToString().ToLower());
                        }
                    }

                    if (Square.Bridge != null && Square.Bridge.Platform != null)
                    {
                        Base.WriteSpace();
                        Base.WriteToken(Inv.Syntax.TokenType.PercentRune);
                        // A bridge is written as "%platformname orientation".
                        Base.WriteIdentifier(Square.Bridge.Platform.Name);
                        Base.WriteSpace();
                        Base.WriteKeyword(Square.Bridge.Orientation.ToString().ToLower());
                    }

                    if (Square.Fixture != null && Square.Fixture.Feature != null)
                    {
                        Base.WriteSpace();
                        Base.WriteToken(Inv.Syntax.TokenType.CaretRune);
                        // A fixture is written as "^featurename" with its optional sanctity,
                        // "divined" flag, container and surplus after it.
                        this.WriteFeature(Square.Fixture.Feature);

                        // Uncursed is the sanctity that is left out, so only other values are
                        // written.
                        if (Square.Fixture.Sanctity != Sanctity.Uncursed)
                        {
                            Base.WriteSpace();
                            Base.WriteKeyword(Square.Fixture.Sanctity.ToString().ToLower());
                        }

                        if (Square.Fixture.Divined)
                        {
                            Base.WriteSpace();
                            Base.WriteKeyword("divined");
                        }

                        if (Square.Fixture.Container != null)
                        {
                            Base.WriteSpace();
                            this.WriteContainer(Square.Fixture.Container);
                        }

                        // The surplus is written as "surplus:" and the essence units, then any
                        // scraps inside braces. Example: "surplus:5{ iron=2 wood=1 }". Each scrap
                        // has a space after it, and that space comes before the closing brace.
                        var Surplus = Square.Fixture.Surplus;
                        if (Surplus != null)
                        {
                            Base.WriteSpace();
                            Base.WriteKeyword("surplus");
                            Base.WriteColon();
                            Base.WriteInteger(Surplus.Essence.GetUnits());
                            if (Surplus.HasScraps())
                            {
                                Base.WriteOpenBrace();
                                Base.WriteSpace();
                                foreach (var Scrap in Surplus.GetScraps())
                                {
                                    // Scraps with no material are skipped entirely, weight
                                    // included.
                                    if (Scrap.Material != null)
                                    {
                                        this.WriteMaterial(Scrap.Material);
                                        Base.WriteEqualSign();
                                        Base.WriteInteger(Scrap.Weight.GetUnits());
                                        Base.WriteSpace();
                                    }
                                }
                                Base.WriteCloseBrace();
                            }
                        }
                    }

                    // The passage destination goes through WriteAddress with the current map. A
                    // destination on the same map is written as a bare position, and one on
                    // another map as "map name (x,y)".
                    if (Square.Passage != null && Square.Passage.Portal != null)
                    {
                        Base.WriteSpace();
                        Base.WriteToken(Inv.Syntax.TokenType.BackslashRune);
                        Base.WriteIdentifier(Square.Passage.Portal.Name);

                        if (Square.Passage.Destination != null)
                        {
                            Base.WriteSpace();
                            Base.WriteColon();
                            Base.WriteSpace();
                            this.WriteAddress(Map, Square.Passage.Destination);
                        }
                    }

                    // A square trap is written only when it has a device, because WriteTrap reads
                    // the device name.
                    if (Square.Trap != null && Square.Trap.Device != null)
                    {
                        Base.WriteSpace();
                        Base.WriteToken(Inv.Syntax.TokenType.DotRune);
                        this.WriteTrap(Square.Trap);
                    }

                    if (Square.Boulder != null && Square.Boulder.Block != null)
                    {
                        Base.WriteSpace();
                        Base.WriteToken(Inv.Syntax.TokenType.PlusRune);
                        this.WriteBoulder(Square.Boulder);
                    }

                    var Character = Square.Character;
                    if (Character != null)
                    {
                        Base.WriteSpace();
                        Base.WriteToken(Inv.Syntax.TokenType.TildeRune);
                        // Referencing the character here registers its identifier. WriteCharacters
                        // later writes its record.
                        this.WriteCharacterReference(Character);
                    }

                    if (Square.Stash != null)
                    {
                        Base.WriteSpace();
                        // The stash follows a comma rune. A stash with no assets is written as
                        // "empty".
                        Base.WriteToken(Inv.Syntax.TokenType.CommaRune);
                        this.WriteStash(Square.Stash);
                    }
                }
            }

            // Each room is written as its region followed by the start position of each corridor.
            // Example: "room 2,3:10,8 (04,08) (10,05);".
            var MapRoomArray = Map.GetRooms().ToArray();
            if (MapRoomArray.Length > 0)
            {
                Base.WriteLine();

                foreach (var Room in MapRoomArray)
                {
                    Base.WriteLine();
                    Base.WriteKeyword("room");
                    Base.WriteSpace();
                    this.WriteRegion(Room.Region);
                    var MapCorridorArray = Room.GetCorridors().ToArray();

                    if (MapCorridorArray.Length > 0)
                    {
                        foreach (var Corridor in MapCorridorArray)
                        {
                            Base.WriteSpace();
                            this.WritePosition(Corridor.Start);
                        }
                    }

                    Base.WriteSemicolon();
                }
            }

            // Each zone is written as the optional "restricted" flag, its boundary region, and
            // then every square position with no separator between positions. Example: "zone
            // 1,1:3,2 (01,01)(02,01);".
            var MapZoneArray = Map.GetZones().ToArray();
            if (MapZoneArray.Length > 0)
            {
                Base.WriteLine();

                foreach (var Zone in MapZoneArray)
                {
                    Base.WriteLine();
                    Base.WriteKeyword("zone");
                    Base.WriteSpace();

                    if (Zone.Restricted)
                    {
                        Base.WriteKeyword("restricted");
                        Base.WriteSpace();
                    }
                    this.WriteRegion(Zone.GetBoundary());
                    Base.WriteSpace();
                    foreach (var Square in Zone.GetSquares())
                    {
                        this.WritePosition(Square);
                    }

                    Base.WriteSemicolon();
                }
            }
        }
        /// <summary>
        /// A feature is written only by name. Squares and concealment both use this form.
        /// </summary>
        private void WriteFeature(Feature Feature)
        {
            Base.WriteIdentifier(Feature.Name);
        }
        private string ForceCharacterIdentifier(Character Character)
        {
            // Identifiers come from insertion order and are padded to six digits. The first
            // character gets "000001", the 42nd gets "000042". The dictionary is cleared before
            // each top-level write, so numbering restarts at 000001 for every adventure, bone or
            // quest. Asking again for a character that already has an identifier returns the same
            // string and does not add an entry.
            return CharacterDictionary.GetOrAdd(Character, C => (this.CharacterDictionary.Count + 1).ToString("000000"));
        }
        /// <summary>
        /// This is the only way a character gets registered other than a direct
        /// ForceCharacterIdentifier call. Every reference written here therefore needs
        /// WriteCharacters to run afterwards if the character is to get a record.
        /// </summary>
        private void WriteCharacterReference(Character Character)
        {
            Base.WriteIdentifier(this.ForceCharacterIdentifier(Character));
        }
        private void WriteClock(Clock Clock)
        {
            // Clocks are written as plain turn counts.
            Base.WriteInteger(Clock.GetTurns());
        }
        private void WriteDelay(Delay Delay)
        {
            Base.WriteInteger(Delay.GetTurns());
        }
        private void WriteRegion(Region Region)
        {
            // A region is written as "left,top:right,bottom". Example: "2,3:10,8".
            Base.WriteInteger(Region.Left);
            Base.WriteComma();
            Base.WriteInteger(Region.Top);
            Base.WriteColon();
            Base.WriteInteger(Region.Right);
            Base.WriteComma();
            Base.WriteInteger(Region.Bottom);
        }
        private void WriteAddress(Map Map, Square Square)
        {
            // The "map" prefix is written when the square belongs to a different map, or when no
            // map is given. Callers that pass null always get the full address.
            if (Square.Map != Map || Map == null)
            {
                Base.WriteKeyword("map");
                Base.WriteSpace();
                Base.WriteIdentifier(Square.Map.Name);
                Base.WriteSpace();
            }
            this.WritePosition(Square);
        }
        private void WritePosition(Square Square)
        {
            // A position is written as "(x,y)" using the custom zero formats. With XDigits "00", 7
            // becomes "07" and 123 stays "123", because custom "0" formats pad but never cut
            // integral digits.
            Base.WriteOpenRound();
            Base.WriteNumber(Square.X.ToString(this.XDigits));
            Base.WriteComma();
            Base.WriteNumber(Square.Y.ToString(this.YDigits));
            Base.WriteCloseRound();
        }
        /// <summary>
        /// Same layout and padding as WritePosition, but for an Inv.Point.
        /// </summary>
        private void WritePoint(Inv.Point Point)
        {
            Base.WriteOpenRound();
            Base.WriteNumber(Point.X.ToString(this.XDigits));
            Base.WriteComma();
            Base.WriteNumber(Point.Y.ToString(this.YDigits));
            Base.WriteCloseRound();
        }
        /// <summary>
        /// Writes the assets separated by ", " with no comma after the last one. Example: "arrow, 2
        /// x potion". An empty list writes the keyword "empty" instead.
        /// </summary>
        private void WriteStash(Stash Stash)
        {
            var StashArray = Stash.GetList();

            if (StashArray.Count == 0)
            {
                Base.WriteKeyword("empty");
            }
            else
            {
                for (var Index = 0; Index < StashArray.Count; Index++)
                {
                    var Asset = StashArray[Index];

                    this.WriteAsset(Asset);

                    if (Index < StashArray.Count - 1)
                    {
                        Base.WriteComma();
                        Base.WriteSpace();
                    }
                }
            }
        }
        /// <summary>
        /// Writes the prefixes in a fixed order: quantity, then the divined, appraised, assayed and
        /// replicated flags, then sanctity and enchantment. The item name comes next, followed by
        /// the charges, weight, character, light, egg, tin and container suffixes. Example: "3 x
        /// divined blessed +1 arrow weight 4".
        /// </summary>
        private void WriteAsset(Asset Asset)
        {
            // A quantity of 1 is left out. Example: 3 arrows are written as "3 x arrow" and a
            // single arrow as "arrow".
            if (Asset.Quantity != 1)
            {
                Base.WriteInteger(Asset.Quantity);
                Base.WriteSpace();
                Base.WriteKeyword("x");
                Base.WriteSpace();
            }

            if (Asset.Divined)
            {
                Base.WriteKeyword("divined");
                Base.WriteSpace();
            }

            if (Asset.Appraised)
            {
                Base.WriteKeyword("appraised");
                Base.WriteSpace();
            }

            if (Asset.Assayed)
            {
                Base.WriteKeyword("assayed");
                Base.WriteSpace();
            }

            if (Asset.Replicated)
            {
                Base.WriteKeyword("replicated");
                Base.WriteSpace();
            }

            if (Asset.Sanctity != Sanctity.Uncursed)
            {
                // Sanctity is written by its Name() extension and is left out when uncursed, as
                // for fixtures.
                Base.WriteKeyword(Asset.Sanctity.Name());
                Base.WriteSpace();
            }

            if (Asset.Enchantment != null)
            {
                // The sign is always written explicitly, so zero is written "+0". The cast and
                // Math.Abs then turn -2 into "-2".
                if (Asset.Enchantment < Modifier.Zero)
                    Base.WriteMinus();
                else
                    Base.WritePlus();

                Base.WriteInteger(Math.Abs((int)Asset.Enchantment));
                Base.WriteSpace();
            }

            this.WriteItem(Asset.Item);

            if (Asset.Charges != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("charges");
                Base.WriteSpace();
                Base.WriteInteger(Asset.Charges.Remaining);
                // Capacity is written only when it differs from the remaining charges. Example:
                // "charges 3/5", but "charges 5" when the asset is full.
                if (Asset.Charges.Remaining != Asset.Charges.Capacity)
                {
                    Base.WriteForwardSlash();
                    Base.WriteInteger(Asset.Charges.Capacity);
                }
            }

            // Weight is written only when it differs from the item's base weight.
            if (Asset.Weight != Asset.Item.Weight)
            {
                Base.WriteSpace();
                Base.WriteKeyword("weight");
                Base.WriteSpace();
                Base.WriteInteger(Asset.Weight.GetUnits());
            }

            if (Asset.Character != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("character");
                Base.WriteSpace();
                // The character bound to the asset is written as a reference. This can register a
                // new identifier that a later WriteCharacters pass turns into a record.
                this.WriteCharacterReference(Asset.Character);
            }

            if (Asset.Light != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("light");
                Base.WriteSpace();
                // Light state is written as "light on" or "light off".
                Base.WriteKeyword(Asset.Light.On ? "on" : "off");
            }

            if (Asset.IsEgg())
            {
                Base.WriteSpace();
                Base.WriteKeyword("egg");
                Base.WriteSpace();
                // An egg names the entity that laid it, and a tin names the entity it holds. Both
                // are written as entity names after their keyword.
                this.WriteEntity(Asset.Egg.Layer);
            }

            if (Asset.IsTin())
            {
                Base.WriteSpace();
                Base.WriteKeyword("tin");
                Base.WriteSpace();
                this.WriteEntity(Asset.Tin);
            }

            if (Asset.Container != null)
            {
                Base.WriteSpace();
                // Containers nest through WriteContainer, WriteStash and WriteAsset, so a bag
                // inside a chest comes out as nested braces.
                this.WriteContainer(Asset.Container);
            }
        }
        private void WriteContainer(Container Container)
        {
            // A container is written as "container" with its broken, locked, trapped and revealed
            // flags, in that order.
            Base.WriteKeyword("container");

            if (Container.Broken)
            {
                Base.WriteSpace();
                Base.WriteKeyword("broken");
            }

            if (Container.Locked)
            {
                Base.WriteSpace();
                Base.WriteKeyword("locked");
            }

            if (Container.Trapped)
            {
                Base.WriteSpace();
                Base.WriteKeyword("trapped");
            }

            if (Container.TrapRevealed)
            {
                Base.WriteSpace();
                Base.WriteKeyword("revealed");
            }

            // The contents go inside spaced braces, as "{ a, b }". An empty container writes no
            // braces at all, so WriteStash's "empty" keyword never appears here.
            if (Container.Stash.Count > 0)
            {
                Base.WriteSpace();
                Base.WriteOpenBrace();
                Base.WriteSpace();
                this.WriteStash(Container.Stash);
                Base.WriteSpace();
                Base.WriteCloseBrace();
            }
        }
        private void WriteBoulder(Boulder Boulder)
        {
            Base.WriteIdentifier(Boulder.Block.Name);
        }
        private void WriteTrap(Trap Trap)
        {
            // A trap is written as the device name, then its trigger count. Example: "spiketrap 2
            // revealed".
            Base.WriteIdentifier(Trap.Device.Name);
            Base.WriteSpace();
            // int.MaxValue is written as the keyword "infinite" instead of a number.
            if (Trap.Triggered == int.MaxValue)
                Base.WriteKeyword("infinite");
            else
                Base.WriteInteger(Trap.Triggered);

            if (Trap.Revealed)
            {
                Base.WriteSpace();
                Base.WriteKeyword("revealed");
            }
        }
        /// <summary>
        /// Writes every field of one character record on a single line and ends it with the
        /// semicolon. Fields that equal their defaults are left out, as the helper methods decide.
        /// </summary>
        private void WriteCharacter(Character Character)
        {
            // The name is optional and is written as a string with a leading space.
            this.WriteOptionalString(Character.Name);

            // Level and experience are left out only when both are zero. Experience is added after
            // a colon only when it is non-zero.
            if (Character.Level != 0 || Character.Experience != 0)
            {
                Base.WriteSpace();
                Base.WriteKeyword("level");
                Base.WriteSpace();
                // Example: level 5 with experience 230 is written "level 5:230", and level 5 with
                // no experience is written "level 5".
                Base.WriteInteger(Character.Level);
                if (Character.Experience != 0)
                {
                    Base.WriteColon();
                    Base.WriteInteger(Character.Experience);
                }
            }

            this.WriteChallenge(Character.Challenge);

            Base.WriteSpace();

            // The gender and class slots are always present, and a keyword stands in when either
            // one is missing. The entity name between them is always written.
            if (Character.Gender == null)
                Base.WriteKeyword("nogender");
            else
                Base.WriteIdentifier(Character.Gender.Name);

            Base.WriteSpace();
            this.WriteEntity(Character.Entity);
            Base.WriteSpace();

            if (Character.Class == null)
                Base.WriteKeyword("noclass");
            else
                this.WriteClass(Character.Class);

            // The glyph is written only when it is set and differs from the entity's default
            // glyph.
            this.WriteOptionalGlyph(Character.Glyph, Character.Entity.Glyph);

            if (Character.Pulsation != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("pulsation");
                Base.WriteSpace();
                // The pulsation colour goes to the formatter's colour writer after the keyword.
                Base.WriteColour(Character.Pulsation);
            }

            // Each status flag appears as a bare keyword only when it is true.
            this.WriteOptionalKeywordFlag("deceased", Character.Deceased);
            this.WriteOptionalKeywordFlag("dormant", Character.Dormant);
            this.WriteOptionalKeywordFlag("revenant", Character.Revenant);
            this.WriteOptionalKeywordFlag("neutral", Character.Neutral);
            this.WriteOptionalKeywordFlag("constructed", Character.Constructed);

            // The character's weight and height, and its life and mana meters, are written through
            // the shared helpers that leave out zero values.
            this.WriteDimension(Character.Dimension);
            this.WriteMeter("life", Character.Life);
            this.WriteMeter("mana", Character.Mana);

            foreach (var Attribute in Attribute.List)
            {
                // The current and maximum scores come from the character's two forms. The default
                // score comes from the entity's default form.
                var CurrentAbility = Character.CurrentForm.GetAbility(Attribute);
                var MaximumAbility = Character.MaximumForm.GetAbility(Attribute);
                var DefaultAbility = Character.Entity.DefaultForm.GetAbility(Attribute);

                // An attribute is written only when its current or maximum score differs from the
                // entity default. It is written as the lowercase first three letters of the
                // attribute name followed by the score, with "/max" added when current and maximum
                // differ. Example: "str 12/16". The attribute name must be at least three
                // characters long.
                if (CurrentAbility.Score != DefaultAbility.Score || MaximumAbility.Score != DefaultAbility.Score)
                {
                    Base.WriteSpace();
                    Base.WriteKeyword(Attribute.Name.Substring(0, 3).ToLowerInvariant());
                    Base.WriteSpace();
                    Base.WriteInteger(CurrentAbility.Score);
                    if (CurrentAbility.Score != MaximumAbility.Score)
                    {
                        Base.WriteForwardSlash();
                        Base.WriteInteger(MaximumAbility.Score);
                    }
                }
            }

            // Nutrition and karma are written only when they have changed from their initial
            // state. The raw score follows the keyword.
            if (!Character.Nutrition.IsInitial)
            {
                Base.WriteSpace();
                Base.WriteKeyword("nutrition");
                Base.WriteSpace();
                Base.WriteInteger(Character.Nutrition.Score);
            }

            if (!Character.Karma.IsInitial)
            {
                Base.WriteSpace();
                Base.WriteKeyword("karma");
                Base.WriteSpace();
                Base.WriteInteger(Character.Karma.Score);
            }

            if (Character.Activity.Until != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("busy");
                Base.WriteSpace();
                // "busy" is followed by the clock turn at which the current activity ends.
                this.WriteClock(Character.Activity.Until.Value);
            }

            if (Character.AcquiredTalentSet.Any())
            {
                Base.WriteSpace();
                Base.WriteKeyword("talents");

                // Talents are sorted by name, ignoring case, so their order stays the same from
                // one save to the next.
                foreach (var Skill in Character.AcquiredTalentSet.OrderBy(S => S.Name, StringComparer.OrdinalIgnoreCase))
                {
                    Base.WriteSpace();
                    this.WriteProperty(Skill);
                }
            }

            // Skills keep the order GetCompetencies returns and are written as "name:rating".
            // Example: "skills sword:2 bow:1".
            if (Character.GetCompetencies().Any())
            {
                Base.WriteSpace();
                Base.WriteKeyword("skills");

                foreach (var Competency in Character.GetCompetencies())
                {
                    Base.WriteSpace();
                    Base.WriteIdentifier(Competency.Skill.Name);
                    Base.WriteColon();
                    Base.WriteInteger(Competency.Rating);
                }
            }

            if (Character.Knowledge.GetDiscoveredItems().Any() ||
                Character.Knowledge.GetEncounteredEntities().Any() ||
                Character.Knowledge.GetLearnedSpells().Any() ||
                Character.GetTransients().Any())
            {
                // Inside "knowledge", each non-empty list comes after its own keyword: items,
                // entities, masteries and transients.
                Base.WriteSpace();
                Base.WriteKeyword("knowledge");

                if (Character.Knowledge.GetDiscoveredItems().Any())
                {
                    Base.WriteSpace();
                    Base.WriteKeyword("items");
                    foreach (var DiscoveredItem in Character.Knowledge.GetDiscoveredItems())
                    {
                        Base.WriteSpace();
                        // Discovered items and encountered entities are written by name, in the
                        // order their getters return them.
                        this.WriteItem(DiscoveredItem);
                    }
                }

                if (Character.Knowledge.GetEncounteredEntities().Any())
                {
                    Base.WriteSpace();
                    Base.WriteKeyword("entities");
                    foreach (var EncounteredEntity in Character.Knowledge.GetEncounteredEntities())
                    {
                        Base.WriteSpace();
                        this.WriteEntity(EncounteredEntity);
                    }
                }

                if (Character.Knowledge.GetLearnedSpells().Any())
                {
                    Base.WriteSpace();
                    Base.WriteKeyword("masteries");
                    // The header test uses GetLearnedSpells, but the list that follows comes from
                    // GetMasteries. A mastery level of 1 is left out.
                    foreach (var Mastery in Character.Knowledge.GetMasteries())
                    {
                        Base.WriteSpace();
                        Base.WriteIdentifier(Mastery.Spell.Name);
                        if (Mastery.Level != 1)
                        {
                            Base.WriteColon();
                            Base.WriteInteger(Mastery.Level);
                        }
                    }
                }

                // Transients are written inside the knowledge block, which is also opened when the
                // character has transients but no other knowledge entry.
                if (Character.GetTransients().Any())
                {
                    Base.WriteSpace();
                    Base.WriteKeyword("transients");
                    foreach (var Transient in Character.GetTransients())
                    {
                        Base.WriteSpace();
                        // Each transient is written as "property:endturn". Example:
                        // "levitation:2400".
                        this.WriteProperty(Transient.Property);
                        Base.WriteColon();
                        this.WriteClock(Transient.End);
                    }
                }
            }

            // Equipment slots with no asset are left out before the comma logic, so the last
            // written element never gets a trailing comma.
            var CharacterEquipmentArray = Character.Inventory.GetEquipments().Where(E => E.Asset != null).ToArray();
            if (CharacterEquipmentArray.Length > 0)
            {
                Base.WriteSpace();
                Base.WriteKeyword("equipment");
                Base.WriteSpace();
                Base.WriteOpenBrace();
                foreach (var Equipment in CharacterEquipmentArray)
                {
                    Base.WriteSpace();
                    // The equipment location is used as an index into the grammar keyword array,
                    // so the array must cover every location value.
                    Base.WriteKeyword(SyntaxGrammar.EquipLocationKeywordArray[Equipment.Location]);
                    Base.WriteSpace();
                    this.WriteAsset(Equipment.Asset);
                    // The last element is found by reference, and the comma comes straight after
                    // the asset with no space before it.
                    if (Equipment != CharacterEquipmentArray[CharacterEquipmentArray.Length - 1])
                        Base.WriteComma();
                }
                Base.WriteSpace();
                Base.WriteCloseBrace();
            }

            if (Character.Inventory.Carried.Count > 0)
            {
                Base.WriteSpace();
                Base.WriteKeyword("inventory");
                Base.WriteSpace();
                Base.WriteOpenBrace();
                Base.WriteSpace();
                // Carried items go inside spaced braces and use the same stash layout as
                // containers.
                this.WriteStash(Character.Inventory.Carried);
                Base.WriteSpace();
                Base.WriteCloseBrace();
            }

            if (Character.Resident != null)
            {
                Base.WriteSpace();

                // A shop takes precedence over a shrine. A resident with neither is written with
                // the plain "resident" keyword.
                if (Character.Resident.Shop != null)
                {
                    Base.WriteKeyword("shop");
                    Base.WriteSpace();
                    Base.WriteIdentifier(Character.Resident.Shop.Name);
                }
                else if (Character.Resident.Shrine != null)
                {
                    Base.WriteKeyword("shrine");
                    Base.WriteSpace();
                    Base.WriteIdentifier(Character.Resident.Shrine.Name);
                }
                else
                    Base.WriteKeyword("resident");

                Base.WriteSpace();
                // A null map forces the full "map name (x,y)" form.
                this.WriteAddress(null, Character.Resident.Square);
            }

            // A polymorph adds a second set of fields after "polymorph": optional name, entity,
            // class, glyph, level, challenge, dimension and meters, plus the attributes that
            // differ from the new entity's defaults.
            if (Character.IsPolymorphed())
            {
                var Polymorph = Character.Polymorph;

                Base.WriteSpace();
                Base.WriteKeyword("polymorph");
                this.WriteOptionalString(Polymorph.Name);
                Base.WriteSpace();
                this.WriteEntity(Polymorph.Entity);
                Base.WriteSpace();

                if (Polymorph.Class == null)
                {
                    Base.WriteKeyword("noclass");
                }
                else
                {
                    Base.WriteKeyword("class");
                    this.WriteClass(Polymorph.Class);
                }

                // The glyph is compared with the polymorph entity's default, not with the original
                // entity's default.
                this.WriteOptionalGlyph(Polymorph.Glyph, Polymorph.Entity.Glyph);

                // The polymorph writes only its level. No experience is written here.
                if (Polymorph.Level != 0)
                {
                    Base.WriteSpace();
                    Base.WriteKeyword("level");
                    Base.WriteSpace();
                    Base.WriteInteger(Polymorph.Level);
                }

                this.WriteChallenge(Polymorph.Challenge);
                this.WriteDimension(Polymorph.Dimension);
                this.WriteMeter("life", Polymorph.Life);
                this.WriteMeter("mana", Polymorph.Mana);

                foreach (var Attribute in Attribute.List)
                {
                    var CurrentAbility = Polymorph.Form.GetAbility(Attribute);
                    var DefaultAbility = Polymorph.Entity.DefaultForm.GetAbility(Attribute);

                    // Only the current form is compared with the default, so polymorph attributes
                    // never get a "/max" part.
                    if (CurrentAbility.Score != DefaultAbility.Score)
                    {
                        Base.WriteSpace();
                        Base.WriteKeyword(Attribute.Name.Substring(0, 3).ToLowerInvariant());
                        Base.WriteSpace();
                        Base.WriteInteger(CurrentAbility.Score);
                    }
                }
            }

            if (Character.Stomach != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("stomach");
                if (Character.Stomach.Consumed != null)
                {
                    Base.WriteSpace();
                    // A consumed character is written as a reference, which can register a new
                    // identifier. The pouch contents follow in spaced braces when there are any.
                    this.WriteCharacterReference(Character.Stomach.Consumed);
                }
                if (Character.Stomach.Pouch.Count > 0)
                {
                    Base.WriteSpace();
                    Base.WriteOpenBrace();
                    Base.WriteSpace();
                    this.WriteStash(Character.Stomach.Pouch);
                    Base.WriteSpace();
                    Base.WriteCloseBrace();
                }
            }

            if (Character.IsConcealed())
            {
                Base.WriteSpace();
                Base.WriteKeyword("concealment");

                // A mimicked item takes precedence over a mimicked feature. When there is neither,
                // only the keyword is written.
                if (Character.Concealed.MimicItem != null)
                {
                    Base.WriteSpace();
                    this.WriteItem(Character.Concealed.MimicItem);
                }
                else if (Character.Concealed.MimicFeature != null)
                {
                    Base.WriteSpace();
                    this.WriteFeature(Character.Concealed.MimicFeature);
                }
            }

            if (Character.IsPunished())
            {
                Base.WriteSpace();
                Base.WriteKeyword("punishment");
                Base.WriteSpace();
                Base.WriteIdentifier(Character.Punished.Punishment.Name);

                // A severity of 1 is the default that is left out. Any other value is written as a
                // real after a colon.
                if (Character.Punished.Severity != 1f)
                {
                    Base.WriteColon();
                    // The severity goes to the formatter's real-number writer. Example:
                    // "punishment curse:0.5".
                    Base.WriteReal(Character.Punished.Severity);
                }
            }

            if (Character.Steed != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("steed");
                Base.WriteSpace();
                // Steed and rider are written as references, so a mount pair always brings both
                // characters into the record block.
                this.WriteCharacterReference(Character.Steed);
            }

            if (Character.Rider != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("rider");
                Base.WriteSpace();
                this.WriteCharacterReference(Character.Rider);
            }

            if (Character.Stuck != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("stuck");
                Base.WriteSpace();
                // The stuck field is written as "stuck map name (x,y)", with an optional
                // engulfment name and an optional holder reference, then ": tries". Example:
                // "stuck map pit (04,05) 000007 : 2".
                this.WriteAddress(null, Character.Stuck.HeldSquare);

                if (Character.Stuck.Engulfment != null)
                {
                    Base.WriteSpace();
                    Base.WriteKeyword("engulfment");
                    Base.WriteSpace();
                    Base.WriteIdentifier(Character.Stuck.Engulfment.Name);
                }

                if (Character.Stuck.HoldingCharacter != null)
                {
                    Base.WriteSpace();
                    this.WriteCharacterReference(Character.Stuck.HoldingCharacter);
                }

                Base.WriteSpace();
                Base.WriteColon();
                Base.WriteSpace();
                Base.WriteInteger(Character.Stuck.Tries);
            }

            if (Character.Square != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("square");
                Base.WriteSpace();
                // The character's own square is always written in the full "map name (x,y)" form,
                // because WriteAddress gets a null map.
                this.WriteAddress(null, Character.Square);
            }

            // This semicolon closes the record that WriteCharacters opened with "character ~id".
            Base.WriteSemicolon();
        }
        private void WriteMaterial(Material Material)
        {
            // Materials are written by their Identifier property, not by a name.
            Base.WriteIdentifier(Material.Identifier);
        }
        private void WriteProperty(Property Property)
        {
            Base.WriteIdentifier(Property.Name);
        }
        private void WriteDimension(Dimension Dimension)
        {
            // Zero weight and zero height are left out.
            if (Dimension.Weight != Weight.Zero)
            {
                Base.WriteSpace();
                Base.WriteKeyword("weight");
                Base.WriteSpace();
                // Weight and height are written as their raw units from GetUnits.
                Base.WriteInteger(Dimension.Weight.GetUnits());
            }

            if (Dimension.Height != Height.Zero)
            {
                Base.WriteSpace();
                Base.WriteKeyword("height");
                Base.WriteSpace();
                Base.WriteInteger(Dimension.Height.GetUnits());
            }
        }
        private void WriteChallenge(int Challenge)
        {
            // A challenge of zero is left out.
            if (Challenge != 0)
            {
                Base.WriteSpace();
                Base.WriteKeyword("challenge");
                Base.WriteSpace();
                Base.WriteInteger(Challenge);
            }
        }
        private void WriteEntity(Entity Entity)
        {
            Base.WriteIdentifier(Entity.Name);
        }
        private void WriteClass(Class Class)
        {
            Base.WriteIdentifier(Class.Name);
        }
        /// <summary>
        /// Writes the glyph only when it differs from the expected glyph. The comparison uses the
        /// Glyph inequality operator.
        /// </summary>
        private void WriteOptionalGlyph(Glyph Glyph, Glyph Expected)
        {
            if (Glyph != null && Glyph != Expected)
            {
                Base.WriteSpace();
                Base.WriteKeyword("glyph");
                Base.WriteSpace();
                this.WriteGlyph(Glyph);
            }
        }
        private void WriteItem(Item Item)
        {
            Base.WriteIdentifier(Item.Name);
        }
        private void WriteMeter(string Keyword, Meter Meter)
        {
            // A meter with 0 points and a total of 0 is left out entirely. The total is written
            // after "/" only when it differs from the points. Example: "life 7/20".
            if (Meter.Points != 0 || Meter.Total != 0)
            {
                // Example: 20 points out of 20 is written "life 20", and 7 out of 20 is written
                // "life 7/20".
                Base.WriteSpace();
                Base.WriteKeyword(Keyword);
                Base.WriteSpace();
                Base.WriteInteger(Meter.Points);
                if (Meter.Points != Meter.Total)
                {
                    Base.WriteForwardSlash();
                    Base.WriteInteger(Meter.Total);
                }
            }
        }
        private void WriteOptionalString(string Text)
        {
            // A null text writes nothing, not even the space. An empty string is still written,
            // after a space.
            if (Text != null)
            {
                Base.WriteSpace();
                Base.WriteString(Text);
            }
        }
        private void WriteOptionalKeywordFlag(string Keyword, bool Flag)
        {
            if (Flag)
            {
                Base.WriteSpace();
                Base.WriteKeyword(Keyword);
            }
        }
        /// <summary>
        /// Each field goes on its own line as "Name value;".
        /// </summary>
        private void WriteIdentifierIntegerField(string Identifier, int Value)
        {
            Base.WriteLine();
            Base.WriteIdentifier(Identifier);
            Base.WriteSpace();
            Base.WriteInteger(Value);
            Base.WriteSemicolon();
        }
        /// <summary>
        /// Writes its own line as "Name yes;" or "Name no;", using the same layout as the integer
        /// fields.
        /// </summary>
        private void WriteIdentifierBooleanField(string Identifier, bool Value)
        {
            Base.WriteLine();
            Base.WriteIdentifier(Identifier);
            Base.WriteSpace();
            Base.WriteKeyword(Value ? "yes" : "no");
            Base.WriteSemicolon();
        }
        private void WriteGlyph(Glyph Glyph)
        {
            Base.WriteIdentifier(Glyph.Name);
        }
        /// <summary>
        /// Each run is a space, the rune token and the glyph name. Example: the wall run is "@" and
        /// then the glyph name. A null glyph writes nothing.
        /// </summary>
        private void WriteOptionalGlyphRun(Inv.Syntax.TokenType TokenType, Glyph Glyph)
        {
            if (Glyph != null)
            {
                Base.WriteSpace();
                Base.WriteToken(TokenType);
                this.WriteGlyph(Glyph);
            }
        }
        /// <summary>
        /// The field and its keyword are left out completely when the value is null. An empty
        /// string is still written.
        /// </summary>
        private void WriteOptionalKeywordStringField(string Keyword, string Field)
        {
            // Example: a seed of "abc" is written as seed "abc" followed by a semicolon and a line
            // break.
            if (Field != null)
            {
                Base.WriteKeyword(Keyword);
                Base.WriteSpace();
                Base.WriteString(Field);
                Base.WriteSemicolon();
                Base.WriteLine();
            }
        }

        /// <summary>
        /// Receives every token. This class never writes text directly, so all spacing and
        /// punctuation come from explicit formatter calls.
        /// </summary>
        private Inv.Syntax.Formatter Base;
        /// <summary>
        /// A run of '0' characters used as a custom numeric format for X coordinates, sized by the
        /// width of the most recently written map. YDigits is the same for Y, sized by its height.
        /// </summary>
        private string XDigits;
        private string YDigits;
        /// <summary>
        /// Maps each referenced character to its six-digit identifier. It grows whenever a
        /// reference is written, it is drained by WriteCharacters, and each public write clears it.
        /// </summary>
        private Dictionary<Character, string> CharacterDictionary;
    }
}
