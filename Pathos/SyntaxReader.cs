/*
 * Parses quest and adventure text from an Inv.Syntax.Reader into a world with maps, characters and
 * dialogues, and for adventures into players as well, finding every name in the manifest's lists.
 * ReadAdventure and ReadQuest clear the per-read state, descend through ReadWorld, ReadMap and
 * ReadCharacter, and then demand the end of input. Characters are shared by identifier through
 * CharacterDictionary, so a reference may come before its definition. Squares on maps not yet
 * read, and asset characters not yet defined, are queued in FixupList and set at the end of
 * ReadWorld. Optional parts are often tried by saving Base.Position, reading ahead and restoring
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Inv.Syntax;
using static Pathos.SyntaxGrammar;

namespace Pathos
{
    /// <summary>
    /// Reads the text SyntaxWriter writes back into the model: each Read method mirrors the Write method
    /// of the same name and reads its parts in the same order. What the writer leaves out as a default
    /// (entity forms and glyph, mundane sanctity, quantity 1, ...) is rebuilt from the same defaults.
    /// </summary>
    internal sealed class SyntaxReader
    {
        /// <summary>
        /// One reader can serve several reads, because each entry point clears its character and
        /// fixup state first.
        /// </summary>
        public SyntaxReader(Inv.Syntax.Reader Base, Manifest Manifest)
        {
            this.Base = Base;
            this.Manifest = Manifest;
        }

        /// <summary>
        /// Fills the adventure of a new engine.
        /// </summary>
        public void ReadAdventure(Adventure Adventure)
        {
            // Clearing first keeps identifiers from an earlier text from resolving to that text's
            // characters.
            Clear();

            Base.ReadKeyword(AdventureKeyword);
            // Flags are present-or-absent keywords: SetMasterMode and SetAbolition get false when
            // the keyword is missing.
            Adventure.SetMasterMode(Base.TryReadKeyword(MasterModeKeyword));
            Adventure.SetAbolition(Base.TryReadKeyword(AbolitionKeyword));

            if (Base.TryReadKeyword(SeedKeyword))
            {
                // The seed's text is optional. Its number is read as hexadecimal bytes and
                // converted with BitConverter.ToInt32, which takes the first four bytes in the
                // machine's byte order and fails when fewer than four are given.
                var Text = Base.NextIsString() ? Base.ReadString() : null;
                Adventure.SetSeed(new Seed(Text, BitConverter.ToInt32(Base.ReadHexadecimal())));
                Base.ReadSymbol(';');
            }

            // The quest field is optional, so SetModule gets null when it is missing.
            Adventure.SetModule(ReadOptionalKeywordStringField(QuestKeyword));

            // The clock is required, written as a whole number of turns and ended by ';'.
            Base.ReadKeyword(ClockKeyword);
            Adventure.SetClock(ReadClock());
            Base.ReadSymbol(';');

            // The world is read before the players, because memories look their maps up in the
            // World that ReadWorld sets, and actors refer to characters defined there.
            ReadWorld(Adventure.World);

            while (Base.TryReadKeyword(PlayerKeyword))
                ReadPlayer(Adventure);

            // Each shuffle pairs two items written as 'left : right;'.
            while (Base.TryReadKeyword(ShuffleKeyword))
            {
                var LeftItem = ReadItem();
                Base.ReadSymbol(':');
                Adventure.ShuffleList.Add(new Shuffle(LeftItem, ReadItem()));
                Base.ReadSymbol(';');
            }

            // Each chapter is a pair of timestamps written as 'begin : end;'.
            while (Base.TryReadKeyword(ChapterKeyword))
            {
                var BeginTime = Base.ReadTimestamp();
                Base.ReadSymbol(':');
                Adventure.ChapterList.Add(new Chapter(BeginTime, Base.ReadTimestamp()));
                Base.ReadSymbol(';');
            }

            // Any text left after the chapters makes ReadEnd throw, so an unknown trailing section
            // is an error rather than being skipped.
            ReadEnd();
        }
        public void ReadQuest(Quest Quest)
        {
            Clear();

            Base.ReadKeyword(QuestKeyword);
            Quest.Name = Base.ReadString();
            // A quest holds only a name and a world; any World it held before is replaced by a
            // new, empty one that is then filled.
            Quest.World = new World();

            ReadWorld(Quest.World);

            ReadEnd();
        }

        private void Clear()
        {
            CharacterDictionary.Clear();
            FixupList.Clear();
        }
        private void ReadEnd()
        {
            // Base.Error builds the exception from what was expected, which here is the end of the
            // text.
            if (!Base.IsEnd())
                throw Base.Error("the end");
        }
        private void ReadPlayer(Adventure Adventure)
        {
            // The identity is an optional string and the handle an optional string after a tilde;
            // AddPlayer gets null for either one when it is missing.
            var Identity = Base.NextIsString() ? Base.ReadString() : null;
            var Handle = Base.TryReadSymbol('~') ? Base.ReadString() : null;
            var Player = Adventure.AddPlayer(Identity, Handle);

            while (Base.TryReadKeyword(ActorKeyword))
            {
                // the player is made with its main actor; any further actors follow it.
                var Actor = Player.Main.Character == null ? Player.Main : Player.AddActor();
                // An identifier that was never defined in the world yields an empty placeholder
                // character.
                Actor.SetCharacter(ReadCharacterReference());

                Base.ReadKeyword(ConductKeyword);
                var Conduct = Actor.Conduct;
                // The colon, the end type and the cause are all optional; without them EndType and
                // EndCause keep the values they had.
                if (Base.TryReadSymbol(':'))
                {
                    // This Enum.Parse is case-sensitive, unlike the other enum reads here, which
                    // pass true.
                    Conduct.EndType = Enum.Parse<EndType>(Base.ReadIdentifier());
                    if (Base.NextIsString())
                        Conduct.EndCause = Base.ReadString();
                }

                // Conduct fields are 'Name value;' pairs read until the next text is not one; a
                // miss restores the position, so the kills keyword after them is still there to
                // read.
                while (TryReadIdentifierIntegerField(out var Name, out var Value))
                {
                    switch (Name)
                    {
                        case "Rerolls": Conduct.Rerolls = Value; break;
                        case "StartingWorth": Conduct.StartingWorth = Value; break;
                        // Two text names differ from the properties they fill: StartingKnowledge
                        // fills StartingItemDiscoveries and StartingEncounters fills
                        // StartingEntityEncounters.
                        case "StartingKnowledge": Conduct.StartingItemDiscoveries = Value; break;
                        case "StartingSpells": Conduct.StartingSpells = Value; break;
                        case "Resurrections": Conduct.Resurrections = Value; break;
                        case "FamePenalty": Conduct.FamePenalty = Value; break;
                        case "EarnedExperience": Conduct.EarnedExperience = Value; break;
                        case "StartingEncounters": Conduct.StartingEntityEncounters = Value; break;
                        case "StartingLife": Conduct.StartingLife = Value; break;
                        case "StartingMana": Conduct.StartingMana = Value; break;
                        case "StartingAttributes": Conduct.StartingAttributes = Value; break;
                        case "StartingAcquisitions": Conduct.StartingAcquisitions = Value; break;
                        case "StartingSkills": Conduct.StartingSkills = Value; break;
                        default:
                            // Any other name is matched first against the conduct counters and
                            // then against a motion's present name; First throws when no motion
                            // matches, so an unknown field fails the whole read.
                            var Counter = Conduct.GetCounters().FirstOrDefault(C => C.Name == Name) ?? Conduct.GetMotionCounter(Manifest.Motions.List.First(M => M.PresentName == Name));
                            Counter.Value = Value;
                            break;
                    }
                }

                if (Base.TryReadKeyword(KillsKeyword))
                {
                    // Kills run up to ';' as 'count x entity' entries, and each entry calls Kill
                    // count times: a count of 3 gives three calls, and a count of 0 gives none.
                    while (!Base.TryReadSymbol(';'))
                    {
                        var Count = Base.ReadInteger();
                        Base.ReadKeyword(XKeyword);
                        var Entity = ReadEntity();
                        for (var Index = 0; Index < Count; Index++)
                            Conduct.Kill(Entity);
                    }
                }

                ReadLastSelect(Actor);
                // Quick selections are tried in the enum's declared order and each one is
                // optional, so in the text they must appear in that same order.
                foreach (var QuickOrientation in Inv.Support.EnumHelper.GetEnumerable<QuickOrientation>())
                    ReadQuickSelect(Actor, QuickOrientation);

                while (Base.TryReadKeyword(EventKeyword))
                {
                    var Clock = ReadClock();
                    var GlyphList = new List<Glyph>();
                    // Glyphs are read until a string appears; that string is the event's text and
                    // ';' follows it.
                    while (!Base.NextIsString())
                        GlyphList.Add(ReadGlyph());
                    Actor.Log.AddEvent(Clock, Base.ReadString(), GlyphList.ToArray());
                    Base.ReadSymbol(';');
                }
            }

            // Memories come after all the actors; each names a map in the world just read.
            while (Base.TryReadKeyword(MemoryKeyword))
            {
                var Memory = Player.GetMemory(World.GetMap(Base.ReadIdentifier()));

                // Each remembered location starts with a position, and its layers are tried in a
                // fixed order, each an optional token followed by a glyph, so they must appear in
                // that order; a layer that is missing is set to null.
                while (Base.NextIsSymbol('('))
                {
                    var Location = Memory.ForceLocation(Memory.Map[ReadPosition()]);
                    Location.Wall = ReadOptionalGlyphRun(TokenType.Wall);
                    Location.Door = ReadOptionalGlyphRun(TokenType.Door);
                    Location.Floor = ReadOptionalGlyphRun(TokenType.Floor);
                    Location.Bridge = ReadOptionalGlyphRun(TokenType.Bridge);
                    Location.Fixture = ReadOptionalGlyphRun(TokenType.Fixture);
                    Location.Passage = ReadOptionalGlyphRun(TokenType.Passage);
                    Location.Trap = ReadOptionalGlyphRun(TokenType.Trap);
                    Location.Volatile = ReadOptionalGlyphRun(TokenType.Volatile);
                    Location.Boulder = ReadOptionalGlyphRun(TokenType.Boulder);
                    Location.Character = ReadOptionalGlyphRun(TokenType.Character);
                    Location.Prison = ReadOptionalGlyphRun(TokenType.Prison);
                    // Remembered assets are glyphs apart by commas and ended by ';'.
                    if (Base.TryReadToken(TokenType.Stash))
                    {
                        var GlyphList = new List<Glyph>();
                        do
                            GlyphList.Add(ReadGlyph());
                        while (Base.TryReadSymbol(','));
                        Base.ReadSymbol(';');
                        Location.AssetArray = GlyphList.ToArray();
                    }
                }
            }
        }
        private void ReadLastSelect(Actor Actor)
        {
            // The whole last-selection block is optional; when it is present it ends with ';'.
            if (!Base.TryReadKeyword(LastKeyword))
                return;

            var LastSelect = Actor.LastSelect;
            if (Base.TryReadKeyword(SelfKeyword))
                LastSelect.SelfAction = Enum.Parse<LastPersonalAction>(Base.ReadIdentifier(), true);
            if (Base.TryReadKeyword(SpellKeyword))
                LastSelect.Spell = ReadSpell();
            if (Base.TryReadKeyword(EquipKeyword))
            {
                // Each hand is optional under incoming and under outgoing, and a hand that is
                // missing stays null in the LastEquipAction.
                Asset IncomingMainAsset = null, IncomingOtherAsset = null, OutgoingMainAsset = null, OutgoingOtherAsset = null;
                if (Base.TryReadKeyword(IncomingKeyword))
                {
                    if (Base.TryReadKeyword(MainHandIdentifier))
                        IncomingMainAsset = ReadPossessedAsset(Actor.Character);
                    if (Base.TryReadKeyword(OffhandIdentifier))
                        IncomingOtherAsset = ReadPossessedAsset(Actor.Character);
                }
                if (Base.TryReadKeyword(OutgoingKeyword))
                {
                    if (Base.TryReadKeyword(MainHandIdentifier))
                        OutgoingMainAsset = ReadPossessedAsset(Actor.Character);
                    if (Base.TryReadKeyword(OffhandIdentifier))
                        OutgoingOtherAsset = ReadPossessedAsset(Actor.Character);
                }
                LastSelect.EquipAction = new LastEquipAction(IncomingMainAsset, IncomingOtherAsset, OutgoingMainAsset, OutgoingOtherAsset);
            }
            Base.ReadSymbol(';');
        }
        private void ReadQuickSelect(Actor Actor, QuickOrientation QuickOrientation)
        {
            // QuickOrientationKeywordArray gives each orientation its keyword; when that keyword
            // is missing, the selection is left untouched.
            if (!Base.TryReadKeyword(QuickOrientationKeywordArray[QuickOrientation]))
                return;

            var QuickSelect = Actor.GetSelect(QuickOrientation);
            QuickSelect.Action = Enum.Parse<QuickAction>(Base.ReadIdentifier(), true);
            // A bare action ends at ';'; otherwise a spell follows for the Spell action and an
            // asset for any other action.
            if (!Base.NextIsSymbol(';'))
            {
                if (QuickSelect.Action == QuickAction.Spell)
                    QuickSelect.Spell = ReadSpell();
                else
                    QuickSelect.Asset = ReadPossessedAsset(Actor.Character);
            }
            Base.ReadSymbol(';');
        }
        /// <summary>
        /// Maps can be named before they are read (passages and routines to later maps): those squares
        /// are set once the whole world is read.
        /// </summary>
        private void ReadWorld(World World)
        {
            // World is kept in a field so that ReadAddress, ReadJuncture, fixups and the dialogue
            // lookup in ReadCharacter all resolve against it.
            this.World = World;

            // Sections may come in any order and may repeat; the loop stops at the first keyword
            // it does not know and leaves it for the caller.
            while (true)
            {
                if (Base.TryReadKeyword(MapKeyword))
                {
                    ReadMap(World);
                }
                else if (Base.TryReadKeyword(SiteKeyword))
                {
                    ReadSite(World);
                }
                else if (Base.TryReadKeyword(JuncturesKeyword))
                {
                    // Junctures form a list ended by ';' in which each tag carries '+' when it has
                    // happened and '-' when it has not; any other mark throws at ReadSymbol.
                    while (!Base.TryReadSymbol(';'))
                    {
                        var Happened = Base.TryReadSymbol('+');
                        if (!Happened)
                            Base.ReadSymbol('-');
                        ReadJuncture().Happened = Happened;
                    }
                }
                else if (Base.TryReadKeyword(DialogueKeyword))
                {
                    // A dialogue section must come before any character that names it, because
                    // ReadCharacter finds the dialogue by tag with First, which throws when no
                    // dialogue has that tag.
                    var Dialogue = World.AddDialogue(Base.ReadIdentifier());
                    Base.ReadSymbol('{');
                    while (Base.TryReadKeyword(NodeKeyword))
                    {
                        // A branch target is looked up with the same Node call by number after
                        // '@'; a branch without '@' gets null.
                        var DialogueNode = Dialogue.Node(Base.ReadInteger());
                        Base.ReadSymbol('{');
                        ReadDialogueDocument(DialogueNode.Document);
                        if (Base.TryReadKeyword(SequenceKeyword))
                            ReadSequence(DialogueNode.Sequence);
                        while (Base.TryReadKeyword(BranchKeyword))
                        {
                            var DialogueBranch = DialogueNode.Branch(Base.TryReadSymbol('@') ? Dialogue.Node(Base.ReadInteger()) : null);
                            Base.ReadSymbol('{');
                            ReadDialogueDocument(DialogueBranch.Document);
                            Base.ReadSymbol('}');
                        }
                        Base.ReadSymbol('}');
                    }
                    Base.ReadSymbol('}');
                }
                else if (Base.TryReadKeyword(ExtinctionsKeyword))
                {
                    // Extinctions and artifacts are lists of names ended by ';'.
                    while (!Base.TryReadSymbol(';'))
                        World.MakeExtinct(ReadEntity());
                }
                else if (Base.TryReadKeyword(ArtifactsKeyword))
                {
                    while (!Base.TryReadSymbol(';'))
                        World.MakeUniqueItem(ReadItem());
                }
                else if (Base.TryReadKeyword(CharacterKeyword))
                {
                    // A definition is the keyword, the Character token and the identifier, then
                    // the body that ReadCharacter reads up to its ';'.
                    Base.ReadToken(TokenType.Character);
                    // When the identifier was already mentioned, ReadCharacter fills that same
                    // object, so earlier references see the definition.
                    ReadCharacter(ReadCharacterReference());
                }
                else if (Base.TryReadKeyword(WormKeyword))
                {
                    // A worm is its head character followed by tail characters up to ';'.
                    var Worm = new Worm(ReadCharacterReference());
                    while (!Base.TryReadSymbol(';'))
                        Worm.AddTail(ReadCharacterReference());
                }
                else if (Base.TryReadKeyword(PartyKeyword))
                {
                    // The leader is optional; without the leader keyword the party gets null.
                    var Party = new Party(Base.TryReadKeyword(LeaderKeyword) ? ReadCharacterReference() : null);
                    while (!Base.TryReadSymbol(';'))
                    {
                        var Character = ReadCharacterReference();
                        // An ally may add ':' and a loyalty clock, '|' and a duration in turns,
                        // and '+' and a tactic, in that order; parts that are missing default to
                        // Clock.Zero, Delay.Zero and Indiscriminate.
                        var Loyalty = Base.TryReadSymbol(':') ? ReadClock() : Clock.Zero;
                        var Duration = Base.TryReadSymbol('|') ? Delay.FromTurns(Base.ReadInteger()) : Delay.Zero;
                        var AllyTactic = Base.TryReadSymbol('+') ? Enum.Parse<Tactic>(Base.ReadKeyword(), true) : Tactic.Indiscriminate;
                        Party.AddAlly(Character, Loyalty, Duration, AllyTactic);
                    }
                }
                else if (Base.TryReadKeyword(StartKeyword))
                {
                    // The start is a map name and a position, then ';'; GetMap is used at once, so
                    // the map must already have been read.
                    var Map = World.GetMap(Base.ReadIdentifier());
                    World.SetStart(Map[ReadPosition()]);
                    Base.ReadSymbol(';');
                }
                else
                {
                    break;
                }
            }

            // Fixups run only after every section, when all maps and character definitions exist;
            // clearing the list afterwards keeps a later ReadWorld from running them again.
            foreach (var Fixup in FixupList)
                Fixup();
            FixupList.Clear();
        }
        private void ReadDialogueDocument(DialogueDocument DialogueDocument)
        {
            // Fragments are strings, each optionally followed by 'when' and juncture tags apart by
            // commas; a '!' before a tag makes it a not-happened condition.
            while (Base.NextIsString())
            {
                var DialogueFragment = DialogueDocument.Fragment(Base.ReadString());
                if (Base.TryReadKeyword(WhenKeyword))
                {
                    do
                    {
                        var Happened = !Base.TryReadSymbol('!');
                        DialogueFragment.AddConditional(ReadJuncture(), Happened);
                    }
                    while (Base.TryReadSymbol(','));
                }
            }
        }
        private void ReadSite(World World)
        {
            // The site is named by a string, and its levels are numbered from 1 in reading order:
            // the first level read gets 1 because Levels.Count is still 0.
            var Site = World.AddSite(Base.ReadString());
            Site.SetWarped(Base.TryReadKeyword(WarpedKeyword));

            while (Base.TryReadKeyword(LevelKeyword))
            {
                var Map = World.GetMap(Base.ReadIdentifier());
                var Level = Site.AddLevel(Site.Levels.Count + 1, Map);
                // The up and down squares are optional positions on the level's map and are null
                // when missing.
                var UpSquare = Base.TryReadKeyword(UpKeyword) ? Map[ReadPosition()] : null;
                var DownSquare = Base.TryReadKeyword(DownKeyword) ? Map[ReadPosition()] : null;
                Level.SetTransitions(UpSquare, DownSquare);
                // Further map names after commas are set to this same level.
                while (Base.TryReadSymbol(','))
                    World.GetMap(Base.ReadIdentifier()).SetLevel(Level);
                Base.ReadSymbol(';');
            }
        }
        private void ReadMap(World World)
        {
            // The map header has a fixed order: name, important, terminal, sealed, atmosphere,
            // then the required difficulty and 'width x height'.
            var Name = Base.ReadIdentifier();
            var Important = Base.TryReadKeyword(ImportantKeyword);
            var Terminal = Base.TryReadKeyword(TerminalKeyword);
            var Sealed = Base.TryReadKeyword(SealedKeyword);
            var Atmosphere = ReadOptionalAtmosphere();
            Base.ReadKeyword(DifficultyKeyword);
            var Difficulty = Base.ReadInteger();
            var Width = Base.ReadInteger();
            Base.ReadKeyword(XKeyword);
            var Map = World.AddMap(Name, Width, Base.ReadInteger());
            Map.SetImportant(Important);
            Map.SetTerminal(Terminal);
            Map.SetSealed(Sealed);
            Map.SetAtmosphere(Atmosphere);
            Map.SetDifficulty(Difficulty);
            // The map's own trigger is read before its character list and squares.
            ReadOptionalTrigger(Map, Map.InsertTrigger);

            // the map's own character list is "character ~a~b;", a character definition has more after its reference.
            var Position = Base.Position;
            // The test reads ahead through the keyword, the Character token and an identifier,
            // then checks for another Character token or ';'; && stops at the first failure, and
            // Position is restored whichever way it goes.
            var IsCharacterList = Base.TryReadKeyword(CharacterKeyword) && Base.TryReadToken(TokenType.Character) && Base.ReadIdentifier() != null && (Base.NextIsToken(TokenType.Character) || Base.NextIsSymbol(';'));
            Base.Position = Position;
            if (IsCharacterList)
            {
                Base.ReadKeyword(CharacterKeyword);
                while (Base.TryReadToken(TokenType.Character))
                    Map.AddCharacter(ReadCharacterReference());
                Base.ReadSymbol(';');
            }

            // Squares are listed by position. After each one, every layer is optional and must
            // follow this order: trigger, lit mark '!', wall, door, floor, volatile, bridge,
            // fixture, passage, trap, boulder, character, stash.
            while (Base.NextIsSymbol('('))
            {
                var Square = Map[ReadPosition()];
                ReadOptionalTrigger(Map, Square.InsertTrigger);
                Square.SetLit(Base.TryReadSymbol('!'));

                if (Base.TryReadToken(TokenType.Wall))
                {
                    var Barrier = ReadBarrier();
                    // The segment is read only when the next keyword is in WallSegmentArray, and
                    // is None otherwise; the structure keywords give Illusionary or Permanent, and
                    // Solid when neither is written.
                    var Segment = WallSegmentArray.Any(S => Base.NextIsKeyword(S)) ? Enum.Parse<WallSegment>(Base.ReadKeyword(), true) : WallSegment.None;
                    var Structure = Base.TryReadKeyword(IllusionKeyword) ? WallStructure.Illusionary : Base.TryReadKeyword(PermanentKeyword) ? WallStructure.Permanent : WallStructure.Solid;
                    Square.SetWall(new Wall(Barrier, Segment, Structure));
                }
                if (Base.TryReadToken(TokenType.Door))
                {
                    var Gate = Read(Manifest.Gates.List, G => G.Name);
                    var Orientation = Enum.Parse<DoorOrientation>(Base.ReadKeyword(), true);
                    var Reinforced = Base.TryReadKeyword(ReinforcedKeyword);
                    var Secret = Base.TryReadKeyword(SecretKeyword);
                    // The secret barrier is left out when the next keyword already names a door
                    // state (compared in lower case); the gate's DefaultSecretBarrier then stands
                    // in.
                    var SecretBarrier = Enum.GetNames<DoorState>().Any(S => Base.NextIsKeyword(S.ToLowerInvariant())) ? Gate.DefaultSecretBarrier : ReadBarrier();
                    var State = Enum.Parse<DoorState>(Base.ReadKeyword(), true);
                    var Key = Base.TryReadKeyword(KeyKeyword) ? ReadItem() : null;
                    var Trap = Base.TryReadKeyword(TrappedKeyword) ? ReadTrap() : null;
                    Square.SetDoor(new Door(Gate, Orientation, State, Secret, SecretBarrier, Trap, Key, Reinforced));
                }
                if (Base.TryReadToken(TokenType.Floor))
                    Square.SetFloor(new Floor(Read(Manifest.Grounds.List, G => G.Name)));
                if (Base.TryReadToken(TokenType.Volatile))
                {
                    var Volatile = Read(Manifest.Volatiles.List, V => V.Name);
                    // When no glyph is written, a volatile with exactly one hold glyph uses that
                    // glyph; with none or with several the default is null.
                    var HoldGlyph = ReadOptionalGlyph(Volatile.HoldGlyphs.Count == 1 ? Volatile.HoldGlyphs[0] : null);
                    // The expiry is either the forever keyword, which gives Clock.Forever, or a
                    // clock in turns.
                    Square.SetSpill(new Spill(Volatile, HoldGlyph, Base.TryReadKeyword(ForeverKeyword) ? Clock.Forever : ReadClock()));
                }
                if (Base.TryReadToken(TokenType.Bridge))
                    Square.SetBridge(new Bridge(Read(Manifest.Platforms.List, P => P.Name), Enum.Parse<BridgeOrientation>(Base.ReadKeyword(), true)));
                if (Base.TryReadToken(TokenType.Fixture))
                    Square.SetFixture(ReadFixture());
                if (Base.TryReadToken(TokenType.Passage))
                {
                    // A passage starts with no destination; ':' followed by an address sets it,
                    // either at once or through a fixup when its map comes later.
                    var Passage = new Passage(Read(Manifest.Portals.List, P => P.Name), null);
                    if (Base.TryReadSymbol(':'))
                        ReadAddress(Map, Passage.SetDestination);
                    Square.SetPassage(Passage);
                }
                if (Base.TryReadToken(TokenType.Trap))
                    Square.SetTrap(ReadTrap());
                if (Base.TryReadToken(TokenType.Boulder))
                    Square.SetBoulder(ReadBoulder());
                if (Base.TryReadToken(TokenType.Character))
                    Square.SetCharacter(ReadCharacterReference());
                if (Base.TryReadToken(TokenType.Stash))
                {
                    // Each square's stash is a new one built with null and filled before it is set
                    // on the square.
                    var Stash = new Stash(null);
                    ReadStash(Stash);
                    Square.SetStash(Stash);
                }
            }

            // After the squares come areas and loose zones, in any order, until some other keyword
            // appears.
            while (true)
            {
                if (Base.TryReadKeyword(AreaKeyword))
                {
                    // An identifier counts as the area's name only when it is not one of the
                    // header keywords that may follow; otherwise the area gets a null name.
                    var AreaName = Base.NextIsIdentifier() && !new[] { DifficultyKeyword, RestrictedKeyword, AtmosphereKeyword, TriggerKeyword }.Any(K => Base.NextIsKeyword(K)) ? Base.ReadIdentifier() : null;
                    var Area = Map.AddArea(AreaName);
                    ReadHeader(Area.SetDifficulty, Area.SetAccessRestricted, Area.SetSpawnRestricted, Area.SetAtmosphere, Area.InsertTrigger);

                    Base.ReadSymbol('{');
                    // ReadZone adds each zone to the map, and the area then adds it as well.
                    while (Base.TryReadKeyword(ZoneKeyword))
                        Area.AddZone(ReadZone());
                    Base.ReadSymbol('}');
                }
                else if (Base.TryReadKeyword(ZoneKeyword))
                {
                    // A zone outside any area is still added to the map, so its return value is
                    // not needed.
                    ReadZone();
                }
                else
                {
                    break;
                }
            }

            Zone ReadZone()
            {
                var Zone = Map.AddZone();
                ReadHeader(Zone.SetDifficulty, Zone.SetAccessRestricted, Zone.SetSpawnRestricted, Zone.SetAtmosphere, Zone.InsertTrigger);

                // The boundary is written 'left,top:right,n', and the four numbers go to Region in
                // that order.
                var Left = Base.ReadInteger();
                Base.ReadSymbol(',');
                var Top = Base.ReadInteger();
                Base.ReadSymbol(':');
                var Right = Base.ReadInteger();
                Base.ReadSymbol(',');
                var Boundary = new Region(Left, Top, Right, Base.ReadInteger());

                // The zone's squares follow as positions; the boundary is set after them and ';'
                // ends the zone.
                while (Base.NextIsSymbol('('))
                    Zone.AddSquare(Map[ReadPosition()]);
                Zone.SetBoundary(Boundary);
                Base.ReadSymbol(';');

                return Zone;
            }
            // an area's or a zone's difficulty, restrictions, atmosphere and trigger.
            void ReadHeader(Action<int> SetDifficulty, Action<bool> SetAccessRestricted, Action<bool> SetSpawnRestricted, Action<Atmosphere> SetAtmosphere, Func<Trigger> InsertTrigger)
            {
                if (Base.TryReadKeyword(DifficultyKeyword))
                {
                    SetDifficulty(Base.ReadInteger());
                    Base.ReadSymbol(';');
                }
                if (Base.TryReadKeyword(RestrictedKeyword))
                {
                    // 'restricted' may be followed by the access keyword and then the spawn
                    // keyword; each setter gets false when its keyword is missing, and neither is
                    // called without 'restricted'.
                    SetAccessRestricted(Base.TryReadKeyword(AccessKeyword));
                    SetSpawnRestricted(Base.TryReadKeyword(SpawnKeyword));
                }
                // The atmosphere setter is called whether or not one is written, with null when it
                // is missing.
                SetAtmosphere(ReadOptionalAtmosphere());
                ReadOptionalTrigger(Map, InsertTrigger);
            }
        }
        private Character ReadCharacterReference()
        {
            var Identifier = Base.ReadIdentifier();

            // Within one read, the same identifier always gives the same Character object.
            if (!CharacterDictionary.TryGetValue(Identifier, out var Result))
            {
                // referenced before it is defined: the definition fills it in.
                Result = new Character((Actor)null);
                CharacterDictionary.Add(Identifier, Result);
            }

            return Result;
        }
        /// <summary>
        /// A clock is a count of turns: 120 gives Clock.FromTurns(120).
        /// </summary>
        private Clock ReadClock() => Clock.FromTurns(Base.ReadInteger());
        /// <summary>
        /// The square is set through Assign when its map is read later.
        /// </summary>
        private Square ReadAddress(Map CurrentMap, Action<Square> Assign = null)
        {
            // An address is an optional 'map name' followed by a position; without a name it is on
            // CurrentMap.
            var MapName = Base.TryReadKeyword(MapKeyword) ? Base.ReadIdentifier() : null;
            var Map = MapName != null ? World.GetMap(MapName) : CurrentMap;

            if (Map == null)
            {
                // The position is read at once, even when the map is not known yet, so the reader
                // stays in step; the fixup later looks the map up by name and passes the square to
                // Assign.
                var Point = ReadPosition();
                FixupList.Add(() => Assign(World.GetMap(MapName)[Point]));
                // For a deferred map the result is null; only Assign receives the square later.
                return null;
            }

            var Result = Map[ReadPosition()];
            // For a map that is known, Assign is called at once, so a caller may use either the
            // return value or the callback.
            Assign?.Invoke(Result);
            return Result;
        }
        private Inv.Point ReadPosition()
        {
            Base.ReadSymbol('(');
            var X = Base.ReadInteger();
            Base.ReadSymbol(',');
            var Y = Base.ReadInteger();
            Base.ReadSymbol(')');
            return new Inv.Point(X, Y);
        }
        /// <summary>
        /// A stash is "empty" or its assets apart by commas.
        /// </summary>
        private void ReadStash(Stash Stash)
        {
            // 'empty' leaves the stash as it is; otherwise at least one asset is read, and a comma
            // after each asset asks for another.
            if (Base.TryReadKeyword(EmptyKeyword))
                return;

            do
                Stash.Add(ReadAsset());
            while (Base.TryReadSymbol(','));
        }
        private Asset ReadAsset()
        {
            // Quantity defaults to 1; a leading integer followed by 'x' sets it, so '12 x' gives
            // 12.
            var Quantity = 1;
            if (Base.NextIsInteger())
            {
                Quantity = Base.ReadInteger();
                Base.ReadKeyword(XKeyword);
            }
            // The knowledge flags come in a fixed order: divined, appraised, assayed, replicated.
            var Divined = Base.TryReadKeyword(DivinedKeyword);
            var Appraised = Base.TryReadKeyword(AppraisedKeyword);
            var Assayed = Base.TryReadKeyword(AssayedKeyword);
            var Replicated = Base.TryReadKeyword(ReplicatedKeyword);

            // a sanctity name comes before the item only when it is not mundane.
            var Sanctity = ReadOptionalSanctity(true);

            Modifier? Enchantment = null;
            if (Base.NextIsSymbol('+') || Base.NextIsSymbol('-'))
            {
                // TryReadSymbol takes a '-' first, so a plus is only read when the sign is
                // positive: '-2' gives Modifier.FromRank(-2) and '+3' gives FromRank(3).
                var Sign = Base.TryReadSymbol('-') ? -1 : 1;
                if (Sign > 0)
                    Base.ReadSymbol('+');
                Enchantment = Modifier.FromRank(Sign * Base.ReadInteger());
            }

            // The asset is built first and then each flag is set; SetEnchantment is called even
            // when no enchantment was written, with null.
            var Result = new Asset(ReadItem(), Sanctity, Quantity, null);
            if (Divined)
                Result.SetDivined();
            if (Appraised)
                Result.SetAppraised();
            if (Assayed)
                Result.SetAssayed();
            if (Replicated)
                Result.SetReplicated();
            Result.SetEnchantment(Enchantment);

            if (Base.TryReadKeyword(AliasKeyword))
                Result.SetAlias(Base.ReadString());
            if (Base.TryReadKeyword(InscriptionKeyword))
                Result.SetInscription(Base.ReadString());
            if (Base.TryReadKeyword(ChargesKeyword))
            {
                var (Remaining, Capacity) = ReadIntegerPair();
                // Charges are 'remaining/capacity', or a single number for both; they are read but
                // dropped when the item has no Charges.
                Result.Charges?.Set(Remaining, Capacity);
            }

            // "character" followed by the ~ token starts the next character definition instead.
            var Position = Base.Position;
            // When a Character token follows the keyword, Position is restored so that the keyword
            // is left for ReadWorld.
            if (Base.TryReadKeyword(CharacterKeyword) && !Base.NextIsToken(TokenType.Character))
            {
                // the asset's weight comes from its character, so a character defined further on is set once it is read.
                var Character = ReadCharacterReference();
                // In this reader Entity is set by ReadCharacter, so a null Entity means the
                // definition has not been read yet.
                if (Character.Entity != null)
                    Result.SetCharacter(Character);
                else
                    FixupList.Add(() => Result.SetCharacter(Character));
            }
            else
            {
                Base.Position = Position;
            }

            if (Base.TryReadKeyword(LightKeyword))
                Result.Light?.Set(Base.TryReadKeyword(OnKeyword) || !Base.TryReadKeyword(OffKeyword));
            if (Base.TryReadKeyword(EggKeyword))
            {
                var Layer = ReadEntity();
                // The egg is named by its layer entity and matched to the first manifest egg with
                // that layer; First throws when none matches.
                Result.SetEgg(Manifest.Eggs.List.First(E => E.Layer == Layer));
            }
            if (Base.TryReadKeyword(TinKeyword))
                Result.SetTin(ReadEntity());
            // The container's flags and contents are read into the asset's own Container.
            if (Base.TryReadKeyword(ContainerKeyword))
                ReadContainer(Result.Container);

            return Result;
        }
        /// <summary>
        /// The selections name an asset the character has: that one, when it is found.
        /// </summary>
        private Asset ReadPossessedAsset(Character Character)
        {
            var Result = ReadAsset();

            // Matching uses only item, quantity, sanctity and enchantment and takes the first such
            // asset the character has; when none matches, the freshly read asset is returned
            // without being added to the inventory.
            return Character.Inventory.GetPossessedAssets().FirstOrDefault(A => A.Item == Result.Item && A.Quantity == Result.Quantity && A.Sanctity == Result.Sanctity && A.Enchantment == Result.Enchantment) ?? Result;
        }
        private void ReadContainer(Container Container)
        {
            // Broken and locked are plain flags. 'trap' reads a full trap, while 'trapped' gives a
            // trap with a null device, zero triggers and only its revealed flag.
            Container.Broken = Base.TryReadKeyword(BrokenKeyword);
            Container.Locked = Base.TryReadKeyword(LockedKeyword);
            if (Base.TryReadKeyword(TrapKeyword))
                Container.Trap = ReadTrap();
            else if (Base.TryReadKeyword(TrappedKeyword))
                Container.Trap = new Trap(null, 0, Base.TryReadKeyword(RevealedKeyword));

            // The contents are optional and enclosed in braces.
            if (Base.TryReadSymbol('{'))
            {
                ReadStash(Container.Stash);
                Base.ReadSymbol('}');
            }
        }
        private Boulder ReadBoulder()
        {
            var Result = new Boulder(Read(Manifest.Blocks.List, B => B.Name));

            // The rigid flag is set whether or not it is written; an optional prisoner character
            // reference follows it.
            Result.SetRigid(Base.TryReadKeyword(RigidKeyword));
            if (Base.TryReadKeyword(PrisonerKeyword))
                Result.SetPrisoner(ReadCharacterReference());

            return Result;
        }
        private Fixture ReadFixture()
        {
            var Feature = Read(Manifest.Features.List, F => F.Name);
            // The fixture's order is feature, broken, sanctity (mundane when missing), divined,
            // then the optional container and surplus.
            var Broken = Base.TryReadKeyword(BrokenKeyword);
            var Sanctity = ReadOptionalSanctity(false);
            var Result = new Fixture(Feature, Sanctity, Base.TryReadKeyword(DivinedKeyword), Broken);

            if (Base.TryReadKeyword(ContainerKeyword))
                ReadContainer(Result.Container);

            if (Base.TryReadKeyword(SurplusKeyword))
            {
                var Surplus = Result.Surplus;
                // The surplus is emptied with RemoveScraps so that only the written materials
                // remain; the essence after ':' is required, the entropy after '|' is optional and
                // defaults to zero, and the materials are 'name=weight' pairs in braces.
                Surplus.RemoveScraps();
                Base.ReadSymbol(':');
                Surplus.Essence = Essence.FromUnits(Base.ReadInteger());
                Surplus.Entropy = Base.TryReadSymbol('|') ? Entropy.FromUnits(Base.ReadInteger()) : Entropy.Zero;
                if (Base.TryReadSymbol('{'))
                {
                    while (!Base.TryReadSymbol('}'))
                    {
                        var Material = Read(Manifest.Materials.List, M => M.Name);
                        Base.ReadSymbol('=');
                        Surplus.Set(Material, Weight.FromUnits(Base.ReadInteger()));
                    }
                }
            }

            return Result;
        }
        private Trap ReadTrap()
        {
            var Device = Read(Manifest.Devices.List, D => D.Name);
            // 'infinite' stands for int.MaxValue triggers; otherwise an integer count is required.
            var Triggered = Base.TryReadKeyword(InfiniteKeyword) ? int.MaxValue : Base.ReadInteger();
            var Result = new Trap(Device, Triggered, Base.TryReadKeyword(RevealedKeyword));

            // The three sequences are optional and come in the order trigger, press, release; the
            // last two are matched by literal keywords.
            if (Base.TryReadKeyword(TriggerKeyword))
                ReadSequence(Result.InsertTriggerSequence());
            if (Base.TryReadKeyword("press"))
                ReadSequence(Result.InsertPressSequence());
            if (Base.TryReadKeyword("release"))
                ReadSequence(Result.InsertReleaseSequence());

            return Result;
        }
        private void ReadCharacter(Character Character)
        {
            // The character's parts come in a fixed order and the body ends with ';'; the name and
            // the level, with its optional ':' experience, come first.
            if (Base.NextIsString())
                Character.SetName(Base.ReadString());
            if (Base.TryReadKeyword(LevelKeyword))
            {
                Character.SetLevel(Base.ReadInteger());
                if (Base.TryReadSymbol(':'))
                    Character.SetExperience(Base.ReadInteger());
            }
            if (Base.TryReadKeyword(ChallengeKeyword))
                Character.SetChallenge(Base.ReadInteger());

            // Gender and class are required unless the matching 'no' keyword is written, which
            // sets null.
            Character.SetGender(Base.TryReadKeyword(NoGenderKeyword) ? null : Read(Manifest.Genders.List, G => G.Name));

            // The entity is required; its Glyph is the default when no glyph is written, and its
            // default form seeds ReadForms.
            var Entity = ReadEntity();
            Character.SetEntity(Entity);

            if (Base.TryReadKeyword(SpecialKeyword))
                Character.SetSpecial(Read(Manifest.Specials.List, S => S.Name));

            Character.SetClass(Base.TryReadKeyword(NoClassKeyword) ? null : Read(Manifest.Classes.List, C => C.Name));
            Character.SetGlyph(ReadOptionalGlyph(Entity.Glyph));

            if (Base.TryReadKeyword(PulsationKeyword))
                Character.SetPulsation(Base.ReadColour());

            // These setters run whether or not their keyword is written, with false when it is
            // missing.
            Character.SetDeceased(Base.TryReadKeyword(DeceasedKeyword));
            Character.SetDormant(Base.TryReadKeyword(DormantKeyword));
            Character.SetRevenant(Base.TryReadKeyword(RevenantKeyword));
            Character.SetNeutral(Base.TryReadKeyword(NeutralKeyword));
            Character.SetConstructed(Base.TryReadKeyword(ConstructedKeyword));

            if (Base.TryReadKeyword(DialogueKeyword))
            {
                var Tag = Base.ReadIdentifier();
                // The dialogue tag is matched ignoring case; First throws when no dialogue with
                // that tag was read earlier.
                Character.SetDialogue(World.Dialogues.First(D => string.Equals(D.Tag, Tag, StringComparison.InvariantCultureIgnoreCase)));
            }

            // Life and mana are always set, and a meter that is missing becomes 0/0.
            ReadMeter(LifeKeyword, Character.Life);
            ReadMeter(ManaKeyword, Character.Mana);
            ReadForms(Entity, Character.CurrentForm, Character.MaximumForm);

            // Nutrition and karma fall back to the Rules initial scores; the appetite and standing
            // are then found in the manifest from that score.
            var Nutrition = Base.TryReadKeyword(NutritionKeyword) ? Base.ReadInteger() : Rules.InitialNutritionScore;
            Character.Nutrition.Set(Manifest.Appetites.Find(Nutrition), Nutrition);
            var Karma = Base.TryReadKeyword(KarmaKeyword) ? Base.ReadInteger() : Rules.InitialKarmaScore;
            Character.Karma.Set(Manifest.Standings.Find(Karma), Karma);

            if (Base.TryReadKeyword(BusyKeyword))
                Character.Activity.SetBusy(ReadClock());

            if (Base.TryReadKeyword(ResistancesKeyword))
            {
                // Names are read until TryReadName meets a ListFollowArray keyword, something that
                // is not an identifier, or an unknown name; each resistance needs ':' and a value.
                while (TryReadName(Manifest.Elements.List, E => E.Name) is { } Element)
                {
                    Base.ReadSymbol(':');
                    Character.SetResistance(Element, Base.ReadInteger());
                }
            }
            if (Base.TryReadKeyword(TalentsKeyword))
            {
                while (TryReadName(Manifest.Properties.List, P => P.Name) is { } Talent)
                    Character.AcquiredTalentSet.Add(Talent);
            }
            if (Base.TryReadKeyword(SkillsKeyword))
            {
                while (TryReadName(Manifest.Skills.List, S => S.Name) is { } Skill)
                {
                    // A skill without ':' gets rating 0, and its qualification is found from the
                    // rating.
                    var Rating = Base.TryReadSymbol(':') ? Base.ReadInteger() : 0;
                    Character.ForceCompetency(Skill).Set(Manifest.Qualifications.GetQualification(Rating), Rating);
                }
            }
            if (Base.TryReadKeyword(KnowledgeKeyword))
            {
                if (Base.TryReadKeyword(ItemsKeyword))
                {
                    while (TryReadName(Manifest.Items.List, I => I.Name) is { } Item)
                        Character.Knowledge.DiscoverItem(Item);
                }
                if (Base.TryReadKeyword(EntitiesKeyword))
                {
                    while (TryReadName(Manifest.Entities.List, E => E.Name) is { } KnownEntity)
                        Character.Knowledge.EncounterEntity(KnownEntity);
                }
                if (Base.TryReadKeyword(MasteriesKeyword))
                {
                    while (TryReadName(Manifest.Spells.List, S => S.Name) is { } Spell)
                    {
                        // A spell mastery defaults to 1 when no ':' value is written.
                        Character.Knowledge.LearnSpell(Spell, Base.TryReadSymbol(':') ? Base.ReadInteger() : 1);
                    }
                }
            }
            if (Base.TryReadKeyword(TransientsKeyword))
            {
                while (TryReadName(Manifest.Properties.List, P => P.Name) is { } Property)
                {
                    Base.ReadSymbol(':');
                    // Each transient needs ':' and the clock at which it expires.
                    Character.AddTransient(Property, ReadClock());
                }
            }
            if (Base.TryReadKeyword(EquipmentKeyword))
            {
                Base.ReadSymbol('{');
                // Equipment is 'slot asset' entries in braces; the comma after each one is
                // optional, so entries may also be run together.
                while (!Base.TryReadSymbol('}'))
                {
                    var Slot = Read(Manifest.Slots.List, S => S.Name);
                    Character.Inventory.GetEquipment(Slot).EquipAsset(ReadAsset());
                    Base.TryReadSymbol(',');
                }
            }
            if (Base.TryReadKeyword(InventoryKeyword))
            {
                Base.ReadSymbol('{');
                ReadStash(Character.Inventory.Carried);
                Base.ReadSymbol('}');
            }

            Resident Resident = null;
            // At most one of shop, shrine or resident is read, checked in that order; shop and
            // shrine take a manifest record, resident takes none.
            if (Base.TryReadKeyword(ShopKeyword))
                Resident = new Resident(null, Read(Manifest.Shops.List, S => S.Name));
            else if (Base.TryReadKeyword(ShrineKeyword))
                Resident = new Resident(null, Read(Manifest.Shrines.List, S => S.Name));
            else if (Base.TryReadKeyword(ResidentKeyword))
                Resident = new Resident();
            if (Resident != null)
            {
                // the routes start at the current one.
                var RouteList = new List<Square>();
                // Route addresses start with the map keyword and are apart by ':'; ReadAddress is
                // given no current map, so each address names its map.
                if (Base.NextIsKeyword(MapKeyword))
                {
                    do
                        RouteList.Add(ReadAddress(null));
                    while (Base.TryReadSymbol(':'));
                }
                // With no addresses the route is null rather than an empty array.
                Resident.SetRoute(RouteList.Count > 0 ? RouteList.ToArray() : null, 0);
                Character.SetResident(Resident);
            }

            if (Base.TryReadKeyword(AnimateKeyword))
            {
                // The animated thing is an asset, boulder, trap or fixture, tried in that order;
                // 'animate' followed by none of them sets nothing.
                if (Base.TryReadKeyword(AssetKeyword))
                    Character.SetAnimated(new Animated(ReadAsset()));
                else if (Base.TryReadKeyword(BoulderKeyword))
                    Character.SetAnimated(new Animated(ReadBoulder()));
                else if (Base.TryReadKeyword(TrapKeyword))
                    Character.SetAnimated(new Animated(ReadTrap()));
                else if (Base.TryReadKeyword(FixtureKeyword))
                    Character.SetAnimated(new Animated(ReadFixture()));
            }

            if (Base.TryReadKeyword(PolymorphKeyword))
            {
                var Polymorph = new Polymorph();
                if (Base.NextIsString())
                    Polymorph.Name = Base.ReadString();
                // A polymorph has its own entity, a glyph that defaults to that entity's glyph,
                // meters and forms, all read the same way as the character's.
                Polymorph.Entity = ReadEntity();
                Polymorph.Glyph = ReadOptionalGlyph(Polymorph.Entity.Glyph);
                ReadMeter(LifeKeyword, Polymorph.Life);
                ReadMeter(ManaKeyword, Polymorph.Mana);
                ReadForms(Polymorph.Entity, Polymorph.CurrentForm, Polymorph.MaximumForm);
                Character.SetPolymorph(Polymorph);
            }

            if (Base.TryReadKeyword(StomachKeyword))
            {
                var Stomach = new Stomach(Character);
                // The consumed character is read only when a single quote comes next.
                if (Base.NextIsSymbol('\''))
                    Stomach.SetConsumed(ReadCharacterReference());
                if (Base.TryReadSymbol('{'))
                {
                    ReadStash(Stomach.Pouch);
                    Base.ReadSymbol('}');
                }
                Character.SetStomach(Stomach);
            }

            if (Base.TryReadKeyword(ConcealmentKeyword))
            {
                // the mimic is named without its kind: an item, feature, block or barrier, in the writer's order.
                var MimicName = Base.NextIsSymbol('\'') || (Base.NextIsKeyword() && !ConcealmentFollowArray.Any(K => Base.NextIsKeyword(K))) ? Base.ReadIdentifier() : null;
                // The name is tried with TryFind against items, then features, then blocks; only
                // barriers use Find, which throws when nothing matches. A name shared by an item
                // and a feature therefore resolves to the item, and no name gives a Concealed with
                // all four null.
                var MimicItem = MimicName != null ? TryFind(Manifest.Items.List, I => I.Name, MimicName) : null;
                var MimicFeature = MimicName != null && MimicItem == null ? TryFind(Manifest.Features.List, F => F.Name, MimicName) : null;
                var MimicBlock = MimicName != null && MimicItem == null && MimicFeature == null ? TryFind(Manifest.Blocks.List, B => B.Name, MimicName) : null;
                var MimicBarrier = MimicName != null && MimicItem == null && MimicFeature == null && MimicBlock == null ? Find(Manifest.Barriers.List, B => B.Name, MimicName) : null;
                Character.SetConcealed(new Concealed(MimicItem, MimicFeature, MimicBlock, MimicBarrier));
            }

            if (Base.TryReadKeyword(PunishmentKeyword))
                Character.SetPunished(Read(Manifest.Punishments.List, P => P.Name));
            if (Base.TryReadKeyword(AfflictionKeyword))
                Character.SetAfflicted(Read(Manifest.Afflictions.List, A => A.Name));
            if (Base.TryReadKeyword(SteedKeyword))
                Character.SetSteed(ReadCharacterReference());
            if (Base.TryReadKeyword(RiderKeyword))
                Character.SetRider(ReadCharacterReference());

            if (Base.TryReadKeyword(StuckKeyword))
            {
                var HeldSquare = ReadAddress(null);
                var Engulfment = Base.TryReadKeyword(EngulfmentKeyword) ? Read(Manifest.Engulfments.List, E => E.Name) : null;
                var HoldingCharacter = Base.NextIsSymbol('\'') ? ReadCharacterReference() : null;
                Base.ReadSymbol(':');
                // Stuck is written as the held square's address, an optional engulfment, an
                // optional holding character after a quote, then ':' and the count of tries.
                Character.SetStuck(new Stuck(Character, HeldSquare, HoldingCharacter, Engulfment, Base.ReadInteger()));
            }

            if (Base.TryReadKeyword(ScriptKeyword))
            {
                // The script is a list of 'condition sequence' entries in parentheses; the
                // condition name ignores case and picks the script entry whose sequence is filled.
                var Script = Character.RequireScript();
                Base.ReadSymbol('(');
                while (!Base.TryReadSymbol(')'))
                    ReadSequence(Script[Enum.Parse<ConditionType>(Base.ReadIdentifier(), true)].Sequence);
            }

            if (Base.TryReadKeyword(SquareKeyword))
                Character.SetSquare(ReadAddress(null));

            Base.ReadSymbol(';');
        }
        /// <summary>
        /// Routines apart by semicolons, then the junctures after a pipe.
        /// </summary>
        private void ReadSequence(Sequence Sequence)
        {
            // A sequence is routines apart by ';', then junctures each after '|'. When ';' after a
            // routine is not followed by a trick, the position is restored so that the ';' stays
            // for the caller's own terminator.
            var Trick = TryReadName(Manifest.Tricks.List, T => T.Name);
            while (Trick != null)
            {
                ReadRoutine(null, Sequence.Add(Trick));

                var Position = Base.Position;
                Trick = Base.TryReadSymbol(';') ? TryReadName(Manifest.Tricks.List, T => T.Name) : null;
                if (Trick == null)
                    Base.Position = Position;
            }
            if (Base.TryReadSymbol('|'))
            {
                do
                    Sequence.Add(ReadJuncture());
                while (Base.TryReadSymbol('|'));
            }
        }
        private void ReadRoutine(Map CurrentMap, Routine Routine)
        {
            // The routine's parts are optional and come in order: '=' and a character, '<' and a
            // source address, '>' and a target address; the addresses use callbacks so that
            // squares on later maps are set by fixup.
            if (Base.TryReadSymbol('='))
                Routine.SetCharacter(ReadCharacterReference());
            if (Base.TryReadSymbol('<'))
                ReadAddress(CurrentMap, S => Routine.SetSource(S));
            if (Base.TryReadSymbol('>'))
                ReadAddress(CurrentMap, S => Routine.SetTarget(S));
        }
        private void ReadForms(Entity Entity, Form CurrentForm, Form MaximumForm)
        {
            // Both forms start from the entity's default. A written attribute, named by its
            // lower-cased code and tried in manifest order, overrides it: '14/18' sets current 14
            // and maximum 18, and '14' alone sets both to 14.
            CurrentForm.Assign(Entity.DefaultForm);
            MaximumForm.Assign(Entity.DefaultForm);

            foreach (var Attribute in Manifest.Attributes.List)
            {
                if (Base.TryReadKeyword(Attribute.Code.ToLowerInvariant()))
                {
                    var (Score, MaximumScore) = ReadIntegerPair();
                    CurrentForm[Attribute].Score = Score;
                    MaximumForm[Attribute].Score = MaximumScore;
                }
            }
        }
        private Juncture ReadJuncture()
        {
            var Tag = Base.ReadIdentifier();

            // A tag named for the first time is added to the world, so any reference creates its
            // juncture.
            return World.GetJuncture(Tag) ?? World.AddJuncture(Tag);
        }
        private Item ReadItem() => Read(Manifest.Items.List, I => I.Name);
        private Entity ReadEntity() => Read(Manifest.Entities.List, E => E.Name);
        private Spell ReadSpell() => Read(Manifest.Spells.List, S => S.Name);
        private Barrier ReadBarrier() => Read(Manifest.Barriers.List, B => B.Name);
        private Glyph ReadGlyph() => Read(Manifest.Glyphs.List, G => G.Name);
        /// <summary>
        /// Expected is returned when no glyph keyword is written.
        /// </summary>
        private Glyph ReadOptionalGlyph(Glyph Expected) => Base.TryReadKeyword(GlyphKeyword) ? ReadGlyph() : Expected;
        private Glyph ReadOptionalGlyphRun(TokenType TokenType) => Base.TryReadToken(TokenType) ? ReadGlyph() : null;
        private void ReadMeter(string Keyword, Meter Meter)
        {
            if (Base.TryReadKeyword(Keyword))
            {
                var (Points, MaximumPoints) = ReadIntegerPair();
                Meter.Set(Points, MaximumPoints);
            }
            else
            {
                // A meter that is missing is zeroed rather than left as it was.
                Meter.Set(0, 0);
            }
        }
        private Atmosphere ReadOptionalAtmosphere() => Base.TryReadKeyword(AtmosphereKeyword) ? Read(Manifest.Atmospheres.List, A => A.Name) : null;
        private void ReadOptionalTrigger(Map Map, Func<Trigger> InsertFunc)
        {
            if (!Base.TryReadKeyword(TriggerKeyword))
                return;

            // The trigger is inserted, then read as a check index, '@' and a check clock, then '('
            // entries of 'delay: trick routine' ')'.
            var Trigger = InsertFunc();
            var CheckIndex = Base.ReadInteger();
            Base.ReadSymbol('@');
            Trigger.SetCheck(ReadClock(), CheckIndex);
            Base.ReadSymbol('(');
            while (!Base.TryReadSymbol(')'))
            {
                var Delay = Pathos.Delay.FromTurns(Base.ReadInteger());
                Base.ReadSymbol(':');
                ReadRoutine(Map, Trigger.Add(Delay, Read(Manifest.Tricks.List, T => T.Name)));
            }
        }
        private string ReadOptionalKeywordStringField(string Keyword)
        {
            if (!Base.TryReadKeyword(Keyword))
                return null;

            var Result = Base.ReadString();
            Base.ReadSymbol(';');
            return Result;
        }
        /// <summary>
        /// "Name 12;" as WriteIdentifierIntegerField writes it; nothing is read when the text goes on otherwise.
        /// </summary>
        private bool TryReadIdentifierIntegerField(out string Identifier, out int Value)
        {
            // Looks ahead for an identifier, an optional integer and ';', and on a miss restores
            // Position so nothing is used up. A name with no number gives 0: 'Rerolls;' sets
            // Rerolls to 0.
            var Position = Base.Position;
            Identifier = Base.NextIsIdentifier() ? Base.ReadIdentifier() : null;
            Value = Identifier != null && Base.NextIsInteger() ? Base.ReadInteger() : 0;

            if (Identifier != null && Base.TryReadSymbol(';'))
                return true;

            Base.Position = Position;
            return false;
        }
        /// <summary>
        /// Read takes the next identifier, and Find throws a reader error naming the expected type,
        /// such as "a glyph (not 'x')".
        /// </summary>
        private T Read<T>(IReadOnlyList<T> List, Func<T, string> NameFunc) where T : class => Find(List, NameFunc, Base.ReadIdentifier());
        private T Find<T>(IReadOnlyList<T> List, Func<T, string> NameFunc, string Name) where T : class => TryFind(List, NameFunc, Name) ?? throw Base.Error("a " + typeof(T).Name.ToLowerInvariant() + " (not '" + Name + "')");
        private T TryFind<T>(IReadOnlyList<T> List, Func<T, string> NameFunc, string Name) where T : class
        {
            // Each list object's name lookup is built once and cached in LookupDictionary. Records
            // with null names are skipped, and TryAdd keeps the first of any duplicate names.
            if (!LookupDictionary.TryGetValue(List, out var Lookup))
            {
                Lookup = new Dictionary<string, object>();
                foreach (var Record in List.Where(R => NameFunc(R) != null))
                    Lookup.TryAdd(NameFunc(Record), Record);
                LookupDictionary.Add(List, Lookup);
            }

            // as T gives null for a name that is missing.
            return Lookup.GetValueOrDefault(Name) as T;
        }
        /// <summary>
        /// The record named next, read; null, with nothing read, when the text goes on with a keyword or anything else.
        /// </summary>
        private T TryReadName<T>(IReadOnlyList<T> List, Func<T, string> NameFunc) where T : class
        {
            // Stopping at ListFollowArray keywords before reading means a record named like one of
            // those keywords ends the list instead of being read; an unknown name restores the
            // position.
            if (!Base.NextIsIdentifier() || ListFollowArray.Any(K => Base.NextIsKeyword(K)))
                return null;

            var Position = Base.Position;
            var Result = TryFind(List, NameFunc, Base.ReadIdentifier());
            if (Result == null)
                Base.Position = Position;
            return Result;
        }
        /// <summary>
        /// A sanctity name, or mundane when none is named. Before an item the name must be followed by the item's name or its enchantment.
        /// </summary>
        private Sanctity ReadOptionalSanctity(bool BeforeItem)
        {
            var Position = Base.Position;
            var Result = Base.NextIsIdentifier() ? TryFind(Manifest.Sanctities.List, S => S.Name, Base.ReadIdentifier()) : null;
            // Before an item a sanctity counts only when an identifier or a sign follows it, so a
            // lone name that matches a sanctity is read back as the item, with mundane sanctity.
            if (Result == null || (BeforeItem && !(Base.NextIsIdentifier() || Base.NextIsSymbol('+') || Base.NextIsSymbol('-'))))
            {
                Base.Position = Position;
                Result = Manifest.Sanctities.Mundane;
            }
            return Result;
        }
        /// <summary>
        /// "n/m", or "n" alone when both are the same.
        /// </summary>
        private (int First, int Second) ReadIntegerPair()
        {
            var First = Base.ReadInteger();
            // '7' gives (7, 7) and '7/10' gives (7, 10).
            return (First, Base.TryReadSymbol('/') ? Base.ReadInteger() : First);
        }

        // keywords that end a list of names in a character.
        private static readonly string[] ListFollowArray = [TalentsKeyword, SkillsKeyword, KnowledgeKeyword, ItemsKeyword, EntitiesKeyword, MasteriesKeyword, TransientsKeyword, EquipmentKeyword, InventoryKeyword, ShopKeyword, ShrineKeyword, ResidentKeyword, AnimateKeyword, PolymorphKeyword, StomachKeyword, ConcealmentKeyword, PunishmentKeyword, AfflictionKeyword, SteedKeyword, RiderKeyword, StuckKeyword, ScriptKeyword, SquareKeyword];
        /// <summary>
        /// The keywords that may follow a concealment, so that none of them is taken as the mimic's
        /// name.
        /// </summary>
        private static readonly string[] ConcealmentFollowArray = [PunishmentKeyword, AfflictionKeyword, SteedKeyword, RiderKeyword, StuckKeyword, ScriptKeyword, SquareKeyword];

        private readonly Manifest Manifest;
        private readonly Inv.Syntax.Reader Base;
        /// <summary>
        /// Identifier to character for the current read; Clear empties it.
        /// </summary>
        private readonly Dictionary<string, Character> CharacterDictionary = new Dictionary<string, Character>();
        /// <summary>
        /// Name lookups for each list; Clear does not touch them, so they are kept across reads.
        /// </summary>
        private readonly Dictionary<object, Dictionary<string, object>> LookupDictionary = new Dictionary<object, Dictionary<string, object>>();
        /// <summary>
        /// Deferred assignments, run and cleared at the end of ReadWorld.
        /// </summary>
        private readonly List<Action> FixupList = new List<Action>();
        /// <summary>
        /// Set by ReadWorld; memories, addresses, junctures and dialogue lookups use it afterwards.
        /// </summary>
        private World World;
    }
}
