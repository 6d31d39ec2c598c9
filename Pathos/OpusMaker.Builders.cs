/*
 * Lays out special overland sections for the opus generator. The arena builder floors a two-tone
 * circle, cuts a pit line through it, and gives every good and evil character a transport square
 * on opposite sides plus a route toward a foe. The henge builder rings a clearing with spaced
 * boulders and varies the floor, the prisoners, the centrepiece and the delayed tricks. The
 * crystal variant also builds a sealed furnace map once per world and links it back with a rift.
 * The garden builder only draws a variant.
 */
using Inv;
using Inv.Support;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
  internal sealed partial class OpusMaker
  {
    private sealed partial class FarmBuilder : Builder
    {
      private sealed partial class FarmVariant
      {
        public override string ToString()
        {
          // Joins the entity names with ", " and falls back to an empty string if the join yields
          // null.
          return EntityList.Select(E => E.Name).AsSeparatedText(", ") ?? "";
        }
      }
    }

    private sealed class FinaleBuilder : Builder
    {
      public FinaleBuilder(OpusMaker Maker) : base(Maker)
      {
        // Only one variant exists, so NextVariant always returns the Arena.
        this.FinaleVariance = new Variance<FinaleVariant>(new[] { new FinaleVariant() { Name = "Arena" } });
      }

      public void Build(OpusSection Section)
      {
        var FreeJoin = Section.Joins.Find(J => J.Section.Critical);
        var FinaleVariant = FinaleVariance.NextVariant();
        Section.OverlandAreaName = FinaleVariant.Name;
        var Map = Maker.OverlandMap;

        // Radius is half the shorter side less 2, capped at 6; a 20x12 region gives 12 / 2 - 2 =
        // 4, while a 30x30 region gives 13 and is capped to 6.
        var FinaleCircle = new Circle(Section.Region.Midpoint(), Math.Min(6, Math.Min(Section.Region.Width, Section.Region.Height) / 2 - 2));
        // The arena centre is stored on the maker, and the transport trigger and the final rift
        // both sit on this square.
        Maker.FinaleSquare = Map[FinaleCircle.Origin];

        // Every transport and route trick below is added to this one trigger on the centre square.
        var FinaleTransport = Maker.FinaleSquare.InsertTrigger();

        // MarbleHit picks the base floor and later swaps which side each faction lands on;
        // FinaleInvert picks which diagonal splits the floor and carries the pit line.
        var MarbleHit = RandomSupport.Hit(Chance.OneIn2);
        var FinaleInvert = RandomSupport.Hit(Chance.OneIn2);

        var TransportByCharacter = new Dictionary<Character, Square>();

        {
          var FinaleZone = Map.AddZone(); //setup tiles
          foreach (var Square in Map.GetCircleInnerSquares(FinaleCircle))
          {
            var SquareIsMarble = MarbleHit;

            // Offsets are relative to the centre, so (0,0) is the centre square itself.
            var SquareX = Square.X - Maker.FinaleSquare.X;
            var SquareY = Square.Y - Maker.FinaleSquare.Y;

            if (FinaleInvert)
            {
              // Both branches flip on the same test, so under FinaleInvert every square with
              // SquareX + SquareY < 0 takes the other floor; offset (-2,1) flips, (1,1) keeps the
              // base floor.
              if (SquareX < 0 && SquareX + SquareY < 0)
                SquareIsMarble = !SquareIsMarble;
              else if (SquareX >= 0 && SquareX + SquareY < 0)
                SquareIsMarble = !SquareIsMarble;
            }
            else
            {
              // Without inversion the flip test is SquareX - SquareY > 0; offset (3,1) flips,
              // (1,3) does not.
              if (SquareX < 0 && SquareX - SquareY > 0)
                SquareIsMarble = !SquareIsMarble;
              else if (SquareX >= 0 && SquareX - SquareY > 0)
                SquareIsMarble = !SquareIsMarble;
            }

            Square.SetLit(true);
            // Each square in the circle gets one of two floors, giving two halves split along a
            // diagonal.
            Generator.PlaceFloor(Square, SquareIsMarble ? Codex.Grounds.marble_floor : Codex.Grounds.granite_floor);

            FinaleZone.AddSquare(Square);
          }
        }

        // Eight compass points at radius distance from the centre; the four orthogonal ones anchor
        // the transport sweeps, the diagonal pairs anchor the pit line.
        var FinaleTopSquare = Maker.FinaleSquare.Adjacent(Direction.North, FinaleCircle.Radius);
        var FinaleBottomSquare = Maker.FinaleSquare.Adjacent(Direction.South, FinaleCircle.Radius);

        var FinaleRightSquare = Maker.FinaleSquare.Adjacent(Direction.East, FinaleCircle.Radius);
        var FinaleLeftSquare = Maker.FinaleSquare.Adjacent(Direction.West, FinaleCircle.Radius);

        var FinaleHorizontalSquare = Maker.FinaleSquare.Adjacent(Direction.Northeast, FinaleCircle.Radius);
        var FinaleHorizontalTargetSquare = Maker.FinaleSquare.Adjacent(Direction.Southwest, FinaleCircle.Radius);

        var FinaleVerticalSquare = Maker.FinaleSquare.Adjacent(Direction.Northwest, FinaleCircle.Radius);
        var FinaleVerticalTargetSquare = Maker.FinaleSquare.Adjacent(Direction.Southeast, FinaleCircle.Radius);

        //setup diagonal pit path across the arena
        foreach (var PathSquare in FinaleInvert ? FinaleHorizontalSquare.GetPathSquares(FinaleHorizontalTargetSquare) : FinaleVerticalSquare.GetPathSquares(FinaleVerticalTargetSquare))
        {
          // Squares without a floor are outside the arena and are left alone; squares already dirt
          // are skipped so the pit is not placed twice.
          if (PathSquare.Floor != null && PathSquare.Floor.Ground != Codex.Grounds.dirt)
          {
            // The centre stays walkable as a gold square instead of a pit, since the rift is
            // placed on it at the end.
            if (PathSquare == Maker.FinaleSquare)
            {
              Generator.ReplaceFloor(PathSquare, Codex.Grounds.gold_floor);
              continue;
            }

            // Every other square on the line becomes a dirt pit, dividing the arena into two
            // sides.
            Generator.ReplaceFloor(PathSquare, Codex.Grounds.dirt);
            Generator.PlaceTrap(PathSquare, Codex.Devices.pit, true);
          }
        }

        // setup transport teleportation tile positions

        IEnumerable<Square> NewPathSquares(Square LeftSquare, Square RightSquare, Direction AdvanceDirection)
        {
          // Lazily sweeps lines between two edge points, moving both points Advance steps in
          // AdvanceDirection for Advance 0 to Radius - 1. It yields only squares with a floor, no
          // character, no wall and no dirt, so targets never land on the pit line.
          Square Result = null;

          const int NoAdvance = 0;
          
          var Advance = NoAdvance;

          while (Result == null && Advance < FinaleCircle.Radius)
          {
            var SquareLeft = LeftSquare.Adjacent(AdvanceDirection, Advance);
            var SquareRight = RightSquare.Adjacent(AdvanceDirection, Advance);

            foreach (var ValidSquare in SquareLeft.GetPathSquares(SquareRight).Where(S => S.Character == null && S.Floor != null && S.Floor.Ground != Codex.Grounds.dirt && S.Wall == null))
              yield return ValidSquare;

            Advance++;
          }
        }

        // With FinaleInvert the first sweep runs west point to north point moving south, otherwise
        // east point to north point; the second runs from the south point to the opposite side
        // moving north. Collecting into DistinctList drops squares repeated by overlapping lines.
        var FinaleHorizontalList = NewPathSquares(FinaleInvert ? FinaleLeftSquare : FinaleRightSquare, FinaleTopSquare, Direction.South).ToDistinctList();
        var FinaleVerticalList = NewPathSquares(FinaleBottomSquare, FinaleInvert ? FinaleRightSquare : FinaleLeftSquare, Direction.North).ToDistinctList();

        // A marble base swaps the lists, so good characters take the side the evil ones would
        // otherwise get.
        if (MarbleHit)
        {
          var Tmp = FinaleHorizontalList;
          FinaleHorizontalList = FinaleVerticalList;
          FinaleVerticalList = Tmp;
        }

        void NewTransport(Character Character, DistinctList<Square> FinaleTargetList)
        {
          // RemoveFirst consumes the square, so no two characters share a target.
          var FinaleTargetSquare = FinaleTargetList.RemoveFirst();

          // The zero-delay transport trick ties this character to its square.
          FinaleTransport.Add(Delay.Zero, Codex.Tricks.transport_candidate).SetCharacter(Character).SetTarget(FinaleTargetSquare);

          // Dictionary.Add throws on a repeated key, so a character in both lists or listed twice
          // stops the build here.
          TransportByCharacter.Add(Character, FinaleTargetSquare);
        }

        // setup teleportation for good or evil characters
        foreach (var Character in Maker.GoodCharacterList)
          NewTransport(Character, FinaleHorizontalList);

        foreach (var Character in Maker.EvilCharacterList)
          NewTransport(Character, FinaleVerticalList);

        void NewTransportRoute(Character Character, Character TransportCharacter)
        {
          // The route targets the transport square already recorded for the other character, so
          // every transport must be set up before any route.
          FinaleTransport.Add(Delay.Zero, Codex.Tricks.change_route).SetCharacter(Character).SetTarget(TransportByCharacter[TransportCharacter]);
        }

        //setup paired transport path routes
        foreach (var (GoodCharacter, EvilCharacter) in Maker.GoodCharacterList.ZipX(Maker.EvilCharacterList))
        {
          // Good and evil characters are paired by position, and each member of a pair is routed
          // to the other's square.
          NewTransportRoute(GoodCharacter, EvilCharacter);
          NewTransportRoute(EvilCharacter, GoodCharacter);
        }

        //repeat GoodCharacterList 
        foreach (var Character in Maker.GoodCharacterList.Skip(Maker.EvilCharacterList.Count))
          NewTransportRoute(Character, Maker.EvilCharacterList.GetRandom());

        // Characters left over on the longer side are routed to a random foe; with 3 good and 1
        // evil, the pair takes the first good one and the remaining two good ones both route to
        // that single evil character.
        foreach (var Character in Maker.EvilCharacterList.Skip(Maker.GoodCharacterList.Count))
          NewTransportRoute(Character, Maker.GoodCharacterList.GetRandom());

        // setup character teleportation to this area
        Generator.PlacePassage(Maker.FinaleSquare, Codex.Portals.rift, null);
      }

      /// <summary>
      /// Holds the single Arena variant, which Build draws once per call.
      /// </summary>
      private readonly Variance<FinaleVariant> FinaleVariance;

      private sealed class FinaleVariant
      {
        public string Name;

        public override string ToString()
        {
          return Name;
        }
      }
    }

    private sealed class GardenBuilder : Builder
    {
      public GardenBuilder(OpusMaker Maker) : base(Maker)
      {
        // Holds one unnamed variant, so its Name and ToString are null.
        this.GardenVariance = new Variance<GardenVariant>(new[] { new GardenVariant() });
      }

      public void Build(OpusSection Section, Map GardenMap)
      {
        // Only draws the variant; nothing is placed on the section or the map.
        var GardenVariant = GardenVariance.NextVariant();
      }

      private readonly Variance<GardenVariant> GardenVariance;

      private sealed class GardenVariant
      {
        public string Name;

        public override string ToString()
        {
          return Name;
        }
      }
    }

    private sealed partial class HengeBuilder : Builder
    {
      public HengeBuilder(OpusMaker Maker) : base(Maker)
      {
        // Three variants: stone boulders with an altar, statues holding trolls with a sack in the
        // middle, and crystal boulders holding demons on obsidian with a pentagram and a link to
        // the furnace.
        var HengeVariantList = new[]
        {
          new HengeVariant()
          {
            Name = "Stone Henge",
            Block = Codex.Blocks.stone_boulder,
            Trick = Codex.Tricks.animated_objects,
            MiddleAction = S => Generator.PlaceFixture(S, Codex.Features.altar)
          },
          new HengeVariant()
          {
            Name = "Statue Henge",
            Block = Codex.Blocks.statue,
            Trick = Codex.Tricks.living_statue,
            Prisoner = Codex.Kinds.troll,
            MiddleAction = (S) =>
            {
              // Builds the centre sack first so the new character's belongings can go into it.
              var SackAsset = Generator.NewSpecificAsset(S, Codex.Items.sack);
              Generator.PlaceAsset(S, SackAsset);

              var NewProudfoot = Generator.NewCharacter(S, Codex.Entities.proudfoot);

              // transfer Proudfoot items to the sack.
              foreach (var Asset in NewProudfoot.Inventory.RemoveAllAssets())
              {
                // Items that are containers themselves are put on the square instead of nested in
                // the sack.
                if (Asset.Container != null)
                  Generator.PlaceAsset(S, Asset);
                else
                  SackAsset.Container.Stash.Add(Asset);
              }

              // An empty sack after the transfer gets a ring of invisibility, so it never holds
              // only the corpse.
              if (SackAsset.Container.Stash.Count == 0)
                SackAsset.Container.Stash.Add(Generator.NewSpecificAsset(S, Codex.Items.ring_of_invisibility));

              // The corpse goes in last, after every inventory item has been handled.
              SackAsset.Container.Stash.Add(Generator.CorpseCharacter(NewProudfoot));
            }
          },
          new HengeVariant()
          {
            Name = "Crystal Henge",
            Block = Codex.Blocks.crystal_boulder,
            Trick = Codex.Tricks.summoning_demons,
            Ground = Codex.Grounds.obsidian_floor,
            Prisoner = Codex.Kinds.demon,
            MiddleAction = (S) =>
            {
              Generator.PlaceFixture(S, Codex.Features.pentagram);
            },
            FinalTriggerAction = (S, T) =>
            {
              // BuildFurnace returns null once the furnace site exists, so only the first crystal
              // henge in a world gets the rift, which opens 20 turns after the trigger fires.
              var FurnaceSquare = BuildFurnace(S.Map.Difficulty + 1);

              if (FurnaceSquare != null)
                T.Add(Delay.FromTurns(20), Codex.Tricks.connecting_rift).SetTarget(FurnaceSquare);
            },
          }
        };

        this.HengeVariance = new Variance<HengeVariant>(true, HengeVariantList);
      }

      public void Build(OpusSection Section)
      {
        var HengeVariant = HengeVariance.NextVariant();
        Section.OverlandAreaName = HengeVariant.Name;

        var Map = Maker.OverlandMap;

        // Returns before anything is placed when no encounter entity of the prisoner kind fits the
        // section's difficulty range; the area name has already been set.
        if (HengeVariant.Prisoner != null && !HengeVariant.Prisoner.Entities.Any(E => E.IsEncounter && E.Difficulty >= Section.MinimumDifficulty && E.Difficulty <= Section.MaximumDifficulty))
          return;

        var Clearing = Section.LargestClearing;
        // The inner circle shrinks by 2 for a clearing of radius 3 or less, otherwise by Radius -
        // 3.
        var CenterCircle = Clearing.Circle.Reduce(Clearing.Circle.Radius <= 3 ? 2 : Clearing.Circle.Radius - 3);
        var OriginSquare = Map[Clearing.Circle.X, Clearing.Circle.Y];

        {
          var ParentZone = Map.AddZone();

          // A trigger is only created when some trick or final action needs it; otherwise
          // FinalTrigger stays null and neither use below runs.
          var FinalTrigger = HengeVariant.Trick != null || HengeVariant.FinalTriggerAction != null ? ParentZone.InsertTrigger() : null;

          // Random order varies which ring squares get boulders, since each boulder blocks its
          // neighbours.
          foreach (var HengeSquare in Map.GetCircleOuterSquares(CenterCircle).ToDistinctList().EnumerateRandom())
          {
            ParentZone.AddSquare(HengeSquare);

            if (HengeSquare.Floor == null)
              Generator.PlaceFloor(HengeSquare, Codex.Grounds.dirt); // outer ring

            // Checks against boulders already placed in this loop, which leaves gaps between
            // stones around the ring.
            if (!HengeSquare.GetAdjacentSquares().Any(S => S.Boulder != null)) // boulders can't be adjacent.
            {
              // spawn a random prisoner if this boulder is used for that purpose.
              var HengeEntity = (HengeVariant.Block.Prison != null && HengeVariant.Prisoner != null) ? Generator.RandomEntity(Section.MinimumDifficulty, Section.MaximumDifficulty, E => E.Kind.In(HengeVariant.Prisoner)) : null;

              if (HengeVariant.Ground != null)
                Generator.PlaceFloor(HengeSquare, HengeVariant.Ground);

              Generator.PlaceBoulder(HengeSquare, HengeVariant.Block, true, false, HengeEntity);

              // Each boulder gets its own 20-turn trick aimed at its square on the shared zone
              // trigger.
              if (HengeVariant.Trick != null)
                FinalTrigger.Add(Delay.FromTurns(20), HengeVariant.Trick).SetTarget(HengeSquare);
            }
          }

          // inner ring
          foreach (var HengeSquare in Map.GetCircleInnerSquares(CenterCircle))
          {
            // The variant's ground replaces any existing floor inside the ring; without one, dirt
            // fills only squares that have no floor.
            if (HengeVariant.Ground != null) // ground type
              Generator.PlaceFloor(HengeSquare, HengeVariant.Ground);
            else if (HengeSquare.Floor == null)
              Generator.PlaceFloor(HengeSquare, Codex.Grounds.dirt);

            ParentZone.AddSquare(HengeSquare);
          }

          ParentZone.SetLit(true);

          // middle
          HengeVariant.MiddleAction?.Invoke(OriginSquare);

          // apply optional trigger
          HengeVariant.FinalTriggerAction?.Invoke(OriginSquare, FinalTrigger);
        }

        // optional tree buffer
        if (CenterCircle.Radius < Clearing.Circle.Radius - 3)
        {
          // Trees are only placed when the clearing is wide enough; one in three squares on the
          // ring three in from its edge gets a tree, skipping boulder squares.
          foreach (var BufferSquare in Map.GetCircleOuterSquares(Clearing.Circle.Reduce(3)))
          {
            if (BufferSquare.Boulder == null && RandomSupport.Hit(Chance.OneIn3))
              Generator.PlaceSolidWall(BufferSquare, Codex.Barriers.tree, WallSegment.None);
          }
        }

      }

      private Square BuildFurnace(int Difficulty)
      {
        // The site name doubles as a once-per-world guard: when it exists nothing is built and
        // null is returned.
        var FurnaceSite = Generator.EscapedModuleTerm("Furnace");

        if (!Generator.Adventure.World.HasSite(FurnaceSite))
        {
          var HellSite = Generator.Adventure.World.AddSite(FurnaceSite);

          // Map size is odd: a draw of 8 gives 17, so HellRadius is 8 and HellSplitRadius is 4.
          var HellMapSize = RandomSupport.NextRange(7, 10) * 2 + 1;
          var HellRadius = HellMapSize / 2;
          var HellSplitRadius = HellMapSize / 4;
          var HellCentreSafeStep = 14;

          // Pads the map with 13 squares on each side; size 17 gives a width of 17 + 26 = 43.
          var HellMapWidth = HellMapSize + (HellCentreSafeStep - 1) * 2;

          var HellMap = Generator.Adventure.World.AddMap(FurnaceSite, HellMapWidth, HellMapWidth);
          HellMap.SetDifficulty(Difficulty);
          HellMap.SetSealed(true);
          HellMap.SetTerminal(true);
          HellMap.SetAtmosphere(Codex.Atmospheres.dungeon);
          var HellLevel = HellSite.AddLevel(1, HellMap);

          var HellCenter = HellMap.Region.Midpoint();
          // Width 43 gives radius 43 / 2 - 2 = 19; the loop floors the band between this circle
          // and the one reduced by 4.
          var HellCenterMazeMid = new Circle(HellCenter, HellMapWidth / 2 - 2);

          foreach (var MazeCenterSquare in HellMap.GetCircleInnerSquares(HellCenterMazeMid).Except(HellMap.GetCircleInnerSquares(HellCenterMazeMid.Reduce(4))))
          {
            MazeCenterSquare.SetLit(true);
            Generator.PlaceFloor(MazeCenterSquare, Codex.Grounds.obsidian_floor);
          }

          // A second band five steps further in, then a core circle five steps further still.
          var HellInnerMaze = HellCenterMazeMid.Reduce(5);
          
          foreach (var MazeCenterSquare in HellMap.GetCircleInnerSquares(HellInnerMaze).Except(HellMap.GetCircleInnerSquares(HellInnerMaze.Reduce(4))))
          {
            MazeCenterSquare.SetLit(true);
            Generator.PlaceFloor(MazeCenterSquare, Codex.Grounds.obsidian_floor);
          }

          var HellCoreMaze = HellInnerMaze.Reduce(5);

          // magma balance tiles
          var NorthBalance = new Inv.Point(HellCenter.X, HellCentreSafeStep);
          // The three balance points sit 14 squares in from the north, west and east edges; with
          // width 43 the east one is at X = 29.
          var WestBalance = new Inv.Point(HellCentreSafeStep, HellCenter.Y);
          var EastBalance = new Inv.Point(HellMapWidth - HellCentreSafeStep, HellCenter.Y);

          // The throne is one square south of the north point, and the barred target is the north
          // point itself, directly above the throne.
          var ThroneSquare = HellMap[NorthBalance.X, NorthBalance.Y + 1];
          // The south end of the lava bridge is 2 squares past the safe step, at Y = 31 for width
          // 43.
          var BalanceSquare = HellMap[HellCenter.X, HellMapWidth - HellCentreSafeStep + 2];
          var BalanceTargetSquare = HellMap[NorthBalance];

          // Size 17 gives a split circle of radius 6, whose outer ring is floored with obsidian.
          var HellSplitMid = new Circle(HellCenter, HellRadius - 2);
          {
            foreach (var SplitSquare in HellMap.GetCircleOuterSquares(HellSplitMid))
            {
              SplitSquare.SetLit(true);
              Generator.PlaceFloor(SplitSquare, Codex.Grounds.obsidian_floor);
            }

            // split
            foreach (var SplitSquare in HellMap.GetTriangleInnerSquares(new Triangle(NorthBalance, WestBalance, EastBalance)).Where(S => S.Floor == null))
              Generator.PlaceFloor(SplitSquare, Codex.Grounds.obsidian_floor);

            // Granite disc at the centre, the split circle reduced by the split radius.
            var HellDoorMid = HellSplitMid.Reduce(HellSplitRadius);
            foreach (var DoorSquare in HellMap.GetCircleInnerSquares(HellDoorMid))
              Generator.PlaceFloor(DoorSquare, Codex.Grounds.granite_floor);

            // throne surround.
            foreach (var LavaSquare in BalanceSquare.GetPathSquares(ThroneSquare.Adjacent(Direction.South)))
            {
              // A lit line of lava with a vertical crystal bridge runs from the south square up to
              // the square below the throne.
              LavaSquare.SetLit(true);

              Generator.PlaceFloor(LavaSquare, Codex.Grounds.lava);
              Generator.PlaceBridge(LavaSquare, Codex.Platforms.crystal_bridge, BridgeOrientation.Vertical);
            }

            // adjacent to magma.
            foreach (var BoulderSquare in HellMap.GetCircleInnerSquares(HellDoorMid).Where(S => S.Bridge == null))
            {
              // Granite squares off the bridge that touch a void get crystal boulders.
              if (BoulderSquare.GetAdjacentSquares().Any(S => S.IsVoid()))
                Generator.PlaceBoulder(BoulderSquare, Codex.Blocks.crystal_boulder);
            }

            // magma in the middle.
            foreach (var MagmaSquare in HellMap.GetCircleInnerSquares(HellSplitMid))
            {
              MagmaSquare.SetLit(true);

              // Any square still bare inside the split circle becomes lava, leaving the bridge as
              // the way across.
              if (MagmaSquare.Floor == null)
                Generator.PlaceFloor(MagmaSquare, Codex.Grounds.lava);
            }

          }

          Generator.PlaceFixture(ThroneSquare, Codex.Features.throne);

          {
            // Magma prison
            foreach (var ReserveSquare in HellMap.GetCircleInnerSquares(HellCoreMaze).Where(S => S.Floor == null))
            {
              // The core circle's bare squares become lava.
              ReserveSquare.SetLit(true);
              Generator.PlaceFloor(ReserveSquare, Codex.Grounds.lava);
            }

            // Iron bars and a unique item sit on the north point; the lord's death script later
            // targets this square.
            Generator.PlacePermanentWall(BalanceTargetSquare, Codex.Barriers.iron_bars);
            Generator.PlaceUniqueAsset(BalanceTargetSquare);

            // Every neighbour of the throne except the barred square becomes lava, so the throne's
            // occupant is reached only across the bridge or through the bars.
            foreach (var ThroneAdjacentSquare in ThroneSquare.GetAdjacentSquares().Except(BalanceTargetSquare))
              Generator.PlaceFloor(ThroneAdjacentSquare, Codex.Grounds.lava); // protect the throne entity.
          }

          // Obsidian squares on the split ring's edge burn with a permanent blaze.
          foreach (var HellOuterSquare in HellMap.GetCircleOuterSquares(HellSplitMid).Where(S => S.Wall == null && S.Floor?.Ground == Codex.Grounds.obsidian_floor))
            Generator.PlaceSpill(HellOuterSquare, Codex.Volatiles.blaze, Clock.Forever);

          // Pentagrams sit one square inside the west point and two squares short of the east
          // point.
          var HellOriginFixtureSquare = HellMap[HellCentreSafeStep + 1, HellCenter.Y];
          Generator.PlaceFixture(HellOriginFixtureSquare, Codex.Features.pentagram);

          var HellExitFixtureSquare = HellMap[HellMapWidth - HellCentreSafeStep - 2, HellCenter.Y];
          Generator.PlaceFixture(HellExitFixtureSquare, Codex.Features.pentagram);

          // recurring demon summoning at both pentagrams.
          var SummonTrigger = HellMap.InsertTrigger();
          // Each of the six rounds adds a 600-turn summoning at the west pentagram and a
          // zero-delay one at the east.
          foreach (var SummonIndex in NumberHelper.NumberSeries(6))
          {
            SummonTrigger.Add(Delay.FromTurns(600), Codex.Tricks.summoning_demons).SetTarget(HellOriginFixtureSquare);
            SummonTrigger.Add(Delay.Zero, Codex.Tricks.summoning_demons).SetTarget(HellExitFixtureSquare);
          }

          {
            // One of four demon lords is chosen and placed on the throne; its death runs
            // cleared_way on the barred square.
            var ThroneVictim = Maker.NewEvilCharacter(ThroneSquare, Maker.SelectUniqueEntity(Codex.Entities.Baalzebub, Codex.Entities.Geryon, Codex.Entities.Dispater, Codex.Entities.Asmodeus));
            Generator.PlaceCharacter(ThroneSquare, ThroneVictim);
            ThroneVictim.InsertScript().Killed.Sequence.Add(Codex.Tricks.cleared_way).SetTarget(BalanceTargetSquare);
          }

          // Walls off the map boundary and gaps with hell brick before the entry-way pass, which
          // looks for walls.
          Maker.RepairBoundary(HellMap, HellMap.Region, Codex.Barriers.hell_brick, Codex.Grounds.obsidian_floor, true);
          Maker.RepairGaps(HellMap, HellMap.Region, Codex.Barriers.hell_brick, true);

          // Entry-ways.
          var SplitBridge = false;
          // Walks each walled square on the inner band's outer ring; after a successful run the
          // next wall is skipped, so runs are spaced out.
          foreach (var SplitSquare in HellMap.GetCircleOuterSquares(HellInnerMaze).Where(S => S.Wall != null))
          {
            if (SplitBridge)
            {
              SplitBridge = false;
              continue;
            }

            // Starts from a random floored neighbour and keeps heading away from the wall in that
            // direction.
            var SplitNeighbourSquare = SplitSquare.GetNeighbourSquares().Where(S => S.Floor != null).GetRandomOrNull();
            if (SplitNeighbourSquare == null)
              continue;

            var NeighbourDirection = SplitSquare.AsDirection(SplitNeighbourSquare);
            var NeighbourSquare = SplitNeighbourSquare;

            while (NeighbourSquare != null)
            {
              var LastSquare = NeighbourSquare;

              NeighbourSquare = LastSquare.Adjacent(NeighbourDirection);
              if (NeighbourSquare?.Wall != null)
                break;

              // The walk is abandoned when the next square touches a wall other than along the
              // walk line, so runs do not graze other walls.
              if (NeighbourSquare != null && NeighbourSquare.GetNeighbourSquares().Any(S => S != LastSquare && S != NeighbourSquare.Adjacent(NeighbourDirection) && S.Wall != null))
                NeighbourSquare = null;

              // The walk stops on a square without floor or with a bridge; only one ending on a
              // wall is used.
              if (NeighbourSquare?.Floor == null)
                break;

              if (NeighbourSquare?.Bridge != null)
                break;
            }

            // When the walk reached another wall, every floored square between the two walls is
            // replaced with permanent hell brick.
            if (NeighbourSquare?.Wall != null)
            {
              SplitBridge = true;

              foreach (var BridgeSquare in SplitSquare.GetPathSquares(NeighbourSquare))
              {
                if (BridgeSquare.Floor != null)
                {
                  Generator.RemoveFloor(BridgeSquare);
                  Generator.PlacePermanentWall(BridgeSquare, Codex.Barriers.hell_brick);
                }
              }
            }
          }

          // Links all obsidian and bridged squares to the throne; any square carved for the link
          // becomes obsidian with a crystal door.
          Maker.ConnectSquares(HellMap.GetSquares().Where(S => S.Floor?.Ground == Codex.Grounds.obsidian_floor || S.Bridge != null), ThroneSquare, (S) =>
          {
            Generator.PlaceFloor(S, Codex.Grounds.obsidian_floor);
            Generator.PlaceRandomHorizontalDoor(S, Codex.Gates.crystal_door, Codex.Barriers.hell_brick);
          });

          // Half of the flat walls not next to iron bars become lava under iron bars.
          foreach (var IronBarSquare in HellMap.GetSquares().Where(S => S.Wall != null && S.IsFlat() && !S.GetNeighbourSquares().Any(a => a.Wall?.Barrier == Codex.Barriers.iron_bars)))
          {
            if (RandomSupport.Hit(Chance.OneIn2))
            {
              Generator.PlaceFloor(IronBarSquare, Codex.Grounds.lava);
              Generator.PlacePermanentWall(IronBarSquare, Codex.Barriers.iron_bars);
            }
          }

          Generator.RepairMap(HellMap, HellMap.Region);

          // The arrival point is two rows from the north edge on the centre column; if not
          // obsidian, a random obsidian neighbour is used, else any obsidian square.
          var FinaleSquare = HellMap[HellCenter.X, 2];
          if (FinaleSquare.Floor?.Ground != Codex.Grounds.obsidian_floor)
          {
            FinaleSquare = FinaleSquare.GetAdjacentSquares().Where(S => S.Floor?.Ground == Codex.Grounds.obsidian_floor).GetRandomOrNull() ?? HellMap.GetSquares().Where(S => S.Floor?.Ground == Codex.Grounds.obsidian_floor).GetRandomOrNull();
          }

          // The rift here is the return passage, and the square is returned as the henge's rift
          // target.
          Generator.PlacePassage(FinaleSquare, Codex.Portals.rift, null);

          {
            HellLevel.SetTransitions(FinaleSquare, null);

            // Each zone in the band between the outer maze ring and the core is filled once with
            // traps, coins, items, a horde, a character and boulders, skipping spilled, walled and
            // floorless squares when picking zones.
            foreach (var HellTrapZone in HellMap.GetCircleInnerSquares(HellCenterMazeMid).Except(HellMap.GetCircleInnerSquares(HellCoreMaze)).Where(S => S.Floor != null && S.Wall == null && S.Spill == null).Select(S => S.Zone).Distinct())
            {
              var HellTrapSquares = HellTrapZone.Squares.Where(Generator.CanPlaceTrap).ToDistinctList();

              Generator.PlaceRoomTraps(HellTrapSquares, HellMap.Difficulty);

              Generator.PlaceRoomCoins(HellTrapSquares);
              Generator.PlaceRoomAssets(HellTrapSquares);
              Generator.PlaceRoomHorde(HellTrapSquares);
              Generator.PlaceRoomCharacter(HellTrapSquares);
              Maker.PlaceRoomBoulders(HellTrapSquares);
            }
          }

          // Registers the furnace area and its zones after all squares are final.
          HellMap.AddArea(FurnaceSite).AddMapZones();

          return FinaleSquare;
        }

        // Reached only when the furnace already exists, so callers add no rift.
        return null;
      }

      /// <summary>
      /// Drawn once per Build; constructed with the three henge variants.
      /// </summary>
      private readonly Variance<HengeVariant> HengeVariance;

      /// <summary>
      /// Null fields are optional: no Ground keeps dirt or existing floor, no Prisoner leaves
      /// boulders empty, no Trick or FinalTriggerAction adds no trigger work.
      /// </summary>
      private sealed class HengeVariant
      {
        public string Name;
        public Ground Ground;
        public Block Block;
        public Kind Prisoner;
        public Action<Square> MiddleAction;
        public Trick Trick;
        public Action<Square, Trigger> FinalTriggerAction;

        public override string ToString()
        {
          return Name;
        }
      }
    }
  }
}
