/*
 * Serializes a game model into text through an Inv.Syntax.Writer, either a whole adventure
 * (header, seed, clock, world, players, shuffles, chapters) or a quest (name and world).
 * Characters are never written inline where they are referenced. Each reference instead goes
 * through a dictionary that hands out six-digit identifiers on first use. The world section then
 * ends with one "character" definition per numbered character, repeating until no new references
 * appear. Each public write resets that numbering, and each map sets the digit padding that every
 * later position uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Inv.Support;

namespace Pathos
{
    /// <summary>
    /// Keeps two pieces of shared state across calls: the character numbering, which every public
    /// method clears before writing, and the coordinate padding, which only the next WriteMap
    /// replaces.
    /// </summary>
    internal sealed class SyntaxWriter
    {
        /// <summary>
        /// The dictionary starts empty; identifiers are assigned only while a write is in progress.
        /// </summary>
        public SyntaxWriter(Inv.Syntax.Writer Base, Manifest Manifest)
        {
            this.Base = Base;
            this.Manifest = Manifest;
            CharacterDictionary = new System.Collections.Generic.Dictionary<Character, string>();
        }

        /// <summary>
        /// Sections are written in a fixed order: header flags, optional seed, optional quest
        /// handle, clock, world, players, then the shuffle and chapter lists. Players come after
        /// the world, so every actor reference in them resolves to a character the world's
        /// character section has already defined.
        /// </summary>
        public void WriteAdventure(Adventure Adventure)
        {
            Clear();

            Base.WriteKeyword("adventure");
            if (Adventure.MasterMode)
            {
                Base.WriteSpace();
                Base.WriteKeyword("mastermode");
            }
            if (Adventure.Abolition)
            {
                Base.WriteSpace();
                Base.WriteKeyword("abolition");
            }
            Base.WriteLine();

            // The seed's text is optional, but its numeric code is written whenever a seed exists.
            if (Adventure.Seed != null)
            {
                Base.WriteKeyword("seed");
                if (Adventure.Seed.Text != null)
                {
                    Base.WriteSpace();
                    Base.WriteString(Adventure.Seed.Text);
                }
                Base.WriteSpace();
                // The code is written as the hexadecimal of the raw bytes from BitConverter, whose
                // byte order follows the platform's endianness. On a little-endian machine the
                // least significant byte therefore comes first, rather than the value reading left
                // to right.
                Base.WriteHexadecimal(BitConverter.GetBytes(Adventure.Seed.Code));
                Base.WriteSemicolon();
                Base.WriteLine();
            }

            // Written only when the adventure has a module handle; the helper ends its own line.
            WriteOptionalKeywordStringField("quest", Adventure.ModuleHandle);

            // No line break follows the clock's semicolon, because each section that WriteWorld
            // writes begins with its own WriteLine.
            Base.WriteKeyword("clock");
            Base.WriteSpace();
            WriteClock(Adventure.Clock);
            Base.WriteSemicolon();

            // NOTE: need to force all the character identifiers before writing worlds and players.
            foreach (var Actor in Adventure.GetActors())
                ForceCharacterIdentifier(Actor.Character);

            // WriteWorld ends by defining every character held in the identifier dictionary at
            // that point, together with whatever those definitions pull in. Numbering the actors
            // first gives each actor's character a definition there even when no map, square or
            // other world object refers to it. Because Clear has just run, it also gives actors
            // the lowest identifiers, starting at 000001.
            WriteWorld(Adventure.World);

            foreach (var Player in Adventure.PlayerList)
                WritePlayer(Player);

            // Each shuffle pair is written as "shuffle Left : Right;" on its own line, with one
            // extra blank line before the first pair; nothing is written for an empty list.
            if (Adventure.ShuffleList.Count > 0)
            {
                Base.WriteLine();

                foreach (var Shuffle in Adventure.ShuffleList)
                {
                    Base.WriteLine();
                    Base.WriteKeyword("shuffle");
                    Base.WriteSpace();
                    WriteItem(Shuffle.LeftItem);
                    Base.WriteSpace();
                    Base.WriteColon();
                    Base.WriteSpace();
                    WriteItem(Shuffle.RightItem);
                    Base.WriteSemicolon();
                }
            }

            // Chapters use the same layout as shuffles, with the begin and end timestamps on
            // either side of the colon.
            if (Adventure.ChapterList.Count > 0)
            {
                Base.WriteLine();

                foreach (var Chapter in Adventure.ChapterList)
                {
                    Base.WriteLine();
                    Base.WriteKeyword("chapter");
                    Base.WriteSpace();
                    Base.WriteTimestamp(Chapter.BeginTime);
                    Base.WriteSpace();
                    Base.WriteColon();
                    Base.WriteSpace();
                    Base.WriteTimestamp(Chapter.EndTime);
                    Base.WriteSemicolon();
                }
            }
        }
        public void WriteBone(Bone Bone)
        {
            Clear();

            Base.WriteKeyword("bone");
        }
        /// <summary>
        /// Unlike WriteAdventure, no actors are numbered in advance. The quest's character section
        /// therefore defines only characters reached from its maps and from the definitions those
        /// lead to.
        /// </summary>
        public void WriteQuest(Quest Quest)
        {
            Clear();

            Base.WriteKeyword("quest");
            Base.WriteSpace();
            Base.WriteString(Quest.Name);

            WriteWorld(Quest.World);
        }

        /// <summary>
        /// Restarts character numbering, so a new document begins at 000001 and carries over no
        /// identifiers from a previous write.
        /// </summary>
        private void Clear()
        {
            CharacterDictionary.Clear();
        }
        /// <summary>
        /// Writes the player header, then one block per actor (conduct fields, kills, last and
        /// quick selections, event log), then the player's remembered maps. Actor references here
        /// rely on WriteAdventure having numbered the actors before the world was written. A
        /// character first seen here would receive an identifier after the character section has
        /// already been written, and so would get no definition.
        /// </summary>
        private void WritePlayer(Player Player)
        {
            Base.WriteLine();
            Base.WriteLine();

            Base.WriteKeyword("player");
            if (Player.Identity != null)
            {
                Base.WriteSpace();
                Base.WriteString(Player.Identity);
            }

            // The handle follows the identity, or the bare keyword, directly after a tilde with no
            // space.
            if (Player.Handle != null)
            {
                Base.WriteTilde();
                Base.WriteString(Player.Handle);
            }

            foreach (var Actor in Player.GetActors())
            {
                Base.WriteLine();
                Base.WriteLineAndIndent();
                Base.WriteKeyword("actor");
                Base.WriteSpace();
                WriteCharacterReference(Actor.Character);

                Base.WriteLine();
                Base.WriteLineAndIndent();
                Base.WriteKeyword("conduct");

                // The end type and cause appear only once the actor has ended; the cause is
                // written only alongside an end type.
                var Conduct = Actor.Conduct;
                if (Conduct.EndType != null)
                {
                    Base.WriteSpace();
                    Base.WriteColon();
                    Base.WriteSpace();
                    Base.WriteIdentifier(Conduct.EndType.Value.ToString());
                    if (Conduct.EndCause != null)
                    {
                        Base.WriteSpace();
                        Base.WriteString(Conduct.EndCause);
                    }
                }
                // These fixed fields are written for every actor, each on its own indented line,
                // even when the value is zero.
                WriteIdentifierIntegerField("Rerolls", Conduct.Rerolls);
                WriteIdentifierIntegerField("StartingWorth", Conduct.StartingWorth);
                WriteIdentifierIntegerField("StartingKnowledge", Conduct.StartingItemDiscoveries);
                WriteIdentifierIntegerField("StartingSpells", Conduct.StartingSpells);
                WriteIdentifierIntegerField("Resurrections", Conduct.Resurrections);
                WriteIdentifierIntegerField("FamePenalty", Conduct.FamePenalty);
                WriteIdentifierIntegerField("EarnedExperience", Conduct.EarnedExperience);
                WriteIdentifierIntegerField("StartingEncounters", Conduct.StartingEntityEncounters);
                WriteIdentifierIntegerField("StartingLife", Conduct.StartingLife);
                WriteIdentifierIntegerField("StartingMana", Conduct.StartingMana);
                WriteIdentifierIntegerField("StartingAttributes", Conduct.StartingAttributes);
                WriteIdentifierIntegerField("StartingAcquisitions", Conduct.StartingAcquisitions);
                WriteIdentifierIntegerField("StartingSkills", Conduct.StartingSkills);

                // Named counters, by contrast, are written only when positive, so a zero or
                // negative counter does not appear at all.
                foreach (var Counter in Conduct.GetCounters().Where(C => C.Value > 0))
                    WriteIdentifierIntegerField(Counter.Name, Counter.Value);

                // All kills go on one line in the form "kills 3 x Name 1 x Other;". The line is
                // skipped when there are no kills.
                if (Conduct.GetKills().Any())
                {
                    Base.WriteLineAndIndent();
                    Base.WriteKeyword("kills");

                    foreach (var Kill in Conduct.GetKills())
                    {
                        Base.WriteSpace();
                        Base.WriteInteger(Kill.Count);
                        Base.WriteSpace();
                        Base.WriteKeyword("x");
                        Base.WriteSpace();
                        WriteEntity(Kill.Entity);
                    }

                    Base.WriteSemicolon();
                }

                WriteLastSelect(Actor);
                // A quick-select line is attempted for every value of the QuickOrientation enum,
                // and WriteQuickSelect skips any orientation that has no action.
                foreach (var QuickOrientation in Inv.Support.EnumHelper.GetEnumerable<QuickOrientation>())
                    WriteQuickSelect(Actor, QuickOrientation);

                // Each event writes its clock, then its glyphs in array order, then the message.
                // Null slots in the glyph array are dropped rather than written as placeholders.
                if (Actor.Log.GetEvents().Any())
                {
                    Base.WriteLine();

                    foreach (var GameEvent in Actor.Log.GetEvents())
                    {
                        Base.WriteLineAndIndent();
                        Base.WriteKeyword("event");
                        Base.WriteSpace();
                        WriteClock(GameEvent.Clock);
                        foreach (var Glyph in GameEvent.GlyphArray)
                        {
                            if (Glyph != null)
                            {
                                Base.WriteSpace();
                                WriteGlyph(Glyph);
                            }
                        }

                        Base.WriteSpace();
                        Base.WriteString(GameEvent.Message);
                        Base.WriteSemicolon();
                    }
                }
            }

            // Memories are sorted by map name with the default string comparer, so their order
            // does not depend on how the player stores them.
            foreach (var Memory in Player.GetMemories().OrderBy(M => M.Map.Name))
            {
                Base.WriteLine();
                Base.WriteLineAndIndent();
                Base.WriteKeyword("memory");
                Base.WriteSpace();
                Base.WriteIdentifier(Memory.Map.Name);

                // Each location is a position followed by whichever glyph runs are present. Only a
                // location that has assets ends with a semicolon, written after its stash run.
                foreach (var Location in Memory.GetLocations())
                {
                    Base.WriteLineAndIndent();
                    WritePosition(Location.Square);

                    // NOTE: tokens must be in canonical order and reflect the memory glyphs.
                    WriteOptionalGlyphRun(Inv.Syntax.TokenType.Wall, Location.Wall);
                    WriteOptionalGlyphRun(Inv.Syntax.TokenType.Door, Location.Door);
                    WriteOptionalGlyphRun(Inv.Syntax.TokenType.Floor, Location.Floor);
                    WriteOptionalGlyphRun(Inv.Syntax.TokenType.Bridge, Location.Bridge);
                    WriteOptionalGlyphRun(Inv.Syntax.TokenType.Fixture, Location.Fixture);
                    WriteOptionalGlyphRun(Inv.Syntax.TokenType.Passage, Location.Passage);
                    WriteOptionalGlyphRun(Inv.Syntax.TokenType.Trap, Location.Trap);
                    WriteOptionalGlyphRun(Inv.Syntax.TokenType.Volatile, Location.Volatile);
                    WriteOptionalGlyphRun(Inv.Syntax.TokenType.Boulder, Location.Boulder);
                    WriteOptionalGlyphRun(Inv.Syntax.TokenType.Character, Location.Character);
                    WriteOptionalGlyphRun(Inv.Syntax.TokenType.Prison, Location.Prison);
                    // A null or empty asset array writes no stash run at all.
                    if (Location.AssetArray != null && Location.AssetArray.Length > 0)
                    {
                        Base.WriteSpace();
                        Base.WriteToken(Inv.Syntax.TokenType.Stash);
                        // A filtered copy is made only when a null is present; otherwise the
                        // original array is used as it is. Filtering before the loop keeps the
                        // separators right: for [a, null, b] the output is "a, b", with no doubled
                        // or trailing comma.
                        var ReevaluateAssetArray = Location.AssetArray.Any(A => A == null) ? Location.AssetArray.ExceptNull().ToArray() : Location.AssetArray;
                        for (var glyphIndex = 0; glyphIndex < ReevaluateAssetArray.Length; glyphIndex++)
                        {
                            WriteGlyph(ReevaluateAssetArray[glyphIndex]);
                            if (glyphIndex < (ReevaluateAssetArray.Length - 1))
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
        /// <summary>
        /// Writes a single "last" line only when at least one of the self action, spell or equip
        /// action is set. Enum values are lower-cased. For equip, the incoming and outgoing groups
        /// each appear only when one of their hands is set, and within a group mainhand comes
        /// before offhand.
        /// </summary>
        private void WriteLastSelect(Actor Actor)
        {
            var LastSelect = Actor.LastSelect;
            if (LastSelect.SelfAction != null || LastSelect.Spell != null || LastSelect.EquipAction != null)
            {
                Base.WriteLineAndIndent();
                Base.WriteKeyword("last");
                if (LastSelect.SelfAction != null)
                {
                    Base.WriteSpace();
                    Base.WriteKeyword("self");
                    Base.WriteSpace();
                    Base.WriteIdentifier(LastSelect.SelfAction.Value.ToString().ToLowerInvariant());
                }
                if (LastSelect.Spell != null)
                {
                    Base.WriteSpace();
                    Base.WriteKeyword("spell");
                    Base.WriteSpace();
                    Base.WriteIdentifier(LastSelect.Spell.Name);
                }
                var LastEquipAction = LastSelect.EquipAction;
                if (LastEquipAction != null)
                {
                    Base.WriteSpace();
                    Base.WriteKeyword("equip");
                    if (LastEquipAction.IncomingMainAsset != null || LastEquipAction.IncomingOtherAsset != null)
                    {
                        Base.WriteSpace();
                        Base.WriteKeyword("incoming");
                        if (LastEquipAction.IncomingMainAsset != null)
                        {
                            Base.WriteSpace();
                            Base.WriteIdentifier("mainhand");
                            Base.WriteSpace();
                            WriteAsset(LastEquipAction.IncomingMainAsset);
                        }
                        if (LastEquipAction.IncomingOtherAsset != null)
                        {
                            Base.WriteSpace();
                            Base.WriteIdentifier("offhand");
                            Base.WriteSpace();
                            WriteAsset(LastEquipAction.IncomingOtherAsset);
                        }
                    }
                    if (LastEquipAction.OutgoingMainAsset != null || LastEquipAction.OutgoingOtherAsset != null)
                    {
                        Base.WriteSpace();
                        Base.WriteKeyword("outgoing");
                        if (LastEquipAction.OutgoingMainAsset != null)
                        {
                            Base.WriteSpace();
                            Base.WriteIdentifier("mainhand");
                            Base.WriteSpace();
                            WriteAsset(LastEquipAction.OutgoingMainAsset);
                        }
                        if (LastEquipAction.OutgoingOtherAsset != null)
                        {
                            Base.WriteSpace();
                            Base.WriteIdentifier("offhand");
                            Base.WriteSpace();
                            WriteAsset(LastEquipAction.OutgoingOtherAsset);
                        }
                    }
                }
                Base.WriteSemicolon();
            }
        }
        /// <summary>
        /// Writes one line keyed by the orientation's keyword from SyntaxGrammar, followed by the
        /// lower-cased action name. Only the Spell and Item actions carry an argument, and it is
        /// written only when present; any other action ends right after its name.
        /// </summary>
        private void WriteQuickSelect(Actor Actor, QuickOrientation QuickOrientation)
        {
            var QuickSelect = Actor.GetSelect(QuickOrientation);
            if (QuickSelect.Action != null)
            {
                Base.WriteLineAndIndent();
                Base.WriteKeyword(SyntaxGrammar.QuickOrientationKeywordArray[QuickOrientation]);
                Base.WriteSpace();
                Base.WriteIdentifier(QuickSelect.Action.Value.ToString().ToLowerInvariant());
                switch (QuickSelect.Action)
                {
                    case QuickAction.Spell:
                        if (QuickSelect.Spell != null)
                        {
                            Base.WriteSpace();
                            Base.WriteIdentifier(QuickSelect.Spell.Name);
                        }
                        break;

                    case QuickAction.Item:
                        if (QuickSelect.Asset != null)
                        {
                            Base.WriteSpace();
                            WriteAsset(QuickSelect.Asset);
                        }
                        break;
                }
                Base.WriteSemicolon();
            }
        }
        /// <summary>
        /// Emits maps, sites, junctures, dialogues, extinctions, artifacts, character definitions
        /// and the start position, in that order. The character section must come after the maps,
        /// because WriteMap is where the map character lists and square occupants receive their
        /// identifiers. The start position, written last, uses the padding left by the final map.
        /// </summary>
        private void WriteWorld(World World)
        {
            foreach (var Map in World.Maps)
            {
                Base.WriteLine();
                Base.WriteLine();
                WriteMap(Map);
            }

            // Site positions are padded with the digit widths of the last map written above, not
            // those of each level's own map.
            WriteSites(World.Sites);

            // All junctures share one line, each prefixed with '+' if it has happened and '-' if
            // not. A happened tag A and a pending tag B give "junctures +A -B;".
            if (World.Junctures.Count > 0)
            {
                Base.WriteLine();
                Base.WriteKeyword("junctures");
                foreach (var Juncture in World.Junctures)
                {
                    Base.WriteSpace();
                    if (Juncture.Happened)
                        Base.WritePlus();
                    else
                        Base.WriteMinus();
                    Base.WriteIdentifier(Juncture.Tag);
                }
                Base.WriteSemicolon();
            }

            // Each dialogue is a scoped block of nodes, and each node holds its text fragments, an
            // optional sequence and its branches. A branch with a link names its target node as
            // '@' followed by that node's index.
            if (World.Dialogues.Count > 0)
            {
                foreach (var Dialogue in World.Dialogues)
                {
                    Base.WriteLine();
                    Base.WriteKeyword("dialogue");
                    Base.WriteSpace();
                    Base.WriteIdentifier(Dialogue.Tag);
                    Base.WriteLine();
                    Base.WriteOpenScope();
                    foreach (var DialogueNode in Dialogue.Nodes)
                    {
                        Base.WriteIndent();
                        Base.WriteKeyword("node");
                        Base.WriteSpace();
                        Base.WriteInteger(DialogueNode.Index);
                        Base.WriteLine();
                        Base.WriteOpenScope();
                        WriteDialogueDocument(DialogueNode.Document);
                        // WriteSequence writes the space before each routine itself, so no space
                        // is written after the keyword here.
                        if (DialogueNode.Sequence.IsSet)
                        {
                            Base.WriteIndent();
                            Base.WriteKeyword("sequence");
                            WriteSequence(DialogueNode.Sequence);
                            Base.WriteLine();
                        }
                        foreach (var DialogueBranch in DialogueNode.Branches)
                        {
                            Base.WriteIndent();
                            Base.WriteKeyword("branch");
                            Base.WriteSpace();
                            if (DialogueBranch.Link != null)
                            {
                                Base.WriteAt();
                                Base.WriteInteger(DialogueBranch.Link.Index);
                            }
                            Base.WriteLine();
                            Base.WriteOpenScope();
                            WriteDialogueDocument(DialogueBranch.Document);
                            Base.WriteCloseScope();
                        }
                        Base.WriteCloseScope();
                    }
                    Base.WriteCloseScope();
                }
            }

            // Extinctions and artifacts write only entity and item names and reference no
            // characters, so their position before the character section does not change the
            // numbering.
            WriteExtinctions(World.GetExtinctEntities());
            WriteArtifacts(World.GetUniqueItems());
            // Defines every character numbered so far, including those pulled in by the
            // definitions themselves.
            WriteCharacters();

            if (World.Start != null)
            {
                Base.WriteLine();
                Base.WriteKeyword("start");
                Base.WriteSpace();
                WriteMapReference(World.Start.Map);
                Base.WriteSpace();
                WritePosition(World.Start);
                Base.WriteSemicolon();
            }
        }
        /// <summary>
        /// Writes each fragment as an indented string on its own line. A fragment may be followed
        /// by "when" and comma-separated juncture conditions, where a condition that must not have
        /// happened is prefixed with '!'.
        /// </summary>
        private void WriteDialogueDocument(DialogueDocument DialogueDocument)
        {
            foreach (var DialogueFragment in DialogueDocument.Fragments)
            {
                Base.WriteIndent();
                Base.WriteString(DialogueFragment.MarkdownText);
                if (DialogueFragment.Conditionals.Count > 0)
                {
                    Base.WriteKeyword("when");
                    foreach (var DialogueConditional in DialogueFragment.Conditionals)
                    {
                        Base.WriteSpace();
                        if (!DialogueConditional.Happened)
                            Base.WriteExclamationPoint();
                        Base.WriteIdentifier(DialogueConditional.Juncture.Tag);
                        // The comma is decided by comparing with the list's final conditional, so
                        // the last condition gets none.
                        if (DialogueConditional != DialogueFragment.Conditionals.Last())
                            Base.WriteComma();
                    }
                }
                Base.WriteLine();
            }
        }
        /// <summary>
        /// Writes nothing for an empty sequence. The sequence is enumerated twice, once by Any and
        /// once by the loop, so it must yield the same items both times.
        /// </summary>
        private void WriteArtifacts(IEnumerable<Item> Artifacts)
        {
            if (Artifacts.Any())
            {
                Base.WriteLine();
                Base.WriteKeyword("artifacts");
                foreach (var Item in Artifacts)
                {
                    Base.WriteSpace();
                    WriteItem(Item);
                }
                Base.WriteSemicolon();
                Base.WriteLine();
            }
        }
        /// <summary>
        /// Same layout as WriteArtifacts, listing entity names instead of item names.
        /// </summary>
        private void WriteExtinctions(IEnumerable<Entity> Extinctions)
        {
            if (Extinctions.Any())
            {
                Base.WriteLine();
                Base.WriteKeyword("extinctions");
                foreach (var Entity in Extinctions)
                {
                    Base.WriteSpace();
                    WriteEntity(Entity);
                }
                Base.WriteSemicolon();
                Base.WriteLine();
            }
        }
        /// <summary>
        /// Each site writes its name and warped flag, then one line per level in ascending Index
        /// order. A level line names the level's map, optional up and down stair positions, and
        /// then, comma-separated, every other map of the world whose Level is this level.
        /// </summary>
        private void WriteSites(IEnumerable<Site> Sites)
        {
            if (Sites.Any())
            {
                Base.WriteLine();

                foreach (var Site in Sites)
                {
                    Base.WriteLine();
                    Base.WriteKeyword("site");
                    Base.WriteSpace();
                    Base.WriteString(Site.Name);
                    if (Site.Warped)
                    {
                        Base.WriteSpace();
                        Base.WriteKeyword("warped");
                    }
                    foreach (var Level in Site.Levels.OrderBy(L => L.Index))
                    {
                        Base.WriteLine();
                        Base.WriteKeyword("level");
                        if (Level.Map != null)
                        {
                            Base.WriteSpace();
                            Base.WriteIdentifier(Level.Map.Name);
                        }
                        if (Level.UpSquare != null)
                        {
                            Base.WriteSpace();
                            Base.WriteKeyword("up");
                            Base.WriteSpace();
                            WritePosition(Level.UpSquare);
                        }
                        if (Level.DownSquare != null)
                        {
                            Base.WriteSpace();
                            Base.WriteKeyword("down");
                            Base.WriteSpace();
                            WritePosition(Level.DownSquare);
                        }
                        // The whole world's map list is scanned for each level, and the level's
                        // primary map is excluded so it is not listed twice.
                        foreach (var Map in Site.World.Maps.Where(M => M != Level.Map && M.Level == Level))
                        {
                            Base.WriteComma();
                            Base.WriteSpace();
                            Base.WriteIdentifier(Map.Name);
                        }
                        Base.WriteSemicolon();
                    }

                    Base.WriteLine();
                }
            }
        }
        /// <summary>
        /// Defines characters in passes. Writing a definition can reference characters that have no
        /// identifier yet, such as a steed, rider, prisoner, swallowed character, or one named by a
        /// routine or an asset. Worms and parties also force their members. Each such reference
        /// adds a dictionary entry, and the entries added during a pass become the next pass's work
        /// until a pass adds none. Example: pass one defines 000001 to 000003 and numbers 000002's
        /// steed as 000004; pass two defines only 000004.
        /// </summary>
        private void WriteCharacters()
        {
            if (CharacterDictionary.Count > 0)
            {
                // CurrentArray is a snapshot of every entry seen so far, and RemainingArray is the
                // part not yet written. Snapshots are needed because the dictionary grows during
                // the pass, and enumerating a Dictionary while it is being modified throws.
                var CurrentArray = CharacterDictionary.ToArray();
                var RemainingArray = CurrentArray;

                // These sets record which worms and parties have been met, so a worm or party
                // shared by several characters has its members forced and its line written only
                // once.
                var WormList = new HashSet<Worm>();
                var PartyList = new HashSet<Party>();

                while (RemainingArray.Length > 0)
                {
                    foreach (var CurrentPair in RemainingArray)
                    {
                        var Character = CurrentPair.Key;
                        var CharacterIdentifier = CurrentPair.Value;
                        Base.WriteLine();
                        Base.WriteKeyword("character");
                        Base.WriteSpace();
                        Base.WriteToken(Inv.Syntax.TokenType.Character);
                        Base.WriteIdentifier(CharacterIdentifier);
                        WriteCharacter(Character);

                        var Worm = Character.Worm;
                        // HashSet.Add returns false for a worm that is already present, which
                        // skips forcing its members again.
                        if (Worm != null && WormList.Add(Worm))
                        {
                            if (Worm.Head != null)
                                ForceCharacterIdentifier(Worm.Head);

                            foreach (var Tail in Worm.Tails)
                                ForceCharacterIdentifier(Tail);
                        }

                        var Party = Character.Party;
                        if (Party != null && PartyList.Add(Party))
                        {
                            if (Party.Leader != null)
                                ForceCharacterIdentifier(Party.Leader);

                            // Allies without a character are skipped here, and the "party" line
                            // further down skips them as well.
                            foreach (var Ally in Party.GetAllies().Where(A => A.Character != null))
                                ForceCharacterIdentifier(Ally.Character);
                        }
                    }
                    // Except compares each key-value pair as a whole. An existing character always
                    // keeps its identifier, so Except removes exactly the entries present before
                    // the pass and leaves only the new ones.
                    var NextArray = CharacterDictionary.ToArray();
                    RemainingArray = NextArray.Except(CurrentArray).ToArray();
                    CurrentArray = NextArray;
                }

                // Worm and party lines come after all definitions. Every member was forced in the
                // loop above, so each reference in these lines resolves to a character that has
                // already been defined.
                if (WormList.Count > 0)
                {
                    Base.WriteLine();

                    foreach (var Worm in WormList)
                    {
                        Base.WriteLine();
                        Base.WriteKeyword("worm");
                        Base.WriteSpace();
                        WriteCharacterReference(Worm.Head);
                        foreach (var Tail in Worm.Tails)
                        {
                            Base.WriteSpace();
                            WriteCharacterReference(Tail);
                        }
                        Base.WriteSemicolon();
                    }
                }

                if (PartyList.Count > 0)
                {
                    Base.WriteLine();

                    foreach (var Party in PartyList)
                    {
                        Base.WriteLine();
                        Base.WriteKeyword("party");
                        if (Party.Leader != null)
                        {
                            Base.WriteSpace();
                            Base.WriteKeyword("leader");
                            Base.WriteSpace();
                            WriteCharacterReference(Party.Leader);
                        }
                        // Each ally appears as its character reference with optional suffixes: ':'
                        // and the loyalty clock when it is non-zero, '|' and the duration when it
                        // is non-zero, and '+' and the lower-cased tactic when it is not
                        // Indiscriminate. An ally with all default values is written as its
                        // identifier alone.
                        foreach (var Ally in Party.GetAllies().Where(A => A.Character != null))
                        {
                            Base.WriteSpace();
                            WriteCharacterReference(Ally.Character);

                            if (Ally.Loyalty != Clock.Zero)
                            {
                                Base.WriteColon();
                                WriteClock(Ally.Loyalty);
                            }

                            if (Ally.Duration != Delay.Zero)
                            {
                                Base.WritePipe();
                                WriteDelay(Ally.Duration);
                            }

                            if (Ally.Tactic != Tactic.Indiscriminate)
                            {
                                Base.WritePlus();
                                Base.WriteKeyword(Ally.Tactic.ToString().ToLowerInvariant());
                            }
                        }
                        Base.WriteSemicolon();
                    }
                }
            }
        }
        private void WriteMapReference(Map Map)
        {
            Base.WriteIdentifier(Map.Name);
        }
        /// <summary>
        /// Writes the map header, its character list, each non-empty square, and then its areas and
        /// zones. It also sets XDigits and YDigits, which every later WritePosition call uses until
        /// the next map. That includes positions in sites, the start, character definitions and
        /// player memories.
        /// </summary>
        private void WriteMap(Map Map)
        {
            // The padding width is the number of decimal digits in the width, or in the height for
            // Y, with a minimum of one for a zero size. For width 80, Log10 is about 1.90, plus 1
            // gives 2.90, and flooring gives 2, so the format is "00" and x=7 is written as "07".
            // A width of 100 gives three digits.
            this.XDigits = new string('0', Map.Region.Width > 0 ? (int)Math.Floor(Math.Log10(Map.Region.Width) + 1) : 1);
            this.YDigits = new string('0', Map.Region.Height > 0 ? (int)Math.Floor(Math.Log10(Map.Region.Height) + 1) : 1);

            Base.WriteKeyword("map");
            Base.WriteSpace();
            Base.WriteIdentifier(Map.Name);
            if (Map.Important)
            {
                Base.WriteSpace();
                Base.WriteKeyword("important");
            }
            if (Map.Terminal)
            {
                Base.WriteSpace();
                Base.WriteKeyword("terminal");
            }
            if (Map.Sealed)
            {
                Base.WriteSpace();
                Base.WriteKeyword("sealed");
            }
            WriteOptionalAtmosphere(Map.Atmosphere);
            Base.WriteSpace();
            Base.WriteKeyword("difficulty");
            Base.WriteSpace();
            Base.WriteInteger(Map.Difficulty);
            Base.WriteSpace();
            Base.WriteInteger(Map.Region.Width);
            Base.WriteSpace();
            Base.WriteKeyword("x");
            Base.WriteSpace();
            Base.WriteInteger(Map.Region.Height);
            WriteOptionalTrigger(Map, Map.Trigger);

            // Referencing each of the map's characters here gives it an identifier, and so a
            // definition in the world's character section, even if it appears on no square below.
            var MapCharacterArray = Map.GetCharacters().ToArray();
            if (MapCharacterArray.Length > 0)
            {
                Base.WriteLine();
                Base.WriteKeyword("character");
                Base.WriteSpace();
                foreach (var Character in MapCharacterArray)
                {
                    Base.WriteToken(Inv.Syntax.TokenType.Character);
                    WriteCharacterReference(Character);
                }
                Base.WriteSemicolon();
            }

            // Null squares and squares reported as empty are skipped entirely, so only occupied
            // positions appear.
            foreach (var Square in Map.GetSquares())
            {
                if (Square != null && !Square.IsEmpty())
                {
                    Base.WriteLine();
                    WritePosition(Square);
                    WriteOptionalTrigger(Map, Square.Trigger);
                    // The lit flag is carried by the separator after the position: '!' when lit
                    // and a space otherwise. Each component below adds its own leading space.
                    if (Square.Lit)
                        Base.WriteExclamationPoint();
                    else
                        Base.WriteSpace();

                    // NOTE: order must match the character set/token read order.
                    var Wall = Square.Wall;
                    // A wall is written only when it has a barrier; without one, its segment and
                    // structure are not written either.
                    if (Wall != null && Wall.Barrier != null)
                    {
                        Base.WriteSpace();
                        Base.WriteToken(Inv.Syntax.TokenType.Wall);
                        WriteBarrier(Wall.Barrier);
                        // The segment is written only for a non-uniform barrier, so a uniform
                        // barrier's segment never reaches the output.
                        if (Wall.Segment != WallSegment.None && !Wall.Barrier.IsUniform)
                        {
                            Base.WriteSpace();
                            Base.WriteKeyword(Wall.Segment.ToString().ToLowerInvariant());
                        }
                        if (Wall.Structure == WallStructure.Illusionary)
                        {
                            Base.WriteSpace();
                            Base.WriteKeyword("illusion");
                        }
                        else if (Wall.Structure == WallStructure.Permanent)
                        {
                            Base.WriteSpace();
                            Base.WriteKeyword("permanent");
                        }
                    }
                    var Door = Square.Door;
                    if (Door != null && Door.Gate != null)
                    {
                        Base.WriteSpace();
                        Base.WriteToken(Inv.Syntax.TokenType.Door);
                        Base.WriteIdentifier(Door.Gate.Name);
                        Base.WriteSpace();
                        Base.WriteKeyword(Door.Orientation.ToString().ToLowerInvariant());
                        if (Door.Reinforced)
                        {
                            Base.WriteSpace();
                            Base.WriteKeyword("reinforced");
                        }
                        if (Door.Secret)
                        {
                            Base.WriteSpace();
                            Base.WriteKeyword("secret");
                        }
                        // The secret barrier is written only when it differs from the gate's
                        // default, so a door that uses the default leaves it out.
                        if (Door.SecretBarrier != null && Door.SecretBarrier != Door.Gate.DefaultSecretBarrier)
                        {
                            Base.WriteSpace();
                            WriteBarrier(Door.SecretBarrier);
                        }
                        Base.WriteSpace();
                        Base.WriteKeyword(Door.State.ToString().ToLowerInvariant());
                        if (Door.Key != null)
                        {
                            Base.WriteSpace();
                            Base.WriteKeyword("key");
                            Base.WriteSpace();
                            WriteItem(Door.Key);
                        }
                        if (Door.Trap != null)
                        {
                            Base.WriteSpace();
                            Base.WriteKeyword("trapped");
                            Base.WriteSpace();
                            WriteTrap(Door.Trap);
                        }
                    }
                    var Floor = Square.Floor;
                    if (Floor != null && Floor.Ground != null)
                    {
                        Base.WriteSpace();
                        Base.WriteToken(Inv.Syntax.TokenType.Floor);
                        Base.WriteIdentifier(Floor.Ground.Name);
                    }
                    var Spill = Square.Spill;
                    if (Spill != null && Spill.Volatile != null)
                    {
                        Base.WriteSpace();
                        Base.WriteToken(Inv.Syntax.TokenType.Volatile);
                        Base.WriteIdentifier(Spill.Volatile.Name);
                        Base.WriteSpace();
                        // The hold glyph is omitted when it equals the volatile's single hold
                        // glyph. When the volatile has zero or several hold glyphs, the expected
                        // value is null, so any glyph that is set is written.
                        WriteOptionalGlyph(Spill.HoldGlyph, Spill.Volatile.HoldGlyphs.Count == 1 ? Spill.Volatile.HoldGlyphs[0] : null);
                        Base.WriteSpace();
                        // A spill is either marked forever or given its expiry clock in turns.
                        if (Spill.IsForever())
                        {
                            Base.WriteKeyword("forever");
                        }
                        else
                        {
                            WriteClock(Spill.Expiry);
                        }
                    }
                    var Bridge = Square.Bridge;
                    if (Bridge != null && Bridge.Platform != null)
                    {
                        Base.WriteSpace();
                        Base.WriteToken(Inv.Syntax.TokenType.Bridge);
                        Base.WriteIdentifier(Bridge.Platform.Name);
                        Base.WriteSpace();
                        Base.WriteKeyword(Bridge.Orientation.ToString().ToLowerInvariant());
                    }
                    var Fixture = Square.Fixture;
                    if (Fixture != null && Fixture.Feature != null)
                    {
                        Base.WriteSpace();
                        Base.WriteToken(Inv.Syntax.TokenType.Fixture);
                        WriteFixture(Fixture);
                    }
                    var Passage = Square.Passage;
                    if (Passage != null && Passage.Portal != null)
                    {
                        Base.WriteSpace();
                        Base.WriteToken(Inv.Syntax.TokenType.Passage);
                        Base.WriteIdentifier(Passage.Portal.Name);
                        // WriteAddress prefixes the destination with "map Name" only when it lies
                        // on another map; a destination on this map is written as a bare position.
                        if (Passage.Destination != null)
                        {
                            Base.WriteSpace();
                            Base.WriteColon();
                            Base.WriteSpace();
                            WriteAddress(Map, Passage.Destination);
                        }
                    }
                    var Trap = Square.Trap;
                    if (Trap != null && Trap.Device != null)
                    {
                        Base.WriteSpace();
                        Base.WriteToken(Inv.Syntax.TokenType.Trap);
                        WriteTrap(Trap);
                    }
                    var Boulder = Square.Boulder;
                    if (Boulder != null && Boulder.Block != null)
                    {
                        Base.WriteSpace();
                        Base.WriteToken(Inv.Syntax.TokenType.Boulder);
                        WriteBoulder(Boulder);
                    }
                    // The occupant is written as a reference, which numbers it if it has not been
                    // seen yet.
                    var Character = Square.Character;
                    if (Character != null)
                    {
                        Base.WriteSpace();
                        Base.WriteToken(Inv.Syntax.TokenType.Character);
                        WriteCharacterReference(Character);
                    }
                    var Stash = Square.Stash;
                    if (Stash != null)
                    {
                        Base.WriteSpace();
                        Base.WriteToken(Inv.Syntax.TokenType.Stash);
                        WriteStash(Stash);
                    }
                }
            }

            // NOTE: any zones/areas must come after the squares.
            if (Map.Areas.Count > 0 || Map.Zones.Count > 0)
            {
                Base.WriteLine();

                // Areas come first, each with its zones nested inside a scope, and zones that
                // belong to no area follow at top level.
                if (Map.Areas.Count > 0)
                {
                    foreach (var Area in Map.Areas)
                    {
                        Base.WriteLine();
                        Base.WriteKeyword("area");
                        if (Area.Name != null)
                        {
                            Base.WriteSpace();
                            Base.WriteIdentifier(Area.Name);
                        }
                        if (Area.Difficulty > 0)
                        {
                            Base.WriteSpace();
                            Base.WriteKeyword("difficulty");
                            Base.WriteSpace();
                            Base.WriteInteger(Area.Difficulty);
                            Base.WriteSemicolon();
                        }
                        if (Area.AccessRestricted || Area.SpawnRestricted)
                        {
                            Base.WriteSpace();
                            Base.WriteKeyword("restricted");
                            if (Area.AccessRestricted)
                            {
                                Base.WriteSpace();
                                Base.WriteKeyword("access");
                            }
                            if (Area.SpawnRestricted)
                            {
                                Base.WriteSpace();
                                Base.WriteKeyword("spawn");
                            }
                        }
                        WriteOptionalAtmosphere(Area.Atmosphere);
                        WriteOptionalTrigger(Map, Area.Trigger);
                        Base.WriteLine();

                        Base.WriteOpenScope();
                        foreach (var Zone in Area.Zones)
                        {
                            Base.WriteIndent();
                            WriteZone(Zone);
                            Base.WriteLine();
                        }
                        Base.WriteCloseScope();
                    }
                }

                // Only zones without an area are written here, because the others were already
                // written inside their area's scope.
                foreach (var Zone in Map.Zones.Where(Z => Z.Area == null))
                {
                    Base.WriteLine();
                    WriteZone(Zone);
                }
            }

            // Declared as a local function so it can pass the enclosing map to
            // WriteOptionalTrigger, which then shortens routine addresses on this map. It writes
            // optional difficulty, restrictions, atmosphere and trigger, then the zone's bounding
            // region and the positions of its squares back to back.
            void WriteZone(Zone Zone)
            {
                Base.WriteKeyword("zone");
                if (Zone.Difficulty > 0)
                {
                    Base.WriteSpace();
                    Base.WriteKeyword("difficulty");
                    Base.WriteSpace();
                    Base.WriteInteger(Zone.Difficulty);
                    Base.WriteSemicolon();
                }
                if (Zone.AccessRestricted || Zone.SpawnRestricted)
                {
                    Base.WriteSpace();
                    Base.WriteKeyword("restricted");
                    if (Zone.AccessRestricted)
                    {
                        Base.WriteSpace();
                        Base.WriteKeyword("access");
                    }
                    if (Zone.SpawnRestricted)
                    {
                        Base.WriteSpace();
                        Base.WriteKeyword("spawn");
                    }
                }
                WriteOptionalAtmosphere(Zone.Atmosphere);
                WriteOptionalTrigger(Map, Zone.Trigger);
                Base.WriteSpace();
                // The boundary is written as "Left,Top:Right,Bottom" without padding, while the
                // square positions after it use the map's zero padding.
                WriteRegion(Zone.GetBoundary());

                Base.WriteSpace();
                foreach (var Square in Zone.Squares)
                    WritePosition(Square);

                Base.WriteSemicolon();
            }
        }
        private void WriteFeature(Feature Feature)
        {
            Base.WriteIdentifier(Feature.Name);
        }
        private void WriteBlock(Block Block)
        {
            Base.WriteIdentifier(Block.Name);
        }
        /// <summary>
        /// Returns the character's identifier, creating one on first sight. The factory counts the
        /// existing entries, so with four characters already numbered the next one gets "000005".
        /// Numbers therefore stay dense and unique while entries are only added. Every character
        /// reference in the writer passes through here, which is what feeds WriteCharacters.
        /// </summary>
        private string ForceCharacterIdentifier(Character Character)
        {
            return CharacterDictionary.GetOrAdd(Character, C => (CharacterDictionary.Count + 1).ToString("000000"));
        }
        private void WriteCharacterReference(Character Character)
        {
            Base.WriteIdentifier(ForceCharacterIdentifier(Character));
        }
        /// <summary>
        /// Clocks and delays are both written as whole turn counts.
        /// </summary>
        private void WriteClock(Clock Clock)
        {
            Base.WriteInteger(Clock.GetTurns());
        }
        private void WriteDelay(Delay Delay)
        {
            Base.WriteInteger(Delay.GetTurns());
        }
        private void WriteRegion(Region Region)
        {
            Base.WriteInteger(Region.Left);
            Base.WriteComma();
            Base.WriteInteger(Region.Top);
            Base.WriteColon();
            Base.WriteInteger(Region.Right);
            Base.WriteComma();
            Base.WriteInteger(Region.Bottom);
        }
        /// <summary>
        /// A null CurrentMap always produces the "map Name" prefix. Callers without a map context
        /// (routes, stuck squares, a character's own square and sequence routines) pass null, so
        /// their addresses are always fully qualified.
        /// </summary>
        private void WriteAddress(Map CurrentMap, Square Square)
        {
            if (Square.Map != CurrentMap || CurrentMap == null)
            {
                Base.WriteKeyword("map");
                Base.WriteSpace();
                Base.WriteIdentifier(Square.Map.Name);
                Base.WriteSpace();
            }
            WritePosition(Square);
        }
        /// <summary>
        /// Formats the coordinates with the zero-padded format strings from the most recent
        /// WriteMap, so x=7 in an 80-wide map is written "07".
        /// </summary>
        private void WritePosition(Square Square)
        {
            Base.WriteOpenRound();
            Base.WriteNumber(Square.X.ToString(this.XDigits));
            Base.WriteComma();
            Base.WriteNumber(Square.Y.ToString(this.YDigits));
            Base.WriteCloseRound();
        }
        /// <summary>
        /// An empty stash is written as the keyword "empty"; otherwise its assets are separated by
        /// a comma and a space.
        /// </summary>
        private void WriteStash(Stash Stash)
        {
            var AssetList = Stash.GetAssets();
            if (AssetList.Count == 0)
            {
                Base.WriteKeyword("empty");
            }
            else
            {
                for (var assetIndex = 0; assetIndex < AssetList.Count; assetIndex++)
                {
                    var Asset = AssetList[assetIndex];
                    WriteAsset(Asset);
                    if (assetIndex < (AssetList.Count - 1))
                    {
                        Base.WriteComma();
                        Base.WriteSpace();
                    }
                }

            }
        }
        /// <summary>
        /// Prefixes come in this order: quantity, the identification flags, sanctity, enchantment,
        /// and then the item name, followed by optional suffixes. A quantity of one is omitted, so
        /// three of an item read "3 x ..." while a single one has no count.
        /// </summary>
        private void WriteAsset(Asset Asset)
        {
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
            // Sanctity is left out when it equals the manifest's mundane value, which is treated
            // as the default.
            if (Asset.Sanctity != Manifest.Sanctities.Mundane)
            {
                WriteSanctity(Asset.Sanctity);
                Base.WriteSpace();
            }
            // The sign comes from comparing the modifier with zero and the digits from its
            // absolute rank. A modifier below zero with rank -2 is written "-2 ", and any other
            // value gets '+' before its rank.
            if (Asset.Enchantment != null)
            {
                if (Asset.Enchantment.Value < Modifier.Zero)
                    Base.WriteMinus();
                else
                    Base.WritePlus();
                Base.WriteInteger(Math.Abs(Asset.Enchantment.Value.GetRank()));
                Base.WriteSpace();
            }
            WriteItem(Asset.Item);
            if (Asset.Alias != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("alias");
                Base.WriteSpace();
                Base.WriteString(Asset.Alias);
            }
            if (Asset.Inscription != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("inscription");
                Base.WriteSpace();
                Base.WriteString(Asset.Inscription);
            }
            // Charges of 3 out of 5 are written "charges 3/5", while full charges, 5 out of 5, are
            // written "charges 5".
            if (Asset.Charges != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("charges");
                Base.WriteSpace();
                Base.WriteInteger(Asset.Charges.Remaining);
                if (Asset.Charges.Remaining != Asset.Charges.Capacity)
                {
                    Base.WriteForwardSlash();
                    Base.WriteInteger(Asset.Charges.Capacity);
                }
            }
            // Referencing the asset's character numbers it, so WriteCharacters defines it in a
            // later pass.
            if (Asset.Character != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("character");
                Base.WriteSpace();
                WriteCharacterReference(Asset.Character);
            }
            if (Asset.Light != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("light");
                Base.WriteSpace();
                Base.WriteKeyword(Asset.Light.On ? "on" : "off");
            }
            // Eggs are written with their layer entity and tins with their tin entity, both by
            // entity name.
            if (Asset.IsEgg())
            {
                Base.WriteSpace();
                Base.WriteKeyword("egg");
                Base.WriteSpace();
                WriteEntity(Asset.Egg.Layer);
            }
            if (Asset.IsTin())
            {
                Base.WriteSpace();
                Base.WriteKeyword("tin");
                Base.WriteSpace();
                WriteEntity(Asset.Tin);
            }
            if (Asset.Container != null)
            {
                Base.WriteSpace();
                WriteContainer(Asset.Container);
            }
        }
        /// <summary>
        /// Writes the container keyword, then the broken and locked flags, its trap, and finally
        /// its contents in braces when it is not empty.
        /// </summary>
        private void WriteContainer(Container Container)
        {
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
            // A trapped container whose trap has a device writes the full trap. Without a device,
            // only "trapped" is written, plus "revealed" when that applies.
            if (Container.Trapped)
            {
                if (Container.Trap.Device != null)
                {
                    Base.WriteSpace();
                    Base.WriteKeyword("trap");
                    Base.WriteSpace();
                    WriteTrap(Container.Trap);
                }
                else
                {
                    Base.WriteSpace();
                    Base.WriteKeyword("trapped");
                    if (Container.Trap.Revealed)
                    {
                        Base.WriteSpace();
                        Base.WriteKeyword("revealed");
                    }
                }
            }
            if (Container.Stash.Count > 0)
            {
                Base.WriteSpace();
                Base.WriteOpenBrace();
                Base.WriteSpace();
                WriteStash(Container.Stash);
                Base.WriteSpace();
                Base.WriteCloseBrace();
            }
        }
        /// <summary>
        /// A prisoner is written as a reference, which numbers the trapped character so it gets its
        /// own definition.
        /// </summary>
        private void WriteBoulder(Boulder Boulder)
        {
            WriteBlock(Boulder.Block);

            if (Boulder.Rigid)
            {
                Base.WriteSpace();
                Base.WriteKeyword("rigid");
            }
            if (Boulder.IsPrisoner())
            {
                Base.WriteSpace();
                Base.WriteKeyword("prisoner");
                Base.WriteSpace();
                WriteCharacterReference(Boulder.Prisoner);
            }
        }
        /// <summary>
        /// Mirrors the fixture's optional state: broken, non-mundane sanctity, divined, container
        /// and surplus, in that order after the feature name.
        /// </summary>
        private void WriteFixture(Fixture Fixture)
        {
            WriteFeature(Fixture.Feature);

            if (Fixture.Broken)
            {
                Base.WriteSpace();
                Base.WriteKeyword("broken");
            }

            if (Fixture.Sanctity != Manifest.Sanctities.Mundane)
            {
                Base.WriteSpace();
                WriteSanctity(Fixture.Sanctity);
            }

            if (Fixture.Divined)
            {
                Base.WriteSpace();
                Base.WriteKeyword("divined");
            }

            if (Fixture.Container != null)
            {
                Base.WriteSpace();
                WriteContainer(Fixture.Container);
            }

            // The surplus is written as "surplus:E", or "surplus:E|N" when entropy is above zero.
            // Optional scraps then follow in braces as "Material=Weight" entries, and scraps
            // without a material are skipped.
            var Surplus = Fixture.Surplus;
            if (Surplus != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("surplus");
                Base.WriteColon();
                Base.WriteInteger(Surplus.Essence.GetUnits());
                if (Surplus.Entropy > Entropy.Zero)
                {
                    Base.WritePipe();
                    Base.WriteInteger(Surplus.Entropy.GetUnits());
                }
                if (Surplus.HasScraps())
                {
                    Base.WriteSpace();
                    Base.WriteOpenBrace();
                    Base.WriteSpace();

                    foreach (var Scrap in Surplus.GetScraps())
                    {
                        if (Scrap.Material != null)
                        {
                            WriteMaterial(Scrap.Material);
                            Base.WriteEqualSign();
                            Base.WriteInteger(Scrap.Weight.GetUnits());
                            Base.WriteSpace();
                        }
                    }

                    Base.WriteCloseBrace();
                }
            }
        }
        private void WriteTrap(Trap Trap)
        {
            Base.WriteIdentifier(Trap.Device.Name);
            Base.WriteSpace();
            // int.MaxValue in Triggered is written as the keyword "infinite"; any other count is
            // written as a number.
            if (Trap.Triggered == int.MaxValue)
                Base.WriteKeyword("infinite");
            else
                Base.WriteInteger(Trap.Triggered);
            if (Trap.Revealed)
            {
                Base.WriteSpace();
                Base.WriteKeyword("revealed");
            }
            WriteOptionalSequence("trigger", Trap.TriggerSequence);
            WriteOptionalSequence("press", Trap.PressSequence);
            WriteOptionalSequence("release", Trap.ReleaseSequence);
        }
        /// <summary>
        /// Writes one character definition on a single line ending in a semicolon. Most parts
        /// appear only when they differ from a default, such as the entity's glyph and attribute
        /// scores, the rules' initial nutrition and karma, or zero meters. References to other
        /// characters made here add them to the numbering. This is how WriteCharacters discovers
        /// the steeds, riders, prisoners and others it defines in its next pass.
        /// </summary>
        private void WriteCharacter(Character Character)
        {
            WriteOptionalString(Character.Name);
            // Level 3 with 120 experience gives "level 3:120", and level 3 with no experience
            // gives "level 3". Level 0 with no experience leaves the part out, while level 0 with
            // 50 experience gives "level 0:50".
            if (Character.Level != 0 || Character.Experience != 0)
            {
                Base.WriteSpace();
                Base.WriteKeyword("level");
                Base.WriteSpace();
                Base.WriteInteger(Character.Level);
                if (Character.Experience != 0)
                {
                    Base.WriteColon();
                    Base.WriteInteger(Character.Experience);
                }
            }
            if (Character.Challenge != 0)
            {
                Base.WriteSpace();
                Base.WriteKeyword("challenge");
                Base.WriteSpace();
                Base.WriteInteger(Character.Challenge);
            }

            var Entity = Character.Entity;
            Base.WriteSpace();
            if (Character.Gender == null)
                Base.WriteKeyword("nogender");
            else
                Base.WriteIdentifier(Character.Gender.Name);

            Base.WriteSpace();
            WriteEntity(Entity);

            if (Character.Special != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("special");
                Base.WriteSpace();
                WriteSpecial(Character.Special);
            }

            Base.WriteSpace();
            if (Character.Class == null)
                Base.WriteKeyword("noclass");
            else
                WriteClass(Character.Class);

            // The glyph is written only when it differs from the entity's own glyph.
            WriteOptionalGlyph(Character.Glyph, Entity.Glyph);

            if (Character.Pulsation != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("pulsation");
                Base.WriteSpace();
                Base.WriteColour(Character.Pulsation);
            }

            WriteOptionalKeywordFlag("deceased", Character.Deceased);
            WriteOptionalKeywordFlag("dormant", Character.Dormant);
            WriteOptionalKeywordFlag("revenant", Character.Revenant);
            WriteOptionalKeywordFlag("neutral", Character.Neutral);
            WriteOptionalKeywordFlag("constructed", Character.Constructed);

            if (Character.Dialogue != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("dialogue");
                Base.WriteSpace();
                Base.WriteIdentifier(Character.Dialogue.Tag);
            }

            WriteMeter("life", Character.Life);
            WriteMeter("mana", Character.Mana);

            // An attribute appears only when its current or maximum score differs from the
            // entity's default. With default 10, current 10 and maximum 12, the lower-cased code
            // is followed by "10/12". When current and maximum are both 12, only "12" follows.
            foreach (var Attribute in Manifest.Attributes.List)
            {
                var CurrentAbility = Character.CurrentForm[Attribute];
                var MaximumAbility = Character.MaximumForm[Attribute];
                var DefaultAbility = Entity.DefaultForm[Attribute];

                if (CurrentAbility.Score != DefaultAbility.Score || MaximumAbility.Score != DefaultAbility.Score)
                {
                    Base.WriteSpace();
                    Base.WriteIdentifier(Attribute.Code.ToLowerInvariant());
                    Base.WriteSpace();
                    Base.WriteInteger(CurrentAbility.Score);
                    if (CurrentAbility.Score != MaximumAbility.Score)
                    {
                        Base.WriteForwardSlash();
                        Base.WriteInteger(MaximumAbility.Score);
                    }
                }
            }

            // Nutrition and karma are compared with the rules' initial scores, so a character at
            // its starting values writes neither.
            if (Character.Nutrition.Score != Rules.InitialNutritionScore)
            {
                Base.WriteSpace();
                Base.WriteKeyword("nutrition");
                Base.WriteSpace();
                Base.WriteInteger(Character.Nutrition.Score);
            }

            if (Character.Karma.Score != Rules.InitialKarmaScore)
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
                WriteClock(Character.Activity.Until.Value);
            }

            if (Character.AcquiredResistances.Any())
            {
                Base.WriteSpace();
                Base.WriteKeyword("resistances");
                foreach (var Resistance in Character.AcquiredResistances)
                {
                    Base.WriteSpace();
                    Base.WriteIdentifier(Resistance.Element.Name);
                    Base.WriteColon();
                    Base.WriteInteger(Resistance.Percent);
                }
            }

            // Talents are emitted by walking the manifest's property list sorted by name, ignoring
            // case, and keeping those in the acquired set. The output is therefore alphabetical
            // regardless of the set's own order.
            if (Character.AcquiredTalentSet.Any())
            {
                Base.WriteSpace();
                Base.WriteKeyword("talents");
                foreach (var Talent in Manifest.Properties.List.OrderBy(S => S.Name, System.StringComparer.OrdinalIgnoreCase))
                {
                    if (Character.AcquiredTalentSet.Contains(Talent))
                    {
                        Base.WriteSpace();
                        WriteProperty(Talent);
                    }
                }
            }

            // A skill with a rating of zero is written as its name alone.
            if (Character.Competencies.Any())
            {
                Base.WriteSpace();
                Base.WriteKeyword("skills");
                foreach (var Competency in Character.Competencies)
                {
                    Base.WriteSpace();
                    Base.WriteIdentifier(Competency.Skill.Name);
                    if (Competency.Rating != 0)
                    {
                        Base.WriteColon();
                        Base.WriteInteger(Competency.Rating);
                    }
                }
            }

            if (Character.Knowledge.GetDiscoveredItems().Any() || Character.Knowledge.GetEncounteredEntities().Any() || Character.Knowledge.GetLearnedSpells().Any())
            {
                Base.WriteSpace();
                Base.WriteKeyword("knowledge");
                if (Character.Knowledge.GetDiscoveredItems().Any())
                {
                    Base.WriteSpace();
                    Base.WriteKeyword("items");
                    foreach (var Item in Character.Knowledge.GetDiscoveredItems())
                    {
                        Base.WriteSpace();
                        WriteItem(Item);
                    }
                }
                if (Character.Knowledge.GetEncounteredEntities().Any())
                {
                    Base.WriteSpace();
                    Base.WriteKeyword("entities");
                    foreach (var EncounteredEntity in Character.Knowledge.GetEncounteredEntities())
                    {
                        Base.WriteSpace();
                        WriteEntity(EncounteredEntity);
                    }
                }
                // Each mastery is written as a spell name, followed by ':' and the level only when
                // the level is not 1.
                if (Character.Knowledge.HasMasteries())
                {
                    Base.WriteSpace();
                    Base.WriteKeyword("masteries");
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
            }

            if (Character.GetTransients().Any())
            {
                Base.WriteSpace();
                Base.WriteKeyword("transients");
                foreach (var Transient in Character.GetTransients())
                {
                    Base.WriteSpace();
                    WriteProperty(Transient.Property);
                    Base.WriteColon();
                    WriteClock(Transient.End);
                }
            }

            // The equipment is copied into an array once so the comma test can compare each entry
            // with the last one. Entries are written as "Slot Asset", separated by commas inside
            // braces.
            var EquipmentArray = Character.Inventory.GetEquipments().ToArray();
            if (EquipmentArray.Length > 0)
            {
                Base.WriteSpace();
                Base.WriteKeyword("equipment");
                Base.WriteSpace();
                Base.WriteOpenBrace();
                foreach (var Equipment in EquipmentArray)
                {
                    Base.WriteSpace();
                    Base.WriteIdentifier(Equipment.Slot.Name);
                    Base.WriteSpace();
                    WriteAsset(Equipment.Asset);
                    if (Equipment != EquipmentArray[EquipmentArray.Length - 1])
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
                WriteStash(Character.Inventory.Carried);
                Base.WriteSpace();
                Base.WriteCloseBrace();
            }

            if (Character.Resident != null)
            {
                Base.WriteSpace();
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
                {
                    Base.WriteKeyword("resident");
                }

                // Routes are written starting at the resident's current route index and wrapping
                // back to zero at the end, separated by " : ". With three routes and index 1, the
                // order is route 1, route 2, route 0. Each route is fully map-qualified because
                // WriteAddress receives no current map.
                var Routes = Character.Resident.Routes;
                if (Routes != null && Routes.Count > 0)
                {
                    Base.WriteSpace();
                    var RouteIndex = Character.Resident.GetRouteIndex();
                    foreach (var Index in Inv.Support.NumberHelper.NumberSeries(Routes.Count))
                    {
                        var Route = Routes[RouteIndex];
                        WriteAddress(null, Route);
                        RouteIndex++;
                        if (RouteIndex >= Routes.Count)
                            RouteIndex = 0;
                        if (Index < Routes.Count - 1)
                        {
                            Base.WriteSpace();
                            Base.WriteColon();
                            Base.WriteSpace();
                        }
                    }
                }
            }

            // Only the first non-null of asset, boulder, trap and fixture is written, in that
            // order of preference.
            if (Character.IsAnimated())
            {
                Base.WriteSpace();
                Base.WriteKeyword("animate");
                Base.WriteSpace();
                if (Character.Animated.Asset != null)
                {
                    Base.WriteKeyword("asset");
                    Base.WriteSpace();
                    WriteAsset(Character.Animated.Asset);
                }
                else if (Character.Animated.Boulder != null)
                {
                    Base.WriteKeyword("boulder");
                    Base.WriteSpace();
                    WriteBoulder(Character.Animated.Boulder);
                }
                else if (Character.Animated.Trap != null)
                {
                    Base.WriteKeyword("trap");
                    Base.WriteSpace();
                    WriteTrap(Character.Animated.Trap);
                }
                else if (Character.Animated.Fixture != null)
                {
                    Base.WriteKeyword("fixture");
                    Base.WriteSpace();
                    WriteFixture(Character.Animated.Fixture);
                }
            }

            // A polymorph repeats the character's own layout for its form: optional name, entity,
            // glyph, meters and attributes. Its defaults come from the polymorph's entity, not the
            // character's.
            if (Character.IsPolymorphed())
            {
                var Polymorph = Character.Polymorph;
                Base.WriteSpace();
                Base.WriteKeyword("polymorph");
                WriteOptionalString(Polymorph.Name);
                Base.WriteSpace();
                WriteEntity(Polymorph.Entity);
                Base.WriteSpace();
                WriteOptionalGlyph(Polymorph.Glyph, Polymorph.Entity.Glyph);
                WriteMeter("life", Polymorph.Life);
                WriteMeter("mana", Polymorph.Mana);

                foreach (var Attribute in Manifest.Attributes.List)
                {
                    var CurrentAbility = Polymorph.CurrentForm[Attribute];
                    var MaximumAbility = Polymorph.MaximumForm[Attribute];
                    var DefaultAbility = Polymorph.Entity.DefaultForm[Attribute];

                    if (CurrentAbility.Score != DefaultAbility.Score || MaximumAbility.Score != DefaultAbility.Score)
                    {
                        Base.WriteSpace();
                        Base.WriteIdentifier(Attribute.Code.ToLowerInvariant());
                        Base.WriteSpace();
                        Base.WriteInteger(CurrentAbility.Score);
                        if (CurrentAbility.Score != MaximumAbility.Score)
                        {
                            Base.WriteForwardSlash();
                            Base.WriteInteger(MaximumAbility.Score);
                        }
                    }
                }
            }

            // A swallowed character is written as a reference, so it is numbered and later
            // defined. The pouch's contents follow in braces when the pouch is not empty.
            if (Character.Stomach != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("stomach");
                if (Character.Stomach.Consumed != null)
                {
                    Base.WriteSpace();
                    WriteCharacterReference(Character.Stomach.Consumed);
                }
                if (Character.Stomach.Pouch.Count > 0)
                {
                    Base.WriteSpace();
                    Base.WriteOpenBrace();
                    Base.WriteSpace();
                    WriteStash(Character.Stomach.Pouch);
                    Base.WriteSpace();
                    Base.WriteCloseBrace();
                }
            }

            // Only the first mimic that is set is written, in the order item, feature, block,
            // barrier.
            if (Character.IsConcealed())
            {
                Base.WriteSpace();
                Base.WriteKeyword("concealment");
                if (Character.Concealed.MimicItem != null)
                {
                    Base.WriteSpace();
                    WriteItem(Character.Concealed.MimicItem);
                }
                else if (Character.Concealed.MimicFeature != null)
                {
                    Base.WriteSpace();
                    WriteFeature(Character.Concealed.MimicFeature);
                }
                else if (Character.Concealed.MimicBlock != null)
                {
                    Base.WriteSpace();
                    WriteBlock(Character.Concealed.MimicBlock);
                }
                else if (Character.Concealed.MimicBarrier != null)
                {
                    Base.WriteSpace();
                    WriteBarrier(Character.Concealed.MimicBarrier);
                }
            }

            if (Character.IsPunished())
            {
                Base.WriteSpace();
                Base.WriteKeyword("punishment");
                Base.WriteSpace();
                Base.WriteIdentifier(Character.Punishment.Name);
            }

            if (Character.IsAfflicted())
            {
                Base.WriteSpace();
                Base.WriteKeyword("affliction");
                Base.WriteSpace();
                Base.WriteIdentifier(Character.Affliction.Name);
            }

            // Steed and rider references number those characters, so a mount reached only through
            // its rider still gets a definition in a later pass.
            if (Character.Steed != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("steed");
                Base.WriteSpace();
                WriteCharacterReference(Character.Steed);
            }

            if (Character.Rider != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("rider");
                Base.WriteSpace();
                WriteCharacterReference(Character.Rider);
            }

            // Stuck is written only when there is a held square. That square is fully qualified
            // and is followed by the optional engulfment and holding character, then " : " and the
            // number of tries.
            var Stuck = Character.Stuck;
            if (Stuck is {HeldSquare: not null})
            {
                Base.WriteSpace();
                Base.WriteKeyword("stuck");
                Base.WriteSpace();
                WriteAddress(null, Stuck.HeldSquare);
                if (Stuck.IsEngulfment())
                {
                    Base.WriteSpace();
                    Base.WriteKeyword("engulfment");
                    Base.WriteSpace();
                    Base.WriteIdentifier(Stuck.Engulfment.Name);
                }
                if (Stuck.IsHoldingCharacter())
                {
                    Base.WriteSpace();
                    WriteCharacterReference(Stuck.HoldingCharacter);
                }
                Base.WriteSpace();
                Base.WriteColon();
                Base.WriteSpace();
                Base.WriteInteger(Stuck.Tries);
            }

            // Each condition goes through WriteOptionalSequence under its lower-cased type name,
            // so conditions whose sequence is unset do not appear inside the brackets.
            if (Character.Script != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("script");
                Base.WriteSpace();
                Base.WriteOpenRound();
                Base.WriteSpace();
                foreach (var Condition in Character.Script.GetConditions())
                    WriteOptionalSequence(Condition.Type.ToString().ToLowerInvariant(), Condition.Sequence);
                Base.WriteCloseRound();
            }

            // The character's own square comes last and is always written with its map name.
            if (Character.Square != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("square");
                Base.WriteSpace();
                WriteAddress(null, Character.Square);
            }

            Base.WriteSemicolon();
        }
        /// <summary>
        /// Writes nothing for a null or unset sequence. Otherwise it writes the name, the routines
        /// and a trailing space that separates it from what follows.
        /// </summary>
        private void WriteOptionalSequence(string Identifier, Sequence Sequence)
        {
            if (Sequence != null && Sequence.IsSet)
            {
                Base.WriteSpace();
                Base.WriteIdentifier(Identifier);

                WriteSequence(Sequence);

                Base.WriteSpace();
            }
        }
        /// <summary>
        /// Routines are separated by semicolons. If there are junctures, a '|' follows, and then
        /// their tags, also separated by '|'. Two routines R1 and R2 with junctures A and B give "
        /// R1; R2 | A| B".
        /// </summary>
        private void WriteSequence(Sequence Sequence)
        {
            foreach (var Routine in Sequence.Routines)
            {
                Base.WriteSpace();
                WriteRoutine(null, Routine);
                if (Routine != Sequence.Routines.Last())
                    Base.WriteSemicolon();
            }
            if (Sequence.Junctures.Count > 0)
            {
                Base.WriteSpace();
                Base.WritePipe();
                foreach (var Juncture in Sequence.Junctures)
                {
                    Base.WriteSpace();
                    Base.WriteIdentifier(Juncture.Tag);
                    if (Juncture != Sequence.Junctures.Last())
                        Base.WritePipe();
                }
            }
        }
        /// <summary>
        /// A routine is its trick name followed by an optional '=' and character reference, '&lt;'
        /// and source address, and '&gt;' and target address, with no spaces between the parts.
        /// </summary>
        private void WriteRoutine(Map CurrentMap, Routine Routine)
        {
            WriteTrick(Routine.Trick);

            if (Routine.Character != null)
            {
                Base.WriteEqualSign();
                WriteCharacterReference(Routine.Character);
            }

            if (Routine.Source != null)
            {
                Base.WriteOpenAngle();
                WriteAddress(CurrentMap, Routine.Source);
            }

            if (Routine.Target != null)
            {
                Base.WriteCloseAngle();
                WriteAddress(CurrentMap, Routine.Target);
            }
        }
        private void WriteMaterial(Material Material)
        {
            Base.WriteIdentifier(Material.Name);
        }
        private void WriteProperty(Property Property)
        {
            Base.WriteIdentifier(Property.Name);
        }
        private void WriteEntity(Entity Entity)
        {
            Base.WriteIdentifier(Entity.Name);
        }
        private void WriteSpecial(Special Special)
        {
            Base.WriteIdentifier(Special.Name);
        }
        private void WriteClass(Class Class)
        {
            Base.WriteIdentifier(Class.Name);
        }
        /// <summary>
        /// Omits the glyph when it is null or equal to the expected default, so a default glyph is
        /// never written.
        /// </summary>
        private void WriteOptionalGlyph(Glyph Glyph, Glyph Expected)
        {
            if (Glyph != null && Glyph != Expected)
            {
                Base.WriteSpace();
                Base.WriteKeyword("glyph");
                Base.WriteSpace();
                WriteGlyph(Glyph);
            }
        }
        private void WriteItem(Item Item)
        {
            Base.WriteIdentifier(Item.Name);
        }
        private void WriteTrick(Trick Trick)
        {
            Base.WriteIdentifier(Trick.Name);
        }
        private void WriteBarrier(Barrier Barrier)
        {
            Base.WriteIdentifier(Barrier.Name);
        }
        private void WriteSanctity(Sanctity Sanctity)
        {
            Base.WriteIdentifier(Sanctity.Name);
        }
        /// <summary>
        /// Life of 7 out of 12 gives "life 7/12", 12 out of 12 gives "life 12", and 0 out of 0
        /// writes nothing.
        /// </summary>
        private void WriteMeter(string Keyword, Meter Meter)
        {
            if (Meter.Points != 0 || Meter.Total != 0)
            {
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
        private void WriteOptionalAtmosphere(Atmosphere Atmosphere)
        {
            if (Atmosphere != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("atmosphere");
                Base.WriteSpace();
                Base.WriteIdentifier(Atmosphere.Name);
            }
        }
        /// <summary>
        /// Written as "trigger Index@Clock ( Delay:Routine ... )". The map is passed on so that
        /// routine addresses on that same map are written without the map prefix.
        /// </summary>
        private void WriteOptionalTrigger(Map Map, Trigger Trigger)
        {
            if (Trigger != null)
            {
                Base.WriteSpace();
                Base.WriteKeyword("trigger");
                Base.WriteSpace();
                Base.WriteInteger(Trigger.CheckIndex);
                Base.WriteAt();
                WriteClock(Trigger.CheckClock);
                Base.WriteSpace();
                Base.WriteOpenRound();
                Base.WriteSpace();
                foreach (var Schedule in Trigger.Schedules)
                {
                    WriteDelay(Schedule.Delay);
                    Base.WriteColon();
                    WriteRoutine(Map, Schedule.Routine);
                    Base.WriteSpace();
                }
                Base.WriteCloseRound();
            }
        }
        private void WriteOptionalString(string Text)
        {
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
        /// Each field takes its own indented line and ends with a semicolon.
        /// </summary>
        private void WriteIdentifierIntegerField(string Identifier, int Value)
        {
            Base.WriteLineAndIndent();
            Base.WriteIdentifier(Identifier);
            Base.WriteSpace();
            Base.WriteInteger(Value);
            Base.WriteSemicolon();
        }
        private void WriteGlyph(Glyph Glyph)
        {
            Base.WriteIdentifier(Glyph.Name);
        }
        /// <summary>
        /// Writes the token followed directly by the glyph name, and writes nothing for a null
        /// glyph.
        /// </summary>
        private void WriteOptionalGlyphRun(Inv.Syntax.TokenType TokenType, Glyph Glyph)
        {
            if (Glyph != null)
            {
                Base.WriteSpace();
                Base.WriteToken(TokenType);
                WriteGlyph(Glyph);
            }
        }
        /// <summary>
        /// Unlike the other optional helpers, this one writes a whole statement line, from keyword
        /// through semicolon and line break, with no leading space.
        /// </summary>
        private void WriteOptionalKeywordStringField(string Keyword, string Field)
        {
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
        /// Supplies the mundane sanctity and the attribute and property lists that decide what
        /// WriteAsset, WriteFixture and WriteCharacter may leave out or how they order it.
        /// </summary>
        private readonly Manifest Manifest;
        private readonly Inv.Syntax.Writer Base;

        /// <summary>
        /// Zero-padding format strings set by WriteMap and read by WritePosition. They remain in
        /// force across later sections and writes until the next WriteMap, and they are null before
        /// the first map is written.
        /// </summary>
        private string XDigits;
        private string YDigits;

        /// <summary>
        /// Maps each referenced character to its six-digit identifier. ForceCharacterIdentifier
        /// fills it, WriteCharacters reads it in passes, and Clear empties it.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<Character, string> CharacterDictionary;
    }
}
