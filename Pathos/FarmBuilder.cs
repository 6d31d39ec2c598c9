/*
 * Turns a section's largest clearing into a fenced, lit farm of neutral animals taken from a
 * rotating variant, with one named strange creature kept at the centre. If that centre creature
 * exists and the variant's site is new, it also builds a small one-level encounter map. That map
 * is a moss ring with mushroom walls around a lava-and-boulder core, and hostile strange creatures
 * fill the space outside the ring. Scripts on the centre creature link the two maps: turning it
 * friendly runs portal, transport and instant-death tricks, and killing it opens a rift.
 */
using Inv.Support;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
  internal sealed partial class OpusMaker
  {
    private sealed partial class FarmBuilder : Builder
    {
      /// <summary>
      /// Hands out the seven farm variants in turn. The first entry in each EntityList is the
      /// species used for the strange creature.
      /// </summary>
      private readonly Variance<FarmVariant> FarmVariance;

      public FarmBuilder(OpusMaker Maker) : base(Maker)
      {
        this.FarmVariance = new Variance<FarmVariant>(new[]
        {
          new FarmVariant()
          {
            Name = "Chicken Farm",
            StrangeName = "strange chicken",
            FieldGround = this.Codex.Grounds.grass,
            FenceGround = this.Codex.Grounds.stone_path,
            EntityList = new Entity[] { this.Codex.Entities.chicken },
          },
          new FarmVariant()
          {
            Name = "Sheep Farm",
            StrangeName = "strange sheep",
            FieldGround = this.Codex.Grounds.grass,
            FenceGround = this.Codex.Grounds.stone_path,
            EntityList = new Entity[] { this.Codex.Entities.sheep, this.Codex.Entities.lamb },
          },
          new FarmVariant()
          {
            Name = "Goat Farm",
            StrangeName = "strange goat",
            FieldGround = this.Codex.Grounds.grass,
            FenceGround = this.Codex.Grounds.stone_path,
            EntityList = new Entity[] { this.Codex.Entities.goat },
          },
          new FarmVariant()
          {
            Name = "Pig Farm",
            StrangeName = "strange pig",
            FieldGround = this.Codex.Grounds.grass,
            FenceGround = this.Codex.Grounds.stone_path,
            EntityList = new Entity[] { this.Codex.Entities.pig },
          },
          new FarmVariant()
          {
            Name = "Horse Farm",
            StrangeName = "strange horse",
            FieldGround = this.Codex.Grounds.grass,
            FenceGround = this.Codex.Grounds.stone_path,
            EntityList = new Entity[] { this.Codex.Entities.horse, this.Codex.Entities.pony, this.Codex.Entities.warhorse },
          },
          new FarmVariant()
          {
            Name = "Cow Farm",
            StrangeName = "strange cow",
            FieldGround = this.Codex.Grounds.grass,
            FenceGround = this.Codex.Grounds.stone_path,
            EntityList = new Entity[] { this.Codex.Entities.cow, this.Codex.Entities.bull },
          },
          new FarmVariant()
          {
            Name = "Seal Farm",
            StrangeName = "strange seal",
            FieldGround = this.Codex.Grounds.water,
            FenceGround = this.Codex.Grounds.sand,
            EntityList = new Entity[] { this.Codex.Entities.seal },
          }
        });
      }
      public void Build(OpusSection Section)
      {
        var FarmVariant = FarmVariance.NextVariant();

        Section.OverlandAreaName = FarmVariant.Name;

        var FarmClearing = Section.LargestClearing;
        var OverlandMap = Maker.OverlandMap;

        // The shrink amount depends on the clearing radius: radius 9 gives Reduce(5), and radius 4
        // or less gives Reduce(1).
        var FarmCircle = FarmClearing.Circle.Reduce(FarmClearing.Circle.Radius <= 4 ? 1 : FarmClearing.Circle.Radius - 4);
        var FarmAreaSquare = OverlandMap[FarmCircle.X, FarmCircle.Y];

        var FarmZone = OverlandMap.AddZone();

        // add fence
        foreach (var Square in OverlandMap.GetCircleOuterSquares(FarmCircle))
        {
          // Ring squares that are IsNeighbour of the centre at radius + 1, or that touch a square
          // with neither floor nor wall, become fence-ground openings. All the others become
          // wooden wall.
          if (Square.IsNeighbour(FarmAreaSquare, FarmCircle.Radius + 1) || Square.GetAdjacentSquares(1).Any(S => S.Floor == null && S.Wall == null))
          {
            Generator.PlaceFloor(Square, FarmVariant.FenceGround);
          }
          else
          {
            // Any floor is removed before the wall goes on the same square.
            if (Square.Floor != null)
              Generator.RemoveFloor(Square);

            Generator.PlaceSolidWall(Square, Codex.Barriers.wooden_wall);
          }
        }

        // Drawn once per build, this flag decides both whether the centre gets the strange
        // creature and whether that creature is treated as strange below.
        var StrangeCreatureSpawn = RandomSupport.Hit(Chance.Always);
        var StrangeEntity = FarmVariant.EntityList[0];
        var StrangeName = Generator.EscapedModuleTerm(FarmVariant.StrangeName);
        // This is shared by the farm's centre creature and every creature filling the encounter
        // map. Promotion lifts the creature to section distance + 5: distance 3 at level 2 gives 6
        // promotions, while a creature already at that level or above gets none.
        void ActStrange(Character StrangeCharacter)
        {
          Generator.NameCharacter(StrangeCharacter, StrangeName);

          Generator.AcquireTalent(StrangeCharacter, Codex.Properties.aggravation, Codex.Properties.life_regeneration);

          var PromotionCount = FarmClearing.Section.Distance + 5 - StrangeCharacter.Level;
          if (PromotionCount > 0)
            Generator.PromoteCharacter(StrangeCharacter, PromotionCount);
        }

        var FarmParty = Generator.NewParty(null);

        foreach (var EntitySquare in OverlandMap.GetCircleInnerSquares(FarmCircle))
        {
          // Void squares stay out of the zone, and only squares that already have a floor get
          // field ground and animals.
          if (!EntitySquare.IsVoid())
            FarmZone.ForceSquare(EntitySquare);

          if (EntitySquare.Floor != null)
          {
            Generator.PlaceFloor(EntitySquare, FarmVariant.FieldGround);

            var IsCentreSquare = EntitySquare == FarmAreaSquare;
            // The centre square gets the strange creature. Each other square has a one-in-three
            // chance of an animal from the variant list, within the section's difficulty range.
            if ((IsCentreSquare && StrangeCreatureSpawn) ||
                (!IsCentreSquare && Chance.OneIn3.Hit()))
            {
              if (IsCentreSquare && StrangeCreatureSpawn)
                Generator.PlaceCharacter(EntitySquare, StrangeEntity);
              else
                Generator.PlaceSpecificCharacter(EntitySquare, FarmClearing.Section.MinimumDifficulty, FarmClearing.Section.MaximumDifficulty, FarmVariant.EntityList);

              var Character = EntitySquare.Character;
              if (Character != null)
              {
                Generator.NeutralCharacter(Character);

                if (IsCentreSquare && StrangeCreatureSpawn)
                {
                  ActStrange(Character);

                  // The strange creature stays on the centre square, which the script and rift
                  // below are tied to.
                  Generator.ResidentSquare(Character, EntitySquare);
                }
                else
                {
                  // The route starts from a random square one ring inside the fence and adds its
                  // 90, 180 and 270 degree turns about the centre. The four stops are shuffled, so
                  // the animal wanders to all four sides.
                  var FarmHavenSquare = RandomSupport.GetRandomOrNull(OverlandMap.GetCircleOuterSquares(FarmCircle.Reduce(1)));
                  var FarmSquareRoute = RandomSupport.EnumerateRandom(new[] { FarmHavenSquare, FarmHavenSquare.Rotate(FarmCircle.Origin, 90), FarmHavenSquare.Rotate(FarmCircle.Origin, 180), FarmHavenSquare.Rotate(FarmCircle.Origin, 270) }).ToArray();

                  Generator.ResidentRoute(Character, FarmSquareRoute, 0);
                }

                FarmParty.AddAlly(Character);
              }
            }
          }
        }

        FarmZone.SetLit(true);

        // Create the special encounter map.
        var FarmCore = FarmAreaSquare.Character;
        // The encounter map is built only if the centre square ended up with a character and this
        // variant's site does not exist yet.
        var FarmName = Generator.EscapedModuleTerm(FarmVariant.Name);

        if (FarmCore != null && !Generator.Adventure.World.HasSite(FarmName))
        {
          var StrangeSite = Generator.Adventure.World.AddSite(FarmName);

          // The core is centred at (r + 3, r + 3) on a square map of side 2(r + 1) + 5. For r = 4
          // this gives a 15 by 15 map centred at (7,7), with space left between the ring and the
          // frame.
          var StrangeCore = new Inv.Circle(FarmCircle.Radius + 3, FarmCircle.Radius + 3, FarmCircle.Radius);

          var StrangeAreaX = ((StrangeCore.Radius + 1) * 2) + 5;
          var StrangeAreaY = ((StrangeCore.Radius + 1) * 2) + 5;

          var StrangeMap = Generator.Adventure.World.AddMap(FarmName, StrangeAreaX, StrangeAreaY);
          StrangeMap.SetDifficulty(FarmClearing.Section.Distance + 1);
          StrangeMap.SetTerminal(true);
          StrangeMap.SetAtmosphere(this.Codex.Atmospheres.forest);

          var StrangeCoreSquare = StrangeMap[StrangeCore.X, StrangeCore.Y];
          var StrangeLevel = StrangeSite.AddLevel(1, StrangeMap);
          // The core square is the level's up square as well as the spot the rift and scripts
          // target.
          StrangeLevel.SetTransitions(StrangeCoreSquare, null);

          var StrangeZone = StrangeMap.AddZone();

          var StrangeWall = Codex.Barriers.wooden_wall;

          foreach (var BoundarySquare in StrangeMap.GetFrameSquares(StrangeMap.Region))
            Generator.PlacePermanentWall(BoundarySquare, StrangeWall);

          foreach (var OuterSquare in StrangeMap.GetCircleOuterSquares(StrangeCore))
          {
            StrangeZone.AddSquare(OuterSquare);

            Generator.PlaceFloor(OuterSquare, Codex.Grounds.moss);

            // Ring squares not IsNeighbour of the core at radius + 1 get mushroom walls, and the
            // rest stay open as moss gaps.
            if (!OuterSquare.IsNeighbour(StrangeCoreSquare, StrangeCore.Radius + 1))
              Generator.PlaceSolidWall(OuterSquare, Codex.Barriers.shroom);
          }

          var StrangeParty = Generator.NewParty(null);

          foreach (var StrangeInnerSquare in StrangeMap.GetCircleInnerSquares(StrangeCore))
          {
            StrangeZone.AddSquare(StrangeInnerSquare);

            if (StrangeInnerSquare == StrangeCoreSquare)
            {
              Generator.PlaceFloor(StrangeInnerSquare, Codex.Grounds.moss);
            }
            else if (StrangeInnerSquare.IsAdjacent(StrangeCoreSquare, 1))
            {
              // Squares next to the core become lava, and those that are also IsNeighbour of it
              // get a crystal boulder.
              Generator.PlaceFloor(StrangeInnerSquare, Codex.Grounds.lava);

              if (StrangeInnerSquare.IsNeighbour(StrangeCoreSquare, 1))
                Generator.PlaceBoulder(StrangeInnerSquare, Codex.Blocks.crystal_boulder);
            }
            else
            {
              Generator.PlaceFloor(StrangeInnerSquare, Codex.Grounds.moss);
            }
          }

          // Inside the frame, only squares outside the ring are still without floor. Each gets
          // moss and a hostile strange creature with a random asset, but these squares are not
          // added to StrangeZone.
          foreach (var FillerSquare in StrangeMap.GetSquares(StrangeMap.Region.Reduce(1)).Where(S => S.Floor == null))
          {
            Generator.PlaceFloor(FillerSquare, Codex.Grounds.moss);
            Generator.PlaceCharacter(FillerSquare, StrangeEntity);

            var Character = FillerSquare.Character;
            if (Character != null)
            {
              ActStrange(Character);

              Generator.GainRandomAsset(Character);
              Generator.HostileCharacter(Character);

              StrangeParty.AddAlly(Character);
            }
          }

          StrangeZone.SetLit(true);

          // The rift leads from the encounter core back to the farm's centre square.
          Generator.PlacePassage(StrangeCoreSquare, Codex.Portals.rift, FarmAreaSquare);

          var StrangeCoreScript = FarmCore.InsertScript();

          // When the centre creature turns friendly, the tricks run in this order: connect a
          // portal from the farm centre to the core, transport toward the core, then kill the
          // creature.
          StrangeCoreScript.TurnedFriendly.Sequence.Add(Codex.Tricks.connecting_portal)
            .SetSource(FarmAreaSquare)
            .SetTarget(StrangeCoreSquare);

          StrangeCoreScript.TurnedFriendly.Sequence.Add(Codex.Tricks.transport_candidate)
            .SetCharacter(FarmCore)
            .SetTarget(StrangeCoreSquare);

          StrangeCoreScript.TurnedFriendly.Sequence.Add(Codex.Tricks.instant_death)
            .SetCharacter(FarmCore);

          // If the centre creature is killed instead, a rift is connected between the same two
          // squares.
          StrangeCoreScript.Killed.Sequence.Add(Codex.Tricks.connecting_rift)
            .SetSource(FarmAreaSquare)
            .SetTarget(StrangeCoreSquare);

          Generator.RepairMap(StrangeMap, StrangeMap.Region);

          var StrangeArea = StrangeMap.AddArea(StrangeMap.Name);
          // The area is restricted from spawning, so only the creatures placed above occupy the
          // map.
          StrangeArea.SetSpawnRestricted(true);
          StrangeArea.AddMapZones();
        }
      }

      private sealed partial class FarmVariant
      {
        public string Name;
        public string StrangeName;
        public Ground FieldGround;
        public Ground FenceGround;
        /// <summary>
        /// EntityList is the list of species the farm places, and its first entry is used for the
        /// strange creature.
        /// </summary>
        public IReadOnlyList<Entity> EntityList;
      }
    }
  }
}
