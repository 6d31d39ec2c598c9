/*
 * Builds a dragon lair section: it names the overland area "Kobold Fort" and has the kobold fort
 * builder fill the largest clearing. The first time a lair name comes up, it also creates a sealed
 * one-level cavern site, reached by stairs from the clearing's centre. The lair is a row of
 * 24-column chambers, one per dragon in the chosen variant, taken in list order (baby to ancient).
 * Each chamber is built from random circular caves joined by tunnels, and each chamber's entry
 * links back to the previous chamber's exit. The last chamber holds the unique Ixoth and a
 * transportal home.
 */
using Inv.Support;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
  internal sealed partial class OpusMaker
  {
    private sealed class DragonLairBuilder : Builder
    {
      /// <summary>
      /// Hands out lair variants in turn, from an array sorted by the Difficulty, then the Level,
      /// of each variant's final (ancient) dragon.
      /// </summary>
      private readonly Variance<DragonLairVariant> DragonLairVariance;

      public DragonLairBuilder(OpusMaker Maker) : base(Maker)
      {
        var E = Codex.Entities;

        // Each variant pairs a name and the ground for its cave interiors with four dragons. The
        // sort key reads EntityList.Last(), so the order of the params decides which dragon ranks
        // the variant.
        this.DragonLairVariance = new Variance<DragonLairVariant>(new[]
        {
          new DragonLairVariant("Black Lair", Codex.Grounds.moss, E.baby_black_dragon, E.young_black_dragon, E.adult_black_dragon, E.ancient_black_dragon),
          new DragonLairVariant("Blue Lair", Codex.Grounds.metal_floor, E.baby_blue_dragon, E.young_blue_dragon, E.adult_blue_dragon, E.ancient_blue_dragon),
          new DragonLairVariant("Deep Lair", Codex.Grounds.granite_floor, E.baby_deep_dragon, E.young_deep_dragon, E.adult_deep_dragon, E.ancient_deep_dragon),
          new DragonLairVariant("Green Lair", Codex.Grounds.wooden_floor, E.baby_green_dragon, E.young_green_dragon, E.adult_green_dragon, E.ancient_green_dragon),
          new DragonLairVariant("Orange Lair", Codex.Grounds.sand, E.baby_orange_dragon, E.young_orange_dragon, E.adult_orange_dragon, E.ancient_orange_dragon),
          new DragonLairVariant("Red Lair", Codex.Grounds.obsidian_floor, E.baby_red_dragon, E.young_red_dragon, E.adult_red_dragon, E.ancient_red_dragon),
          new DragonLairVariant("Shimmer Lair", Codex.Grounds.marble_floor, E.baby_shimmering_dragon, E.young_shimmering_dragon, E.adult_shimmering_dragon, E.ancient_shimmering_dragon),
          new DragonLairVariant("White Lair", Codex.Grounds.snow, E.baby_white_dragon, E.young_white_dragon, E.adult_white_dragon, E.ancient_white_dragon),
          new DragonLairVariant("Yellow Lair", Codex.Grounds.dirt, E.baby_yellow_dragon, E.young_yellow_dragon, E.adult_yellow_dragon, E.ancient_yellow_dragon),
        }.OrderBy(V => V.EntityList.Last().Difficulty).ThenBy(V => V.EntityList.Last().Level).ToArray());
      }

      /// <summary>
      /// The kobold fort is built on every call, but the lair map is built only when no site of
      /// this name exists yet, so a repeated variant adds just another fort.
      /// </summary>
      public void Build(OpusSection Section)
      {
        var DragonLairVariant = DragonLairVariance.NextVariant();

        Section.OverlandAreaName = "Kobold Fort";
        var OverlandMap = Maker.OverlandMap;
        var LargestClearing = Section.LargestClearing;

        var DragonLairName = Generator.EscapedModuleTerm(DragonLairVariant.Name);

        // Picks the first dragon scales item derived from any of this variant's dragons. It may be
        // null; the fort builder receives it, and a null value later stops kobolds from being
        // given a suit.
        var Scales = Codex.Items.DragonScales.Find(S => S.DerivativeEntities.ContainsAny(DragonLairVariant.EntityList));

        Maker.KoboldFort.Build(Section, OverlandMap, LargestClearing, Scales);

        if (!Generator.Adventure.World.HasSite(DragonLairName))
        {
          // This centre square of the overland clearing is where the stairs down start and where
          // the final transportal leads.
          var LargestClearingSquare = OverlandMap[LargestClearing.Circle.X, LargestClearing.Circle.Y];

          var DragonLairInstrumentList = new[] { Codex.Items.brass_bugle, Codex.Items.leather_drum, Codex.Items.wooden_flute, Codex.Items.wooden_harp, Codex.Items.tin_whistle, Codex.Items.bronze_bell, Codex.Items.tooled_horn };

          var DragonLairWallBarrier = Codex.Barriers.cave_wall;
          var DragonLairSoftGround = DragonLairVariant.NativeGround;
          var DragonLairHardGround = Codex.Grounds.cave_floor;

          // Holds the exit square of the chamber built before. It starts at the overland clearing
          // centre so that chamber 1's stairs connect there.
          var LastDragonLairSquare = LargestClearingSquare;
          var DragonLairCount = DragonLairVariant.EntityList.Count;

          // new site, map, & level.
          var DragonLairSite = Generator.Adventure.World.AddSite(DragonLairName);
          // The width grows with the chamber count: four dragons give a 96 by 24 map.
          var DragonLairMap = Generator.Adventure.World.AddMap(DragonLairName, 24 * DragonLairCount, 24);
          DragonLairMap.SetDifficulty(Section.Distance);
          DragonLairMap.SetTerminal(true);
          DragonLairMap.SetSealed(true);
          DragonLairMap.SetAtmosphere(Codex.Atmospheres.cavern);
          var DragonLairLevel = DragonLairSite.AddLevel(1, DragonLairMap);

          for (var ChamberIndex = 1; ChamberIndex <= DragonLairCount; ChamberIndex++)
          {
            var ChamberEntity = DragonLairVariant.EntityList[ChamberIndex - 1];

            // This is the chamber's vertical strip: chamber 3 spans columns 48 to 71 over the full
            // height.
            var HalfDragonLairRegion = new Region(24 * (ChamberIndex - 1), DragonLairMap.Region.Top, (24 * ChamberIndex) - 1, DragonLairMap.Region.Bottom);

            var CircleList = new Inv.DistinctList<Inv.Circle>(DragonLairMap.Region.Height / 4);
            // Tries to place a quarter of the map's height in caves.
            foreach (var CircleIndex in NumberHelper.NumberSeries(DragonLairMap.Region.Height / 4))
            {
              var AttemptCount = 0;
              while (true)
              {
                var Radius = RandomSupport.NextRange(1, 3);
                // The centre is inset by radius + 1 from the strip's edges, so even the wall ring
                // of a radius-3 cave stays inside this chamber.
                var X = RandomSupport.NextRange(HalfDragonLairRegion.Left + Radius + 1, HalfDragonLairRegion.Right - Radius - 1);
                var Y = RandomSupport.NextRange(HalfDragonLairRegion.Top + Radius + 1, HalfDragonLairRegion.Bottom - Radius - 1);

                var Circle = new Inv.Circle(X, Y, Radius);

                // A repeated centre is redrawn, and after the fourth clash the slot is dropped, so
                // the list can come out short. The first draw meets an empty list and is always
                // kept, which keeps CircleList[0] valid below.
                if (CircleList.Any(C => C.Origin == Circle.Origin))
                {
                  AttemptCount++;
                  if (AttemptCount > 3)
                    break;
                  else
                    continue;
                }
                else
                {
                  CircleList.Add(Circle);
                  break;
                }
              }
            }

            foreach (var Circle in CircleList)
            {
              // Only void squares are filled, so a later cave's wall ring never covers an earlier
              // cave's floor, and a later floor never replaces an earlier wall.
              foreach (var OuterSquare in DragonLairMap.GetCircleOuterSquares(Circle).Where(S => S.IsVoid()))
                Generator.PlaceSolidWall(OuterSquare, DragonLairWallBarrier);

              foreach (var InnerSquare in DragonLairMap.GetCircleInnerSquares(Circle).Where(S => S.IsVoid()))
                Generator.PlaceFloor(InnerSquare, DragonLairSoftGround);
            }

            var FirstCircle = CircleList[0];
            // Joins the caves in the order they were drawn, each one to the one before, so the
            // chamber forms one connected chain.
            foreach (var ItemCircle in CircleList.Skip(1))
            {
              Maker.DeviatingTunnel(DragonLairMap.Region, DragonLairMap[FirstCircle.X, FirstCircle.Y], DragonLairMap[ItemCircle.X, ItemCircle.Y], DragonLairWallBarrier, DragonLairSoftGround);

              FirstCircle = ItemCircle;
            }

            var FlipHorizontal = 1;
            // The sort key is X + Y in odd chambers and X − Y in even ones. With caves at (30,5)
            // and (28,20), chamber 2 gives keys 25 and 8, so (28,20) becomes the entry. The
            // smallest key is the entry and the largest is the exit.
            var FlipVertical = ChamberIndex % 2 == 0 ? -1 : 1;

            CircleList.Sort((A, B) => (A.X * FlipHorizontal + A.Y * FlipVertical).CompareTo(B.X * FlipHorizontal + B.Y * FlipVertical));

            var FirstSelectedCircle = CircleList.First();
            var FirstSelectedSquare = DragonLairMap[FirstSelectedCircle.X, FirstSelectedCircle.Y];

            if (ChamberIndex == 1)
            {
              // Chamber 1's entry becomes the level's up square, which is also where the final
              // reachability sweep starts.
              DragonLairLevel.SetTransitions(FirstSelectedSquare, null);

              // The stairs go in a linked pair: down from the overland centre to the entry, and up
              // back again.
              Generator.PlacePassage(LastDragonLairSquare, Codex.Portals.clay_staircase_down, FirstSelectedSquare);
              Generator.PlacePassage(FirstSelectedSquare, Codex.Portals.clay_staircase_up, LastDragonLairSquare);
            }
            else
            {
              // Later chambers are linked by a cave-floor tunnel from the previous chamber's exit
              // to this chamber's entry.
              Maker.DeviatingTunnel(DragonLairMap.Region, LastDragonLairSquare, FirstSelectedSquare, DragonLairWallBarrier, DragonLairHardGround);

              var CharacterSquare = FirstSelectedSquare;
              // A kobold is placed only on a free entry square. The placement may still leave the
              // square empty, hence the second null check.
              if (CharacterSquare.Character == null)
              {
                Generator.PlaceCharacter(CharacterSquare, Codex.Entities.large_kobold);
                var Character = CharacterSquare.Character;

                if (Character != null)
                {
                  // The kobold's route runs between this entry and the previous chamber's exit, so
                  // it guards the tunnel between them.
                  Generator.ResidentRoute(Character, new Square[] { CharacterSquare, LastDragonLairSquare }, 0);

                  // The kobold's inventory is emptied before it gets one random instrument, along
                  // with proficiency in that instrument's skills.
                  Character.Inventory.RemoveAllAssets();

                  var DragonLairInstrument = RandomSupport.GetRandom(DragonLairInstrumentList);
                  Generator.GainCarriedAsset(Character, Generator.NewSpecificAsset(CharacterSquare, DragonLairInstrument));

                  foreach (var Skill in DragonLairInstrument.GetSkills())
                    Generator.RequireCompetency(Character, Skill, Codex.Qualifications.proficient);

                  // Scales are added as a suit only if a scales item matched this variant and the
                  // kobold wears no suit already.
                  if (Scales != null && !Character.Inventory.HasEquipment(Codex.Slots.suit))
                  {
                    Generator.EquipCharacter(Character, Codex.Slots.suit, Generator.NewSpecificAsset(CharacterSquare, Scales));
                    foreach (var Skill in Scales.GetSkills())
                      Generator.RequireCompetency(Character, Skill, Codex.Qualifications.proficient);
                  }
                }
              }
            }

            // The exit is the cave with the largest sort key.
            if (DragonLairCount > 1)
            {
              var LastCircle = CircleList.Last();
              var LastDragonLairSquareCircle = DragonLairMap[LastCircle.X, LastCircle.Y];

              if (ChamberIndex == DragonLairCount)
              {
                // In the final chamber, the exit gets a transportal back to the overland clearing
                // and Ixoth, who carries a unique asset and is put to sleep.
                Generator.PlacePassage(LastDragonLairSquareCircle, Codex.Portals.transportal, LargestClearingSquare);

                var Ixoth = Maker.NewEvilCharacter(LastDragonLairSquareCircle, Maker.SelectUniqueEntity(Codex.Entities.Ixoth));
                Generator.GainCarriedAsset(Ixoth, Generator.GenerateUniqueAsset(LastDragonLairSquareCircle));
                Generator.PlaceCharacter(LastDragonLairSquareCircle, Ixoth);
                Maker.SnoozeCharacter(Ixoth);
              }
              else
              {
                // For any other chamber, this exit becomes the next chamber's tunnel start and the
                // end of its kobold's route.
                LastDragonLairSquare = LastDragonLairSquareCircle;
              }
            }

            // Floor squares touching a wall become cave floor, so the native ground is left only
            // in cave interiors. Only those interior squares are filled below.
            foreach (var ConstructionSquare in DragonLairMap.GetSquares(HalfDragonLairRegion).Where(S => S.Floor != null && S.GetAdjacentSquares(1).Any(Neighbour => Neighbour.Wall != null)))
              Generator.PlaceFloor(ConstructionSquare, DragonLairHardGround);

            var ChamberCounter = 1;
            // Finds the egg whose layer is this chamber's dragon. It may be null, in which case no
            // eggs are laid.
            var ChamberEgg = Codex.Eggs.List.Find(E => E.Layer == ChamberEntity);

            foreach (var EntitySquare in DragonLairMap.GetSquares(HalfDragonLairRegion).Where(S => S.Floor?.Ground == DragonLairSoftGround && S.Passage == null && S.Character == null))
            {
              // The counter starts at 1 and rises with each dragon, so the first eligible square
              // rolls one in one and each later dragon is less likely. At most ten dragons go in
              // each chamber, and every square that misses gets coins instead.
              if (ChamberCounter <= 10 && Chance.OneIn(ChamberCounter).Hit())
              {
                ChamberCounter++;

                Generator.PlaceCharacter(EntitySquare, ChamberEntity);

                var Character = EntitySquare.Character;
                if (Character != null)
                {
                  Maker.SnoozeCharacter(Character);

                  if (ChamberEgg != null && Chance.OneIn3.Hit())
                    Generator.PlaceEggAsset(EntitySquare, Codex.Items.egg, ChamberEgg);
                }
              }
              else
              {
                // Coin totals grow with the chamber index and shrink as dragons are placed:
                // chamber 2 with the counter at 3 rolls 2d18 + 36, that is 38 to 72.
                var CoinAmount = RandomSupport.Roll(ChamberIndex.d(21 - ChamberCounter) + (ChamberIndex * (21 - ChamberCounter)));
                Generator.DropCoins(EntitySquare, CoinAmount);
              }
            }
          }

          // After all chambers are done, every square that cannot be reached from the up square is
          // turned into solid cave wall.
          foreach (var UnreachableSquare in Maker.FindUnreachableSquares(DragonLairMap, DragonLairMap.Region, DragonLairLevel.UpSquare))
          {
            Generator.RemoveFloor(UnreachableSquare);
            Generator.PlaceSolidWall(UnreachableSquare, DragonLairWallBarrier);
          }

          Generator.RepairMap(DragonLairMap, DragonLairMap.Region);

          DragonLairMap.AddArea(DragonLairName).AddMapZones();
        }
      }

      /// <summary>
      /// Holds one lair variant without change, keeping the dragons in the order they were given.
      /// </summary>
      private sealed class DragonLairVariant
      {
        internal DragonLairVariant(string Name, Ground NativeGround, params Entity[] EntityArray)
        {
          this.Name = Name;
          this.NativeGround = NativeGround;
          this.EntityList = EntityArray;
        }

        public string Name { get; }
        public Ground NativeGround { get; }
        public IReadOnlyList<Entity> EntityList { get; }

        /// <summary>
        /// Gives text for inspection, such as "Name: ground | dragon, dragon".
        /// </summary>
        public override string ToString() => $"{Name}: {NativeGround} | {EntityList.Select(E => E.Name).AsSeparatedText(", ")}";
      }
    }
  }
}
