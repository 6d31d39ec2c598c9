/*
 * Generates a whole dungeon by steering a CustomGenerator, which holds the dungeon, the codex and
 * the engine. Create first asks Base to create the dungeon. It then adds Depth minus one classic
 * levels, each a map cut into 10-square boxes with one room per box; from the second classic level
 * on, one chosen box gets a special room drawn by weight. Neighbouring rooms are joined by doors
 * and corridors, and nooks, features and details are added after that. A final level, a walled
 * maze studded with 4x4 treasure rooms, comes next. CreatePortals runs last because it chains
 * every level's up and down squares in the order Base.Dungeon returns them and places the player
 * on the first level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Inv.Support;
using Resources;

namespace Pathos
{
    /// <summary>
    /// Holds no state of its own beyond Base, so the same dungeon, codex and engine are shared by
    /// every helper below.
    /// </summary>
    internal sealed class ClassicGenerator
    {
        /// <summary>
        /// The engine goes only to the CustomGenerator; later code reaches it as Base.Engine.
        /// </summary>
        public ClassicGenerator(Engine Engine)
        {
            this.Base = new CustomGenerator(Engine);
        }

        /// <summary>
        /// Every map, room, wall, floor, asset and character this class makes is created through
        /// this object, so all methods act on one shared dungeon.
        /// </summary>
        private CustomGenerator Base;

        /// <summary>
        /// Depth counts the finale: the loop adds levels 1 to Depth minus 1, so Depth 5 gives four
        /// classic levels and one finale, and Depth 1 gives only the finale. The finale's
        /// difficulty is set to Depth.
        /// </summary>
        public void Create(int Depth)
        {
            // At 30 squares and 10-square boxes, each classic map splits into a three-by-three box
            // grid, assuming the map region spans the width and height it is created with.
            var Width = 30;
            var Height = 30;
            Base.CreateDungeon(Width, Height);

            // The first plan in the codex drives classic levels and the third drives the finale;
            // the second is not read here.
            var ClassicPlan = Base.Codex.PlanList[0];
            var FinalePlan = Base.Codex.PlanList[2];
            // randomised parts for this generation
            var ShopProbability = Base.Codex.ShopList.ToProbability(M => M.Rarity);
            // Both rarity-weighted tables are built once and reused on every level, so the shop
            // and shrine choices do not depend on level difficulty.
            var ShrineProbability = Base.Codex.ShrineList.ToProbability(M => M.Rarity);

            // This is a dice expression, not a number: each Roll below throws it again, so every
            // ordinary room and attic gets its own side lengths between 4 and 9.
            var RoomSide = DiceSupport.d(1, 6) + 3; // min = 4, max = 9

            for (var DungeonLevel = 1; DungeonLevel < Depth; DungeonLevel++)
            {
                var ClassicLevel = Base.Dungeon.AddLevel(ClassicPlan, Width, Height);
                var ClassicMap = ClassicLevel.Map;
                var BoxWidth = ClassicMap.Region.Width / 10;
                var BoxHeight = ClassicMap.Region.Height / 10;
                // Only zoos whose difficulty does not exceed this map's difficulty take part, so
                // shallow levels may have none and then lose the Zoo option below.
                var ZooProbability = ClassicPlan.ZooList.Where(Z => ClassicMap.Difficulty >= Z.Difficulty).ToProbability(M => M.Rarity);

                // Holds the room placed in each box; a null entry means nothing in that box is
                // joined by corridors.
                var RoomGrid = new Inv.Grid<Room>(BoxWidth, BoxHeight);

                // Weights are Void 1, Vault 2, Shop 6, Shrine 5, Attic 4, Maze 3 and Zoo 2. With
                // all present the total is 23, so a shop is picked 6 times in 23; with no eligible
                // zoo the total is 21.
                var RoomTypeProbability = new Probability<RoomType?>();

                RoomTypeProbability.Add(1, RoomType.Void);
                RoomTypeProbability.Add(2, RoomType.Vault);
                // Shops are added only when the shop table can yield something, so the Shop case
                // never draws from an empty table.
                if (ShopProbability.HasChecks())
                    RoomTypeProbability.Add(6, RoomType.Shop);
                RoomTypeProbability.Add(5, RoomType.Shrine);
                RoomTypeProbability.Add(4, RoomType.Attic);
                RoomTypeProbability.Add(3, RoomType.Maze);
                if (ZooProbability.HasChecks())
                    RoomTypeProbability.Add(2, RoomType.Zoo);

                // The first classic level always gets Void with box coordinates of minus one,
                // which match no box, so its every box gets an ordinary room.
                var ZooType = DungeonLevel <= 1 ? RoomType.Void : (RoomType)RoomTypeProbability.GetRandom();
                // Converts a 1-based roll to a 0-based box index: on a three-box row a roll of 3
                // selects box 2.
                var ZooBoxX = DungeonLevel > 1 ? RandomSupport.Roll(DiceSupport.d(1, BoxWidth)) - 1 : -1;
                var ZooBoxY = DungeonLevel > 1 ? RandomSupport.Roll(DiceSupport.d(1, BoxHeight)) - 1 : -1;

                // ZoneTop and ZoneLeft are the map coordinates of the current box's top-left
                // corner; ZoneLeft steps by 10 in the loop header and ZoneTop after each row.
                var ZoneTop = 0;
                for (var BoxY = 0; BoxY < BoxHeight; BoxY++)
                {
                    var ZoneLeft = 0;
                    for (var BoxX = 0; BoxX < BoxWidth; ZoneLeft += 10, BoxX++)
                    {
                        // Only the one special box takes this branch; each case ends with a
                        // continue so the ordinary room below is skipped.
                        if (BoxX == ZooBoxX && BoxY == ZooBoxY)
                        {
                            switch (ZooType)
                            {
                                case RoomType.Shop:
                                {
                                    // Shop sides range from 4 to 8, each rolled separately from
                                    // the same dice.
                                    var BoxSize = DiceSupport.d(1, 5) + 3;
                                    var BoxWidthResult = RandomSupport.Roll(BoxSize);
                                    var BoxHeightResult = RandomSupport.Roll(BoxSize);

                                    // Placement keeps the room inside the box: an 8-wide shop
                                    // rolls d(1,2), so it starts 1 or 2 squares in and ends at
                                    // most 9 squares in, leaving the box's first column clear.
                                    var FixedLeft = ZoneLeft + RandomSupport.Roll(DiceSupport.d(1, 10 - BoxWidthResult));
                                    var FixedTop = ZoneTop + RandomSupport.Roll(DiceSupport.d(1, 10 - BoxHeightResult));
                                    var FixedRegion = new Region(FixedLeft, FixedTop, FixedLeft + BoxWidthResult - 1, FixedTop + BoxHeightResult - 1);

                                    // The lit zone covers exactly the shop region.
                                    var ShopZone = ClassicMap.AddZone();
                                    ShopZone.AddRegion(FixedRegion);
                                    ShopZone.SetLight(true);

                                    var ShopRoom = new Room(ClassicMap, FixedRegion);
                                    // Shop rooms, like shrines, are built by GenerateRoom rather
                                    // than CreateRoom.
                                    Base.GenerateRoom(ShopRoom);

                                    // Price rises with the larger side: a 6-by-8 shop adds a roll
                                    // of 1 to 8, giving 9 to 16.
                                    var ShopPrice = 8 + RandomSupport.Roll(DiceSupport.d(1, Math.Max(BoxWidthResult, BoxHeightResult)));

                                    var ShopList = new List<Shop>();

                                    // Only a full 8-by-8 shop gets four stalls. The draws are
                                    // independent, so the same shop can appear more than once.
                                    if (BoxWidthResult == 8 && BoxHeightResult == 8)
                                    {
                                        var ShopA = ShopProbability.GetRandom();
                                        ShopList.Add(ShopA);
                                        var ShopB = ShopProbability.GetRandom();
                                        ShopList.Add(ShopB);
                                        var ShopC = ShopProbability.GetRandom();
                                        ShopList.Add(ShopC);
                                        var ShopD = ShopProbability.GetRandom();
                                        ShopList.Add(ShopD);

                                        // Stall squares sit 2 squares in from each corner; with
                                        // side 8 that is indices 2 and 5 on each axis.
                                        var SquareA = ShopRoom[2, 2];
                                        var SquareB = ShopRoom[BoxWidthResult - 3, 2];
                                        var SquareC = ShopRoom[2, BoxHeightResult - 3];
                                        var SquareD = ShopRoom[BoxWidthResult - 3, BoxHeightResult - 3];

                                        Base.CreateShop(SquareA, ShopA, ShopPrice);
                                        Base.CreateShop(SquareB, ShopB, ShopPrice);
                                        Base.CreateShop(SquareC, ShopC, ShopPrice);
                                        Base.CreateShop(SquareD, ShopD, ShopPrice);

                                        // Whatever characters CreateShop left on the four stall
                                        // squares are joined into one new team from Clock.Zero;
                                        // empty squares are skipped by ExceptNull.
                                        var ShopTeam = new Team();
                                        foreach (var Character in new[] { SquareA, SquareB, SquareC, SquareD }.Select(S => S.Character).ExceptNull().ToArray())
                                            ShopTeam.AddAlly(Character, Clock.Zero);
                                    }
                                    else
                                    {
                                        // Any other size gets a single shop at the zone midpoint.
                                        var Shop = ShopProbability.GetRandom();

                                        ShopList.Add(Shop);

                                        Base.CreateShop(ShopZone.Midpoint, Shop, ShopPrice);
                                    }

                                    // Pools the servant types of every chosen shop, removes
                                    // repeats and drops those harder than the map, then weights
                                    // them by Frequency.
                                    var ServantEntityArray = ShopList.SelectMany(S => S.ServantEntityArray)
                                        .Distinct()
                                        .Where(E => E.Difficulty <= ClassicMap.Difficulty);

                                    var ServantEntityProbability = ServantEntityArray.ToProbability(E => E.Frequency);

                                    // Without any eligible servant type no servants are placed at
                                    // all.
                                    if (ServantEntityProbability.HasChecks())
                                    {
                                        // Count is 1 up to half the larger side: an 8-wide shop
                                        // rolls d(1,4), a 4-wide one d(1,2).
                                        var ServantQuantity = RandomSupport.Roll(DiceSupport.d(1, Math.Max(BoxWidthResult, BoxHeightResult) / 2));

                                        foreach (var Index in NumberHelper.NumberSeries(ServantQuantity))
                                        {
                                            // Free squares are searched again on each pass so a
                                            // square filled by an earlier servant is not reused; a
                                            // full room simply yields fewer servants.
                                            var ServantSquare = ShopRoom.GetFloorSquares()
                                                .Where(Base.CanCreateCharacter)
                                                .GetRandomOrDefault();

                                            if (ServantSquare != null)
                                                Base.CreateCharacter(ServantSquare, ServantEntityProbability.GetRandomOrDefault());
                                        }
                                    }

                                    RoomGrid[BoxX, BoxY] = ShopRoom;

                                    break;
                                }
                                case RoomType.Vault:
                                {
                                    // A fixed 4-by-4 vault whose start offset of 1 to 6 keeps its
                                    // far edge within the box.
                                    var FixedLeft = ZoneLeft + RandomSupport.Roll(DiceSupport.d(1, 6));
                                    var FixedTop = ZoneTop + RandomSupport.Roll(DiceSupport.d(1, 6));
                                    var FixedRegion = new Region(FixedLeft, FixedTop, FixedLeft + 4 - 1, FixedTop + 4 - 1);

                                    var VaultRoom = new Room(ClassicMap, FixedRegion);
                                    Base.CreateRoom(VaultRoom);

                                    // Every vault floor square receives a coin pile of the map's
                                    // rolled coin quantity multiplied by 1 to 5.
                                    foreach (var VaultSquare in VaultRoom.GetFloorSquares())
                                        DropCoins(VaultSquare, Base.Engine.RollCoinQuantity(ClassicMap) * RandomSupport.Roll(DiceSupport.d(1, 5)));

                                    // Leaving the grid entry null means the corridor pass never
                                    // adds a door to the vault.
                                    RoomGrid[BoxX, BoxY] = null; // no access

                                    break;
                                }
                                case RoomType.Maze:
                                {
                                    // The maze fills the box from offset 1 to 9 on both axes, nine
                                    // squares each way.
                                    var FixedRegion = new Region(ZoneLeft + 1, ZoneTop + 1, ZoneLeft + 10 - 1, ZoneTop + 10 - 1);
                                    var MazeRoom = new Room(ClassicMap, FixedRegion);
                                    var MazeZone = ClassicMap.AddZone();
                                    MazeZone.AddRegion(FixedRegion);

                                    // The area is walled solid first so the carving in CreateMaze
                                    // has rock to cut through.
                                    RegionFill(ClassicMap, FixedRegion, S =>
                                    {
                                        Base.CreateWall(S, ClassicPlan.Barrier, WallSegment.Cross);
                                    });

                                    // Boxes of 5 squares split the maze into two-by-two detail
                                    // zones for CreateMazeDetails.
                                    CreateMaze(ClassicMap, FixedRegion, 5);

                                    RoomGrid[BoxX, BoxY] = MazeRoom;

                                    break;
                                }
                                case RoomType.Zoo:
                                {
                                    var Zoo = ZooProbability.GetRandom();
                                    // Each zoo side is rolled separately.
                                    var BoxSize = DiceSupport.d(1, 4) + 5; // min 6, max 9
                                    var ZooWidth = RandomSupport.Roll(BoxSize);
                                    var ZooHeight = RandomSupport.Roll(BoxSize);

                                    var FixedLeft = ZoneLeft + RandomSupport.Roll(DiceSupport.d(1, 10 - ZooWidth));
                                    var FixedTop = ZoneTop + RandomSupport.Roll(DiceSupport.d(1, 10 - ZooHeight));
                                    var ZooRoom = new Room(ClassicMap, new Region(FixedLeft, FixedTop, FixedLeft + ZooWidth - 1, FixedTop + ZooHeight - 1));
                                    Base.CreateRoom(ZooRoom);

                                    // The midpoint becomes the lead square only when the zoo names
                                    // a lead entity; otherwise no floor square matches it.
                                    var ZooLeadSquare = Zoo.LeadEntity != null ? ZooRoom.Midpoint : null;

                                    foreach (var ZooSquare in ZooRoom.GetFloorSquares())
                                    {
                                        // Each zoo square may get the zoo's ground, a one-in-three
                                        // fixture and a one-in-three trap, and always gets a drop
                                        // from the zoo's loot list.
                                        if (Zoo.Ground != null)
                                            Base.CreateFloor(ZooSquare, Zoo.Ground);

                                        if (Zoo.Feature != null && ChanceSupport.Hit(Chance.OneIn3))
                                            Base.CreateFixture(ZooSquare, Zoo.Feature);

                                        if (Zoo.Device != null && ChanceSupport.Hit(Chance.OneIn3))
                                            Base.CreateTrap(ZooSquare, Zoo.Device);

                                        Base.Engine.DropLoot(null, ZooSquare, Zoo.LootList);

                                        // The lead takes the midpoint. Elsewhere a character is
                                        // placed when the zoo has neither feature nor device, or
                                        // whenever it has a team entity, since && binds tighter
                                        // than ||; a random character is used when no team entity
                                        // is given.
                                        if (ZooSquare == ZooLeadSquare)
                                        {
                                            if (Zoo.LeadEntity == null)
                                                Base.CreateCharacter(ZooSquare);
                                            else
                                                Base.CreateCharacter(ZooSquare, Zoo.LeadEntity);
                                        }
                                        else if (Zoo.Feature == null && Zoo.Device == null || Zoo.TeamEntity != null)
                                        {
                                            if (Zoo.TeamEntity == null)
                                                Base.CreateCharacter(ZooSquare);
                                            else
                                                Base.CreateCharacter(ZooSquare, Zoo.TeamEntity);
                                        }

                                        var ZooCharacter = ZooSquare.Character;

                                        // Any character on the square, lead or member, falls
                                        // asleep unless it resists sleep.
                                        if (ZooCharacter != null)
                                        {
                                            if (!ZooCharacter.HasProperty(Property.SleepResistance))
                                                ZooCharacter.AcquiredTalentSet.Add(Property.Sleeping);
                                        }
                                    }

                                    RoomGrid[BoxX, BoxY] = ZooRoom;

                                    break;
                                }
                                case RoomType.Attic:
                                {
                                    // Sized and placed exactly like an ordinary room, but with a
                                    // stairway to a separate 10-by-10 attic map.
                                    var BoxWidthResult = RandomSupport.Roll(RoomSide);
                                    var BoxHeightResult = RandomSupport.Roll(RoomSide);

                                    var FixedLeft = ZoneLeft + RandomSupport.Roll(DiceSupport.d(1, 10 - BoxWidthResult));
                                    var FixedTop = ZoneTop + RandomSupport.Roll(DiceSupport.d(1, 10 - BoxHeightResult));
                                    var FixedRegion = new Region(FixedLeft, FixedTop, FixedLeft + BoxWidthResult - 1, FixedTop + BoxHeightResult - 1);

                                    var AtticRoom = new Room(ClassicMap, FixedRegion);
                                    Base.CreateRoom(AtticRoom);

                                    // If no floor square can take a portal the attic map is not
                                    // created.
                                    var AtticSquare = AtticRoom.GetFloorSquares().Where(Base.CanCreatePortal).GetRandomOrDefault();

                                    if (AtticSquare != null)
                                        CreateAttic(AtticSquare, 10, 10);

                                    RoomGrid[BoxX, BoxY] = AtticRoom;

                                    break;
                                }
                                case RoomType.Shrine:
                                {
                                    var Shrine = ShrineProbability.GetRandom();
                                    // Sides from 6 to 9, as for zoos.
                                    var BoxSize = DiceSupport.d(1, 4) + 5;
                                    var BoundsWidth = RandomSupport.Roll(BoxSize);
                                    var BoundsHeight = RandomSupport.Roll(BoxSize);

                                    var FixedLeft = ZoneLeft + RandomSupport.Roll(DiceSupport.d(1, 10 - BoundsWidth));
                                    var FixedTop = ZoneTop + RandomSupport.Roll(DiceSupport.d(1, 10 - BoundsHeight));
                                    var FixedRegion = new Region(FixedLeft, FixedTop, FixedLeft + BoundsWidth - 1, FixedTop + BoundsHeight - 1);

                                    var ShrineZone = ClassicMap.AddZone();
                                    ShrineZone.AddRegion(FixedRegion);
                                    // Unlike a shop, the shrine's zone is left dark.
                                    ShrineZone.SetLight(false);

                                    var ShrineRoom = new Room(ClassicMap, FixedRegion);
                                    Base.GenerateRoom(ShrineRoom);

                                    // The shrine goes on the zone midpoint, the centre of the
                                    // room's region.
                                    var ShrineSquare = ShrineZone.Midpoint;

                                    Base.CreateShrine(ShrineSquare, Shrine);

                                    RoomGrid[BoxX, BoxY] = ShrineRoom;

                                    break;
                                }
                                case RoomType.Void:
                                {
                                    // An empty box: nothing is built and no corridor reaches it.
                                    RoomGrid[BoxX, BoxY] = null;

                                    break;
                                }
                                // Any other value leaves the grid entry at its default null.
                                default:
                                    break;
                            }

                            continue;
                        }

                        {
                            // An ordinary room is sized and placed by the same rules as an attic,
                            // then added to the map's own room list.
                            var BoundsWidth = RandomSupport.Roll(RoomSide);
                            var BoundsHeight = RandomSupport.Roll(RoomSide);

                            var FixedLeft = ZoneLeft + RandomSupport.Roll(DiceSupport.d(1, 10 - BoundsWidth));
                            var FixedTop = ZoneTop + RandomSupport.Roll(DiceSupport.d(1, 10 - BoundsHeight));
                            var FixedRegion = new Region(FixedLeft, FixedTop, FixedLeft + BoundsWidth - 1, FixedTop + BoundsHeight - 1);
                            var BoxRoom = ClassicMap.AddRoom(FixedRegion);
                            Base.CreateRoom(BoxRoom);

                            RoomGrid[BoxX, BoxY] = BoxRoom;
                        }

                        continue;
                    }

                    // Moves to the next row of boxes after all boxes in the row are done.
                    ZoneTop += 10;
                }

                // random access between neighbouring rooms.
                for (var BoxY = 0; BoxY < RoomGrid.Height; BoxY++)
                {
                    // Each room is joined only to its right and lower neighbours, so each adjacent
                    // pair is tried once; empty boxes on either side skip the join.
                    for (var BoxX = 0; BoxX < RoomGrid.Width; BoxX++)
                    {
                        var NextRoom = RoomGrid[BoxX, BoxY];

                        if (NextRoom == null)
                            continue;

                        if (BoxX < RoomGrid.Width - 1)
                        {
                            var AfterRoom = RoomGrid[BoxX + 1, BoxY];

                            if (AfterRoom != null)
                            {
                                // Door candidates are squares on the facing edges whose inward
                                // neighbour has no wall, which rules out corners; if either room
                                // has none, the pair stays unjoined.
                                var NextDoorSquare = NextRoom.RightEdgeSquares().Where(S => S.Adjacent(Direction.West).Wall == null).GetRandomOrDefault();
                                var AfterDoorSquare = AfterRoom.LeftEdgeSquares().Where(S => S.Adjacent(Direction.East).Wall == null).GetRandomOrDefault();

                                if (NextDoorSquare != null && AfterDoorSquare != null)
                                {
                                    Base.CreateDoor(NextDoorSquare, DoorOrientation.Vertical);
                                    Base.CreateDoor(AfterDoorSquare, DoorOrientation.Vertical);

                                    // Corridors start one square outside each door, east of the
                                    // left room and west of the right room, and JoinCorridor links
                                    // the two starts.
                                    var NextCorridor = NextRoom.AddCorridor(NextDoorSquare.X + 1, NextDoorSquare.Y);
                                    var AfterCorridor = AfterRoom.AddCorridor(AfterDoorSquare.X - 1, AfterDoorSquare.Y);

                                    Base.JoinCorridor(ClassicMap, NextCorridor, AfterCorridor);

                                    // A zoo is locked in: only the door on the zoo's side of the
                                    // pair is locked, and only if CreateDoor left a door there.
                                    if (ZooType == RoomType.Zoo)
                                    {
                                        if (NextDoorSquare.Door != null && ZooBoxX == BoxX && ZooBoxY == BoxY)
                                            NextDoorSquare.Door.State = DoorState.Locked;
                                        else if (AfterDoorSquare.Door != null && ZooBoxX == BoxX + 1 && ZooBoxY == BoxY)
                                            AfterDoorSquare.Door.State = DoorState.Locked;
                                    }
                                }
                            }
                        }

                        if (BoxY < RoomGrid.Height - 1)
                        {
                            var BelowRoom = RoomGrid[BoxX, BoxY + 1];

                            if (BelowRoom != null)
                            {
                                // Same as the horizontal join, turned to the vertical axis: bottom
                                // edge of the upper room to the top edge of the lower one.
                                var NextDoorSquare = NextRoom.BottomEdgeSquares().Where(S => S.Adjacent(Direction.North).Wall == null).GetRandomOrDefault();
                                var BelowDoorSquare = BelowRoom.TopEdgeSquares().Where(S => S.Adjacent(Direction.South).Wall == null).GetRandomOrDefault();

                                if (NextDoorSquare != null && BelowDoorSquare != null)
                                {
                                    Base.CreateDoor(NextDoorSquare, DoorOrientation.Horizontal);
                                    Base.CreateDoor(BelowDoorSquare, DoorOrientation.Horizontal);

                                    // Corridor starts lie one square below the upper door and one
                                    // square above the lower door.
                                    var NextCorridor = NextRoom.AddCorridor(NextDoorSquare.X, NextDoorSquare.Y + 1);
                                    var BelowCorridor = BelowRoom.AddCorridor(BelowDoorSquare.X, BelowDoorSquare.Y - 1);

                                    Base.JoinCorridor(ClassicMap, NextCorridor, BelowCorridor);

                                    if (ZooType == RoomType.Zoo)
                                    {
                                        if (NextDoorSquare.Door != null && ZooBoxX == BoxX && ZooBoxY == BoxY)
                                            NextDoorSquare.Door.State = DoorState.Locked;
                                        else if (BelowDoorSquare.Door != null && ZooBoxX == BoxX && ZooBoxY == BoxY + 1)
                                            BelowDoorSquare.Door.State = DoorState.Locked;
                                    }
                                }
                            }
                        }
                    }
                }

                // nook
                CreateNooks(ClassicMap);

                // A maze level also gets a sealed treasure cell in one of its dead ends.
                if (ZooType == RoomType.Maze)
                {
                    var Room = RoomGrid[ZooBoxX, ZooBoxY];

                    // A dead end is a free floor square with exactly one non-wall square among its
                    // adjacent squares.
                    var SquareList = Room.GetFloorSquares().Where(Base.CanCreateCharacter)
                        .Where(M => M.GetAdjacentSquares(1).Count(S => S.Wall == null) == 1)
                        .ToDistinctList();

                    var EmphasisSquare = SquareList.GetRandomOrDefault();

                    if (EmphasisSquare != null)
                    {
                        // The cell gets a zone of its own holding just this square.
                        var EmphasisZone = ClassicMap.AddZone();
                        EmphasisZone.ForceSquare(EmphasisSquare);

                        // The only open neighbour is taken as the doorway, and the offset between
                        // them sets the door: no vertical offset means a vertical door.
                        var EmphasiseDoorSquare = EmphasisSquare.GetAdjacentSquares(1).Find(S => S.Wall == null && S.Door == null);
                        var EmphasisDirection = SquareSupport.AsOffset(EmphasiseDoorSquare, EmphasisSquare);

                        Base.CreateDoor(EmphasiseDoorSquare, EmphasisDirection.Y == 0 ? DoorOrientation.Vertical : DoorOrientation.Horizontal);

                        // The door is locked but not secret, so it can be seen.
                        if (EmphasiseDoorSquare.Door != null)
                        {
                            EmphasiseDoorSquare.Door.State = DoorState.Locked;
                            EmphasiseDoorSquare.Door.Secret = false;
                        }

                        Base.CreateAsset(EmphasisSquare);

                        DropCoins(EmphasisSquare, Base.Engine.RollCoinQuantity(ClassicMap) * RandomSupport.Roll(DiceSupport.d(1, 5)));

                        // The guard is drawn from one to three difficulty steps above the map.
                        Base.CreateCharacter(EmphasisSquare, ClassicMap.Difficulty + 1, ClassicMap.Difficulty + 3);
                    }
                }

                // Runs over the rooms the map itself lists, each getting its own features and
                // details.
                foreach (var Room in ClassicMap.GetRooms())
                {
                    var FloorSquareList = Room.GetFloorSquares().ToDistinctList();

                    foreach (var Feature in Base.Codex.FeatureList)
                    {
                        // Each codex feature is tried once per room at its own room chance, so a
                        // room can hold several different fixtures.
                        if (ChanceSupport.Hit(Feature.RoomChance))
                        {
                            var FixtureSquare = FloorSquareList.Where(Base.CanCreateFeature).GetRandomOrDefault();

                            if (FixtureSquare != null)
                                Base.CreateFixture(FixtureSquare, Feature);
                        }
                    }

                    CreateDetails(ClassicMap, FloorSquareList);
                }
            }

            // The finale uses the dungeon's maximum size rather than the 30-by-30 of classic
            // levels.
            var FinaleLevel = Base.Dungeon.AddLevel(FinalePlan, Base.Dungeon.MaximumWidth, Base.Dungeon.MaximumHeight);
            var FinaleMap = FinaleLevel.Map;
            FinaleMap.Difficulty = Depth;

            // Solid walls first, then maze paths with a box size of 8; details are added only at
            // the end, after the rooms exist.
            RegionFill(FinaleMap, FinaleMap.Region, S =>
            {
                Base.CreateWall(S, FinalePlan.Barrier, WallSegment.Cross);
            });

            CreateMazePaths(FinaleMap, FinaleMap.Region, 8);

            var FinaleBoxWidth = FinaleMap.Region.Width / 10;
            var FinaleBoxHeight = FinaleMap.Region.Height / 10;

            // One box, picked by a 1-based roll turned 0-based, holds the only room the finale
            // registers with its map.
            var FinaleBoxX = RandomSupport.Roll(DiceSupport.d(1, FinaleBoxWidth)) - 1;
            var FinaleBoxY = RandomSupport.Roll(DiceSupport.d(1, FinaleBoxHeight)) - 1;

            for (var BoxX = 0; BoxX < FinaleBoxWidth; BoxX++)
            {
                for (var BoxY = 0; BoxY < FinaleBoxHeight; BoxY++)
                {
                    // Each 4-by-4 room sits 3 squares into its 10-square box, covering offsets 3
                    // to 6.
                    var FixedLeft = BoxX * 10 + 3;
                    var FixedTop = BoxY * 10 + 3;
                    var BoxRegion = new Region(FixedLeft, FixedTop, FixedLeft + 4 - 1, FixedTop + 4 - 1);

                    // Walls inside the room are cleared before the room is built so it is not left
                    // walled over by the maze fill.
                    RegionFill(FinaleMap, BoxRegion, S =>
                    {
                        S.Wall = null;
                    });

                    var FinaleRoom = new Room(FinaleMap, BoxRegion);
                    // The false argument to CreateRoom is passed through to Base as is.
                    Base.CreateRoom(FinaleRoom, false);

                    // The one-square ring around the room, offsets 2 to 7, is cleared and floored
                    // so maze paths that touch it open into the room.
                    RegionEdge(FinaleMap, BoxRegion.Expand(1), S =>
                    {
                        S.Wall = null;

                        Base.CreateFloor(S, FinalePlan.RoomGround);
                    });

                    if (FinaleBoxX == BoxX && FinaleBoxY == BoxY)
                    {
                        // Only this room is added to the map's room list; the others are built but
                        // not added.
                        FinaleMap.AddRoom(FinaleRoom);
                    }
                    else
                    {
                        switch (RandomSupport.Roll(DiceSupport.d6(1)))
                        {
                            case 1:
                            {
                                // Contract(1) leaves the 2-by-2 centre of the room, offsets 4 to
                                // 5, so coins land on four squares, each a coin roll times 1 to
                                // 10.
                                foreach (var MoneySquare in FinaleMap.GetSquares(BoxRegion.Contract(1)))
                                    DropCoins(MoneySquare, Base.Engine.RollCoinQuantity(FinaleMap) * RandomSupport.Roll(DiceSupport.d(1, 10)));

                                break;
                            }
                            case 2:
                            {
                                // Only gems priced above 1 are drawn, weighted by rarity; each
                                // centre square gets 1 to 5 of them.
                                var GemProbability = Base.Codex.ItemList.Where(I => I.Type == ItemType.Gem && I.Price > 1).ToProbability(I => I.Rarity);

                                foreach (var GemSquare in FinaleMap.GetSquares(BoxRegion.Contract(1)))
                                {
                                    foreach (var Index in NumberHelper.NumberSeries(RandomSupport.Roll(DiceSupport.d5(1))))
                                        GemSquare.PlaceAsset(Base.CreateAsset(GemProbability.GetRandom()));
                                }

                                break;
                            }
                            case 3:
                            {
                                foreach (var AssetSquare in FinaleMap.GetSquares(BoxRegion.Contract(1)))
                                {
                                    // Each centre square gets 1 to 3 random assets.
                                    foreach (var Index in NumberHelper.NumberSeries(RandomSupport.Roll(DiceSupport.d3(1))))
                                        AssetSquare.PlaceAsset(Base.CreateAsset());
                                }

                                break;
                            }
                            case 4:
                            {
                                // traps
                                foreach (var TrapSquare in FinaleMap.GetSquares(BoxRegion.Contract(1)))
                                {
                                    // Every centre square gets a random trap.
                                    Base.CreateTrap(TrapSquare);
                                }

                                break;
                            }
                            case 5:
                            {
                                // boulders.
                                foreach (var BoulderSquare in FinaleMap.GetSquares(BoxRegion.Contract(1)))
                                {
                                    // Every centre square gets a boulder.
                                    Base.CreateBoulder(BoulderSquare);
                                }

                                break;
                            }
                            case 6:
                            {
                                // beast.

                                var BeastSquare = FinaleMap.GetSquares(BoxRegion.Contract(1)).GetRandom();
                                // One random centre square gets a character from the finale's
                                // difficulty up to five steps above it.
                                Base.CreateCharacter(BeastSquare, FinaleMap.Difficulty, FinaleMap.Difficulty + 5);

                                break;
                            }
                        }
                    }
                }
            }

            // Candidates are unique entities whose name starts with a capital letter.
            var UniqueEntityList = Base.Codex.EntityList.Where(E => E.IsUnique && Char.IsUpper(E.Name[0])).ToDistinctList();

            var UniqueEntity = UniqueEntityList.GetRandomOrDefault();

            if (UniqueEntity != null)
            {
                // The unique may land on any square of the finale that can hold a character, not
                // only in a room.
                var UniqueSquare = FinaleMap.GetSquares().Where(Base.CanCreateCharacter).GetRandomOrDefault();

                if (UniqueSquare != null)
                {
                    Base.CreateCharacter(UniqueSquare, UniqueEntity);

                    var UniqueCharacter = UniqueSquare.Character;

                    if (UniqueCharacter != null)
                    {
                        // The placed unique is marked with a half-transparent gold pulse and
                        // carries the codex's Letter asset.
                        UniqueCharacter.Pulsation = Inv.Colour.Gold.Opacity(0.5f);

                        var Asset = Base.CreateAsset(Base.Codex.Letter);
                        UniqueCharacter.Inventory.GainCarriedAsset(Asset);
                    }
                }
            }

            // Walls are repaired over the whole finale after all carving, then details are added
            // in 8-square boxes over the open squares.
            Base.RepairWalls(FinaleMap, FinaleMap.Region);
            CreateMazeDetails(FinaleMap, FinaleMap.Region, 8);

            // The classic plan's level portal is used to link every level, the finale included.
            CreatePortals(ClassicPlan);
        }

        /// <summary>
        /// Builds a separate map one stairway up from the given square, with the source map's plan
        /// and difficulty and one room over its whole region.
        /// </summary>
        private void CreateAttic(Square AtticSquare, int AtticWidth, int AtticHeight)
        {
            var FromMap = AtticSquare.Map;
            var Plan = FromMap.Plan;
            // The attic map is named after the source map with the Literal.Attic text appended.
            var AtticMap = Base.Dungeon.AddMap(FromMap.Name + " " + Literal.Attic, Plan, AtticWidth, AtticHeight);
            AtticMap.Difficulty = FromMap.Difficulty;
            var AtticRoom = AtticMap.AddRoom(AtticMap.Region);
            Base.CreateRoom(AtticRoom);
            var DescendSquare = AtticRoom.GetFloorSquares().Where(Base.CanCreatePortal).GetRandomOrDefault();

            if (DescendSquare != null)
            {
                // The two passages point at each other: the room square ascends to the attic and
                // the attic square descends back.
                AtticSquare.Passage = new Passage(Plan.BranchPortal, DescendSquare, Traversal.Ascend);
                DescendSquare.Passage = new Passage(Plan.BranchPortal, AtticSquare, Traversal.Descend);
            }

            // For a 10-by-10 attic this is d(1,50)+1, so 2 to 51 passes.
            var SquareQuantityDice = DiceSupport.d(1, AtticWidth * AtticHeight / 2) + 1;

            foreach (var I in NumberHelper.NumberSeries(RandomSupport.Roll(SquareQuantityDice)))
            {
                // Each pass adds at most one asset and one character on squares still free; a full
                // attic just stops gaining them.
                var AtticAssetSquare = AtticRoom.GetFloorSquares().Where(Base.CanCreateAsset).GetRandomOrDefault();

                if (AtticAssetSquare != null)
                    Base.CreateAsset(AtticAssetSquare);

                var AtticCharacterSquare = AtticRoom.GetFloorSquares().Where(Base.CanCreateCharacter).GetRandomOrDefault();

                if (AtticCharacterSquare != null)
                    Base.CreateCharacter(AtticCharacterSquare);
            }
        }

        /// <summary>
        /// Mirrors CreateAttic but goes down: the nook square descends into the cellar and the
        /// cellar's stair ascends back, and contents come from CreateDetails.
        /// </summary>
        private void CreateCellar(Square CellarSquare, int CellarWidth, int CellarHeight)
        {
            var FromMap = CellarSquare.Map;
            var Plan = FromMap.Plan;
            var CellarMap = Base.Dungeon.AddMap(FromMap.Name + " " + Literal.Cellar, Plan, CellarWidth, CellarHeight);
            CellarMap.Difficulty = FromMap.Difficulty;
            var CellarRoom = CellarMap.AddRoom(CellarMap.Region);
            Base.CreateRoom(CellarRoom);
            var DescendSquare = CellarRoom.GetFloorSquares().Where(Base.CanCreatePortal).GetRandomOrDefault();

            if (DescendSquare != null)
            {
                CellarSquare.Passage = new Passage(Plan.BranchPortal, DescendSquare, Traversal.Descend);
                DescendSquare.Passage = new Passage(Plan.BranchPortal, CellarSquare, Traversal.Ascend);
            }

            // The cellar room's floor squares are furnished like any other room.
            CreateDetails(CellarMap, CellarRoom.GetFloorSquares().ToDistinctList());
        }

        /// <summary>
        /// Tries every wall square of every room as a nook doorway, pairing it with the square just
        /// outside.
        /// </summary>
        private void CreateNooks(Map Map)
        {
            foreach (var Room in Map.GetRooms())
            {
                // A side is tried only when the room is not on that edge of the map, so the
                // outside square stays inside the map.
                if (Room.Region.Left > 0)
                {
                    // Corners are skipped: the loop runs from one past the top to one before the
                    // bottom.
                    for (var Top = Room.Region.Top + 1; Top < Room.Region.Bottom; Top++)
                        CreateNook(Map[Room.Region.Left, Top], Map[Room.Region.Left - 1, Top]);
                }

                if (Room.Region.Right < Map.Region.Right)
                {
                    for (var Top = Room.Region.Top + 1; Top < Room.Region.Bottom; Top++)
                        CreateNook(Map[Room.Region.Right, Top], Map[Room.Region.Right + 1, Top]);
                }

                if (Room.Region.Top > 0)
                {
                    for (var Left = Room.Region.Left + 1; Left < Room.Region.Right; Left++)
                        CreateNook(Map[Left, Room.Region.Top], Map[Left, Room.Region.Top - 1]);
                }

                if (Room.Region.Bottom < Map.Region.Bottom)
                {
                    for (var Left = Room.Region.Left + 1; Left < Room.Region.Right; Left++)
                        CreateNook(Map[Left, Room.Region.Bottom], Map[Left, Room.Region.Bottom + 1]);
                }
            }
        }

        /// <summary>
        /// Rare pocket beside a room: one in ten per candidate, and only into solid, unused ground.
        /// </summary>
        private void CreateNook(Square AccessSquare, Square NookSquare)
        {
            // Returns at once if either square is missing.
            if (AccessSquare == null || NookSquare == null)
                return;

            var Map = AccessSquare.Map;
            var Plan = Map.Plan;

            if (ChanceSupport.Hit(Chance.OneIn10))
            {
                // At least five adjacent squares must have no wall, door or floor, which keeps the
                // nook from opening into corridors or other rooms.
                if (NookSquare.GetAdjacentSquares(1).Where(S => S.Wall == null && S.Door == null && S.Floor == null).Count() >= 5)
                {
                    // Nook and doorway share one zone.
                    var NookZone = Map.AddZone();
                    NookZone.AddSquare(NookSquare);
                    NookZone.AddSquare(AccessSquare);

                    Base.CreateFloor(NookSquare, Plan.RoomGround);

                    // One time in ten the nook gets an asset and no door; otherwise a door is made
                    // in the room's wall.
                    if (ChanceSupport.Hit(Chance.OneIn10))
                    {
                        Base.CreateAsset(NookSquare);
                    }
                    else
                    {
                        // A zero horizontal offset means the nook is above or below the room,
                        // which needs a horizontal door.
                        Base.CreateDoor(AccessSquare, SquareSupport.AsOffset(AccessSquare, NookSquare).X == 0 ? DoorOrientation.Horizontal : DoorOrientation.Vertical);
                    }

                    // The tests are chained, so at most one applies: a 3-to-5-square cellar one
                    // time in 20, else coins at 19/20 times 1/7, about one in 7.4, then container,
                    // trap, character and boulder each only when all before it missed.
                    if (ChanceSupport.Hit(Chance.OneIn20))
                        CreateCellar(NookSquare, RandomSupport.Roll(DiceSupport.d3(1) + 2), RandomSupport.Roll(DiceSupport.d3(1) + 2));
                    else if (ChanceSupport.Hit(Chance.OneIn7))
                        DropCoins(NookSquare, Base.Engine.RollCoinQuantity(Map));
                    else if (ChanceSupport.Hit(Chance.OneIn7))
                        CreateContainer(NookSquare);
                    else if (ChanceSupport.Hit(Chance.OneIn7))
                        Base.CreateTrap(NookSquare);
                    else if (ChanceSupport.Hit(Chance.OneIn7))
                        Base.CreateCharacter(NookSquare, Map.Difficulty, Map.Difficulty);
                    else if (ChanceSupport.Hit(Chance.OneIn7))
                        Base.CreateBoulder(NookSquare);

                    // make secret doors closed so the player just finds them which makes some sense.
                    if (AccessSquare.Door != null && AccessSquare.HasAssets())
                    {
                        // This runs only for a door whose own square holds assets.
                        AccessSquare.Door.State = DoorState.Closed;
                        AccessSquare.Door.Secret = true;
                    }
                }
            }
        }

        /// <summary>
        /// Places one coin asset of the map plan's coin type holding the whole quantity.
        /// </summary>
        private void DropCoins(Square Square, int Quantity)
        {
            // The coin type comes from the square's own map plan, so coins match the level they
            // are on.
            Square.PlaceAsset(new Asset(Square.Map.Plan.Coin, Quantity));
        }

        private void CreateDetails(Map Map, Inv.DistinctList<Square> FloorSquareList)
        {
            // Fills a set of floor squares with traps, coins, a container, assets and characters,
            // each by its own chance.
            var Plan = Map.Plan;
            // details.
            var TrapSquareList = FloorSquareList.Where(Base.CanCreateTrap).ToDistinctList();
            // Traps repeat while the chance keeps hitting: at 1 in 8 that averages 1/7 of a trap,
            // at 1 in 2 one trap.
            while (ChanceSupport.Hit(TrapChance(Map)))
            {
                var TrapSquare = TrapSquareList.GetRandomOrDefault();

                if (TrapSquare != null)
                    Base.CreateTrap(TrapSquare);
            }
            // Coins, containers and assets are spread over the squares that could take a trap when
            // the list was made.
            if (ChanceSupport.Hit(Chance.OneIn3))
            {
                var MoneySquare = TrapSquareList.GetRandomOrDefault();

                if (MoneySquare != null)
                    DropCoins(MoneySquare, Base.Engine.RollCoinQuantity(Map));
            }
            // Rarer on maps with more rooms, using integer division: 4 rooms give 1 in 10, 1 room
            // 1 in 2.
            if (Plan.ContainerList.Count > 0 && ChanceSupport.Hit(Chance.OneIn(Map.RoomCount() * 5 / 2)))
            {
                var ContainerSquare = TrapSquareList.GetRandomOrDefault();

                if (ContainerSquare != null)
                    CreateContainer(ContainerSquare);
            }
            // At least one asset is placed, then further ones one time in five, stopping after 11
            // at most.
            if (ChanceSupport.Hit(Chance.OneIn3))
            {
                var Divider = 0;

                do
                {
                    var AssetSquare = TrapSquareList.GetRandomOrDefault();

                    if (AssetSquare != null)
                        Base.CreateAsset(AssetSquare);

                    // The count limits the loop and does not change the placement.
                    Divider++;
                }
                while (ChanceSupport.Hit(Chance.OneIn5) && Divider <= 10);
            }

            // A horde appears one time in fifteen.
            if (ChanceSupport.Hit(Chance.OneIn15))
            {
                var MinimumDifficulty = Map.MinimumDifficulty();
                var MaximumDifficulty = Map.MaximumDifficulty();

                // Hordes qualify when their difficulty range overlaps the map's minimum to
                // maximum; all have weight 1.
                var HordeOverlap = Base.Codex.HordeList.Where(H => !(H.MaximumDifficulty < MinimumDifficulty || H.MinimumDifficulty > MaximumDifficulty));

                var HordeProbability = HordeOverlap.ToProbability(R => 1);

                var Horde = HordeProbability.GetRandomOrDefault();

                if (Horde != null)
                {
                    // Members whose entity falls outside the map's difficulty range are dropped.
                    var MemberArray = Horde.GetMembers().Where(M => !(M.Entity.Difficulty < MinimumDifficulty || M.Entity.Difficulty > MaximumDifficulty)).ToArray();

                    foreach (var Member in MemberArray)
                    {
                        // A single-member horde gets one extra character.
                        var MemberQuantity = RandomSupport.Roll(Member.NumberDice) + (MemberArray.Length == 1 ? 1 : 0); // default to 2 so not just 1 in the room.

                        for (var Repeat = 0; Repeat < MemberQuantity; Repeat++)
                        {
                            // Each character is placed on a square that is free at that moment; a
                            // full room yields fewer.
                            var HordeSquare = FloorSquareList.Where(Base.CanCreateCharacter).GetRandomOrDefault();

                            if (HordeSquare != null)
                                Base.CreateCharacter(HordeSquare, Member.Entity);
                        }
                    }
                }
            }

            // A lone random character appears one time in three.
            if (ChanceSupport.Hit(Chance.OneIn3))
            {
                var CharacterSquare = FloorSquareList.Where(Base.CanCreateCharacter).GetRandomOrDefault();

                if (CharacterSquare != null)
                    Base.CreateCharacter(CharacterSquare);
            }

            // A boulder appears one time in thirty.
            if (ChanceSupport.Hit(Chance.OneIn30))
            {
                var BoulderSquare = FloorSquareList.Where(Base.CanCreateBoulder).GetRandomOrDefault();

                if (BoulderSquare != null)
                    Base.CreateBoulder(BoulderSquare);
            }
        }

        /// <summary>
        /// Puts a random container from the map plan on the square and fills it with random
        /// non-container assets.
        /// </summary>
        private void CreateContainer(Square Square)
        {
            var Container = RandomSupport.GetRandom(Square.Map.Plan.ContainerList);
            var ContainerAsset = Base.CreateAsset(Container);
            // Locked four times in five and trapped one time in ten, each rolled independently.
            ContainerAsset.Container.Locked = !ChanceSupport.Hit(Chance.OneIn5);
            ContainerAsset.Container.Trapped = ChanceSupport.Hit(Chance.OneIn10);
            Square.PlaceAsset(ContainerAsset);

            // The number of items comes from the container's own dice.
            foreach (var Index in NumberHelper.NumberSeries(RandomSupport.Roll(Container.Storage.ContainedDice)))
            {
                var ContainedAsset = Base.CreateAsset();

                // A container drawn as content is redrawn up to 10 times; if the last draw is
                // still a container it is not placed, so containers never nest.
                for (var I = 0; ContainedAsset.Container != null && I < 10; I++)
                    ContainedAsset = Base.CreateAsset();

                if (ContainedAsset.Container == null)
                    ContainerAsset.Container.PlaceAsset(ContainedAsset);
            }
        }

        /// <summary>
        /// Links consecutive levels: each level's up square is joined to the previous level's down
        /// square, and the player starts on the first level.
        /// </summary>
        private void CreatePortals(Plan Plan)
        {
            // Holds the down square of the previous level; null only while the first level is
            // handled.
            Square RecentDownSquare = null;

            foreach (var PortalLevel in Base.Dungeon.GetLevels())
            {
                // Find an up square in a room, or use a random square on the map.
                var RoomNextCandidateList = PortalLevel.Map.GetRooms().Where(R => R.GetFloorSquares().Any(Base.CanCreatePortal)).ToDistinctList();
                // The up square prefers a random room that has a floor square able to take a
                // portal.
                var RoomNextCandidate = RoomNextCandidateList.GetRandomOrDefault();
                var UpSquare = RoomNextCandidate != null ? RoomNextCandidate.GetFloorSquares().Where(Base.CanCreatePortal).GetRandomOrDefault() : null;

                // With no suitable room any square of the map is tried, and generation fails with
                // an exception if none is found.
                if (UpSquare == null)
                    UpSquare = PortalLevel.Map.GetSquares().Where(Base.CanCreatePortal).GetRandomOrDefault();

                if (UpSquare == null)
                    throw new Exception("UpSquare not found on: " + PortalLevel.Map.Name);

                // link down the dungeon
                if (RecentDownSquare == null) // at the start
                {
                    // The first level's up passage has no destination.
                    UpSquare.Passage = new Passage(Plan.LevelPortal, null, Traversal.Ascend);

                    var Player = Base.Engine.Player;
                    var PlayerCharacter = Player.Character;
                    // The player, and then each ally within 10 squares of the stairs where a
                    // square is found, is moved to the first up square.
                    Base.Engine.MoveCharacter(PlayerCharacter, UpSquare);

                    if (PlayerCharacter.Team != null)
                    {
                        foreach (var Ally in PlayerCharacter.Team.GetAllies())
                        {
                            var AllySquare = Base.Engine.ConcentricFindSquare(UpSquare, 10);

                            if (AllySquare != null)
                                Base.Engine.MoveCharacter(Ally.Character, AllySquare);
                        }
                    }

                    // The entry is announced with the portal's descend sound and logged as a
                    // descent into the first map.
                    Base.Engine.Story.Emitting(UpSquare, Plan.LevelPortal.DescendSonic, 10);
                    Base.Engine.Journal.TraverseCharacter(PlayerCharacter, Traversal.Descend, PortalLevel.Map);
                }
                else
                {
                    // Later levels get a two-way link with the previous level's down square.
                    UpSquare.Passage = new Passage(Plan.LevelPortal, RecentDownSquare, Traversal.Ascend);

                    RecentDownSquare.Passage = new Passage(Plan.LevelPortal, UpSquare, Traversal.Descend);
                }

                // DownSquare must be in another node than the UpSquare, else you descend from the stairs you just came down.

                var RoomNextCandidate2List = RoomNextCandidateList.Except(RoomNextCandidate);
                // A different room is preferred for the down square; with only one candidate room
                // the same room is used again.
                var RoomNextCandidate2 = RoomNextCandidate2List.GetRandomOrDefault() ?? RoomNextCandidate;

                var DownSquare = RoomNextCandidate2 != null ? RoomNextCandidate2.GetFloorSquares().Where(Base.CanCreatePortal).GetRandomOrDefault() : null;

                // Same fallback and failure as for the up square.
                if (DownSquare == null)
                    DownSquare = PortalLevel.Map.GetSquares().Where(Base.CanCreatePortal).GetRandomOrDefault();

                if (DownSquare == null)
                    throw new Exception("DownSquare not found: " + PortalLevel.Map.Name);

                // Both squares are recorded on the level; the last level's down square gets no
                // passage, since no later level links to it.
                PortalLevel.UpSquare = UpSquare;
                PortalLevel.DownSquare = DownSquare;

                RecentDownSquare = DownSquare;
            }
        }

        /// <summary>
        /// Runs the action on every square of the map inside the region.
        /// </summary>
        private void RegionFill(Map Map, Region Region, Action<Square> Action)
        {
            Map.GetSquares(Region).ForEach(Action);
        }

        /// <summary>
        /// Runs the action on each border square of the region: top and bottom rows in full, then
        /// the side columns without the corners, so a 6-by-6 ring visits 20 squares.
        /// </summary>
        private void RegionEdge(Map Map, Region Region, Action<Square> Action)
        {
            for (var X = Region.Left; X <= Region.Right; X++)
            {
                Action(Map[X, Region.Top]);
                Action(Map[X, Region.Bottom]);
            }

            // The side columns start one below the top and stop one above the bottom so corners
            // are not visited twice.
            for (var Y = Region.Top + 1; Y <= Region.Bottom - 1; Y++)
            {
                Action(Map[Region.Left, Y]);
                Action(Map[Region.Right, Y]);
            }
        }

        /// <summary>
        /// Carves paths, fills the result with details, then repairs walls across the region, in
        /// that order.
        /// </summary>
        private void CreateMaze(Map Map, Region Region, int BoxSize)
        {
            CreateMazePaths(Map, Region, BoxSize);
            CreateMazeDetails(Map, Region, BoxSize);
            Base.RepairWalls(Map, Region);
        }

        /// <summary>
        /// Carves a maze through solid wall by depth-first search with backtracking, starting from
        /// an odd offset inside the region.
        /// </summary>
        private void CreateMazePaths(Map Map, Region Region, int BoxSize)
        {
            var Plan = Map.Plan;

            var BoardSquareStack = new Stack<Square>();

            // For a 9-wide region (Width minus 1) over 2 is 4, so the offset is 1, 3, 5 or 7.
            var BoardSquaresAcross = (RandomSupport.Roll(DiceSupport.d(1, (Region.Width - 1) / 2)) - 1) * 2 + 1; // odd number between 1 and Width-1.
            var BoardSquaresDown = (RandomSupport.Roll(DiceSupport.d(1, (Region.Height - 1) / 2)) - 1) * 2 + 1; // odd number between 1 and Height-1.

            var BoardStartSquare = Map[Region.Left + BoardSquaresAcross, Region.Top + BoardSquaresDown];
            BoardSquareStack.Push(BoardStartSquare);

            while (BoardSquareStack.Count > 0)
            {
                // Candidates are walled neighbour squares that are not on the region's edge, so
                // the outer wall stays whole.
                var SquareList = BoardStartSquare.GetNeighbourSquares()
                    .Where(S => S.Wall != null && !S.IsEdge(Region))
                    .ToDistinctList();

                if (SquareList.Count > 0)
                {
                    // The chosen square and the square between it and the current one are both
                    // opened and floored, which joins the two cells.
                    var Board = SquareList.GetRandom();
                    Board.Wall = null;
                    Base.CreateFloor(Board, Plan.RoomGround);

                    var Corridor = BoardStartSquare.Adjacent(SquareSupport.AsDirection(BoardStartSquare, Board));
                    Corridor.Wall = null;
                    Base.CreateFloor(Corridor, Plan.RoomGround);

                    // The current square is saved so the search can return to it once the new
                    // branch is exhausted.
                    BoardSquareStack.Push(BoardStartSquare);
                    BoardStartSquare = Board;
                }
                else
                {
                    // A dead end steps back to the last saved square; the loop ends when the stack
                    // is empty.
                    BoardStartSquare = BoardSquareStack.Pop();
                }
            }
        }

        /// <summary>
        /// Tiles the region into square boxes, makes each a zone, and runs CreateDetails on its
        /// open squares.
        /// </summary>
        private void CreateMazeDetails(Map Map, Region Region, int BoxSize)
        {
            // The loops run one box past this count so a partial last box is covered; the edge
            // checks stop them early.
            var BoxGridWidth = Region.Width / BoxSize;
            var BoxGridHeight = Region.Height / BoxSize;

            var BoxGridTop = Region.Top;

            for (var BoxY = 0; BoxY <= BoxGridHeight; BoxY++)
            {
                // No row starts on or past the bottom edge.
                if (BoxGridTop >= Region.Bottom)
                    return;

                var BoxGridLeft = Region.Left;

                for (var BoxX = 0; BoxX <= BoxGridWidth; BoxX++)
                {
                    if (BoxGridLeft >= Region.Right)
                        break;

                    var BoxZone = Map.AddZone();
                    // Boxes are clipped to the region: with size 5 a 9-wide region gives boxes
                    // from Left to Left+4 and from Left+5 to Right.
                    BoxZone.AddRegion(new Region(BoxGridLeft, BoxGridTop, Math.Min(Region.Right, BoxGridLeft + BoxSize - 1), Math.Min(Region.Bottom, BoxGridTop + BoxSize - 1)));

                    // Only squares without walls are furnished.
                    CreateDetails(Map, BoxZone.GetSquares().Where(S => S.Wall == null).ToDistinctList());

                    BoxGridLeft += BoxSize;
                }
                BoxGridTop += BoxSize;
            }
        }

        /// <summary>
        /// Makes one room over the whole region, lights it box by box, adds details per box and
        /// then tries 100 times to place random characters.
        /// </summary>
        private void CreateChamber(Map Map, Region Region, int BoxSize)
        {
            var Plan = Map.Plan;
            // The room is added to the map before generation, so later lookups find it.
            var Room = Map.AddRoom(Region);
            Base.GenerateRoom(Room);

            var BoxWidth = Region.Width / BoxSize;
            var BoxHeight = Region.Height / BoxSize;
            var ZoneTop = Region.Top;

            for (var BoxY = 0; BoxY <= BoxHeight; BoxY++)
            {
                if (ZoneTop >= Region.Bottom)
                    break;

                var ZoneLeft = Region.Left;

                for (var BoxX = 0; BoxX <= BoxWidth; BoxX++)
                {
                    if (ZoneLeft >= Region.Right)
                        break;

                    // Same box tiling as CreateMazeDetails, but every zone is lit.
                    var ZoneZone = Map.AddZone();
                    ZoneZone.AddRegion(new Region(ZoneLeft, ZoneTop, Math.Min(Region.Right, ZoneLeft + BoxSize - 1), Math.Min(Region.Bottom, ZoneTop + BoxSize - 1)));
                    ZoneZone.SetLight(true);

                    CreateDetails(Map, ZoneZone.GetSquares().Where(S => S.Wall == null).ToDistinctList());

                    ZoneLeft += BoxSize;
                }
                ZoneTop += BoxSize;
            }

            // characters.
            for (var I = 0; I < 100; I++)
            {
                // Each of the 100 tries places one character on a free square, so fewer land once
                // the room fills.
                var CharacterSquare = Room.GetFloorSquares().Where(Base.CanCreateCharacter).GetRandomOrDefault();

                if (CharacterSquare != null)
                {
                    Base.CreateCharacter(CharacterSquare);
                }
            }
        }

        /// <summary>
        /// Lays random corridor floor in wandering runs, then repairs walls over the region.
        /// </summary>
        private void CreateTunnels(Map Map, Region Region, int BoxSize)
        {
            // The run count is the product of two rolls: with a 40-by-20 region and size 10,
            // d(1,4) times d(1,2), 1 to 8.
            var TunnelQuantity = RandomSupport.Roll(DiceSupport.d(1, Region.Width / BoxSize)) * RandomSupport.Roll(DiceSupport.d(1, Region.Height / BoxSize));

            for (var TunnelIndex = 0; TunnelIndex < TunnelQuantity; TunnelIndex++)
            {
                // start in a random place.
                var TunnelX = RandomSupport.Roll(DiceSupport.d(1, Region.Width)) - 1;
                // The start is rolled from 0 up to the region size, counted from the map origin.
                var TunnelY = RandomSupport.Roll(DiceSupport.d(1, Region.Height)) - 1;

                var TunnelSquare = Map[TunnelX, TunnelY];

                // Each run takes BoxSize plus 1 to BoxSize steps.
                var TunnelLength = RandomSupport.Roll(DiceSupport.d(1, BoxSize)) + BoxSize;

                for (var S = 0; S < TunnelLength; S++)
                {
                    // Each step goes straight for 3 to BoxSize/2 plus 2 squares: with size 8, 3 to
                    // 6.
                    var TunnelDirectionX = RandomSupport.Roll(DiceSupport.d(1, BoxSize / 2)) + 2;

                    // The direction comes from a random compass neighbour; with none the step is
                    // skipped.
                    var NewDirection = RandomSupport.GetRandomOrDefault(TunnelSquare.GetCompassSquares(1));

                    if (NewDirection != null)
                    {
                        var Direction = SquareSupport.AsDirection(TunnelSquare, NewDirection);
                        var TunnelZone = Map.AddZone();

                        for (var T = 0; T < TunnelDirectionX; T++)
                        {
                            // A step stops early at the map edge, where Adjacent gives null.
                            var Next = TunnelSquare.Adjacent(Direction);

                            if (Next == null)
                                break;

                            TunnelSquare = Next;
                            Base.CreateFloor(TunnelSquare, Map.Plan.CorridorGround);
                            TunnelZone.AddSquare(TunnelSquare);
                        }
                    }
                }
            }
            // Walls are repaired after all runs so new floor gets proper wall shapes.
            Base.RepairWalls(Map, Region);
        }

        /// <summary>
        /// Makes a cave by lit box zones, a border, random fill and five smoothing passes.
        /// </summary>
        private void CreateCaves(Map Map, Region Region, int BoxSize)
        {
            // boxes
            {
                // Same clipped box tiling as the other box loops, here only for lit zones.
                var BoxWidth = Region.Width / BoxSize;
                var BoxHeight = Region.Height / BoxSize;

                var BoxTop = Region.Top;

                for (var BoxY = 0; BoxY <= BoxHeight; BoxY++)
                {
                    if (BoxTop >= Region.Bottom)
                        break;

                    var BoxLeft = Region.Left;

                    for (var BoxX = 0; BoxX <= BoxWidth; BoxX++)
                    {
                        if (BoxLeft >= Region.Right)
                            break;

                        var ZoneZone = Map.AddZone();
                        ZoneZone.AddRegion(new Region(BoxLeft, BoxTop, Math.Min(Region.Right, BoxLeft + BoxSize - 1), Math.Min(Region.Bottom, BoxTop + BoxSize - 1)));
                        ZoneZone.SetLight(true);

                        BoxLeft += BoxSize;
                    }
                    BoxTop += BoxSize;
                }
            }

            // The border is made before the fill, which only touches the region shrunk by one.
            Base.GenerateBorder(Map, Region);

            foreach (var Square in Map.GetSquares(Region.Contract(1)))
            {
                // Each interior square becomes wall 45 percent of the time, except on the row
                // whose Y equals half the region height, which stays open.
                if (!(Square.Y == Region.Height / 2) && ChanceSupport.Hit(Chance.Percent(45)))
                    Base.CreateWall(Square, Map.Plan.Barrier, WallSegment.Cross);
            }

            {
                // Five passes of a neighbour-count rule change squares in place, so a square's
                // result can depend on squares already changed in the same pass.
                for (var Repeat = 0; Repeat < 5; Repeat++)
                {
                    foreach (var Square in Map.GetSquares(Region.Contract(1)))
                    {
                        // Counts walled squares among the adjacent squares.
                        var HuggingWallCount = Square.GetAdjacentSquares(1).Count(S => S.Wall != null);
                        if (Square.Wall != null)
                        {
                            // A wall with fewer than 4 walled neighbours opens; an open square
                            // with 5 or more becomes wall; 4 leaves either as it is.
                            if (HuggingWallCount < 4)
                                Square.Wall = null;
                        }
                        else if (HuggingWallCount >= 5)
                            Base.CreateWall(Square, Map.Plan.Barrier, WallSegment.Cross);
                    }
                }

                // Wall shapes are fixed once the smoothing is finished.
                Base.RepairWalls(Map, Region);
            }
        }

        /// <summary>
        /// Builds a castle from 6-by-6 templates read from a text resource, choosing each so its
        /// edges fit the boxes already placed.
        /// </summary>
        private void CreateCastle(Map Map, Region Region)
        {
            var Plan = Map.Plan;

            // Templates are parsed fresh on every call.
            var TemplateList = new Inv.DistinctList<CastleTemplate>();

            // x is associated with null, probably no tile there, so will be filled with something in the future.

            var TemplateSize = 6;

            // Expected format: a name line, six rows of six characters, one line that is skipped,
            // then the next name; a null name line ends the list.
            using (var TemplateReader = new StringReader(Texts.SixBy6))
            {
                var TemplateName = TemplateReader.ReadLine();

                while (TemplateName != null)
                {
                    var WallGrid = new bool?[TemplateSize, TemplateSize];

                    for (var BoxY = 0; BoxY < TemplateSize; BoxY++)
                    {
                        var TemplateLine = TemplateReader.ReadLine();

                        // 'x' means no tile, '.' floor, and any other character wall.
                        for (var BoxX = 0; BoxX < TemplateSize; BoxX++)
                            WallGrid[BoxX, BoxY] = TemplateLine[BoxX] == 'x' ? (bool?)null : TemplateLine[BoxX] != '.';
                    }

                    // The line after each template's rows is read and discarded.
                    TemplateReader.ReadLine();

                    TemplateList.Add(new CastleTemplate(TemplateName, WallGrid));

                    TemplateName = TemplateReader.ReadLine();
                }
            }

            // Only whole 6-square boxes count here; the loops below run one more to reach a
            // partial box.
            var BoxWidth = Region.Width / TemplateSize;
            var BoxHeight = Region.Height / TemplateSize;

            // Stands in when no template fits; its walls are then drawn along the box edges
            // instead.
            var FillerTemplate = new CastleTemplate("null", new bool?[BoxWidth, BoxHeight]);

            // Holds the chosen template per box so later boxes can match the edges of their left
            // and upper neighbours.
            var TemplateGrid = new CastleTemplate[BoxWidth, BoxHeight];

            var BoundsTop = Region.Top;

            for (var BoxY = 0; BoxY <= BoxHeight; BoxY++)
            {
                if (BoundsTop >= Region.Bottom) // bottom of map reached.
                    break;

                var BoundsLeft = Region.Left;

                // These filters are cached per row, yet they read the loop variables when run,
                // which happens inside the same iteration's GetRandomOrDefault, so they compare
                // against the current box's neighbours.
                Func<CastleTemplate, bool> ConformsLeft = null;
                Func<CastleTemplate, bool> ConformsTop = null;

                for (var BoxX = 0; BoxX <= BoxWidth; BoxX++)
                {
                    if (BoundsLeft >= Region.Right) // right of map reached.
                        break;

                    // The box's bounds are clipped to the region and added as a room and a dark
                    // zone.
                    var BoundsRegion = new Region(BoundsLeft, BoundsTop, Math.Min(Region.Right, BoundsLeft + TemplateSize - 1), Math.Min(Region.Bottom, BoundsTop + TemplateSize - 1));

                    Map.AddRoom(BoundsRegion);

                    var BoundsZone = Map.AddZone();
                    BoundsZone.AddRegion(BoundsRegion);
                    BoundsZone.SetLight(false);

                    var ValidTemplateSet = TemplateList.AsEnumerable();

                    // The first column needs a zero left mask and the last column a zero right
                    // mask.
                    if (BoxX == 0)
                        ValidTemplateSet = ValidTemplateSet.Where(T => T.LeftMask == 0);
                    else if (BoxX == BoxWidth - 1)
                        ValidTemplateSet = ValidTemplateSet.Where(T => T.RightMask == 0);

                    // Each template must match the right mask of the box to its left.
                    if (BoxX > 0)
                        ValidTemplateSet = ValidTemplateSet.Where(ConformsLeft ?? (ConformsLeft = T => T.LeftMask == TemplateGrid[BoxX - 1, BoxY].RightMask));

                    // The top row needs a zero top mask, the bottom row a zero bottom mask, and
                    // each box must match the bottom mask of the box above it.
                    if (BoxY == 0)
                        ValidTemplateSet = ValidTemplateSet.Where(T => T.TopMask == 0);
                    else if (BoxY == BoxHeight - 1)
                        ValidTemplateSet = ValidTemplateSet.Where(T => T.BottomMask == 0);

                    if (BoxY > 0)
                        ValidTemplateSet = ValidTemplateSet.Where(ConformsTop ?? (ConformsTop = T => T.TopMask == TemplateGrid[BoxX, BoxY - 1].BottomMask));

                    // Corners need a non-zero mask on at least one inward side, and other boxes on
                    // at least one side.
                    if (BoxX == 0 && BoxY == 0)
                        ValidTemplateSet = ValidTemplateSet.Where(T => T.RightMask != 0 || T.BottomMask != 0);
                    else if (BoxX == 0 && BoxY == BoxHeight - 1)
                        ValidTemplateSet = ValidTemplateSet.Where(T => T.RightMask != 0 || T.TopMask != 0);
                    else if (BoxX == BoxWidth - 1 && BoxY == 0)
                        ValidTemplateSet = ValidTemplateSet.Where(T => T.LeftMask != 0 || T.BottomMask != 0);
                    else if (BoxX == BoxWidth - 1 && BoxY == BoxHeight - 1)
                        ValidTemplateSet = ValidTemplateSet.Where(T => T.LeftMask != 0 || T.TopMask != 0);
                    else
                        ValidTemplateSet = ValidTemplateSet.Where(T => T.LeftMask != 0 || T.TopMask != 0 || T.RightMask != 0 || T.BottomMask != 0);

                    // With nothing left after the filters the filler template is used.
                    var Template = ValidTemplateSet.GetRandomOrDefault(FillerTemplate);

                    if (Template == FillerTemplate)
                    {
                        // The filler draws walls on each of its box edges that faces another box,
                        // but not on edges at the map's outer border.
                        for (var SquareX = BoundsRegion.Left; SquareX <= BoundsRegion.Right; SquareX++)
                        {
                            if (BoxY > 0)
                                Base.CreateWall(Map[SquareX, BoundsRegion.Top], Map.Plan.Barrier, WallSegment.Horizontal);

                            if (BoxY < BoxHeight - 1)
                                Base.CreateWall(Map[SquareX, BoundsRegion.Bottom], Map.Plan.Barrier, WallSegment.Horizontal);
                        }
                        for (var SquareY = BoundsRegion.Top; SquareY <= BoundsRegion.Bottom; SquareY++)
                        {
                            if (BoxX > 0)
                                Base.CreateWall(Map[BoundsRegion.Left, SquareY], Map.Plan.Barrier, WallSegment.Vertical);

                            if (BoxX < BoxWidth - 1)
                                Base.CreateWall(Map[BoundsRegion.Right, SquareY], Map.Plan.Barrier, WallSegment.Vertical);
                        }
                    }
                    else
                    {
                        // draw it.
                        for (var RenderY = 0; RenderY < TemplateSize; RenderY++)
                        {
                            for (var RenderX = 0; RenderX < TemplateSize; RenderX++)
                            {
                                // Null cells are left as they are; true cells become walls and
                                // false cells floor.
                                var RenderContent = Template.WallArray[RenderX, RenderY];

                                if (RenderContent != null)
                                {
                                    // Cells are placed at the box's index times 6 plus the cell
                                    // offset.
                                    var RenderSquare = Map[BoxX * TemplateSize + RenderX, BoxY * TemplateSize + RenderY];

                                    if (RenderContent.Value)
                                        Base.CreateWall(RenderSquare, Map.Plan.Barrier, WallSegment.Cross);
                                    else
                                        Base.CreateFloor(RenderSquare, Map.Plan.RoomGround);
                                }
                            }
                        }
                    }

                    // The filler is stored too, so neighbours are matched against its masks.
                    TemplateGrid[BoxX, BoxY] = Template;

                    BoundsLeft += TemplateSize;
                }

                BoundsTop += TemplateSize;
            }

            // close off floor squares that have a wall or door on exactly two opposite sides.
            for (var AreaY = Region.Top; AreaY <= Region.Bottom; AreaY++)
            {
                // Squares outside the map count as open for these checks.
                for (var AreaX = Region.Left; AreaX <= Region.Right; AreaX++)
                {
                    var Square = Map[AreaX, AreaY];

                    // Only floor squares can be closed off.
                    if (Square.Floor == null)
                        continue;

                    var LeftWall = Map.IsValid(Square.X - 1, Square.Y) && (Map[Square.X - 1, Square.Y].Wall != null || Map[Square.X - 1, Square.Y].Door != null);
                    var RightWall = Map.IsValid(Square.X + 1, Square.Y) && (Map[Square.X + 1, Square.Y].Wall != null || Map[Square.X + 1, Square.Y].Door != null);
                    var TopWall = Map.IsValid(Square.X, Square.Y - 1) && (Map[Square.X, Square.Y - 1].Wall != null || Map[Square.X, Square.Y - 1].Door != null);
                    var BottomWall = Map.IsValid(Square.X, Square.Y + 1) && (Map[Square.X, Square.Y + 1].Wall != null || Map[Square.X, Square.Y + 1].Door != null);

                    if (LeftWall && RightWall && !TopWall && !BottomWall)
                        Base.CreateClosedHorizontal(Square);
                    else if (TopWall && BottomWall && !LeftWall && !RightWall)
                        Base.CreateClosedVertical(Square);
                }
            }

            // Each room the castle registered gets details, and walls are repaired over the region
            // afterwards.
            foreach (var Room in Map.GetRooms())
                CreateDetails(Map, Room.GetFloorSquares().ToDistinctList());

            Base.RepairWalls(Map, Region);
        }

        /// <summary>
        /// Lays out rooms, halls and doors from a binary partition of the region, shifted by the
        /// region's top-left corner.
        /// </summary>
        private void CreateBSP(Map Map, Region Region, int BoxSize)
        {
            var PartitionEngine = new BSPEngine();

            // The partition is generated in region-relative coordinates, hence the offsets added
            // below.
            var PartitionMap = PartitionEngine.Generate(Region.Width, Region.Height);

            foreach (var Partition in PartitionMap.PartitionList)
            {
                if (Partition.Room != null)
                {
                    // Every partition that has a room adds one to the map; partitions without one
                    // are skipped.
                    var PartitionRoom = Map.AddRoom(new Region(Region.Left + Partition.Room.Left, Region.Top + Partition.Room.Top, Region.Left + Partition.Room.Right, Region.Top + Partition.Room.Bottom));
                    Base.CreateRoom(PartitionRoom);
                }
            }

            foreach (var Partition in PartitionMap.PartitionList)
            {
                // Corridors are made only after all rooms exist.
                foreach (var Hall in Partition.HallList)
                    Base.CreateCorridor(Map, new Region(Region.Left + Hall.Left, Region.Top + Hall.Top, Region.Left + Hall.Right, Region.Top + Hall.Bottom));

                foreach (var Door in Partition.DoorList)
                {
                    var DoorSquare = Map[Region.Left + Door.X, Region.Top + Door.Y];
                    // The door takes its orientation from the wall it replaces; a square with no
                    // wall gets a vertical door.
                    var HorizontalDoor = DoorSquare.Wall != null && DoorSquare.Wall.IsHorizontal();

                    // The wall is cleared and floor laid before the door is created on the square.
                    DoorSquare.Wall = null;
                    Base.CreateFloor(DoorSquare, Map.Plan.RoomGround);

                    Base.CreateDoor(DoorSquare, HorizontalDoor ? DoorOrientation.Horizontal : DoorOrientation.Vertical);
                }
            }
        }

        /// <summary>
        /// Traps get more likely as difficulty rises: difficulty 0 gives 1 in 8, 12 gives 1 in 6
        /// and 36 gives 1 in 2.
        /// </summary>
        private Chance TrapChance(Map Map)
        {
            var Threshold = 8 - Map.Difficulty / 6;

            // At difficulty 42 and above the threshold drops to 1 or less and is held at 2, so
            // traps never exceed one in two.
            if (Threshold <= 1)
                Threshold = 2;

            return Chance.OneIn(Threshold);
        }

        /// <summary>
        /// Marked Conditional on DEBUG, so calls to these three methods are dropped unless that
        /// symbol is defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void DebugStart()
        {
        }

        [System.Diagnostics.Conditional("DEBUG")]
        private void DebugWrite(string Text)
        {
        }

        [System.Diagnostics.Conditional("DEBUG")]
        private void DebugStop()
        {
        }
    }
}
