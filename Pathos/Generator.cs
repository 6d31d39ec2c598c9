/*
 * Builds adventure content on a world's maps: it places walls, floors, doors, traps, fixtures,
 * boulders, assets and characters on squares, and draws its random choices from weighted tables
 * taken from the engine's manifest. The constructor builds the cached tables once. Later calls
 * read them, along with two pieces of shared state: the name set, and the world's record of
 * generated uniques and extinct entities. BuildWorld and BuildMap finish hand-made maps in two
 * stages. The repair passes run first, then every square's traps, prisoners, stashes, containers
 * and characters are generated. Characters pass through CreateCharacter and GenerateCharacter,
 * which roll abilities and levels (AdvanceLevel), set competencies and spells, produce loot
 * (GenerateLoot, then CreateAsset and GenerateAsset) and finish with OutfitCharacter. Assets
 * register their unique item as they are generated, so later draws skip it.
 */
using Inv.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Pathos
{
    public sealed partial class Generator
    {
        /// <summary>
        /// The engine this generator works for. Characters, boulders and loot drops go through the
        /// engine's own methods instead of being set on squares directly, and the adventure and
        /// manifest are read through it.
        /// </summary>
        internal readonly Engine Engine;
        /// <summary>
        /// Stocks weighted by their Rarity. Each candidate is a StockCheck, so a draw in
        /// NewRandomAsset picks a stock first and then an item from that stock's own table. This
        /// gives a two-stage draw without rebuilding any table.
        /// </summary>
        private readonly Probability<StockCheck> StockCheckProbability;
        /// <summary>
        /// Keyed by stock and built from the same StockCheck objects held in the probability. A
        /// stock-specific draw in NewRandomAsset therefore reuses the item table made at
        /// construction.
        /// </summary>
        private readonly Dictionary<Stock, StockCheck> StockCheckDictionary;
        /// <summary>
        /// Sanctities weighted by their Frequency. RandomSanctity draws from this for fixtures
        /// given no sanctity, and for assets that can hold a sanctity but have no default or
        /// override.
        /// </summary>
        private readonly Probability<Sanctity> SanctityProbability;
        /// <summary>
        /// The materials PlaceFixture draws from when it fills a fixture's surplus with its six
        /// random portions.
        /// </summary>
        private readonly IReadOnlyList<Material> CraftMaterials;
        /// <summary>
        /// Every animate manifest entity. RandomAnimatedEntity draws from it evenly, with no
        /// difficulty or extinction filter.
        /// </summary>
        private readonly IReadOnlyList<Entity> AnimateEntities;
        /// <summary>
        /// Maps each abolished item to its replacement. AbolitionReplacement looks items up by key,
        /// and IsAbolitionReplacement searches its values.
        /// </summary>
        private readonly Dictionary<Item, Item> AbolitionReplacementDictionary;
        /// <summary>
        /// Names already handed out by GetCharacterName. The set lives as long as the generator, so
        /// names stay spread across every shop, shrine and map built with it, not per map.
        /// </summary>
        private readonly HashSet<string> NameSet;
        /// <summary>
        /// Each repair object is made once and reused for every map and region passed to the Repair
        /// methods.
        /// </summary>
        private readonly VoidRepair VoidRepair;
        private readonly WallRepair WallRepair;
        private readonly DoorRepair DoorRepair;
        private readonly BridgeRepair BridgeRepair;
        private readonly ZoneRepair ZoneRepair;
        /// <summary>
        /// Four single d6 dice rolled together for each class ability score. DropLowest then
        /// discards one lowest roll, so the sum covers the best three.
        /// </summary>
        private readonly Dice[] FourD6Array = new Dice[] { DiceExtension.d6(1), DiceExtension.d6(1), DiceExtension.d6(1), DiceExtension.d6(1) };

        /// <summary>
        /// Every cached table is derived from the engine's manifest, so the manifest must be loaded
        /// before the generator is made.
        /// </summary>
        internal Generator(Engine Engine)
        {
            this.Engine = Engine;
            this.Manifest = Engine.Manifest;
            this.NameSet = new HashSet<string>();
            // These lists are built once from the manifest and assume the manifest does not change
            // afterward.
            this.CoinItems = this.Manifest.Items.List.Where(I => I.Type == ItemType.Coin).ToArray();
            // Lockable storage items that are neither unique nor of rarity above zero.
            // MimicConcealed draws one of these as the disguise for a medium-sized mimic.
            this.ContainerItems = this.Manifest.Items.List.Where(I => I.Storage != null && I.Storage.Locking && !I.Grade.Unique && I.Rarity == 0).ToArray();
            this.TinItems = this.Manifest.Items.List.Where(I => I.Type == ItemType.Tin).ToArray();
            // Each stock becomes a StockCheck holding its own item table weighted by item Rarity,
            // and the stock's own Rarity weights the stock.
            this.StockCheckProbability = ProbabilitySupport.ToProbability(this.Manifest.Stocks.List, S => S.Rarity, S => new StockCheck(S));
            // The candidates are read back out of the probability instead of being built again.
            // The dictionary and the probability therefore share one StockCheck per stock.
            // ToDictionary throws if two candidates share a stock.
            this.StockCheckDictionary = StockCheckProbability.GetChecks().Select(C => C.Candidate).ToDictionary(K => K.Stock);
            this.SanctityProbability = ProbabilitySupport.ToProbability(this.Manifest.Sanctities.List, S => S.Frequency);
            // Craft materials are those used by some item that is neither unique nor
            // indestructible.
            this.CraftMaterials = this.Manifest.Materials.List.Intersect(this.Manifest.Items.List.Where(I => !I.Grade.Unique && !I.Grade.Indestructible).Select(I => I.Material).ToHashSetX()).ToArray();
            // Used only by RandomAnimatedEntity, so difficulty and extinction play no part in that
            // draw.
            this.AnimateEntities = this.Manifest.Entities.List.Where(E => E.IsAnimate).ToArray();
            // Built from the manifest's abolition pairs. ToDictionary throws if two pairs name the
            // same abolition item.
            this.AbolitionReplacementDictionary = this.Manifest.Items.AbolitionReplacements.ToDictionary(R => R.AbolitionItem, R => R.ReplacementItem);
            this.VoidRepair = new VoidRepair();
            this.WallRepair = new WallRepair();
            this.DoorRepair = new DoorRepair();
            this.BridgeRepair = new BridgeRepair();
            this.ZoneRepair = new ZoneRepair();
            // IsMaking starts false and changes only through its internal setter.
            this.IsMaking = false;
        }

        /// <summary>
        /// Read through the engine each time, so it always gives the engine's current adventure and
        /// never one captured at construction.
        /// </summary>
        public Adventure Adventure => Engine.Adventure;
        public Manifest Manifest { get; }
        public IReadOnlyList<Item> ContainerItems { get; }
        public IReadOnlyList<Item> CoinItems { get; }
        public IReadOnlyList<Item> TinItems { get; }
        public bool IsMaking { get; internal set; }

        /// <summary>
        /// Records the given square as the world's start. Only the square's nullness is checked,
        /// not whether it can be stood on.
        /// </summary>
        public void StartSquare(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));

            Adventure.World.SetStart(Square);
        }

        /// <summary>
        /// The minimum is a sixth of the maximum. Example: difficulty 20 gives a range of 3 to 20.
        /// </summary>
        public int MinimumDifficulty(Map Map) => GetDifficulty(Map) / 6;
        /// <summary>
        /// Both maximum overloads call GetDifficulty, which falls back to the highest player level
        /// when the map or square reports difficulty 0.
        /// </summary>
        public int MaximumDifficulty(Map Map) => GetDifficulty(Map);
        /// <summary>
        /// Integer division rounds down, so any maximum below 6 gives a minimum of 0. Example: a
        /// square of difficulty 11 gives a range of 1 to 11.
        /// </summary>
        public int MinimumDifficulty(Square Square) => GetDifficulty(Square) / 6;
        public int MaximumDifficulty(Square Square) => GetDifficulty(Square);

        /// <summary>
        /// Clears the lighting, the zone and each occupant layer of a square one by one, after
        /// asserting the square is not already void.
        /// </summary>
        public void Erase(Square Square)
        {
            Inv.Assert.Check(!Square.IsVoid(), "Square is already void.");

            Square.SetLit(false);
            Square.SetZone(null);
            Square.SetWall(null);
            Square.SetFloor(null);
            Square.SetPassage(null);
            Square.SetBridge(null);
            Square.SetFixture(null);
            Square.SetTrap(null);
            Square.SetDoor(null);
            Square.SetBoulder(null);
            Square.SetCharacter(null);
            Square.SetSpill(null);
            Square.SetStash(null);
        }

        /// <summary>
        /// An existing Floor object is kept and only its ground changes, so whatever the floor
        /// object holds apart from its ground is not replaced. A new Floor is made only when the
        /// square has none.
        /// </summary>
        public void PlaceFloor(Square Square, Ground Ground)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Ground, nameof(Ground));

            if (Square.Floor == null)
                Square.SetFloor(new Floor(Ground));
            else
                Square.Floor.SetGround(Ground);
        }
        /// <summary>
        /// The third assert means the square must already have a floor. Only its ground is then
        /// changed.
        /// </summary>
        public void ReplaceFloor(Square Square, Ground Ground)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Ground, nameof(Ground));
            Inv.Assert.CheckNotNull(Square.Floor, nameof(Floor));

            if (Square.Floor == null)
                Square.SetFloor(new Floor(Ground));
            else
                Square.Floor.SetGround(Ground);
        }
        /// <summary>
        /// A null sanctity means a random one drawn from SanctityProbability. Fixtures and passages
        /// exclude each other on a square: this method asserts there is no passage, and
        /// PlacePassage asserts there is no fixture.
        /// </summary>
        public Fixture PlaceFixture(Square Square, Feature Feature, Sanctity Sanctity = null, bool Divined = false, bool Broken = false)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Feature, nameof(Feature));
            Inv.Assert.Check(Square.Passage == null, "Cannot place a fixture over a passage.");

            var Fixture = new Fixture(Feature, Sanctity ?? RandomSanctity(), Divined, Broken);
            // The fixture is set on the square before its surplus is filled, so the surplus
            // changes below act on the fixture already in place.
            Square.SetFixture(Fixture);

            if (Fixture.Surplus != null)
            {
                // Surplus starts with 0 to 10 essence units and six random craft material portions
                // of 10 to 200 units each. The same material may be drawn more than once.
                Fixture.Surplus.Essence = Essence.FromUnits(RandomSupport.Roll(DiceExtension.d11(1)) - 1);

                for (var MaterialIndex = 0; MaterialIndex < 6; MaterialIndex++)
                    Fixture.Surplus.Increase(CraftMaterials.GetRandom(), Weight.FromUnits(RandomSupport.Roll(DiceExtension.d20(1)) * 10));
            }

            return Fixture;
        }
        /// <summary>
        /// Marks the existing fixture broken in place, and the fixture stays on the square.
        /// </summary>
        public void BreakFixture(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Square.Fixture, nameof(Square.Fixture));

            Square.Fixture.SetBroken(true);
        }
        /// <summary>
        /// Sets a new bridge on the square. Walls, floors and other layers are not checked.
        /// </summary>
        public void PlaceBridge(Square Square, Platform Platform, BridgeOrientation Orientation)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Platform, nameof(Platform));

            Square.SetBridge(new Bridge(Platform, Orientation));
        }
        /// <summary>
        /// Only the square, the portal and the absence of a fixture are checked. The destination is
        /// stored as given.
        /// </summary>
        public void PlacePassage(Square Square, Portal Portal, Square Destination)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Portal, nameof(Portal));
            Inv.Assert.Check(Square.Fixture == null, "Cannot place a passage over a fixture.");

            Square.SetPassage(new Passage(Portal, Destination));
        }

        /// <summary>
        /// The AdjustTo methods change only the structure of a wall already on the square. Its
        /// barrier and segment are kept.
        /// </summary>
        public void AdjustToSolidWall(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Square.Wall, nameof(Square.Wall));

            Square.Wall.SetStructure(WallStructure.Solid);
        }

        public void AdjustToPermanentWall(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Square.Wall, nameof(Square.Wall));

            Square.Wall.SetStructure(WallStructure.Permanent);
        }

        public void AdjustToIllusionaryWall(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Square.Wall, nameof(Square.Wall));

            Square.Wall.SetStructure(WallStructure.Illusionary);
        }

        /// <summary>
        /// Keeps the existing wall's structure and segment and swaps only its barrier, so the wall
        /// must already exist.
        /// </summary>
        public void ReplaceWall(Square Square, Barrier Barrier)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Barrier, nameof(Barrier));
            Inv.Assert.CheckNotNull(Square.Wall, nameof(Square.Wall));

            Square.Wall.SetBarrier(Barrier);
        }

        /// <summary>
        /// A wall may not share a square with a boulder or a door. PlaceBoulder and
        /// PlaceSpecificDoor enforce the reverse, because placing a door removes the wall.
        /// </summary>
        public void PlaceWall(Square Square, Barrier Barrier, WallStructure Structure, WallSegment Segment)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Barrier, nameof(Barrier));
            Inv.Assert.Check(Square.Boulder == null, "Cannot place a wall over a boulder.");
            Inv.Assert.Check(Square.Door == null, "Cannot place a wall over a door.");

            Square.SetWall(new Wall(Barrier, Segment, Structure));
        }

        /// <summary>
        /// Solid and permanent walls default to WallSegment.Auto, while an illusionary wall needs
        /// its segment given.
        /// </summary>
        public void PlaceSolidWall(Square Square, Barrier Barrier, WallSegment Segment = WallSegment.Auto) => PlaceWall(Square, Barrier, WallStructure.Solid, Segment);
        public void PlaceIllusionaryWall(Square Square, Barrier Barrier, WallSegment Segment) => PlaceWall(Square, Barrier, WallStructure.Illusionary, Segment);
        public void PlacePermanentWall(Square Square, Barrier Barrier, WallSegment Segment = WallSegment.Auto) => PlaceWall(Square, Barrier, WallStructure.Permanent, Segment);

        /// <summary>
        /// Each Remove method asserts that its layer exists first, so removing an absent wall,
        /// floor, door, passage, trap, boulder or fixture fails the assert and does not pass
        /// silently.
        /// </summary>
        public void RemoveWall(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.Check(Square.Wall != null, "Cannot remove a wall that doesn't exist.");

            Square.SetWall(null);
        }
        public void RemoveFloor(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.Check(Square.Floor != null, "Cannot remove a floor that doesn't exist.");

            Square.SetFloor(null);
        }
        public void RemoveDoor(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.Check(Square.Door != null, "Cannot remove a door that doesn't exist.");

            Square.SetDoor(null);
        }
        public void RemovePassage(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.Check(Square.Passage != null, "Cannot remove a passage that doesn't exist.");

            Square.SetPassage(null);
        }
        public void RemoveTrap(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.Check(Square.Trap != null, "Cannot remove a trap that doesn't exist.");

            Square.SetTrap(null);
        }
        public void RemoveBoulder(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.Check(Square.Boulder != null, "Cannot remove a boulder that doesn't exist.");

            Square.SetBoulder(null);
        }
        public void RemoveFixture(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.Check(Square.Fixture != null, "Cannot remove a fixture that doesn't exist.");

            Square.SetFixture(null);
        }
        /// <summary>
        /// Membership is checked through HasAsset before the square removes the asset.
        /// </summary>
        public void RemoveAsset(Square Square, Asset Asset)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.Check(Square.HasAsset(Asset), "Cannot remove an asset that doesn't exist.");

            Square.RemoveAsset(Asset);
        }

        /// <summary>
        /// Worked odds from the rolls below: open 1 in 2, closed 1 in 3, locked 1 in 6. A shut door
        /// is secret 1 in 10 overall, locked or not, and a door is trapped 1 in 12 overall.
        /// SecretBarrier is required even when the door is not secret.
        /// </summary>
        public void PlaceRandomDoor(Square Square, Gate Gate, DoorOrientation Orientation, Barrier SecretBarrier)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Gate, nameof(Gate));
            Inv.Assert.CheckNotNull(SecretBarrier, nameof(SecretBarrier));

            // Half of doors are shut. Of those, one in three is locked, and one in five is secret
            // on its own separate roll. Only locked doors can be trapped, on a further coin flip.
            var IsShut = RandomSupport.Hit(Chance.OneIn2);
            var IsLocked = IsShut && RandomSupport.Hit(Chance.OneIn3);
            var IsSecret = IsShut && RandomSupport.Hit(Chance.OneIn5);
            var State = IsLocked ? DoorState.Locked : IsShut ? DoorState.Closed : DoorState.Open;

            // The device is chosen against the map's own Difficulty, not MaximumDifficulty, so a
            // difficulty 0 map does not fall back to player level here. When RandomDevice finds
            // nothing, the door has no trap.
            var Device = IsLocked && RandomSupport.Hit(Chance.OneIn2) ? RandomDevice(Square, Square.Map.Difficulty) : null;
            // The door is built inside a delegate, so the trap is made only after
            // PlaceSpecificDoor's passage assert has passed.
            PlaceSpecificDoor(Square, () => new Door(Gate, Orientation, State, IsSecret, SecretBarrier, Device != null ? NewTrap(Device, false) : null, null, false));
        }
        /// <summary>
        /// Orientation shortcuts that pass straight through to PlaceRandomDoor.
        /// </summary>
        public void PlaceRandomHorizontalDoor(Square Square, Gate Gate, Barrier SecretBarrier)
        {
            PlaceRandomDoor(Square, Gate, DoorOrientation.Horizontal, SecretBarrier);
        }
        public void PlaceRandomVerticalDoor(Square Square, Gate Gate, Barrier SecretBarrier)
        {
            PlaceRandomDoor(Square, Gate, DoorOrientation.Vertical, SecretBarrier);
        }
        /// <summary>
        /// The six fixed-state helpers differ only in orientation and DoorState. Secret,
        /// Reinforced, Trap and Key pass unchanged to the Door constructor, inside a delegate that
        /// PlaceSpecificDoor calls after its passage check.
        /// </summary>
        public void PlaceOpenVerticalDoor(Square Square, Gate Gate, Barrier SecretBarrier, bool Secret = false, bool Reinforced = false, Trap Trap = null, Item Key = null)
        {
            PlaceSpecificDoor(Square, () => new Door(Gate, DoorOrientation.Vertical, DoorState.Open, Secret, SecretBarrier, Trap, Key, Reinforced));
        }
        public void PlaceOpenHorizontalDoor(Square Square, Gate Gate, Barrier SecretBarrier, bool Secret = false, bool Reinforced = false, Trap Trap = null, Item Key = null)
        {
            PlaceSpecificDoor(Square, () => new Door(Gate, DoorOrientation.Horizontal, DoorState.Open, Secret, SecretBarrier, Trap, Key, Reinforced));
        }
        public void PlaceClosedVerticalDoor(Square Square, Gate Gate, Barrier SecretBarrier, bool Secret = false, bool Reinforced = false, Trap Trap = null, Item Key = null)
        {
            PlaceSpecificDoor(Square, () => new Door(Gate, DoorOrientation.Vertical, DoorState.Closed, Secret, SecretBarrier, Trap, Key, Reinforced));
        }
        public void PlaceClosedHorizontalDoor(Square Square, Gate Gate, Barrier SecretBarrier, bool Secret = false, bool Reinforced = false, Trap Trap = null, Item Key = null)
        {
            PlaceSpecificDoor(Square, () => new Door(Gate, DoorOrientation.Horizontal, DoorState.Closed, Secret, SecretBarrier, Trap, Key, Reinforced));
        }
        public void PlaceLockedHorizontalDoor(Square Square, Gate Gate, Barrier SecretBarrier, bool Secret = false, bool Reinforced = false, Trap Trap = null, Item Key = null)
        {
            PlaceSpecificDoor(Square, () => new Door(Gate, DoorOrientation.Horizontal, DoorState.Locked, Secret, SecretBarrier, Trap, Key, Reinforced));
        }
        public void PlaceLockedVerticalDoor(Square Square, Gate Gate, Barrier SecretBarrier, bool Secret = false, bool Reinforced = false, Trap Trap = null, Item Key = null)
        {
            PlaceSpecificDoor(Square, () => new Door(Gate, DoorOrientation.Vertical, DoorState.Locked, Secret, SecretBarrier, Trap, Key, Reinforced));
        }

        /// <summary>
        /// Breaking refuses a door that is already broken. CloseDoor and LockDoor set their state
        /// whatever the current one is.
        /// </summary>
        public void BreakDoor(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Square.Door, nameof(Door));
            Inv.Assert.Check(!Square.Door.IsBroken, "Unable to break a door that is already broken.");

            Square.Door.SetState(DoorState.Broken);
        }
        public void CloseDoor(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Square.Door, nameof(Door));

            Square.Door.SetState(DoorState.Closed);
        }
        public void LockDoor(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Square.Door, nameof(Door));

            Square.Door.SetState(DoorState.Locked);
        }
        /// <summary>
        /// ConcealDoor and RevealDoor only toggle the secret flag, and the door's state is left as
        /// it is.
        /// </summary>
        public void ConcealDoor(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Square.Door, nameof(Door));

            Square.Door.SetSecret(true);
        }
        public void RevealDoor(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Square.Door, nameof(Door));

            Square.Door.SetSecret(false);
        }

        /// <summary>
        /// Uses MaximumDifficulty, so a difficulty 0 square takes the highest player level as the
        /// device ceiling.
        /// </summary>
        public void PlaceTrap(Square Square, bool Revealed)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));

            PlaceTrap(Square, MaximumDifficulty(Square), Revealed);
        }
        /// <summary>
        /// When no device qualifies for the difficulty, RandomDevice returns null and nothing is
        /// placed, with no error.
        /// </summary>
        public void PlaceTrap(Square Square, int Difficulty, bool Revealed)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));

            var Device = RandomDevice(Square, Difficulty);
            if (Device != null)
                PlaceTrap(Square, Device, Revealed);
        }
        /// <summary>
        /// Any trap already on the square is replaced. Triggered may be given only for a device
        /// with repeat dice, which NewTrap asserts.
        /// </summary>
        public void PlaceTrap(Square Square, Device Device, bool Revealed = false, int? Triggered = null)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Device, nameof(Device));

            Square.SetTrap(NewTrap(Device, Revealed, Triggered));
        }
        public void RevealTrap(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Square.Trap, nameof(Trap));

            Square.Trap.SetRevealed(true);
        }
        /// <summary>
        /// Sets the remaining trigger count directly, without the repeat-dice check that NewTrap
        /// applies.
        /// </summary>
        public void CalibrateTrap(Square Square, int Triggered)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Square.Trap, nameof(Trap));

            Square.Trap.SetTriggered(Triggered);
        }

        /// <summary>
        /// Frame first, then the interior fill. The fill's Reduce(1) stays inside the frame, so the
        /// corners and edges survive. Any wall left inside is cleared by the fill.
        /// </summary>
        public void PlaceRoom(Map Map, Barrier Barrier, Ground Ground, Region Region)
        {
            PlaceSolidWallFrame(Map, Barrier, Region);
            PlaceFloorFill(Map, Ground, Region);
        }
        /// <summary>
        /// Scans every square of the region, both edges included, and considers only squares that
        /// already have a floor.
        /// </summary>
        public void PlaceIllusionaryWalls(Map Map, Barrier Barrier, Region Region)
        {
            Inv.Assert.CheckNotNull(Map, nameof(Map));
            Inv.Assert.CheckNotNull(Barrier, nameof(Barrier));

            for (var LocationY = Region.Top; LocationY <= Region.Bottom; LocationY++)
            {
                for (var LocationX = Region.Left; LocationX <= Region.Right; LocationX++)
                {
                    var CheckSquare = Map[LocationX, LocationY];
                    // An illusionary wall can only go on a floor square that borders more than one
                    // zone, and then only one time in three.
                    if (CheckSquare.Floor != null && CheckSquare.GetVicinityZones(1).Distinct().Count() > 1)
                    {
                        if (RandomSupport.Hit(Chance.OneIn3))
                            PlaceIllusionaryWall(CheckSquare, Barrier, WallSegment.Cross);
                    }
                }
            }
        }
        /// <summary>
        /// Each manifest feature gets its own RoomChance roll, so one room can hold fixtures of
        /// several features. The Where filter runs again for each feature, so a square just given a
        /// fixture fails CanPlaceFeature and is not picked again.
        /// </summary>
        public void PlaceRoomFixtures(IReadOnlyList<Square> SquareList)
        {
            foreach (var Feature in Manifest.Features.List)
            {
                if (RandomSupport.Hit(Feature.RoomChance))
                {
                    var FixtureSquare = SquareList.Where(CanPlaceFeature).GetRandomOrNull();
                    if (FixtureSquare != null)
                        PlaceFixture(FixtureSquare, Feature);
                }
            }
        }
        public void PlaceRoomTraps(IReadOnlyList<Square> SquareList, int Difficulty)
        {
            // The trap chance grows with difficulty. Difficulty 0 gives 1 in 8, difficulty 18
            // gives 1 in 5, and difficulty 36 or more stays at 1 in 2. The loop repeats while the
            // chance keeps hitting.
            var TrapChance = Chance.OneIn(Math.Max(2, 8 - Difficulty / 6));
            // With chance p per roll, the expected number of iterations is p/(1-p). At 1 in 2 that
            // is one trap attempt. At 1 in 8 it is about 0.14.
            while (RandomSupport.Hit(TrapChance))
            {
                // An empty list returns null and uses up the iteration without placing anything.
                var TrapSquare = SquareList.GetRandomOrNull();
                // A draw that lands on a square already trapped still uses up that iteration, so
                // the count of traps is not exact.
                if (TrapSquare != null && TrapSquare.Trap == null)
                    PlaceTrap(TrapSquare, Difficulty, false);
            }
        }
        public void PlaceRoomAssets(IReadOnlyList<Square> SquareList)
        {
            var AssetsGenerated = 0;

            // One third of rooms get assets. Each further asset has a 1 in 5 chance to follow, and
            // at most 11 are placed.
            if (RandomSupport.Hit(Chance.OneIn3))
            {
                do
                {
                    // An empty list still counts as an attempt, so AssetsGenerated counts attempts
                    // and not assets. PlaceRandomAsset may also place nothing when NewRandomAsset
                    // returns null.
                    var Square = SquareList.GetRandomOrNull();
                    if (Square != null)
                        PlaceRandomAsset(Square);

                    AssetsGenerated++;
                } while (RandomSupport.Hit(Chance.OneIn5) && AssetsGenerated <= 10);
            }
        }
        /// <summary>
        /// A 1 in 15 chance. PlaceHorde then takes the difficulty range from the list's first
        /// square.
        /// </summary>
        public void PlaceRoomHorde(IReadOnlyList<Square> SquareList)
        {
            if (RandomSupport.Hit(Chance.OneIn15))
                PlaceHorde(SquareList);
        }

        /// <summary>
        /// On a 1 in 3 hit, a square that CanPlaceCharacter accepts is picked, and the character is
        /// drawn using that square's own difficulty range.
        /// </summary>
        public void PlaceRoomCharacter(IReadOnlyList<Square> SquareList)
        {
            if (RandomSupport.Hit(Chance.OneIn3))
            {
                var CharacterSquare = SquareList.Where(CanPlaceCharacter).GetRandomOrNull();
                if (CharacterSquare != null)
                    PlaceRandomCharacter(CharacterSquare);
            }
        }

        /// <summary>
        /// The same 1 in 3 roll as the other overload, but the caller gives the difficulty range,
        /// not the square.
        /// </summary>
        public void PlaceRoomCharacter(IReadOnlyList<Square> SquareList, int MinimumDifficulty, int MaximumDifficulty)
        {
            if (RandomSupport.Hit(Chance.OneIn3))
            {
                var CharacterSquare = SquareList.Where(CanPlaceCharacter).GetRandomOrNull();
                if (CharacterSquare != null)
                    PlaceRandomCharacter(CharacterSquare, MinimumDifficulty, MaximumDifficulty);
            }
        }
        /// <summary>
        /// The quantity comes from RandomCoinQuantity at the chosen square's maximum difficulty,
        /// and the coin type is drawn from CoinItems.
        /// </summary>
        public void PlaceRoomCoins(IReadOnlyList<Square> SquareList)
        {
            if (RandomSupport.Hit(Chance.OneIn3))
            {
                var CoinSquare = SquareList.GetRandomOrNull();
                if (CoinSquare != null)
                    DropCoins(CoinSquare, RandomCoinQuantity(CoinSquare));
            }
        }
        /// <summary>
        /// Each call makes a new zone that covers just this region, so separate corridors are
        /// separate zones. Its lighting comes from RandomCorridorIsLit, and every square in the
        /// region is floored through PlaceFloor.
        /// </summary>
        public void PlaceCorridor(Map Map, Ground Ground, Region Region)
        {
            Inv.Assert.CheckNotNull(Map, nameof(Map));
            Inv.Assert.CheckNotNull(Ground, nameof(Ground));

            var Zone = Map.AddZone();

            Zone.AddRegion(Region);

            Zone.SetLit(RandomCorridorIsLit(Map));

            foreach (var SquareIndex in Map.GetSquares(Region))
                PlaceFloor(SquareIndex, Ground);
        }
        /// <summary>
        /// Corners first, then the top and bottom edges without corners, then the sides without
        /// corners. Example: a region from (0,0) to (4,3) gets four corners, horizontals at x 1 to
        /// 3 on both rows, and verticals at y 1 and 2 on both columns.
        /// </summary>
        public void PlaceSolidWallFrame(Map Map, Barrier Barrier, Region Region)
        {
            Inv.Assert.CheckNotNull(Map, nameof(Map));
            Inv.Assert.CheckNotNull(Barrier, nameof(Barrier));

            PlaceSolidWall(Map[Region.Left, Region.Top], Barrier, WallSegment.TopLeftCorner);
            PlaceSolidWall(Map[Region.Right, Region.Top], Barrier, WallSegment.TopRightCorner);
            PlaceSolidWall(Map[Region.Left, Region.Bottom], Barrier, WallSegment.BottomLeftCorner);
            PlaceSolidWall(Map[Region.Right, Region.Bottom], Barrier, WallSegment.BottomRightCorner);

            for (var LocationX = Region.Left + 1; LocationX <= Region.Right - 1; LocationX++)
            {
                PlaceSolidWall(Map[LocationX, Region.Top], Barrier, WallSegment.Horizontal);
                PlaceSolidWall(Map[LocationX, Region.Bottom], Barrier, WallSegment.Horizontal);
            }

            for (var LocationY = Region.Top + 1; LocationY <= Region.Bottom - 1; LocationY++)
            {
                PlaceSolidWall(Map[Region.Left, LocationY], Barrier, WallSegment.Vertical);
                PlaceSolidWall(Map[Region.Right, LocationY], Barrier, WallSegment.Vertical);
            }
        }
        public void PlaceFloorFill(Map Map, Ground Ground, Region Region)
        {
            Inv.Assert.CheckNotNull(Map, nameof(Map));
            Inv.Assert.CheckNotNull(Ground, nameof(Ground));

            // Region.Reduce(1) fills the interior and leaves the wall frame built by
            // PlaceSolidWallFrame intact.
            foreach (var Square in Map.GetSquares(Region.Reduce(1)))
            {
                // The wall is cleared before the floor is placed, so a fill can open up an area
                // that was walled in.
                Square.SetWall(null);
                PlaceFloor(Square, Ground);
            }
        }
        /// <summary>
        /// Floors only the ring one square in from the region's outer edge, clearing any wall on
        /// it. The squares inside that ring are left untouched.
        /// </summary>
        public void PlaceFloorFrame(Map Map, Ground Ground, Region Region)
        {
            Inv.Assert.CheckNotNull(Map, nameof(Map));
            Inv.Assert.CheckNotNull(Ground, nameof(Ground));

            foreach (var Square in Map.GetFrameSquares(Region.Reduce(1)))
            {
                Square.SetWall(null);
                PlaceFloor(Square, Ground);
            }
        }
        /// <summary>
        /// A boulder may not go on a wall. If it holds a prison and is not prevented, a prisoner is
        /// put inside. The boulder reaches the square through the engine.
        /// </summary>
        public Boulder PlaceBoulder(Square Square, Block Block, bool IsRigid = false, bool PreventPrisoner = false, Entity PrisonerEntity = null, Character PrisonerCharacter = null)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.Check(Square.Wall == null, "Cannot place a boulder on a wall.");

            // The block comes from the argument, else the square's own block, else a random one.
            var BoulderBlock = Block ?? Square.GetBlock() ?? Manifest.Blocks.List.GetRandom();
            // The prison check runs on the final block. Asking to prevent a prisoner when the
            // block falls back to the square's or a random non-prison block fails this assert.
            Inv.Assert.Check(!PreventPrisoner || BoulderBlock.Prison != null, "Unable to prevent prisoner on a block that is not a prison.");
            var Boulder = new Boulder(BoulderBlock);
            Boulder.SetRigid(IsRigid);

            if (BoulderBlock.Prison != null && !PreventPrisoner)
            {
                // A given prisoner character wins. Otherwise a given entity is used, or else a
                // random entity from the square's range that is neither a worm head nor a tail. A
                // character is only created from an entity, so a failed random draw leaves the
                // boulder empty.
                var Prisoner = PrisonerCharacter
                    ?? ((PrisonerEntity ?? RandomEntity(MinimumDifficulty(Square), MaximumDifficulty(Square), E => !E.IsHead && !E.IsTail, ExceptExtinct: true)) is Entity SpawnEntity ? CreateCharacter(Square, SpawnEntity) : null);

                if (Prisoner != null)
                {
                    // A prisoner is held dead inside the boulder until it is freed.
                    Prisoner.SetDeceased(true);
                    Boulder.SetPrisoner(Prisoner);
                }
            }

            // The boulder is put on the square by the engine's MoveBoulder, with null source
            // arguments, instead of being set on the square directly.
            Engine.MoveBoulder(null, null, Square, Boulder);

            return Boulder;
        }
        /// <summary>
        /// The fixture goes first, then the keeper on the same square. When no character ends up on
        /// the square, the fixture stays with no keeper, no name and no stock.
        /// </summary>
        public void PlaceShop(Square Square, Shop Shop, int Items)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Shop, nameof(Shop));
            Inv.Assert.Check(Items >= 0, "Items must be zero or more.");
            Inv.Assert.Check(Square.Character == null, "Square must not already have a character.");
            Inv.Assert.Check(Square.Fixture == null, "Square must not already have a fixture.");

            // The keeper's fixture is mundane so that sanctity does not affect the shop.
            PlaceFixture(Square, Shop.KeeperFeature, Manifest.Sanctities.Mundane);
            PlaceSpecificCharacter(Square, Shop.KeeperEntity);

            if (Square.Character is Character Keeper)
            {
                // Keeper names come from the shared NameSet rotation. Two shops using the same
                // name list get different names until that list runs out.
                Keeper.SetName(GetCharacterName(Shop.KeeperNames));
                ResidentShop(Keeper, Square, Shop);
                // NeutraliseCharacter cancels the keeper's pending decision only when its
                // neutrality actually changes.
                NeutraliseCharacter(Keeper, true);
                // The Fixture.Container is assumed to exist for a keeper feature. The stock is
                // added only if a keeper was placed.
                StockShop(Square, Square.Fixture.Container, Shop, Items);
            }
        }
        /// <summary>
        /// Follows the same fixture-then-keeper pattern as PlaceShop, with a mundane fixture, but
        /// with no stock to add.
        /// </summary>
        public void PlaceShrine(Square Square, Shrine Shrine)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Shrine, nameof(Shrine));

            PlaceFixture(Square, Shrine.KeeperFeature, Manifest.Sanctities.Mundane);
            PlaceSpecificCharacter(Square, Shrine.KeeperEntity);

            if (Square.Character is Character Keeper)
            {
                Keeper.SetName(GetCharacterName(Shrine.KeeperNames));
                ResidentShrine(Keeper, Square, Shrine);
                NeutraliseCharacter(Keeper, true);
            }
        }
        public void PlaceAsset(Square Square, Asset Asset)
        {
            Square.PlaceAsset(Asset);
        }
        /// <summary>
        /// A null Stock means the stock is drawn too. A null result, such as an abolished item with
        /// no usable replacement, places nothing.
        /// </summary>
        public void PlaceRandomAsset(Square Square, Stock Stock = null)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));

            var SquareAsset = NewRandomAsset(Square, Stock);

            if (SquareAsset != null)
                Square.PlaceAsset(SquareAsset);
        }
        /// <summary>
        /// The unique is registered as generated when its asset is made, so it is not chosen again.
        /// </summary>
        public void PlaceUniqueAsset(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));

            Square.PlaceAsset(GenerateUniqueAsset(Square));
        }
        /// <summary>
        /// NewSpecificAsset asserts that the item is not an already generated unique and is not
        /// abolished under abolition, so callers must check these first.
        /// </summary>
        public void PlaceSpecificAsset(Square Square, Item Item, int? Quantity = null)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));

            var Asset = NewSpecificAsset(Square, Item, Quantity);

            Square.PlaceAsset(Asset);
        }
        /// <summary>
        /// The egg asset is made with no square, so GenerateAsset does not roll a random egg, and
        /// the given egg is set afterward.
        /// </summary>
        public void PlaceEggAsset(Square Square, Item Item, Egg Egg)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Item, nameof(Item));
            Inv.Assert.CheckNotNull(Egg, nameof(Egg));

            var Asset = NewEggAsset(Item, Egg);

            Square.PlaceAsset(Asset);
        }
        /// <summary>
        /// Multiplier scales the whole random amount. Example: a roll of 49 coins with multiplier 3
        /// places 147.
        /// </summary>
        public void PlaceCoinsAsset(Square Square, int Multiplier = 1)
        {
            var Quantity = RandomCoinQuantity(Square) * Multiplier;
            var Asset = CreateCoins(Square, Quantity);
            Square.PlaceAsset(Asset);
        }
        public void InscribeAsset(Asset Asset, string Inscription)
        {
            Asset.SetInscription(Inscription);
        }
        /// <summary>
        /// Quantity must be positive. The asset's enchantment, sanctity and contents are not
        /// touched.
        /// </summary>
        public void ChangeQuantity(Asset Asset, int Quantity)
        {
            Inv.Assert.CheckNotNull(Asset, nameof(Asset));
            Inv.Assert.Check(Quantity > 0, "Quantity must be more than zero.");

            Asset.SetQuantity(Quantity);
        }
        /// <summary>
        /// The assert requires the asset to accept an enchantment. The modifier is set as given,
        /// with no range check.
        /// </summary>
        public void ChangeEnchantment(Asset Asset, Modifier Modifier)
        {
            Inv.Assert.CheckNotNull(Asset, nameof(Asset));
            Inv.Assert.Check(Asset.HasEnchantment, "Asset must be able to hold an enchantment.");

            Asset.SetEnchantment(Modifier);
        }
        public void ChangeSanctity(Asset Asset, Sanctity Sanctity)
        {
            Inv.Assert.CheckNotNull(Asset, nameof(Asset));
            Inv.Assert.Check(Asset.HasSanctity, "Asset must be able to hold a sanctity.");
            Inv.Assert.CheckNotNull(Sanctity, nameof(Sanctity));

            Asset.SetSanctity(Sanctity);
        }
        /// <summary>
        /// Hands the loot to the engine's DropLoot, with a null first argument and the given
        /// difficulty.
        /// </summary>
        public void PlaceLoot(Square Square, Loot Loot, int Difficulty)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Loot, nameof(Loot));

            Engine.DropLoot(null, Square, Loot, Difficulty);
        }
        public void StockShop(Square Square, Container Stall, Shop Shop, int Items)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Stall, nameof(Stall));
            Inv.Assert.CheckNotNull(Shop, nameof(Shop));
            Inv.Assert.Check(Items >= 0, "Items must be zero or more.");
            // A stall that already has items is refused. BuildMap respects this by stocking only a
            // container whose stash count is 0.
            Inv.Assert.Check(Stall.Stash.Count == 0, "Stall must not already have items.");

            // Abolished items are filtered out before weighting. A shop selling only abolished
            // items then stocks nothing.
            var Sellables = Shop.SellItems.Where(I => !Adventure.Abolition || !I.IsAbolitionCandidate()).ToArray();
            if (Sellables.Length > 0)
            {
                var StandardProbability = ProbabilitySupport.ToProbability(Sellables, I => I.Rarity);
                var StandardCheckCount = StandardProbability.CheckCount();
                // Items with rarity 0 get no weight in the standard table, so they go into a
                // separate warning table. That table is ordered most expensive first.
                var WarningItemArray = Sellables.Where(I => I.Rarity == 0).OrderByDescending(I => I.Price).ToArray();

                Probability<Item> WarningProbability = null;
                if (WarningItemArray.Length > 0)
                {
                    var RareItemRarity = 1;
                    var RareItemAdjustment = 1;
                    // The weights grow as 101, 301, 601, 1001 and so on, because the adjustment
                    // counter rises by one each call. The cheaper items, later in the order, are
                    // therefore far more likely to be picked.
                    WarningProbability = ProbabilitySupport.ToProbability(WarningItemArray, I => RareItemRarity += RareItemAdjustment++ * 100);
                    var WarningCheckCount = WarningProbability.CheckCount();
                    // A null entry is added to the standard table with a weight tied to the
                    // average standard weight. Drawing it falls through to the warning table, so
                    // rarity 0 items appear at a controlled rate. The weight is at least 1.
                    StandardProbability.Add(Math.Max(1, (StandardCheckCount > 0 ? (StandardProbability.Total / StandardCheckCount) * WarningCheckCount / 2 : 1)), null);
                }

                // Each of the Items draws may give nothing, so a stall can end with fewer assets
                // than Items.
                foreach (var _ in NumberHelper.NumberSeries(Items))
                {
                    // When the warning table exists, the null draw falls through to it. If the
                    // warning table is null, the ?. call on a null WarningProbability would throw,
                    // but this can only happen if the null entry was never added.
                    var Stock = StandardProbability.GetRandomOrNull() ?? WarningProbability.GetRandomOrNull();
                    if (Stock != null)
                        Stall.Stash.Add(NewSpecificAsset(Square, Stock));
                }
            }
        }
        /// <summary>
        /// Moves an existing character onto the square through the engine. The character is not
        /// generated again.
        /// </summary>
        public void PlaceCharacter(Square Square, Character Character)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.Check(Square.Character == null, "Square must not already have a character.");

            Engine.MoveCharacter(Character, Square);
        }
        /// <summary>
        /// Uses the square's own difficulty range. A null filter leaves only terrain and extinction
        /// to narrow the draw.
        /// </summary>
        public void PlaceCharacter(Square Square, Func<Entity, bool> FilterFunc = null)
        {
            PlaceCharacter(Square, MinimumDifficulty: MinimumDifficulty(Square), MaximumDifficulty: MaximumDifficulty(Square), FilterFunc: FilterFunc);
        }
        /// <summary>
        /// Requires a floor, because the terrain filter reads the floor's ground. Returns whether
        /// an entity was found, and the EntityList overload of PlaceSpecificCharacter uses false to
        /// fall back.
        /// </summary>
        public bool PlaceCharacter(Square Square, int MinimumDifficulty, int MaximumDifficulty, Func<Entity, bool> FilterFunc)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.Check(Square.Character == null, "Square must not already have a character.");

            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Square.Floor, nameof(Floor));

            // On sunken ground with no boulder, only entities limited to that substance, or
            // airborne ones, fit. Everywhere else the entity must support the floor's terrain.
            Func<Entity, bool> TerrainFunc = (Square.IsSunken() && Square.Boulder == null) // boulders block submerged characters
                ? new Func<Entity, bool>(E => E.HasOnlyTerrain(Square.Floor.Ground.Substance) || Engine.IsAirborne(new PropertySet(E.Startup.Talents)))
                : new Func<Entity, bool>(E => E.HasTerrain(Square.Floor.Ground.Terrain));

            // Extinct entities are always excluded here. The inclusive difficulty range and the
            // difficulty-squared weighting come from RandomEntity.
            var SquareEntity = RandomEntity(MinimumDifficulty, MaximumDifficulty, E => (FilterFunc == null || FilterFunc(E)) && TerrainFunc(E), ExceptExtinct: true);
            if (SquareEntity != null)
                PlaceSpecificCharacter(Square, SquareEntity);

            return SquareEntity != null;
        }
        /// <summary>
        /// An empty kind list allows any entity that fits the difficulty and terrain.
        /// </summary>
        public void PlaceSpecificCharacter(Square Square, int MinimumDifficulty, int MaximumDifficulty, IReadOnlyList<Kind> KindList)
        {
            PlaceCharacter(Square, MinimumDifficulty, MaximumDifficulty, E => KindList.Count == 0 || KindList.Contains(E.Kind));
        }
        public void PlaceSpecificCharacter(Square Square, int MinimumDifficulty, int MaximumDifficulty, IReadOnlyList<Entity> EntityList)
        {
            // If no entity in the list fits the difficulty and terrain, any non-extinct entity
            // from the list is placed anyway. An empty list allows any entity.
            if (!PlaceCharacter(Square, MinimumDifficulty, MaximumDifficulty, E => EntityList.Count == 0 || EntityList.Contains(E)) && EntityList != null && EntityList.Count > 0)
            {
                // This fallback skips both the difficulty range and the floor terrain check, so
                // the entity may be placed on ground its terrain list does not include.
                var SquareEntity = EntityList.Except(Adventure.World.GetExtinctEntities()).GetRandomOrNull();
                if (SquareEntity != null)
                    PlaceSpecificCharacter(Square, SquareEntity);
            }
        }

        /// <summary>
        /// A null kind list is refused here, while an empty list means any kind.
        /// </summary>
        public void PlaceSpecificCharacter(Square Square, IReadOnlyList<Kind> KindList)
        {
            Inv.Assert.CheckNotNull(KindList, nameof(KindList));

            PlaceSpecificCharacter(Square, MinimumDifficulty(Square), MaximumDifficulty(Square), KindList);
        }
        public void PlaceSpecificCharacter(Square Square, IReadOnlyList<Entity> EntityList)
        {
            Inv.Assert.CheckNotNull(EntityList, nameof(EntityList));

            // place a character that is appropriate for the minimum/maximum difficulty of the square.
            PlaceSpecificCharacter(Square, MinimumDifficulty(Square), MaximumDifficulty(Square), EntityList);
        }
        /// <summary>
        /// Creates and fully generates a character, then moves it in through the engine. No
        /// difficulty, terrain or extinction check is made.
        /// </summary>
        public void PlaceSpecificCharacter(Square Square, Entity Entity)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.Check(Square.Character == null, "Square must not already have a character.");

            var Character = CreateCharacter(Square, Entity);

            Engine.MoveCharacter(Character, Square);
        }
        /// <summary>
        /// Delegates to the square's difficulty range with a kind filter. Nothing is placed when no
        /// entity of that kind fits.
        /// </summary>
        public void PlaceSpecificCharacter(Square Square, Kind Kind)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.Check(Square.Character == null, "Square must not already have a character.");
            Inv.Assert.CheckNotNull(Kind, nameof(Kind));

            PlaceCharacter(Square, E => E.Kind == Kind);
        }
        /// <summary>
        /// Same as the kind overload, but filtered on the entity's race.
        /// </summary>
        public void PlaceSpecificCharacter(Square Square, Race Race)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.Check(Square.Character == null, "Square must not already have a character.");
            Inv.Assert.CheckNotNull(Race, nameof(Race));

            PlaceCharacter(Square, E => E.Race == Race);
        }
        /// <summary>
        /// The null filter is cast so that the overload taking a filter, and not the Character
        /// overload, is chosen.
        /// </summary>
        public void PlaceRandomCharacter(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.Check(Square.Character == null, "Square must not already have a character.");

            PlaceCharacter(Square, (Func<Entity, bool>)null);
        }
        public void PlaceRandomCharacter(Square Square, int MinimumDifficulty, int MaximumDifficulty)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.Check(Square.Character == null, "Square must not already have a character.");

            PlaceCharacter(Square, MinimumDifficulty, MaximumDifficulty, null);
        }

        /// <summary>
        /// Each added level rolls the entity's level dice once for life and once for mana, plus the
        /// animated size as a bonus per level. Example: two levels with d8 rolls of 5 and 3 and no
        /// size bonus add 8 life.
        /// </summary>
        public void PromoteCharacter(Character Character, int LevelAdjustment)
        {
            Inv.Assert.CheckNotNull(Character, nameof(Character));
            Inv.Assert.Check(LevelAdjustment > 0, "LevelAdjustment is expected to be greater than zero.");

            if (Character != null && LevelAdjustment > 0)
            {
                var SizeBonus = Character.IsAnimated() ? (int)Character.Animated.GetSize() : 0;
                var ExtraHealth = NumberHelper.NumberSeries(LevelAdjustment).Sum(N => RandomSupport.Roll(Character.Entity.LifeAdvancement.LevelDice) + SizeBonus);
                var ExtraMana = NumberHelper.NumberSeries(LevelAdjustment).Sum(N => RandomSupport.Roll(Character.Entity.ManaAdvancement.LevelDice) + SizeBonus);

                // Challenge grows by its per-level share for each added level. A level 0 character
                // gains its full challenge for each level instead. Example: challenge 30 at level
                // 3 plus 2 levels gives 50.
                if (Character.Level > 0)
                    Character.SetChallenge(Character.Challenge + Character.Challenge / Character.Level * LevelAdjustment);
                else
                    Character.SetChallenge(Character.Challenge + Character.Challenge * LevelAdjustment);
                Character.SetLevel(Character.Level + LevelAdjustment);
                // Experience is set to the table entry for the new level, so any partial progress
                // toward it is replaced.
                Character.SetExperience(Manifest.Levelling.GetExperienceEntry(Character.Level));

                // Current values are reset to the new totals, so promotion also heals.
                Character.Life.Set(Character.Life.Total + ExtraHealth, Character.Life.Total + ExtraHealth);
                Character.Mana.Set(Character.Mana.Total + ExtraMana, Character.Mana.Total + ExtraMana);
            }
        }
        public void OutfitCharacter(Character Character)
        {
            Inv.Assert.CheckNotNull(Character, nameof(Character));

            // Bundled items are equipped whole. Anything else has one unit split off, and the
            // carried stack is dropped from inventory once it is used up.
            void OutfitEquipment(Equipment Equipment, Asset Asset)
            {
                var EquipAsset = Asset.Item.IsBundled ? Asset : Asset.Split(1);
                if (Asset.Item.IsBundled || Asset.Quantity <= 0)
                    LoseCarriedAsset(Character, Asset);
                Equipment.EquipAsset(EquipAsset);
            }

            // Every carried asset becomes known to the character, and eggs and tins also reveal
            // their entity, before any equipping is considered.
            foreach (var Asset in Character.Inventory.GetCarriedAssets())
            {
                Character.Knowledge.DiscoverItem(Asset.Item);

                if (Asset.IsEgg())
                    Character.Knowledge.EncounterEntity(Asset.Egg.Hatchling);

                if (Asset.IsTin())
                    Character.Knowledge.EncounterEntity(Asset.Tin);

                if (Asset.Item.Equip != null) // add the item to the usable collection or equipment...
                {
                    // GetSlot throws for an item type that has no slot in the array and no case in
                    // its switch.
                    var Slot = GetSlot(Character, Asset.Item);

                    // Rings, eyewear and earwear are never auto-equipped. Anything with a negative
                    // default sanctity is skipped too.
                    if (Asset.Item.Type != ItemType.Ring && Asset.Item.Type != ItemType.Eyewear && Asset.Item.Type != ItemType.Earwear)
                    {
                        // A null DefaultSanctity passes, because null does not equal true. Only an
                        // item whose default is known to be negative is skipped.
                        if (Asset.Item.DefaultSanctity?.IsNegative != true && Character.CanUtiliseAsset(Asset) && CanEquip(Character, Slot))
                        {
                            var Equipment = Character.Inventory.GetEquipment(Slot);
                            var Slots = Manifest.Slots;

                            if (Equipment.Asset == null)
                            {
                                // A two-handed item is equipped only when neither hand is in use.
                                // A one-handed item is skipped while both hands are held.
                                if (Slot == Slots.both_hands)
                                {
                                    // try to equip a pair of hands...
                                    if (!Character.Inventory.HasEquipment(Slots.main_hand) && !Character.Inventory.HasEquipment(Slots.offhand))
                                    {
                                        OutfitEquipment(Equipment, Asset);
                                    }
                                }
                                else if (Slot == Slots.main_hand || Slot == Slots.offhand)
                                {
                                    if (!Character.Inventory.HasEquipment(Slots.both_hands))
                                    {
                                        OutfitEquipment(Equipment, Asset);

                                        // if we have a weapon to be equipped to main-hand and dual-wielding, skip the second hand and equip to that directly...
                                        if (!Character.Inventory.HasEquipment(Slots.offhand) && !Asset.Item.IsBundled && Asset.Quantity > 0 && Character.IsSkilled(Manifest.Skills.dual_wielding))
                                        {
                                            // Example: a stack of 3 daggers with dual wielding.
                                            // One goes to the main hand, the stack drops to 2, and
                                            // a second goes to the off hand.
                                            OutfitEquipment(Character.Inventory.GetEquipment(Slots.offhand), Asset);
                                        }
                                    }
                                }
                                else
                                {
                                    OutfitEquipment(Equipment, Asset);
                                }
                            }
                            else if (Slot == Slots.main_hand) // if we have a weapon equipped in main-hand and are dual-wielding, equip to off-hand directly...
                            {
                                if (!Character.Inventory.HasEquipment(Slots.offhand) && Character.IsSkilled(Manifest.Skills.dual_wielding))
                                {
                                    OutfitEquipment(Character.Inventory.GetEquipment(Slots.offhand), Asset);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The character is taken off its square, and its equipment and carried items are removed,
        /// not dropped. CorpseCharacter builds the corpse afterward from the character itself.
        /// </summary>
        public void SnuffCharacter(Character Character)
        {
            Inv.Assert.CheckNotNull(Character, nameof(Character));

            Character.SetDeceased(true);
            Character.Life.Set(0);
            Character.Move(null);

            foreach (var Equipment in Character.Inventory.GetEquipments())
                Equipment.RemoveAsset();

            Character.Inventory.Carried.RemoveAll();
        }
        /// <summary>
        /// Only the corpse asset is placed. The character's items are removed by SnuffCharacter and
        /// not left on the square.
        /// </summary>
        public void CorpseSquare(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));

            if (Square.Character is Character Character)
                Square.PlaceAsset(CorpseCharacter(Character));
        }
        /// <summary>
        /// Sets the resistance outright to Percent, even when it is lower than what the character
        /// had.
        /// </summary>
        public void EnsureResistance(Character Character, Element Element, int Percent)
        {
            Character.SetResistance(Element, Percent);
        }
        /// <summary>
        /// ForceCompetency is given the minimum, and the result is raised only when its
        /// qualification index is lower, so an existing higher qualification is kept.
        /// </summary>
        public void RequireCompetency(Character Character, Skill Skill, Qualification MinimumQualification)
        {
            var LeadCompetency = Character.ForceCompetency(Skill, MinimumQualification);
            if (LeadCompetency.Qualification.Index < MinimumQualification.Index)
                LeadCompetency.Set(MinimumQualification);
        }
        /// <summary>
        /// Each Resident method replaces the character's resident record. BuildMap later reads shop
        /// and shrine residents to name keepers and stock shops.
        /// </summary>
        public void ResidentSquare(Character Character, Square Square)
        {
            Character.SetResident(new Resident(Square));
        }
        public void ResidentRoute(Character Character, Square[] SquareArray, int SquareIndex)
        {
            Character.SetResident(new Resident(SquareArray, SquareIndex));
        }
        public void ResidentShop(Character Character, Square Square, Shop Shop)
        {
            Character.SetResident(new Resident(Square, Shop));
        }
        public void ResidentShrine(Character Character, Square Square, Shrine Shrine)
        {
            Character.SetResident(new Resident(Square, Shrine));
        }

        /// <summary>
        /// Object references move to the new square, and the old square is cleared afterward, so
        /// each layer ends up held by one square.
        /// </summary>
        public void TransferSquare(Square ToSquare, Square FromSquare)
        {
            Inv.Assert.Check(ToSquare.IsEmpty(), "Must only transfer into empty squares.");

            ToSquare.SetLit(FromSquare.Lit);

            ToSquare.SetZone(FromSquare.Zone);
            ToSquare.SetFloor(FromSquare.Floor);
            ToSquare.SetBridge(FromSquare.Bridge);
            ToSquare.SetWall(FromSquare.Wall);
            ToSquare.SetBoulder(FromSquare.Boulder);
            ToSquare.SetTrap(FromSquare.Trap);
            ToSquare.SetDoor(FromSquare.Door);
            ToSquare.SetFixture(FromSquare.Fixture);
            ToSquare.SetPassage(FromSquare.Passage);
            ToSquare.SetStash(FromSquare.Stash);
            ToSquare.SetSpill(FromSquare.Spill);
            ToSquare.SetTrigger(FromSquare.Trigger);

            if (FromSquare.Character != null)
            {
                // A resident anchored to the old square follows the move.
                if (FromSquare.Character.Resident != null && FromSquare.Character.Resident.Square == FromSquare)
                    FromSquare.Character.Resident.SetSquare(ToSquare);

                // The character moves directly, not through Engine.MoveCharacter.
                FromSquare.Character.Move(ToSquare);
            }

            FromSquare.SetLit(false);
            FromSquare.SetZone(null);
            FromSquare.SetFloor(null);
            FromSquare.SetBridge(null);
            FromSquare.SetWall(null);
            FromSquare.SetBoulder(null);
            FromSquare.SetTrap(null);
            FromSquare.SetDoor(null);
            FromSquare.SetFixture(null);
            FromSquare.SetPassage(null);
            FromSquare.SetStash(null);
            FromSquare.SetSpill(null);
            FromSquare.SetTrigger(null);
        }

        /// <summary>
        /// Assets move one at a time, in the order RemoveAssets yields them.
        /// </summary>
        public void TransferAssets(Square ToSquare, Square FromSquare)
        {
            foreach (var FromAsset in FromSquare.RemoveAssets())
                ToSquare.PlaceAsset(FromAsset);
        }

        public void ReplaceRandomAsset(Square Square, Asset Asset)
        {
            // The replacement is drawn from the same stock. A quantity above 1 carries over only
            // when the item type matches.
            Square.RemoveAsset(Asset);

            // Asset.Item.Stock is used as a key in NewRandomAsset, so the item's stock must be a
            // manifest stock. The old asset is already gone, so a null draw leaves the square
            // without it.
            var ReplaceAsset = NewRandomAsset(Square, Asset.Item.Stock);
            if (ReplaceAsset != null)
            {
                if (Asset.Quantity > 1 && ReplaceAsset.Item.Type == Asset.Item.Type)
                    ReplaceAsset.SetQuantity(Asset.Quantity);

                Square.PlaceAsset(ReplaceAsset);
            }
        }

        /// <summary>
        /// The corpse asset refers to the snuffed character itself, so the body keeps its entity.
        /// </summary>
        public Asset CorpseCharacter(Character Character)
        {
            SnuffCharacter(Character);

            return new Asset(Character.Entity.Corpse.Item, Manifest.Sanctities.Mundane, null, Character);
        }
        /// <summary>
        /// A character may hold only one punishment, so punishing twice fails the assert.
        /// </summary>
        public void PunishCharacter(Character Character, Punishment Punishment)
        {
            Inv.Assert.CheckNotNull(Character, nameof(Character));
            Inv.Assert.CheckNotNull(Punishment, nameof(Punishment));
            Inv.Assert.Check(!Character.IsPunished(), "Character must not already be punished.");

            Character.SetPunished(Punishment);
        }
        /// <summary>
        /// Same rule as punishment: one affliction per character.
        /// </summary>
        public void AfflictCharacter(Character Character, Affliction Affliction)
        {
            Inv.Assert.CheckNotNull(Character, nameof(Character));
            Inv.Assert.CheckNotNull(Affliction, nameof(Affliction));
            Inv.Assert.Check(!Character.IsAfflicted(), "Character must not already be afflicted.");

            Character.SetAfflicted(Affliction);
        }

        /// <summary>
        /// Reapplies the concealment rules for the character's current entity at its current
        /// square.
        /// </summary>
        public void ConcealCharacter(Character Character)
        {
            ConcealCharacter(Character.Square, Character, Character.GetEntity());
        }

        public void RevealCharacter(Character Character)
        {
            Character.SetConcealed(null);
        }

        public void EquipCharacter(Character Character, Slot Slot, Asset Asset)
        {
            Character.Inventory.GetEquipment(Slot).EquipAsset(Asset);
        }

        /// <summary>
        /// Sets the container's Broken flag on an asset that must have a container.
        /// </summary>
        public void BreakContainer(Asset Asset)
        {
            Inv.Assert.CheckNotNull(Asset, nameof(Asset));
            Inv.Assert.CheckNotNull(Asset.Container, nameof(Container));

            Asset.Container.Broken = true;
        }

        /// <summary>
        /// Breaks the boulder through the engine, with no actor, no dropped corpses and no counted
        /// kill.
        /// </summary>
        public void BreakBoulder(Square Square)
        {
            Engine.BreakBoulder(null, Square, DropCorpses: false, CountKill: false);
        }

        /// <summary>
        /// The glyph is a random pick from the volatile's hold glyphs, or null when there is none
        /// to pick.
        /// </summary>
        public void PlaceSpill(Square Square, Volatile Volatile, Clock Expiry)
        {
            Square.SetSpill(new Spill(Volatile, RandomSupport.GetRandomOrNull(Volatile.HoldGlyphs), Expiry));
        }

        /// <summary>
        /// Returns null when no eligible unique remains. A unique that is found is registered when
        /// its asset is created.
        /// </summary>
        public Asset GenerateUniqueAsset(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));

            var UniqueItem = RandomUniqueItem();
            if (UniqueItem == null)
                return null;

            return NewSpecificAsset(Square, UniqueItem);
        }

        /// <summary>
        /// The given qualification is forced onto every skill of the unique item, overwriting even
        /// a higher one. Outfitting then runs over all carried assets, not just the new one.
        /// </summary>
        public void AcquireUnique(Square Square, Character Character, Qualification Qualification)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Character, nameof(Character));

            var UniqueAsset = GenerateUniqueAsset(Square);

            if (UniqueAsset != null)
            {
                GainCarriedAsset(Character, UniqueAsset);

                if (Qualification != null)
                {
                    foreach (var Skill in UniqueAsset.Item.GetSkills())
                        Character.ForceCompetency(Skill).Set(Qualification);
                }

                OutfitCharacter(Character);
            }
        }

        /// <summary>
        /// Every map is built in World.Maps order before the world is set on the adventure.
        /// </summary>
        public void BuildWorld(World World)
        {
            Inv.Assert.CheckNotNull(World, nameof(World));

            foreach (var Map in World.Maps)
                BuildMap(Map);

            Adventure.SetWorld(World);
        }
        public void BuildMap(Map Map)
        {
            Inv.Assert.CheckNotNull(Map, nameof(Map));

            void BuildTrap(Square TrapSquare, Trap Trap)
            {
                // A trap with no device gets one at the map's raw difficulty, with no player-level
                // fallback.
                if (Trap.Device == null)
                    Trap.SetDevice(RandomDevice(TrapSquare, TrapSquare.Map.Difficulty));

                // A trap with Triggered 0 counts as unset. A device without repeat dice gets
                // int.MaxValue, which means it never runs out.
                if (Trap.Triggered == 0)
                    Trap.SetTriggered(Trap.Device.RepeatDice != null ? RandomSupport.Roll(Trap.Device.RepeatDice.Value) : int.MaxValue);
            }

            // Repairs run before the square pass, so walls, doors and zones are settled before
            // traps, characters and stock are generated.
            RepairMap(Map, Map.Region);

            foreach (var Square in Map.GetSquares())
            {
                // A see-through wall with no floor is given its barrier underlay as floor, so the
                // ground beneath it shows.
                if (Square.Wall is Wall SquareWall && !SquareWall.Barrier.Opaque && Square.Floor == null)
                    Square.SetFloor(new Floor(SquareWall.Barrier.Underlay));

                if (Square.Trap is Trap SquareTrap)
                    BuildTrap(Square, SquareTrap);

                if (Square.Door is Door SquareDoor && SquareDoor.Trap is Trap DoorTrap)
                    BuildTrap(Square, DoorTrap);

                if (Square.Boulder is Boulder SquareBoulder && SquareBoulder.IsPrisoner())
                {
                    // Prisoners set up in the square data are generated here at the boulder's
                    // square, using the same path as any other character.
                    GenerateCharacter(Square, SquareBoulder.Prisoner);
                    // Generating the prisoner can leave it alive. It is marked deceased again
                    // until the block is removed.
                    SquareBoulder.Prisoner.SetDeceased(true); // prisoner in block will remain dead until block removed (boulder:null).
                }

                if (Square.Stash is Stash SquareStash)
                {
                    // Assets from the square data are generated in place. GenerateAsset fills the
                    // sanctity, enchantment and contents on the existing asset object.
                    foreach (var Asset in SquareStash.GetAssets())
                        GenerateAsset(Square, Asset);
                }

                if (Square.Fixture is Fixture SquareFixture && SquareFixture.Container is Container SquareContainer)
                {
                    foreach (var Asset in SquareContainer.Stash.GetAssets())
                        GenerateAsset(Square, Asset);
                }

                if (Square.Character is Character Character)
                {
                    // Every character on the map at build time is generated and then made dormant.
                    GenerateCharacter(Square, Character);

                    Character.SetDormant(true);

                    // A mimic disguised as a barrier needs the walls around it repaired, so the
                    // neighbouring wall segments join up with it.
                    if (Character.Concealed?.MimicBarrier != null)
                        RepairWalls(Square.Map, Square.SurroundingRegion(1));

                    if (Character.IsResident())
                    {
                        if (Character.Resident.Shrine is Shrine ResidentShrine)
                        {
                            if (Character.Name == null) // shrine resident may have been named in the square setup.
                                Character.SetName(GetCharacterName(ResidentShrine.KeeperNames));
                        }

                        if (Character.Resident.Shop is Shop ResidentShop)
                        {
                            if (Character.Name == null) // shop resident may have been named in the square setup.
                                Character.SetName(GetCharacterName(ResidentShop.KeeperNames));

                            // Only an empty shop container is stocked, so stock already set up in
                            // the square is kept. The item count ranges from 6 to 12.
                            if (Square.Fixture is Fixture ShopFixture && ShopFixture.Container is Container ShopContainer && ShopContainer.Stash.Count == 0)
                                StockShop(Square, ShopContainer, ResidentShop, Items: RandomSupport.Roll(DiceExtension.d4(2) + 4));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Weighted by Rarity, and narrowed by the abolition rule and the optional filter. Returns
        /// null when nothing is left.
        /// </summary>
        public Item RandomUniqueItem(Func<Item, bool> FilterFunc = null)
        {
            // Uniques with a default sanctity are never chosen at random, and neither are uniques
            // already generated.
            return ProbabilitySupport.ToProbability(Manifest.Items.List.Where(I => I.Grade.Unique && I.DefaultSanctity == null && (!Adventure.Abolition || !I.IsAbolitionCandidate()) && (FilterFunc == null || FilterFunc(I))).Except(Adventure.World.GetUniqueItems()), I => I.Rarity).GetRandomOrNull();
        }

        /// <summary>
        /// Asserts the item is an abolition candidate, and returns null when no replacement is
        /// listed.
        /// </summary>
        public Item AbolitionReplacement(Item Item)
        {
            Inv.Assert.CheckNotNull(Item, nameof(Item));
            Inv.Assert.Check(Item.IsAbolitionCandidate(), "Item is not an abolition candidate.");

            return AbolitionReplacementDictionary.GetValueOrDefault(Item);
        }

        /// <summary>
        /// Searches the dictionary's values, so each call is linear in the number of replacement
        /// pairs.
        /// </summary>
        public bool IsAbolitionReplacement(Item Item)
        {
            Inv.Assert.CheckNotNull(Item, nameof(Item));

            return AbolitionReplacementDictionary.ContainsValue(Item);
        }

        /// <summary>
        /// Example: difficulty 14 rolls a d15, so 10 of 15 outcomes pass, about two in three,
        /// before the 1 in 77 dark roll. At difficulty 9 or less the die roll always passes.
        /// </summary>
        public bool RandomRoomIsLit(Map Map)
        {
            Inv.Assert.CheckNotNull(Map, nameof(Map));

            // A map's chance of being lit falls once its difficulty passes 9, because a
            // d(difficulty+1) roll must come in under 11. A further 1 in 77 roll makes it dark
            // anyway.
            return RandomSupport.Roll(DiceExtension.d(1, Map.Difficulty + 1)) < 11 && !RandomSupport.Hit(Chance.OneIn77);
        }
        /// <summary>
        /// Same odds as RandomRoomIsLit. PlaceCorridor uses this for each new corridor zone.
        /// </summary>
        public bool RandomCorridorIsLit(Map Map)
        {
            Inv.Assert.CheckNotNull(Map, nameof(Map));
            return RandomSupport.Roll(DiceExtension.d(1, Map.Difficulty + 1)) < 11 && !RandomSupport.Hit(Chance.OneIn77);
        }
        public bool RandomCaveIsLit(Map Map)
        {
            Inv.Assert.CheckNotNull(Map, nameof(Map));
            // Caves use a 1 in 13 dark roll in place of 1 in 77, so they are dark more often.
            return RandomSupport.Roll(DiceExtension.d(1, Map.Difficulty + 1)) < 11 && !RandomSupport.Hit(Chance.OneIn13);
        }

        /// <summary>
        /// Draws from the sanctity table built at construction, weighted by Frequency.
        /// </summary>
        public Sanctity RandomSanctity()
        {
            return RandomSupport.GetRandom(SanctityProbability);
        }

        public Device RandomDevice(Square Square, int DeviceDifficulty)
        {
            return RandomDevice(Square, DeviceDifficulty, D => true);
        }
        /// <summary>
        /// Devices with a difficulty above DeviceDifficulty are excluded, and the rest are weighted
        /// by Frequency. Returns null when none qualify.
        /// </summary>
        public Device RandomDevice(Square Square, int DeviceDifficulty, Func<Device, bool> FilterFunc)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));

            // Descent devices are excluded on a terminal map.
            return ProbabilitySupport.ToProbability(Manifest.Devices.List.Where(D => DeviceDifficulty >= D.Difficulty && !(D.Descent && Square.Map.Terminal) && FilterFunc(D)), D => D.Frequency).GetRandomOrNull();
        }

        /// <summary>
        /// Defaults to the square's maximum difficulty when none is given.
        /// </summary>
        public Device RandomContainerDevice(Square Square, int? DeviceDifficulty = null)
        {
            // Container traps exclude devices that stick, fire missiles, or involve boulders, and
            // they must be manually removable.
            return RandomDevice(Square, DeviceDifficulty ?? MaximumDifficulty(Square), (D) => D.StuckDice == null && !D.IsMissiles && !D.CrushedByBoulder && !D.BoulderRemoval && D.ManualUntrap);
        }

        public Entity RandomAnimatedEntity()
        {
            return RandomSupport.GetRandom(AnimateEntities);
        }
        public Entity RandomEntity(Square Square)
        {
            return RandomEntity(MinimumDifficulty(Square), MaximumDifficulty(Square), null, ExceptExtinct: true);
        }
        public Entity RandomEntity(Square Square, IReadOnlyList<Kind> KindList)
        {
            return RandomEntity(MinimumDifficulty(Square), MaximumDifficulty(Square), E => KindList.Contains(E.Kind), ExceptExtinct: true);
        }
        /// <summary>
        /// PreferCommon drops the difficulty term and weights by frequency alone. Only encounter
        /// entities with positive frequency inside the inclusive range are considered.
        /// </summary>
        public Entity RandomEntity(int MinimumDifficulty, int MaximumDifficulty, Func<Entity, bool> FilterFunc, bool ExceptExtinct = true, bool PreferCommon = false)
        {
            var EntityQuery = Manifest.Entities.List.Where(E => E.IsEncounter && E.Frequency > 0 && E.Difficulty >= MinimumDifficulty && E.Difficulty <= MaximumDifficulty && (FilterFunc == null || FilterFunc(E)));

            if (ExceptExtinct)
                EntityQuery = EntityQuery.Except(Adventure.World.GetExtinctEntities());

            // The weight is difficulty squared plus frequency, so harder entities within the range
            // are much more likely. Example: difficulty 5 with frequency 3 gives a weight of 28.
            return ProbabilitySupport.ToProbability(EntityQuery, E => PreferCommon ? E.Frequency : E.Difficulty * E.Difficulty + E.Frequency).GetRandomOrNull();
        }

        public Horde RandomHorde(int MinimumDifficulty, int MaximumDifficulty)
        {
            // Only hordes whose whole difficulty span lies inside the requested range qualify.
            // Every such horde has equal weight.
            var HordeQuery = Manifest.Hordes.List.Where(H => H.IsGenerated && H.MinimumDifficulty >= MinimumDifficulty && H.MaximumDifficulty <= MaximumDifficulty);

            return ProbabilitySupport.ToProbability(HordeQuery, R => 1).GetRandomOrNull();
        }

        public Entity RandomCorpse(Square Square, Item Item) => RandomCorpse(MinimumDifficulty(Square), MaximumDifficulty(Square), Item);
        /// <summary>
        /// A null Item allows any corpse. Otherwise only entities whose corpse item is that item
        /// are kept.
        /// </summary>
        public Entity RandomCorpse(int MinimumDifficulty, int MaximumDifficulty, Item Item)
        {
            return RandomEntity(MinimumDifficulty, MaximumDifficulty, (E) => E.IsEncounter && E.MayDropCorpse() && (Item == null || E.Corpse.Item == Item), ExceptExtinct: true);
        }

        /// <summary>
        /// A given Difficulty is used as the die size directly, without the +2. Difficulty 8 gives
        /// a d8, while the square path at maximum 8 gives a d10.
        /// </summary>
        public int RandomCoinQuantity(Square Square, int? Difficulty = null)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));

            // The result is 1 to (difficulty+2)*30+1. Example: at maximum difficulty 8, a d10 roll
            // of 4 and a d30 roll of 12 give 49 coins.
            return RandomSupport.Roll(DiceExtension.d(1, Difficulty ?? (MaximumDifficulty(Square) + 2))) * RandomSupport.Roll(DiceExtension.d30(1)) + 1;
        }

        /// <summary>
        /// The coin item is drawn evenly from CoinItems, then made through NewSpecificAsset with
        /// the given quantity.
        /// </summary>
        public Asset CreateCoins(Square Square, int Quantity)
        {
            return NewSpecificAsset(Square, RandomSupport.GetRandom(CoinItems), Quantity);
        }
        public void DropCoins(Square Square, int Quantity)
        {
            Square.PlaceAsset(CreateCoins(Square, Quantity));
        }

        public bool CanPlaceAsset(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));

            // Items on a door square would stop the door from closing.
            return Square.CanStashAsset() && Square.Door == null; // doors who asset prevents closing
        }
        /// <summary>
        /// A square qualifies only with a non-sunken floor and none of the listed layers. Lighting,
        /// zone and stash are not checked.
        /// </summary>
        public bool CanPlace(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));

            return Square.Floor != null && !Square.Floor.Ground.IsSunken() &&
                Square.Wall == null && Square.Door == null &&
                Square.Passage == null && Square.Trap == null && Square.Fixture == null &&
                Square.Character == null && Square.Boulder == null &&
                Square.Spill == null;
        }
        /// <summary>
        /// Portal, trap, feature and boulder placement all share CanPlace's rule.
        /// </summary>
        public bool CanPlacePortal(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));

            return CanPlace(Square);
        }
        public bool CanPlaceTrap(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));

            return CanPlace(Square);
        }
        public bool CanPlaceFeature(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));

            return CanPlace(Square);
        }
        public bool CanPlaceBoulder(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));

            return CanPlace(Square);
        }
        public bool CanPlaceCharacter(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));

            // Unlike CanPlace, a character may stand on a fixture, a spill or sunken ground, but
            // the square must belong to a zone.
            return Square.Zone != null && Square.Floor != null &&
                Square.Wall == null && Square.Door == null &&
                Square.Passage == null && Square.Trap == null &&
                Square.Character == null && Square.Boulder == null;
        }
        public bool CanPlaceSpill(Square Square)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));

            return !Square.IsVoid();
        }

        public void RepairMap(Map Map, Region Region)
        {
            Inv.Assert.CheckNotNull(Map, nameof(Map));

            // The order matters. Void and zones are settled first, then walls, then doors and
            // bridges, each step building on the one before.
            RepairVoid(Map, Region);
            RepairZones(Map, Region);
            RepairWalls(Map, Region);
            RepairDoors(Map, Region);
            RepairBridges(Map, Region);
        }
        public void RepairVoid(Map Map, Region Region)
        {
            Inv.Assert.CheckNotNull(Map, nameof(Map));

            VoidRepair.Execute(Map, Region);
        }
        public void RepairWalls(Map Map, Region Region)
        {
            Inv.Assert.CheckNotNull(Map, nameof(Map));

            WallRepair.Execute(Map, Region);
        }
        public void RepairDoors(Map Map, Region Region)
        {
            Inv.Assert.CheckNotNull(Map, nameof(Map));

            DoorRepair.Execute(Map, Region);
        }
        public void RepairBridges(Map Map, Region Region)
        {
            Inv.Assert.CheckNotNull(Map, nameof(Map));

            BridgeRepair.Execute(Map, Region);
        }
        public void RepairZones(Map Map, Region Region)
        {
            Inv.Assert.CheckNotNull(Map, nameof(Map));

            ZoneRepair.Execute(Map, Region);
        }

        /// <summary>
        /// The number of contents comes from the container item's ContainedDice, and each draw may
        /// be null.
        /// </summary>
        public void StockContainer(Square Square, Asset Asset)
        {
            foreach (var _ in NumberHelper.NumberSeries(RandomSupport.Roll(Asset.Item.Storage.ContainedDice)))
            {
                var ContainedStock = NewRandomAsset(Square);
                if (ContainedStock != null)
                {
                    // Containers are redrawn up to ten times so that nothing nests more than one
                    // level deep. A unique container is placed on the square instead, so it is not
                    // lost.
                    for (var StockIndex = 0; ContainedStock.Container != null && StockIndex < 10; StockIndex++) // only one level deep please.
                    {
                        if (ContainedStock.Item.Grade.Unique)
                            Square.PlaceAsset(ContainedStock);

                        ContainedStock = NewRandomAsset(Square);
                        if (ContainedStock == null)
                            break;
                    }

                    if (ContainedStock != null)
                    {
                        // After ten tries a container that is still drawn is dropped, unless it is
                        // unique.
                        if (ContainedStock.Container == null)
                            Asset.Container.Stash.Add(ContainedStock);
                        else if (ContainedStock.Item.Grade.Unique)
                            Square.PlaceAsset(ContainedStock);
                    }
                }
            }
        }
        /// <summary>
        /// Creates and generates a character without placing it on the square. The square only sets
        /// the difficulty and context for generation.
        /// </summary>
        public Character NewCharacter(Square Square, Entity Entity)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));

            return CreateCharacter(Square, Entity);
        }

        public void PlaceZoo(IReadOnlyList<Square> SquareList, Zoo Zoo, int MinimumDifficulty, int MaximumDifficulty)
        {
            // ToDistinctList drops repeated squares, so each zoo square gets one pass for floor,
            // fixture, trap and loot.
            var ZooSquareList = SquareList.Where(S => !S.IsObstructed(ignoreCharacter: false)).ToDistinctList();

            foreach (var Square in ZooSquareList)
            {
                if (Zoo.Ground != null)
                    PlaceFloor(Square, Zoo.Ground);

                // PlaceFixture and PlaceTrap each roll 1 in 3 on their own, and their odds are
                // independent of each other.
                if (Zoo.Feature != null && RandomSupport.Hit(Chance.OneIn3))
                    PlaceFixture(Square, Zoo.Feature, Sanctity: null, Divined: false, Broken: false);

                if (Zoo.Device != null && RandomSupport.Hit(Chance.OneIn3))
                    PlaceTrap(Square, Zoo.Device, Revealed: false, Triggered: null);

                // Loot is dropped on every zoo square at the maximum difficulty, before any spawn
                // is placed.
                PlaceLoot(Square, Zoo.Loot, MaximumDifficulty);
            }

            foreach (var Spawn in Zoo.Spawns)
            {
                var SpawnEntityProbability = ProbabilitySupport.ToProbability(Spawn.Entities, E => E.Frequency);

                // A null Count means spawning continues until the squares run out.
                var SpawnCountRemaining = Spawn.Count != null ? (int?)RandomSupport.Roll(Spawn.Count.Value) : null;
                // Each chosen square is removed whether or not a spawn lands on it. Later spawns
                // therefore cannot reuse it, and the count also drops on a failed chance.
                while (ZooSquareList.Count > 0 && (SpawnCountRemaining == null || SpawnCountRemaining > 0))
                {
                    var SelectSquare = RandomSupport.GetRandom(ZooSquareList);

                    if (SelectSquare.Character == null && RandomSupport.Hit(Spawn.Chance))
                    {
                        // A single-entity list skips the weighted draw, so that entity spawns even
                        // when its frequency is 0.
                        var SelectEntity = Spawn.Entities.Count == 1 ? Spawn.Entities[0] : RandomSupport.GetRandomOrNull(SpawnEntityProbability);

                        // An entity list with no weight and no pick falls back to a random
                        // character within the difficulty range.
                        if (SpawnEntityProbability.CheckCount() == 0 || SelectEntity != null)
                        {
                            if (SelectEntity == null)
                                PlaceRandomCharacter(SelectSquare, MinimumDifficulty, MaximumDifficulty);
                            else
                                PlaceSpecificCharacter(SelectSquare, SelectEntity);

                            if (SelectSquare.Character != null && Zoo.AcquireTalent != null)
                                AcquireTalent(SelectSquare.Character, Zoo.AcquireTalent);
                        }
                    }

                    ZooSquareList.Remove(SelectSquare);

                    if (SpawnCountRemaining != null)
                        SpawnCountRemaining -= 1;
                }
            }
        }

        public void AcquireTalent(Character Character, params Property[] PropertyArray)
        {
            foreach (var Property in PropertyArray)
                AcquireTalent(Character, Property);
        }

        /// <summary>
        /// A talent with a parity element is skipped when the character already resists that
        /// element completely. Other talents are always added.
        /// </summary>
        public void AcquireTalent(Character Character, Property Property)
        {
            Inv.Assert.CheckNotNull(Character, nameof(Character));
            Inv.Assert.CheckNotNull(Property, nameof(Property));

            if (Property.ParityElement == null || !Character.HasCompleteResistance(Property.ParityElement)) // cannot acquire immunities.
                Character.AcquiredTalentSet.Add(Property);
        }

        public void ReleaseTalent(Character Character, Property Property)
        {
            Character.AcquiredTalentSet.Remove(Property);
        }

        /// <summary>
        /// The difficulty range comes from the first square only, but the horde is spread across
        /// any square in the list that CanPlaceCharacter accepts.
        /// </summary>
        public void PlaceHorde(IReadOnlyList<Square> SquareList)
        {
            Inv.Assert.CheckNotNull(SquareList, nameof(SquareList));

            if (SquareList.Count > 0)
            {
                var HordeSquare = SquareList[0];
                var HordeMinimum = MinimumDifficulty(HordeSquare);
                var HordeMaximum = MaximumDifficulty(HordeSquare);
                var Horde = RandomHorde(HordeMinimum, HordeMaximum);

                if (Horde != null)
                {
                    PlaceHorde(Horde, HordeMinimum, HordeMaximum, () => SquareList.Where(CanPlaceCharacter).GetRandomOrNull());
                }
            }
        }

        public Party PlaceHorde(Horde Horde, int MinimumDifficulty, int MaximumDifficulty, Func<Square> SquareFunction)
        {
            Inv.Assert.CheckNotNull(Horde, nameof(Horde));
            Inv.Assert.CheckNotNull(SquareFunction, nameof(SquareFunction));
            Inv.Assert.Check(MinimumDifficulty >= 0, "MinimumDifficulty must be zero or more.");
            Inv.Assert.Check(MinimumDifficulty <= MaximumDifficulty, "MaximumDifficulty must be greater than or equal to MinimumDifficulty.");

            var ExtinctEntitySet = Adventure.World.GetExtinctEntities().ToHashSetX();
            // Minions and cavalry outside the range are dropped before counting, so the Length
            // checks below count only squads in range.
            var HordeMinions = Horde.Minions.Where(M => M.Entity.Difficulty >= MinimumDifficulty && M.Entity.Difficulty <= MaximumDifficulty).ToArray();
            var HordeCavalries = Horde.Cavalries.Where(M => M.RiderEntity.Difficulty >= MinimumDifficulty && M.RiderEntity.Difficulty <= MaximumDifficulty && M.SteedEntity.Difficulty >= MinimumDifficulty && M.SteedEntity.Difficulty <= MaximumDifficulty).ToArray();

            var Leader = default(Character);
            if (Horde.LeaderEntity is Entity LeaderEntity && LeaderEntity.Difficulty >= MinimumDifficulty && LeaderEntity.Difficulty <= MaximumDifficulty && !ExtinctEntitySet.Contains(LeaderEntity))
            {
                if (SquareFunction() is Square LeaderSquare)
                {
                    PlaceSpecificCharacter(LeaderSquare, LeaderEntity);

                    Leader = LeaderSquare.Character;
                }
            }
            // A party is made even with a null leader. Minions join only when they have no party
            // yet, while steeds and riders always join.
            var HordeParty = NewParty(Leader);

            foreach (var HordeMinion in HordeMinions)
            {
                if (!ExtinctEntitySet.Contains(HordeMinion.Entity))
                {
                    var MinionCount = RandomSupport.Roll(HordeMinion.NumberDice);

                    // prefer a group of minions to two minions and a horde... and a single minion looks like it escaped the horde.
                    if (MinionCount <= 1 && HordeMinions.Length == 1)
                        MinionCount = 2;

                    for (var SquareIndex = 0; SquareIndex < MinionCount; SquareIndex++)
                    {
                        // must use this approach to produce a random spread of squares rather than adjoining each other.
                        if (SquareFunction() is Square MinionSquare)
                        {
                            // PlaceSpecificCharacter asserts the square is free, so SquareFunction
                            // must yield unoccupied squares. PlaceHorde(SquareList) ensures this
                            // with CanPlaceCharacter.
                            PlaceSpecificCharacter(MinionSquare, HordeMinion.Entity);

                            if (MinionSquare.Character is Character MinionCharacter && MinionCharacter.Party == null)
                                HordeParty.AddAlly(MinionCharacter, Clock.Zero, Delay.Zero, Tactic.Follow);
                        }
                    }
                }
            }

            foreach (var HordeCavalry in HordeCavalries)
            {
                if (!ExtinctEntitySet.Contains(HordeCavalry.RiderEntity) && !ExtinctEntitySet.Contains(HordeCavalry.SteedEntity))
                {
                    var CavalryCount = RandomSupport.Roll(HordeCavalry.NumberDice) + (HordeCavalries.Length == 1 ? 1 : 0); // one extra rider when there is only one cavalry squad.
                    for (var MinionIndex = 0; MinionIndex < CavalryCount; MinionIndex++)
                    {
                        if (SquareFunction() is Square CavalrySquare)
                        {
                            PlaceSpecificCharacter(CavalrySquare, HordeCavalry.SteedEntity);

                            if (CavalrySquare.Character is Character SteedCharacter)
                            {
                                HordeParty.AddAlly(SteedCharacter, Clock.Zero, Delay.Zero, Tactic.Follow);

                                // NewCharacter fully generates the rider but does not place it.
                                var RiderCharacter = NewCharacter(CavalrySquare, HordeCavalry.RiderEntity);
                                if (RiderCharacter != null)
                                {
                                    HordeParty.AddAlly(RiderCharacter, Clock.Zero, Delay.Zero, Tactic.Follow);

                                    // The steed is cleared from the square's character slot so the
                                    // rider can occupy the square and then mount the steed.
                                    CavalrySquare.Character = null;
                                    RiderCharacter.Move(CavalrySquare);

                                    RiderCharacter.Mount(SteedCharacter);
                                }
                            }
                        }
                    }
                }
            }

            // Returns null when nothing was placed. When the leader is null, the party is empty if
            // it has no allies.
            if (HordeParty.IsEmpty)
                return null;

            return HordeParty;
        }

        public Party NewParty(Character Leader)
        {
            return new Party(Leader);
        }

        // used for trap generation and dynamic trap creation.
        public Trap NewTrap(Device Device, bool Revealed, int? Triggered = null)
        {
            Inv.Assert.CheckNotNull(Device, nameof(Device));
            // An explicit Triggered of 0 is accepted and stored. BuildMap treats 0 as unset and
            // rolls a new count for it.
            Inv.Assert.Check(Triggered == null || Device.RepeatDice != null, "Unable to set triggered on a device that is not trigger repeatedly.");

            // A device without repeat dice is given int.MaxValue triggers.
            return new Trap(Device, Triggered ?? (Device.RepeatDice != null ? RandomSupport.Roll(Device.RepeatDice.Value) : int.MaxValue), Revealed);
        }

        public Asset NewRandomAsset(Square Square, Stock Stock = null)
        {
            // A given Stock must be a key from the manifest stock list, or the dictionary lookup
            // throws.
            var ItemProbability = Stock == null ? RandomSupport.GetRandom(StockCheckProbability).ItemProbability : StockCheckDictionary[Stock].ItemProbability;
            var StockItem = ItemProbability.GetRandom();
            // Redraws until the item is not an already generated unique. This assumes every stock
            // keeps at least one non-unique or ungenerated item, or the loop never ends.
            while (StockItem.Grade.Unique && Adventure.World.HasUniqueItem(StockItem))
                StockItem = ItemProbability.GetRandom();

            // Under abolition the item is swapped for its replacement. It returns null when there
            // is no replacement, when the item maps to itself, or when the replacement is itself
            // abolished, so callers must accept a null asset.
            if (Adventure.Abolition && StockItem.IsAbolitionCandidate())
            {
                var ReplaceItem = AbolitionReplacement(StockItem);
                if (ReplaceItem == null || StockItem == ReplaceItem || ReplaceItem.IsAbolitionCandidate())
                    return null; // drop must fail as random item has no suitable replacement.

                StockItem = ReplaceItem;
            }

            // CreateAsset registers a unique and fills in the sanctity, enchantment and any
            // contents.
            return CreateAsset(Square, StockItem);
        }

        public Asset NewEggAsset(Item Item, Egg Egg)
        {
            Inv.Assert.CheckNotNull(Item, nameof(Item));
            Inv.Assert.Check(Item.Type == ItemType.Egg, "Item type must be egg.");
            Inv.Assert.CheckNotNull(Egg, nameof(Egg));

            var Asset = CreateAsset(null, Item);
            Asset.SetEgg(Egg);

            return Asset;
        }

        /// <summary>
        /// Both asserts reject an item that a random draw would have avoided: an already generated
        /// unique, or an abolished item under abolition.
        /// </summary>
        public Asset NewSpecificAsset(Square Square, Item Item, int? Quantity = null)
        {
            Inv.Assert.Check(!Item.Grade.Unique || !Adventure.World.HasUniqueItem(Item), $"Unique '{Item.Name}' must be not be generated more than once.");
            Inv.Assert.Check(!Adventure.Abolition || !Item.IsAbolitionCandidate(), $"Item '{Item.Name}' must not be generated when abolition is enabled.");

            return CreateAsset(Square, Item, Quantity);
        }

        /// <summary>
        /// Marks every character on the map dormant, the same state BuildMap gives the characters
        /// it generates.
        /// </summary>
        public void DormantCharacters(Map Map)
        {
            Inv.Assert.CheckNotNull(Map, nameof(Map));

            foreach (var Character in Map.GetCharacters())
            {
                Character.SetDormant(true);
            }
        }
        public void NameCharacter(Character Character, string Name)
        {
            Inv.Assert.CheckNotNull(Character, nameof(Character));

            Character.SetName(Name);
        }
        public void NeutralCharacter(Character Character)
        {
            Inv.Assert.CheckNotNull(Character, nameof(Character));

            Character.SetNeutral(true);
        }
        public void HostileCharacter(Character Character)
        {
            Inv.Assert.CheckNotNull(Character, nameof(Character));

            Character.SetNeutral(false);
        }
        /// <summary>
        /// Sets the prisoner without marking it deceased. PlaceBoulder does mark its prisoners
        /// deceased.
        /// </summary>
        public void ImprisonCharacter(Square Square, Character Character)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.CheckNotNull(Square.Boulder, nameof(Boulder));
            Inv.Assert.Check(Square.Boulder.Block.Prison != null, "Boulder must be block that is a prison.");
            Inv.Assert.CheckNotNull(Character, nameof(Character));

            Square.Boulder.SetPrisoner(Character);
        }

        public void GainCarriedAsset(Character Character, Asset Asset)
        {
            Inv.Assert.CheckNotNull(Character, nameof(Character));
            Inv.Assert.CheckNotNull(Asset, nameof(Asset));

            if (Asset.Item.Type == ItemType.Coin)
            {
                var PurseEquipment = Character.Inventory.GetEquipment(Manifest.Slots.purse);
                // Coins go to the purse only when it is empty and no carried stack would absorb
                // them.
                if (PurseEquipment.Asset == null && !Character.Inventory.GetCarriedAssets().Any(A => A.CanStack(Asset)))
                    PurseEquipment.EquipAsset(Asset);
                else
                    Character.Inventory.Carried.Add(Asset);
            }
            else
            {
                Character.Inventory.Carried.Add(Asset);
            }
        }
        /// <summary>
        /// The character must be on a square, because the random asset is drawn for that square's
        /// difficulty.
        /// </summary>
        public void GainRandomAsset(Character Character)
        {
            Inv.Assert.CheckNotNull(Character.Square, nameof(Square));

            var CarriedAsset = NewRandomAsset(Character.Square);
            if (CarriedAsset != null)
                GainCarriedAsset(Character, CarriedAsset);
        }
        /// <summary>
        /// A coin asset is taken from the purse only when it is the purse's asset, and otherwise
        /// from the carried items.
        /// </summary>
        public void LoseCarriedAsset(Character Character, Asset Asset)
        {
            Inv.Assert.CheckNotNull(Character, nameof(Character));
            Inv.Assert.CheckNotNull(Asset, nameof(Asset));

            if (Asset.Item.Type == ItemType.Coin)
            {
                var PurseEquipment = Character.Inventory.GetEquipment(Manifest.Slots.purse);
                if (PurseEquipment.Asset == Asset)
                    PurseEquipment.RemoveAsset();
                else
                    Character.Inventory.Carried.Remove(Asset);
            }
            else
            {
                Character.Inventory.Carried.Remove(Asset);
            }
        }

        /// <summary>
        /// Reads the buffer through SyntaxFoundation into a new Quest, resolving against this
        /// generator's manifest.
        /// </summary>
        public Quest ImportQuest(byte[] Buffer)
        {
            Inv.Assert.CheckNotNull(Buffer, nameof(Buffer));

            var Result = new Quest();

            using (var ReadStream = new MemoryStream(Buffer))
                SyntaxFoundation.LoadQuest(Manifest, Result, ReadStream);

            return Result;
        }

        /// <summary>
        /// Parses the text into a character grid through GridSupport.
        /// </summary>
        public Inv.Grid<char> LoadSpecialGrid(string Text)
        {
            Inv.Assert.CheckNotNull(Text, nameof(Text));

            return GridSupport.LoadSpecialGrid(Text);
        }

        /// <summary>
        /// Ring r is GetFrameSquares(r), and the default filter accepts unoccupied squares. Returns
        /// null when no ring up to MaximumRange has a match.
        /// </summary>
        public Square ReducingFindSquare(Square OriginSquare, int MaximumRange, Func<Square, bool> SelectFunc = null)
        {
            Inv.Assert.CheckNotNull(OriginSquare, nameof(OriginSquare));
            Inv.Assert.Check(MaximumRange > 0, "MaximumRange must be more than zero.");

            if (OriginSquare == null)
                return null;

            var Range = MaximumRange;
            var Result = default(Square);
            var SquareFunc = SelectFunc ?? new Func<Square, bool>(S => !S.IsOccupied());

            // The search runs from the outermost ring inward and returns a random match from the
            // first ring that has one.
            while (Result == null && Range >= 1)
            {
                Result = OriginSquare.GetFrameSquares(Range).Where(SquareFunc).GetRandomOrNull();
                Range--;
            }

            return Result;
        }

        /// <summary>
        /// Same ring search as ReducingFindSquare, starting at ring 1.
        /// </summary>
        public Square ExpandingFindSquare(Square OriginSquare, int MaximumRange, Func<Square, bool> SelectFunc = null)
        {
            Inv.Assert.CheckNotNull(OriginSquare, nameof(OriginSquare));
            Inv.Assert.Check(MaximumRange > 0, "MaximumRange must be more than zero.");

            if (OriginSquare == null)
                return null;

            var Range = 1;
            var Result = default(Square);
            var SquareFunc = SelectFunc ?? new Func<Square, bool>(S => !S.IsOccupied());

            // The search runs from the nearest ring outward, so the match is as close as possible.
            while (Result == null && Range <= MaximumRange)
            {
                Result = OriginSquare.GetFrameSquares(Range).Where(SquareFunc).GetRandomOrNull();
                Range++;
            }

            return Result;
        }

        public string GetCharacterName(IReadOnlyList<string> NameList)
        {
            Inv.Assert.CheckNotNull(NameList, nameof(NameList));
            Inv.Assert.Check(NameList.Count > 0, "NameList must have at least one entry.");

            // Names are not reused until every name in the list has been handed out. The list's
            // names are then cleared from the set, and reuse begins again.
            var Result = NameList.Except(NameSet).GetRandomOrNull();
            if (Result == null)
            {
                NameSet.RemoveRange(NameList);
                Result = NameList.GetRandom();
            }

            NameSet.Add(Result);

            return Result;
        }

        public void AssignDialogue(Character Character, Dialogue Dialogue)
        {
            Character.SetDialogue(Dialogue);
        }

        /// <summary>
        /// Under abolition, shops that sell only abolished items are left out.
        /// </summary>
        public IEnumerable<Shop> GetShops()
        {
            return Manifest.Shops.List.Where(S => !Adventure.Abolition || !S.SellsOnlyAbolitionCandidates());
        }

        public IEnumerable<Shrine> GetShrines()
        {
            return Manifest.Shrines.List;
        }

        /// <summary>
        /// Zoos whose difficulty is at most the given difficulty, weighted by Rarity.
        /// </summary>
        public Probability<Zoo> GetZooProbability(int Difficulty)
        {
            return ProbabilitySupport.ToProbability(Manifest.Zoos.List.Where(Z => Difficulty >= Z.Difficulty), Z => Z.Rarity);
        }

        /// <summary>
        /// Wraps a non-blank name in underscores. Null or whitespace comes back unchanged.
        /// </summary>
        public string EscapedModuleTerm(string Name)
        {
            if (String.IsNullOrWhiteSpace(Name))
                return Name;

            return '_' + Name + '_';
        }

        /// <summary>
        /// Builds a new character with no actor, then generates it. Guardians are always neutral,
        /// domestic entities are neutral half the time, and all others are hostile.
        /// </summary>
        internal Character CreateCharacter(Square Square, Entity Entity)
        {
            var Character = new Character((Actor)null);
            Character.SetEntity(Entity);
            Character.SetGender(RandomSupport.GetRandom(Entity.Genders));
            Character.SetGlyph(Entity.Glyph);

            if (Entity.IsGuardian)
                Character.SetNeutral(true);
            else if (Entity.IsDomestic)
                Character.SetNeutral(RandomSupport.Hit(Chance.OneIn2));
            else
                Character.SetNeutral(false);

            // Each tail segment is a full generated character that shares the head's neutrality.
            if (Entity.Tail != null)
            {
                // Each tail is made by a recursive CreateCharacter call, so it is generated in
                // full before being attached.
                var Worm = new Worm(Character);

                foreach (var _ in NumberHelper.NumberSeries(RandomSupport.Roll(Entity.Tail.Length)))
                {
                    var TailCharacter = CreateCharacter(Square, Entity.Tail.Entity);
                    TailCharacter.SetNeutral(Character.Neutral);
                    Worm.AddTail(TailCharacter);
                }
            }

            // The head is generated only after its tails are made and attached.
            GenerateCharacter(Square, Character);

            return Character;
        }
        internal void GenerateCharacter(Square Square, Character Character)
        {
            // These asserts guard against generating a character twice. A second pass would
            // duplicate its loot and recompute its challenge.
            Inv.Assert.Check(!Character.Inventory.HasOwnedAssets(), "Character must not already have owned assets (indicates the character may already be generated).");
            Inv.Assert.Check(Character.Challenge == 0, "Character must not already have an assigned challenge (indicates the character may already be generated).");

            var Entity = Character.Entity;
            var Special = Character.Special;
            var Class = Character.Class;
            // Up to three startups, in entity, special, class order, with null ones dropped. This
            // order decides which punishment and affliction win.
            var StartupArray = new Startup[] { Entity?.Startup, Special?.Startup, Class?.Startup }.ExceptNull().ToArray();

            // Challenge becomes non-zero here. GenerateAsset tests Challenge == 0 to decide
            // whether a corpse character still needs generating.
            Character.SetChallenge(Entity.Challenge);

            ConcealCharacter(Square, Character, Entity);

            foreach (var Startup in StartupArray)
            {
                // Across Entity, Special and Class startups, the first punishment and the first
                // affliction found win. Later ones are ignored.
                if (Startup.Punishment != null && !Character.IsPunished())
                    Character.SetPunished(Startup.Punishment);

                if (Startup.Affliction != null && !Character.IsAfflicted())
                    Character.SetAfflicted(Startup.Affliction);
            }

            // Acquired talents from every startup are added, each distinct talent once.
            Character.AcquiredTalentSet.AddRange(StartupArray.SelectMany(S => S.Acquisitions).Distinct());

            Character.CurrentForm.Initialise(Manifest.Attributes.List);

            if (Class != null)
            {
                // Each ability is rolled as four d6 with the lowest dropped, giving a range of 3
                // to 18 before the entity limit is applied.
                foreach (var Ability in Character.CurrentForm.Abilities)
                    Ability.Score = DropLowest(RandomSupport.Roll(FourD6Array)).Sum();

                // favour the leading distributions of the class with the best scores.
                var DistributionArray = Class.Distributions.Select(D => Character.CurrentForm[D]).ToArray();
                // The first three and last three distributions may overlap when the class lists
                // fewer than six. A shared ability may then swap with itself, which changes
                // nothing.
                var LeadingArray = DistributionArray.Take(3).ToArray();
                var TrailingArray = DistributionArray.Reverse().Take(3).ToArray();

                // Each leading ability takes the higher score from each trailing ability in turn.
                // The leading three end up holding the best of these six scores, and the trailing
                // three keep the lower ones.
                foreach (var LeadingAbility in LeadingArray)
                {
                    // Example: leading 10, 12, 9 against trailing 15, 8, 16. The leading abilities
                    // end as 16, 15, 12 and the trailing ones as 10, 8, 9, the best three of the
                    // six scores.
                    foreach (var TrailingAbility in TrailingArray)
                    {
                        if (TrailingAbility.Score > LeadingAbility.Score)
                        {
                            var SwapScore = LeadingAbility.Score;
                            LeadingAbility.Score = TrailingAbility.Score;
                            TrailingAbility.Score = SwapScore;
                        }
                    }
                }

                // cap each score at the entity limit and redistribute the excess.
                var ExcessScore = 0;
                foreach (var Ability in Character.CurrentForm.Abilities)
                {
                    var LimitScore = Entity.LimitForm[Ability.Attribute].Score;
                    if (Ability.Score > LimitScore)
                    {
                        ExcessScore += Ability.Score - LimitScore;
                        Ability.Score = LimitScore;
                    }
                }

                // Excess is handed back in distribution order, so the class's leading abilities
                // are topped up first. Excess left when every listed ability is at its limit is
                // lost.
                foreach (var Ability in DistributionArray)
                {
                    if (ExcessScore <= 0)
                        break;

                    // Example: a limit of 18 with a score of 15 gives 3 spare points. With 5
                    // excess pooled, 3 go here and 2 carry on to the next distribution.
                    var SpareScore = Entity.LimitForm[Ability.Attribute].Score - Ability.Score;
                    if (SpareScore > 0)
                    {
                        var AddScore = Math.Min(SpareScore, ExcessScore);
                        ExcessScore -= AddScore;
                        Ability.Score += AddScore;
                    }
                }
            }
            else
            {
                // Without a class, the scores come straight from the entity's default form, with
                // no roll.
                foreach (var Ability in Character.CurrentForm.Abilities)
                    Ability.Score = Entity.DefaultForm[Ability.Attribute].Score;
            }

            // The maximum form is copied from the scores just set.
            Character.MaximumForm.Assign(Character.CurrentForm);

            // A class character always starts at level 1. Otherwise a preset level wins, and then
            // the entity level. The level is reset to 0 and rebuilt one level at a time, so
            // AdvanceLevel sees each level number in order.
            var StartLevel = Class != null ? 1 : Character.Level > 0 ? Character.Level : Entity.Level;
            Character.SetLevel(0);
            // Experience is set for the start level before any advancing, so it is fixed by the
            // start level and not by the loop below.
            Character.SetExperience(StartLevel > 0 ? Manifest.Levelling.GetExperienceEntry(StartLevel) : 0);
            // The meters are zeroed so that the advances below build the totals from nothing.
            Character.Life.Set(0, 0);
            Character.Mana.Set(0, 0);

            // A level 0 character gets a single base roll instead of level advances. Life is at
            // least 1 and mana is at least 0 after the constitution or wisdom rank is added.
            if (StartLevel == 0)
            {
                var LifeBase = Entity.LifeAdvancement.HardBase ?? RandomSupport.Roll(Entity.LifeAdvancement.LevelDice);
                // Example: a life base of 4 with constitution rank -2 gives 2. With rank -5 it
                // gives 1.
                Character.Life.Advance(Math.Max(1, LifeBase + Character.CurrentForm[Manifest.Attributes.constitution].GetModifier().GetRank()));

                var ManaBase = Entity.ManaAdvancement.HardBase ?? RandomSupport.Roll(Entity.ManaAdvancement.LevelDice);
                Character.Mana.Advance(Math.Max(0, ManaBase + Character.CurrentForm[Manifest.Attributes.wisdom].GetModifier().GetRank()));
            }
            else
            {
                for (var LevelIndex = 1; LevelIndex <= StartLevel; LevelIndex++)
                {
                    Character.SetLevel(Character.Level + 1);
                    // Capped is false, so generation never trims the gains to the life or mana
                    // limit. Example: a level 3 entity advances at levels 1, 2 and 3.
                    AdvanceLevel(Character, false);
                }
            }

            // Reset after advancing. Advance raised the totals, and this brings the current values
            // up to them.
            Character.Life.Reset();
            Character.Mana.Reset();

            ResetNutrition(Character);
            ResetKarma(Character);

            var SkillAbolished = false;
            // Competencies are rebuilt from nothing. Each skill takes the highest qualification
            // any startup grants, and a grant never lowers one.
            Character.RemoveCompetencies();

            foreach (var Startup in StartupArray)
            {
                foreach (var Graduation in Startup.Graduations)
                {
                    // An abolished skill is not granted, but the flag is recorded. Skills tied to
                    // replacement items can then be given at the lowest qualification once loot is
                    // in.
                    if (Adventure.Abolition && Graduation.Skill.AbolitionCandidate)
                    {
                        SkillAbolished = true;
                    }
                    else
                    {
                        var Competency = Character.ForceCompetency(Graduation.Skill, null);
                        if (Competency.Rating < Graduation.Qualification.Rating)
                            Competency.Set(Graduation.Qualification);
                    }
                }
            }

            var ExerciseSkillList = StartupArray.Select(S => S.ExerciseSkill).ExceptNull().ToList();
            foreach (var ExerciseSkill in ExerciseSkillList)
            {
                var Competency = Character.ForceCompetency(ExerciseSkill, null);

                // Each exercise skill goes up one qualification, or starts at the first
                // qualification if it was unheld. At the top qualification the next one is null
                // and the skill stays where it is.
                var Qualification = Competency.Qualification;
                if (Qualification == null)
                    Qualification = Manifest.Qualifications.First;
                else
                    Qualification = Qualification.Index + 1 < Manifest.Qualifications.List.Count ? Manifest.Qualifications.List[Qualification.Index + 1] : null;

                if (Qualification != null)
                    Competency.Set(Qualification);
            }

            foreach (var Startup in StartupArray)
            {
                if (Startup.AbuseSkillCategory != null)
                {
                    // An abuse removes one random competency from the named category. If that
                    // category has none, it removes one from any other category. Exercise skills
                    // are never removed.
                    var AbuseCompetency = RandomSupport.GetRandomOrNull(Character.Competencies.Where(C => C.Skill.Category == Startup.AbuseSkillCategory.Value && !ExerciseSkillList.Contains(C.Skill)));
                    if (AbuseCompetency == null)
                        AbuseCompetency = RandomSupport.GetRandomOrNull(Character.Competencies.Where(C => C.Skill.Category != Startup.AbuseSkillCategory.Value && !ExerciseSkillList.Contains(C.Skill)));

                    if (AbuseCompetency != null)
                        Character.RemoveCompetency(AbuseCompetency.Skill);
                }
            }

            // Each grimoire picks spells not yet learned. Once every spell in it is known, further
            // rolls learn nothing.
            foreach (var Grimoire in StartupArray.SelectMany(S => S.Grimoires))
            {
                var SpellCount = RandomSupport.Roll(Grimoire.RepeatDice);
                for (var SpellIndex = 0; SpellIndex < SpellCount; SpellIndex++)
                {
                    var Spell = RandomSupport.GetRandomOrNull(Grimoire.Spells.Except(Character.Knowledge.GetLearnedSpells()));
                    if (Spell != null)
                        Character.Knowledge.LearnSpell(Spell, 1);
                }
            }

            foreach (var Loot in StartupArray.Select(S => S.Loot))
            {
                // Each startup's loot is generated as startup loot at the entity's difficulty.
                // GenerateLoot already drops zero-quantity assets.
                foreach (var LootAsset in GenerateLoot(Character, Square, Loot, true, Entity.Difficulty))
                    GainCarriedAsset(Character, LootAsset);
            }

            // This runs after loot is gained, so that only carried abolition replacement items
            // grant their skills.
            if (SkillAbolished)
            {
                foreach (var Asset in Character.Inventory.GetCarriedAssets())
                {
                    if (IsAbolitionReplacement(Asset.Item))
                    {
                        foreach (var Skill in Asset.Item.GetSkills())
                            Character.ForceCompetency(Skill, Manifest.Qualifications.First);
                    }
                }
            }

            foreach (var Startup in StartupArray)
            {
                if (Startup.Recognitions != null)
                {
                    foreach (var Item in Startup.Recognitions)
                        Character.Knowledge.DiscoverItem(Item);
                }
            }

            if (Special != null && Special.Transformations.Count > 0)
            {
                // Each transformation entity is marked as encountered, so the character knows its
                // forms from the start.
                foreach (var Transformation in Special.Transformations)
                    Character.Knowledge.EncounterEntity(Transformation);
            }

            // Outfitting comes last so that skills such as dual wielding are already set when
            // equipment is chosen.
            OutfitCharacter(Character);
        }
        internal bool NeutraliseCharacter(Character Character, bool Neutral)
        {
            // Neutrality is always set on a worm's head and copied to its tails. The return value
            // is true only when it changed.
            var HeadCharacter = Character.IsWormTail() ? Character.Worm.Head : Character;

            var Result = HeadCharacter.Neutral != Neutral;
            if (Result)
            {
                // The pending decision is cancelled before the neutrality changes.
                HeadCharacter.Decision.Cancel();
                HeadCharacter.SetNeutral(Neutral);

                if (HeadCharacter.IsWormHead())
                {
                    foreach (var TailCharacter in HeadCharacter.Worm.Tails)
                        TailCharacter.SetNeutral(Neutral);
                }
            }

            return Result;
        }
        /// <summary>
        /// A character with the InspireAggression property is never concealed. Hiding entities get
        /// a plain Concealed, and mimics get a disguise from MimicConcealed.
        /// </summary>
        internal void ConcealCharacter(Square Square, Character Character, Entity CharacterEntity)
        {
            if (!Engine.PropertyLookup.InspireAggression.Found(Engine.GetPropertySet(Character)))
            {
                if (CharacterEntity.IsHiding())
                    Character.SetConcealed(new Concealed());
                else if (CharacterEntity.IsMimicking())
                    Character.SetConcealed(MimicConcealed(Square, CharacterEntity));
            }
        }
        /// <summary>
        /// The asset starts mundane, and GenerateAsset then picks its real sanctity.
        /// </summary>
        internal Asset CreateAsset(Square Square, Item Item, int? Quantity = null, Character Character = null, Sanctity OverrideSanctity = null)
        {
            var Asset = new Asset(Item, Manifest.Sanctities.Mundane, Quantity, Character);

            GenerateAsset(Square, Asset, OverrideSanctity);

            return Asset;
        }
        internal void GenerateAsset(Square Square, Asset Asset, Sanctity OverrideSanctity = null)
        {
            var Item = Asset.Item;

            // A unique is registered when its asset is generated, so later draws exclude it.
            if (Item.Grade.Unique)
                Adventure.World.MakeUniqueItem(Item);

            // An override comes first, then the item's default sanctity. Only assets that hold a
            // sanctity get a random one, and all others are mundane.
            var Sanctity = OverrideSanctity ?? Item.DefaultSanctity ?? (Asset.HasSanctity ? RandomSanctity() : Manifest.Sanctities.Mundane);
            Asset.SetSanctity(Sanctity);

            if (Item.HasEnchantment())
            {
                // One in eight blessed items get +1 to +3, and one in eight cursed items get -1 to
                // -3. All others are set to zero.
                if (Sanctity.IsPositive && RandomSupport.Hit(Chance.OneIn8))
                    Asset.SetEnchantment(Modifier.FromRank(RandomSupport.Roll(DiceExtension.d3(1))));
                else if (Sanctity.IsNegative && RandomSupport.Hit(Chance.OneIn8))
                    Asset.SetEnchantment(Modifier.FromRank(-RandomSupport.Roll(DiceExtension.d3(1))));
                else
                    Asset.SetEnchantment(Modifier.Zero);
            }

            // With no square, eggs, tins and random corpses are left unset, because their entity
            // draws need the square's difficulty.
            if (Item.Type == ItemType.Egg && Square != null)
                Asset.SetEgg(RandomEgg(Square));

            if (Item.Type == ItemType.Tin && Square != null)
                Asset.SetTin(RandomTin(Square));

            if (Item.Type == ItemType.Corpse && Square != null)
            {
                // A corpse asset with no character gets a random body. One holding a living
                // character is generated first if its challenge is still 0, then snuffed.
                var BodyCharacter = Asset.Character;
                if (BodyCharacter == null)
                {
                    var BodyEntity = RandomCorpse(Square, Item);
                    BodyCharacter = BodyEntity != null ? CreateCharacter(Square, BodyEntity) : null;

                    if (BodyCharacter != null)
                    {
                        SnuffCharacter(BodyCharacter);
                        Asset.SetCharacter(BodyCharacter);
                    }
                }
                else if (!BodyCharacter.Deceased)
                {
                    if (BodyCharacter.Challenge == 0)
                        GenerateCharacter(Square, BodyCharacter);

                    SnuffCharacter(BodyCharacter);
                }
            }

            // A preserving container is filled with corpses, each backed by its own snuffed
            // character. The count uses the same ContainedDice as StockContainer.
            if (Asset.Container != null && Asset.Item.Storage.Preservation)
            {
                foreach (var _ in NumberHelper.NumberSeries(RandomSupport.Roll(Item.Storage.ContainedDice)))
                {
                    var PreservedEntity = RandomCorpse(Square, null);
                    if (PreservedEntity != null)
                    {
                        var PreservedCharacter = CreateCharacter(Square, PreservedEntity);
                        if (PreservedCharacter != null)
                        {
                            SnuffCharacter(PreservedCharacter);

                            Asset.Container.Stash.Add(new Asset(PreservedEntity.Corpse.Item, Manifest.Sanctities.Mundane, null, PreservedCharacter));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Extinct entities may still appear in tins, since ExceptExtinct is false.
        /// </summary>
        internal Entity RandomTin(Square Square)
        {
            return RandomEntity(MinimumDifficulty(Square), MaximumDifficulty(Square), E => E.MayDropCorpse(), ExceptExtinct: false);
        }
        /// <summary>
        /// Eggs are weighted by the hatchling's frequency and filtered to the square's difficulty.
        /// Returns null when none fit.
        /// </summary>
        internal Egg RandomEgg(Square Square)
        {
            var MinDifficulty = MinimumDifficulty(Square);
            var MaxDifficulty = MaximumDifficulty(Square);

            return RandomSupport.GetRandomOrNull(ProbabilitySupport.ToProbability(Manifest.Eggs.List.Where(E => E.Hatchling.Difficulty >= MinDifficulty && E.Hatchling.Difficulty <= MaxDifficulty), E => E.Hatchling.Frequency));
        }
        /// <summary>
        /// The entity's own concealment wins when any part is set. Otherwise the disguise steps up
        /// by size, falling through when a list is empty: coin, container, feature, block, then
        /// barrier. Larger than gigantic gets nothing.
        /// </summary>
        internal Concealed MimicConcealed(Square Square, Entity Entity)
        {
            var MimicItem = Entity.Concealment?.MimicItem;
            var MimicBarrier = Entity.Concealment?.MimicBarrier;
            var MimicBlock = Entity.Concealment?.MimicBlock;
            var MimicFeature = Entity.Concealment?.MimicFeature;

            if (MimicItem == null && MimicFeature == null && MimicBlock == null && MimicBarrier == null)
            {
                // the larger the entity, the larger the disguise.
                MimicItem = Entity.Size <= Size.Small ? RandomSupport.GetRandomOrNull(CoinItems) : Entity.Size <= Size.Medium ? RandomSupport.GetRandomOrNull(ContainerItems) : null;

                if (MimicItem == null)
                    MimicFeature = Entity.Size <= Size.Large ? RandomSupport.GetRandomOrNull(Manifest.Features.List) : null;

                if (MimicItem == null && MimicFeature == null)
                    MimicBlock = Entity.Size <= Size.Huge ? Square?.GetBlock() ?? RandomSupport.GetRandom(Manifest.Blocks.List) : null;

                if (MimicItem == null && MimicFeature == null && MimicBlock == null)
                    MimicBarrier = Entity.Size <= Size.Gigantic ? Square?.GetBarrier() ?? RandomSupport.GetRandom(Manifest.Barriers.List) : null;
            }

            return new Concealed(MimicItem, MimicFeature, MimicBlock, MimicBarrier);
        }
        /// <summary>
        /// A lazy iterator: nothing is generated until the caller enumerates it, and each new
        /// enumeration rolls again and registers its uniques.
        /// </summary>
        internal IEnumerable<Asset> GenerateLoot(Character Character, Square Square, Loot Loot, bool IsStartup, int Difficulty)
        {
            foreach (var Kit in Loot.Kits)
            {
                var Count = RandomSupport.Roll(Kit.RepeatDice);
                var RepeatItemList = new Inv.DistinctList<Item>();

                for (var Repeat = 0; Repeat < Count; Repeat++)
                {
                    // Each repeat rolls IssueChance on its own, so a kit can issue fewer items
                    // than Count.
                    if (!RandomSupport.Hit(Kit.IssueChance))
                        continue;

                    Item KitItem;
                    if (Kit.Items.Count == 1)
                    {
                        KitItem = Kit.Items[0];
                    }
                    else
                    {
                        // An empty kit list draws from every manifest item, weighted by rarity.
                        IEnumerable<Item> CandidateItems = Kit.Items.Count == 0 ? Manifest.Items.List : Kit.Items;

                        // An item already drawn for this kit is excluded, so repeats within a kit
                        // give distinct items. An empty item list means any manifest item.
                        KitItem = RandomSupport.GetRandomOrNull(ProbabilitySupport.ToProbability(CandidateItems.Except(RepeatItemList).Except(Adventure.World.GetUniqueItems()), I => I.Rarity));
                        if (KitItem != null)
                            RepeatItemList.Add(KitItem);
                    }

                    Entity TinEntity = null;

                    // starting food that cannot be eaten is swapped for something edible.
                    if (IsStartup && Character != null && KitItem != null && KitItem.Type == ItemType.Food && !Character.CanIngest(KitItem.Material))
                    {
                        // Inedible starting food is swapped for the most nourishing edible food
                        // that does not exceed the original's nutrition. If none qualifies, the
                        // least nourishing food is used.
                        var FoodArray = Manifest.Items.List.Where(I => I.Type == ItemType.Food && !I.Grade.Unique && I.Rarity > 0 && Character.CanIngest(I.Material)).OrderByDescending(I => I.Nutrition).ToArray();

                        if (FoodArray.Length == 0)
                        {
                            var DietAnatomy = Character.GetDiet().SpecificAnatomy;
                            if (DietAnatomy != null)
                            {
                                var TinEntityArray = Manifest.Entities.List.Where(E => E.IsEncounter && E.Frequency > 0 && E.MayDropCorpse() && E.Figure.Has(DietAnatomy) && E.Conveyance.Effects.Count == 0).OrderByDescending(E => E.Weight).ToArray();

                                foreach (var CandidateEntity in TinEntityArray)
                                {
                                    // With no edible food, a tin of the heaviest suitable entity
                                    // whose tin nutrition fits is chosen. The lightest entity is
                                    // the fallback.
                                    if (Rules.TinNutrition(CandidateEntity.Weight) <= KitItem.Nutrition || CandidateEntity == TinEntityArray.Last())
                                    {
                                        TinEntity = CandidateEntity;
                                        break;
                                    }
                                }

                                if (TinEntity != null)
                                    KitItem = RandomSupport.GetRandomOrNull(TinItems);
                            }
                        }
                        else
                        {
                            foreach (var FoodItem in FoodArray)
                            {
                                if (FoodItem.Nutrition <= KitItem.Nutrition || FoodItem == FoodArray.Last())
                                {
                                    KitItem = FoodItem;
                                    break;
                                }
                            }
                        }
                    }

                    // This unique check also covers the single-item path, which skips the
                    // exclusion above.
                    if (KitItem != null && (!KitItem.Grade.Unique || !Adventure.World.HasUniqueItem(KitItem)))
                    {
                        var QuantityDice = Kit.QuantityDice;

                        if (Adventure.Abolition && KitItem.IsAbolitionCandidate())
                        {
                            var ReplaceItem = AbolitionReplacement(KitItem);
                            // With no replacement, this repeat is skipped and the loop moves on.
                            if (ReplaceItem == null)
                                continue;

                            if (KitItem != ReplaceItem)
                            {
                                KitItem = ReplaceItem;
                                // A replacement item rolls its own bundle quantity, because the
                                // kit's dice were meant for the old item.
                                QuantityDice = ReplaceItem.BundleDice ?? Dice.One;
                            }
                        }

                        // A coin kit with zero quantity dice rolls a difficulty-based coin amount.
                        var Quantity = KitItem.Type == ItemType.Coin && QuantityDice == Dice.Zero ? RandomCoinQuantity(Square, Difficulty) : RandomSupport.Roll(QuantityDice);
                        // A kit sanctity applies only to items that hold a sanctity. Class startup
                        // loot is otherwise forced mundane, and everything else gets null so
                        // GenerateAsset decides.
                        var KitSanctity = Kit.Sanctity != null && KitItem.HasSanctity ? Kit.Sanctity : IsStartup && Character.Class != null ? Manifest.Sanctities.Mundane : null;

                        var KitAsset = CreateAsset(Square, KitItem, Quantity, null, KitSanctity);

                        // Kit enchantments win. Otherwise, class startup gear that takes an
                        // enchantment gets +1 to +3.
                        if (Kit.Enchantments.Count > 0)
                            KitAsset.SetEnchantment(RandomSupport.GetRandom(Kit.Enchantments).Modifier);
                        else if (IsStartup && KitItem.HasEnchantment() && Character.Class != null)
                            KitAsset.SetEnchantment(Modifier.FromRank(RandomSupport.Roll(DiceExtension.d3(1))));

                        if (TinEntity != null)
                            KitAsset.SetTin(TinEntity);

                        // Assets with zero quantity are dropped.
                        if (KitAsset.Quantity > 0)
                            yield return KitAsset;
                    }
                }
            }
        }
        /// <summary>
        /// The level must already be the new level, because LifeIncrease and ManaIncrease read
        /// Character.Level to use hard bases at level 1.
        /// </summary>
        internal void AdvanceLevel(Character Character, bool Capped)
        {
            void AdvanceMeters(bool ForceNatural)
            {
                var LifeAdvance = LifeIncrease(Character, ForceNatural);
                var ManaAdvance = ManaIncrease(Character, ForceNatural);
                var LifeMeter = ForceNatural ? Character.Life : Character.GetLife();
                var ManaMeter = ForceNatural ? Character.Mana : Character.GetMana();

                if (Capped)
                {
                    var LifeLimit = GetLifeLimit(Character, ForceNatural);
                    // When capped, the gain is cut to the life or mana limit. A negative result
                    // skips the advance.
                    if (LifeMeter.Total + LifeAdvance > LifeLimit)
                        LifeAdvance = LifeLimit - LifeMeter.Total;

                    var ManaLimit = GetManaLimit(Character, ForceNatural);
                    if (ManaMeter.Total + ManaAdvance > ManaLimit)
                        ManaAdvance = ManaLimit - ManaMeter.Total;
                }

                if (LifeAdvance > 0)
                {
                    // The gain goes through Advance and Increment on the same meter, so the total
                    // and the current value both go up.
                    LifeMeter.Advance(LifeAdvance);
                    LifeMeter.Increment(LifeAdvance);
                }

                if (ManaAdvance > 0)
                {
                    ManaMeter.Advance(ManaAdvance);
                    ManaMeter.Increment(ManaAdvance);
                }
            }

            AdvanceMeters(true);

            // A polymorphed character advances both its natural meters and its current form.
            if (Character.IsPolymorphed())
                AdvanceMeters(false);
        }
        /// <summary>
        /// A fresh increase is rolled to take away, so the loss need not match what was gained at
        /// that level.
        /// </summary>
        internal void RegressLevel(Character Character)
        {
            void RegressMeters(bool ForceNatural)
            {
                var LifeMeter = ForceNatural ? Character.Life : Character.GetLife();
                var ManaMeter = ForceNatural ? Character.Mana : Character.GetMana();

                var LifeRegress = LifeIncrease(Character, ForceNatural);
                LifeMeter.Regress(LifeRegress);
                LifeMeter.Decrement(LifeRegress);
                // Regression never brings life below 1.
                if (LifeMeter.IsEmpty())
                    LifeMeter.Set(1);

                var ManaRegress = ManaIncrease(Character, ForceNatural);
                ManaMeter.Regress(ManaRegress);
                ManaMeter.Decrement(ManaRegress);
                // Mana that reaches empty is set to 0, while life is held at 1.
                if (ManaMeter.IsEmpty())
                    ManaMeter.Set(0);
            }

            RegressMeters(true);

            if (Character.IsPolymorphed())
                RegressMeters(false);
        }
        /// <summary>
        /// Example: level 3, constitution 14 with rank +2, entity only, no hard base, d8. The first
        /// level adds 10, the later levels add 2 * 10, for a total of 44.
        /// </summary>
        internal int GetLifeLimit(Character Character, bool ForceNatural)
        {
            var Entity = ForceNatural ? Character.Entity : Character.GetEntity();
            var Special = ForceNatural ? Character.Special : Character.GetSpecial();
            var Class = ForceNatural ? Character.Class : Character.GetClass();
            var Form = ForceNatural ? Character.CurrentForm : Character.GetActiveForm(false);

            var Result = Form[Manifest.Attributes.constitution].Score;
            var Rank = Form[Manifest.Attributes.constitution].GetModifier().GetRank();

            if (Character.Level == 0)
            {
                // The limit assumes the best roll at each level. Level 1 uses the hard base or the
                // maximum die, and later levels use the maximum dice, each plus the rank and with
                // a minimum of 1.
                Result += Math.Max(1, (Entity.LifeAdvancement.HardBase ?? Entity.LifeAdvancement.LevelDice.AsPotential().Maximum) + Rank);
            }
            else
            {
                var FirstLevel = Rank;
                if (Entity != null)
                    FirstLevel += Entity.LifeAdvancement.HardBase ?? Entity.LifeAdvancement.LevelDice.AsPotential().Maximum;
                if (Special != null)
                    FirstLevel += Special.LifeAdvancement.HardBase ?? Special.LifeAdvancement.LevelDice.AsPotential().Maximum;
                if (Class != null)
                    FirstLevel += Class.LifeAdvancement.HardBase ?? Class.LifeAdvancement.LevelDice.AsPotential().Maximum;

                Result += Math.Max(1, FirstLevel);

                if (Character.Level > 1)
                {
                    var NextLevel = Rank;
                    if (Entity != null)
                        NextLevel += Entity.LifeAdvancement.LevelDice.AsPotential().Maximum;
                    if (Special != null)
                        NextLevel += Special.LifeAdvancement.LevelDice.AsPotential().Maximum;
                    if (Class != null)
                        NextLevel += Class.LifeAdvancement.LevelDice.AsPotential().Maximum;

                    Result += (Character.Level - 1) * Math.Max(1, NextLevel);
                }
            }

            return Result;
        }
        /// <summary>
        /// Same shape as GetLifeLimit, but on wisdom, and each step has a floor of 0 instead of 1.
        /// </summary>
        internal int GetManaLimit(Character Character, bool ForceNatural)
        {
            var Entity = ForceNatural ? Character.Entity : Character.GetEntity();
            var Special = ForceNatural ? Character.Special : Character.GetSpecial();
            var Class = ForceNatural ? Character.Class : Character.GetClass();
            var Ability = (ForceNatural ? Character.CurrentForm : Character.GetActiveForm(false))[Manifest.Attributes.wisdom];

            var Result = Ability.Score;
            var Rank = Ability.GetModifier().GetRank();

            if (Character.Level == 0)
            {
                Result += Math.Max(0, (Entity.ManaAdvancement.HardBase ?? Entity.ManaAdvancement.LevelDice.AsPotential().Maximum) + Rank);
            }
            else
            {
                var FirstLevel = Rank;
                if (Entity != null)
                    FirstLevel += Entity.ManaAdvancement.HardBase ?? Entity.ManaAdvancement.LevelDice.AsPotential().Maximum;
                if (Special != null)
                    FirstLevel += Special.ManaAdvancement.HardBase ?? Special.ManaAdvancement.LevelDice.AsPotential().Maximum;
                if (Class != null)
                    FirstLevel += Class.ManaAdvancement.HardBase ?? Class.ManaAdvancement.LevelDice.AsPotential().Maximum;

                Result += Math.Max(0, FirstLevel);

                if (Character.Level > 1)
                {
                    var NextLevel = Rank;
                    if (Entity != null)
                        NextLevel += Entity.ManaAdvancement.LevelDice.AsPotential().Maximum;
                    if (Special != null)
                        NextLevel += Special.ManaAdvancement.LevelDice.AsPotential().Maximum;
                    if (Class != null)
                        NextLevel += Class.ManaAdvancement.LevelDice.AsPotential().Maximum;

                    Result += (Character.Level - 1) * Math.Max(0, NextLevel);
                }
            }

            return Result;
        }
        /// <summary>
        /// Nutrition is set to the rules' initial score, with the appetite found for that score.
        /// </summary>
        internal void ResetNutrition(Character Character)
        {
            Character.Nutrition.Set(Manifest.Appetites.Find(Rules.InitialNutritionScore), Rules.InitialNutritionScore);
        }
        /// <summary>
        /// Karma is set to the rules' initial score, with the standing found for that score.
        /// </summary>
        internal void ResetKarma(Character Character)
        {
            Character.Karma.Set(Manifest.Standings.Find(Rules.InitialKarmaScore), Rules.InitialKarmaScore);
        }
        /// <summary>
        /// Types with a fixed slot in ItemTypeSlotArray use it. The switch handles the rest, and
        /// unlisted types throw.
        /// </summary>
        internal Slot GetSlot(Character Character, Item Item)
        {
            var Slots = Manifest.Slots;

            var Result = Slots.ItemTypeSlotArray[Item.Type];
            if (Result == null)
            {
                switch (Item.Type)
                {
                    case ItemType.MeleeWeapon:
                    case ItemType.ReachWeapon:
                    case ItemType.RangedWeapon:
                    case ItemType.Device:
                    case ItemType.Instrument:
                    case ItemType.Tool:
                    case ItemType.Bag:
                    case ItemType.Chest:
                        Result = Item.Weapon != null && Item.Weapon.TwoHanded ? Slots.both_hands : Slots.main_hand;
                        break;

                    case ItemType.Ring:
                        // A ring goes on the left hand first, then the right. The right is used
                        // even if it is already occupied.
                        Result = !Character.Inventory.HasEquipment(Slots.left_ring) ? Slots.left_ring : Slots.right_ring;
                        break;

                    default:
                        throw new Exception("ItemType not handled: " + Item.Type.ToString());
                }
            }

            return Result;
        }
        internal bool CanEquip(Character Character, Slot Slot)
        {
            return AskEquip(Character, Slot) == null;
        }
        /// <summary>
        /// Returns the absence text for the first missing anatomy that has one, and null means the
        /// slot can be equipped. A missing anatomy with no absence text does not block equipping.
        /// </summary>
        internal string AskEquip(Character Character, Slot Slot)
        {
            string Result = null;

            // An animated asset skips the anatomy check for the quiver slot.
            if (Slot.RequiresAnatomies.Count > 0 && (Slot != Manifest.Slots.quiver || !Character.IsAnimatedAsset()))
            {
                var Figure = Character.GetFigure();

                foreach (var Anatomy in Slot.RequiresAnatomies)
                {
                    if (!Figure.Has(Anatomy))
                    {
                        Result = Translation.GetAbsenceText(Anatomy);
                        if (Result != null)
                            break;
                    }
                }
            }

            return Result;
        }
        internal void PlaceSpecificDoor(Square Square, Func<Door> Function)
        {
            Inv.Assert.CheckNotNull(Square, nameof(Square));
            Inv.Assert.Check(Square.Passage == null, "Door must not be placed on a square with a passage.");

            var Door = Function();

            Inv.Assert.CheckNotNull(Door, nameof(Door));
            Inv.Assert.CheckNotNull(Door.Gate, nameof(Door.Gate));

            // Placing a door removes any wall. A floor is first taken from the wall's underlay,
            // because a door needs a floor.
            if (Square.Wall != null)
            {
                if (Square.Floor == null)
                    Square.SetFloor(new Floor(Square.Wall.Barrier.Underlay));

                Square.SetWall(null);
            }

            // A square with neither a wall nor a floor fails here.
            Inv.Assert.Check(Square.Floor != null, "Door must be placed on a square with a floor.");

            Square.SetDoor(Door);
        }

        /// <summary>
        /// Example: players at levels 3 and 7 on a difficulty 0 square give 7, so the range is 1 to
        /// 7.
        /// </summary>
        private int GetDifficulty(Square Square)
        {
            var Result = Square.GetDifficulty();

            // A map or square with difficulty 0 falls back to the highest player level. With no
            // players the value stays 0, so the minimum and maximum difficulty are both 0.
            if (Result == 0 && Adventure.PlayerList.Count > 0)
                return Adventure.GetActors().Max(A => A.Character.Level);

            return Result;
        }
        private int GetDifficulty(Map Map)
        {
            var Result = Map.Difficulty;

            if (Result == 0 && Adventure.PlayerList.Count > 0)
                return Adventure.GetActors().Max(A => A.Character.Level);

            return Result;
        }
        /// <summary>
        /// Example: level 2, constitution rank +1, an entity d8 rolling 6 and a class d10 rolling 4
        /// give 11.
        /// </summary>
        private int LifeIncrease(Character Character, bool ForceNatural)
        {
            var Entity = ForceNatural ? Character.Entity : Character.GetEntity();
            var Class = ForceNatural ? Character.Class : Character.GetClass();
            var Special = ForceNatural ? Character.Special : Character.GetSpecial();

            // Level 1 uses a hard base when one is set. Other levels always roll the dice. Life
            // gains at least 1 and mana at least 0.
            var Result = Character.GetActiveForm(ForceNatural)[Manifest.Attributes.constitution].GetModifier().GetRank();

            if (Character.Level == 1)
            {
                if (Entity != null)
                    Result += Entity.LifeAdvancement.HardBase ?? RandomSupport.Roll(Entity.LifeAdvancement.LevelDice);
                if (Special != null)
                    Result += Special.LifeAdvancement.HardBase ?? RandomSupport.Roll(Special.LifeAdvancement.LevelDice);
                if (Class != null)
                    Result += Class.LifeAdvancement.HardBase ?? RandomSupport.Roll(Class.LifeAdvancement.LevelDice);
            }
            else
            {
                if (Entity != null)
                    Result += RandomSupport.Roll(Entity.LifeAdvancement.LevelDice);
                if (Special != null)
                    Result += RandomSupport.Roll(Special.LifeAdvancement.LevelDice);
                if (Class != null)
                    Result += RandomSupport.Roll(Class.LifeAdvancement.LevelDice);
            }

            if (Result <= 0)
                Result = 1;

            return Result;
        }
        /// <summary>
        /// Same pattern on wisdom, with negative totals raised to 0.
        /// </summary>
        private int ManaIncrease(Character Character, bool ForceNatural)
        {
            var Entity = ForceNatural ? Character.Entity : Character.GetEntity();
            var Class = ForceNatural ? Character.Class : Character.GetClass();
            var Special = ForceNatural ? Character.Special : Character.GetSpecial();

            var Result = Character.GetActiveForm(ForceNatural)[Manifest.Attributes.wisdom].GetModifier().GetRank();

            if (Character.Level == 1)
            {
                if (Entity != null)
                    Result += Entity.ManaAdvancement.HardBase ?? RandomSupport.Roll(Entity.ManaAdvancement.LevelDice);
                if (Special != null)
                    Result += Special.ManaAdvancement.HardBase ?? RandomSupport.Roll(Special.ManaAdvancement.LevelDice);
                if (Class != null)
                    Result += Class.ManaAdvancement.HardBase ?? RandomSupport.Roll(Class.ManaAdvancement.LevelDice);
            }
            else
            {
                if (Entity != null)
                    Result += RandomSupport.Roll(Entity.ManaAdvancement.LevelDice);
                if (Special != null)
                    Result += RandomSupport.Roll(Special.ManaAdvancement.LevelDice);
                if (Class != null)
                    Result += RandomSupport.Roll(Class.ManaAdvancement.LevelDice);
            }

            if (Result < 0)
                Result = 0;

            return Result;
        }
        /// <summary>
        /// Yields every roll except one lowest, so four d6 rolls sum to the best three. Example:
        /// rolls 3, 5, 1, 6 yield 3, 5, 6 for a score of 14. When the lowest value appears twice,
        /// only one copy is dropped.
        /// </summary>
        private IEnumerable<int> DropLowest(IEnumerable<int> Rolls)
        {
            // The held lowest is never yielded, because the loop ends without releasing it.
            var Lowest = int.MaxValue;

            foreach (var Roll in Rolls)
            {
                if (Roll < Lowest)
                {
                    // The int.MaxValue sentinel means no lowest has been held yet, so nothing is
                    // yielded on the first roll.
                    if (Lowest != int.MaxValue)
                        yield return Lowest;

                    Lowest = Roll;
                }
                else
                {
                    yield return Roll;
                }
            }
        }

        /// <summary>
        /// Pairs a stock with an item table weighted by rarity, built once so that draws do not
        /// rebuild it.
        /// </summary>
        private sealed class StockCheck
        {
            public StockCheck(Stock Stock)
            {
                this.Stock = Stock;
                this.ItemProbability = ProbabilitySupport.ToProbability(Stock.Items, I => I.Rarity);
            }

            public Stock Stock { get; }
            public Probability<Item> ItemProbability { get; }
        }
    }
}
