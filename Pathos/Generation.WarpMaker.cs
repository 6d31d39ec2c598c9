/*
 * Turns every site not yet warped into a harder variant in place. Execute first takes the highest
 * difficulty among the maps of unwarped sites. For each such site it marks it warped, clears
 * player memories of easier maps, and lifts map or area difficulty above that maximum while
 * raising corpses as promoted revenants. It then gives each middle level at most one randomly
 * chosen structural change. Each helper rewrites one map through Generator placement calls and
 * Engine effects, and helpers that add characters apply the level adjustment they are given. The
 * Engine passed in must already have its Generator set.
 */
using System.Collections.Generic;
using System.Linq;
using Inv.Support;

namespace Pathos
{
    internal sealed class WarpMaker
    {
        /// <summary>
        /// Caches Generator and Manifest once in readonly fields, so a later change to
        /// Engine.Generator is not seen by this instance.
        /// </summary>
        public WarpMaker(Engine Engine)
        {
            this.Engine = Engine;
            this.Generator = Engine.Generator;
            this.Manifest = Generator.Manifest;
        }

        public void Execute()
        {
            // Only maps of unwarped sites count, so once every site has been marked warped below,
            // a later call finds no maps and returns at the next check.
            var AuthenticMaps = Generator.Adventure.World.Sites
                          .Where(S => !S.Warped)
                          .SelectMany(S => S.GetMaps())
                          .ToArray();

            // Max is taken next, and with no maps there is no difficulty to scale against.
            if (AuthenticMaps.Length == 0)
                return;

            // Calculate the maximum authentic difficulty.
            var MaximumDifficulty = AuthenticMaps.Max(M => M.Difficulty);

            foreach (var Site in Generator.Adventure.World.Sites)
            {
                if (!Site.Warped)
                {
                    // The maximum was fixed before this loop, so rescaled maps here never raise it
                    // for the sites that follow.
                    Site.SetWarped(true);

                    foreach (var Map in Site.GetMaps())
                    {
                        // Every map below the maximum, including a difficulty-0 map whose areas
                        // are rescaled instead, is dropped from each player's memory; a map
                        // already at the maximum keeps it.
                        if (Map.Difficulty < MaximumDifficulty)
                        {
                            // Anyone who visited earlier will need to re-visit the map.
                            foreach (var Player in Generator.Adventure.PlayerList)
                                Player.RemoveMemory(Map);
                        }

                        if (Map.Difficulty > 0)
                        {
                            // Example with maximum 10: a map at 4 gets 10 - 4 + 1 = 7 and becomes
                            // 17, and a map at 10 gets 1 and becomes 11, so every warped map ends
                            // above the old maximum and easier maps climb further.
                            var MapLevelAdjustment = MaximumDifficulty - Map.Difficulty + 1;

                            // Scale the difficulty of the warped map.
                            Map.SetDifficulty(MapLevelAdjustment + MaximumDifficulty);

                            // Corpses anywhere on the map rise with the same adjustment, 7 for the
                            // map at 4 in the example above.
                            ExecuteRevenants(Map, Map.GetSquares(), MapLevelAdjustment); // Increase the level of the ghosts.
                        }
                        else if (Map.Areas.Count > 0)
                        {
                            // A map at difficulty 0 or less keeps its own difficulty; only its
                            // areas with positive difficulty are rescaled, by the same formula
                            // against the map-wide maximum, and only their squares raise
                            // revenants.
                            foreach (var Area in Map.Areas)
                            {
                                if (Area.Difficulty > 0)
                                {
                                    var AreaLevelAdjustment = MaximumDifficulty - Area.Difficulty + 1;

                                    Area.SetDifficulty(AreaLevelAdjustment + MaximumDifficulty);

                                    ExecuteRevenants(Map, Area.GetSquares(), AreaLevelAdjustment); // Increase the level of the ghosts.
                                }
                            }
                        }
                    }

                    foreach (var Level in Site.Levels)
                    {
                        // A site with one level, whose first and last level are the same, gets no
                        // structural change.
                        if (Level != Site.FirstLevel && Level != Site.LastLevel) // never apply structural warping to the end levels.
                        {
                            // Read after the map loop, so a level map rescaled from 4 to 17 with
                            // maximum 10 gives 17 - 10 + 1 = 8, while a map left at 0 gives -9.
                            var LevelAdjustment = Level.Map.Difficulty - MaximumDifficulty + 1;

                            // One roll picks a single change per level; a result with no case,
                            // such as 11, leaves the level's structure alone.
                            switch (1.d11().Roll())
                            {
                                case 1:
                                    ExecuteRubble(Level.Map);
                                    break;

                                case 2:
                                    ExecuteEscapedZoos(Level.Map, LevelAdjustment);
                                    break;

                                case 3:
                                    ExecuteTrapped(Level.Map);
                                    break;

                                case 4:
                                    ExecuteTrickPassages(Level);
                                    break;

                                case 5:
                                    ExecuteCoinDistraction(Level.Map, LevelAdjustment);
                                    break;

                                case 6:
                                    ExecuteCursed(Level.Map);
                                    break;

                                case 7:
                                    ExecuteMeat(Level.Map, LevelAdjustment);
                                    break;

                                case 8:
                                    ExecuteFlood(Level.Map, LevelAdjustment);
                                    break;

                                case 9:
                                    ExecuteMimicWalls(Level.Map, LevelAdjustment);
                                    break;

                                case 10:
                                    // Unlike the other cases this passes the maximum plus the
                                    // adjustment, 10 + 8 = 18 in the example above.
                                    ExecuteAnimatedObjects(Level.Map, MaximumDifficulty + LevelAdjustment);
                                    break;
                            }
                        }
                    }
                }
            }
        }

        private readonly Engine Engine;
        private readonly Generator Generator;
        private readonly Manifest Manifest;

        /// <summary>
        /// Scatters food items together with creatures that mimic food of their own material, so
        /// the real food shares materials with the mimics.
        /// </summary>
        private void ExecuteMeat(Map Map, int LevelAdjustment)
        {
            // Keeps encounter entities whose concealment mimics a food item made of the same
            // material as the entity's figure, weighted by Frequency.
            var MimicEntities = Generator.Manifest.Entities.List.Where(E =>
            {
                if (E.IsEncounter)
                {
                    if (E.Concealment?.MimicItem != null)
                    {
                        if (E.Concealment.MimicItem.Type == ItemType.Food)
                            return E.Concealment.MimicItem.Material == E.Figure.Material;
                        else
                            return false;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }).ToProbability(I => I.Frequency);

            // The distinct materials of those mimics decide which food may be scattered; with no
            // mimics the array is empty and no food item qualifies.
            var MimicMaterialArray = MimicEntities.GetChecks().Select(C => C.Candidate.Figure.Material).Distinct().ToArray();

            var MimicItems = Generator.Manifest.Items.List.Where(I => I.Type == ItemType.Food && MimicMaterialArray.Contains(I.Material) && !I.Grade.Unique).ToProbability(I => I.Rarity);

            foreach (var Square in Map.GetSquares())
            {
                // Food goes only onto squares that can take an asset and hold none, at 1 in 5.
                if (Generator.CanPlaceAsset(Square) && !Square.HasAssets() && Chance.OneIn5.Hit())
                {
                    var MimicItem = MimicItems.GetRandomOrNull();

                    if (MimicItem != null)
                        Generator.PlaceSpecificAsset(Square, MimicItem, null);
                }

                if (Generator.CanPlaceCharacter(Square) && Chance.OneIn10.Hit()) // NOTE: this square may have just had an asset placed on it, and that is OK in order to preserve the probabilities.
                {
                    var MimicEntity = MimicEntities.GetRandomOrNull();

                    if (MimicEntity != null)
                    {
                        // The mimic is promoted only if placement actually put a character on the
                        // square.
                        Generator.PlaceSpecificCharacter(Square, MimicEntity);

                        if (Square.Character is Character Character)
                            this.Generator.PromoteCharacter(Character, LevelAdjustment);
                    }
                }
            }
        }

        /// <summary>
        /// Drops every unbroken fixture, and every uncursed asset with a sanctity lying on a square
        /// or carried by a character on it, to the manifest's worst sanctity; fixtures already at
        /// that sanctity are skipped.
        /// </summary>
        private void ExecuteCursed(Map Map)
        {
            var WorstSanctity = this.Manifest.Sanctities.GetWorst();

            foreach (var Square in Map.GetSquares())
            {
                if (Square.Fixture != null && !Square.Fixture.Broken && Square.Fixture.Sanctity != WorstSanctity)
                    Square.Fixture.SetSanctity(WorstSanctity);

                if (Square.Character != null)
                {
                    foreach (var Asset in Square.Character.Inventory.GetOwnedAssets())
                    {
                        if (Asset.HasSanctity && !Asset.IsCursed())
                            Generator.ChangeSanctity(Asset, WorstSanctity);
                    }
                }

                foreach (var Asset in Square.GetAssets())
                {
                    if (Asset.HasSanctity && !Asset.IsCursed())
                        Generator.ChangeSanctity(Asset, WorstSanctity);
                }
            }
        }

        private void ExecuteFlood(Map Map, int LevelAdjustment)
        {
            // One sunken ground is picked for the whole map; if the manifest has none, the map is
            // left untouched.
            var SunkenGround = this.Manifest.Grounds.List.Where(G => G.IsSunken()).GetRandomOrNull();

            if (SunkenGround != null)
            {
                foreach (var Square in Map.GetSquares())
                {
                    // Squares holding assets keep their floor; the floor changes before the
                    // character roll, so a character added here stands on the sunken ground.
                    if (this.Generator.CanPlace(Square) && !Square.HasAssets())
                        this.Generator.PlaceFloor(Square, SunkenGround);

                    if (this.Generator.CanPlaceCharacter(Square) && Chance.OneIn10.Hit())
                    {
                        this.Generator.PlaceRandomCharacter(Square);

                        if (Square.Character != null)
                            Generator.PromoteCharacter(Square.Character, LevelAdjustment);
                    }
                }
            }
        }

        /// <summary>
        /// Raises each corpse on squares that can take a character by removing the corpse asset and
        /// reviving its character through Engine.RevenantCharacter, skipping corpses whose
        /// character is currently held by an actor.
        /// </summary>
        private void ExecuteRevenants(Map Map, IEnumerable<Square> Squares, int LevelAdjustment)
        {
            // Captured once, before any corpse is raised.
            var ActiveCharacterArray = this.Generator.Adventure.GetActors().Select(A => A.Character).ToArray();

            foreach (var Square in Squares)
            {
                if (this.Generator.CanPlaceCharacter(Square))
                {
                    foreach (var Asset in Square.GetAssets())
                    {
                        if (Asset.IsCorpse())
                        {
                            var Character = Asset.Character;

                            if (!ActiveCharacterArray.Contains(Character))
                            {
                                Square.RemoveAsset(Asset);

                                this.Engine.RevenantCharacter(Map, Square, Character);

                                // A zero or negative adjustment revives the character without
                                // promotion; from Execute the adjustment is at least 1.
                                if (LevelAdjustment > 0)
                                    Generator.PromoteCharacter(Character, LevelAdjustment);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collapses parts of the map into boulders, with some traps and gems, then repairs the
        /// map's void and walls.
        /// </summary>
        private void ExecuteRubble(Map Map)
        {
            var Items = this.Generator.Manifest.Items.List.Where(I => I.Type == ItemType.Gem && !I.Grade.Unique).ToProbability(I => I.Rarity);
            var Devices = this.Generator.Manifest.Devices.List.Where(D => D.StuckUnderground).ToProbability(D => D.Frequency);

            // Only non-empty squares without a character or boulder are touched.
            foreach (var Square in Map.GetSquares().Where(S => !S.IsEmpty() && S.Character == null && S.Boulder == null))
            {
                // The outcomes are chained: a boulder at 1 in 4, else a trap at 3/4 x 1/10 = 3/40
                // where one can go, else a gem, e.g. 3/4 x 9/10 x 1/20 = 27/800 on a square that
                // could also take a trap.
                if (Chance.OneIn4.Hit())
                {
                    // Break walls and doors, which clears up space for the boulder.
                    if (Square.Wall != null)
                    {
                        // The floor is laid from the wall's underlay before the wall is removed,
                        // so the cleared square has ground under the boulder.
                        Generator.PlaceFloor(Square, Square.Wall.Barrier.Underlay);
                        Generator.RemoveWall(Square);
                    }
                    else if (Square.Door != null)
                        Generator.RemoveDoor(Square);
                    else if (Square.Fixture != null)
                        Engine.DestroyFixture(Square, null, Square, null, Delay.HalfSecond);

                    Generator.PlaceBoulder(Square, null, false, false, null, null);

                    // Breaks one in 4 of the boulders, and only where a boulder actually landed.
                    if (Square.Boulder != null && Chance.OneIn4.Hit())
                        this.Engine.BreakBoulder(null, Square, false, true);
                }
                else if (Generator.CanPlaceTrap(Square) && Devices.HasChecks() && Chance.OneIn10.Hit())
                    Generator.PlaceTrap(Square, Devices.GetRandom(), false, null);
                else if (Generator.CanPlaceAsset(Square) && Items.HasChecks() && Chance.OneIn20.Hit())
                    Generator.PlaceSpecificAsset(Square, Items.GetRandom(), null);
            }

            // Run once after every square has changed, across the whole map region, to patch void
            // and walls around the cleared squares.
            Generator.RepairVoid(Map, Map.Region);
            Generator.RepairWalls(Map, Map.Region);
        }

        private void ExecuteTrapped(Map Map)
        {
            // The chance is rolled inside the lazy Where, once per square as the loop reaches it,
            // and CanPlaceTrap is checked at that moment, after earlier traps were placed.
            foreach (var Square in Map.GetSquares().Where(S => Generator.CanPlaceTrap(S) && Chance.OneIn3.Hit()))
                Generator.PlaceTrap(Square, false);
        }

        private void ExecuteEscapedZoos(Map Map, int LevelAdjustment)
        {
            // Only zoos whose Difficulty is at most the map's difficulty as it stands now can
            // escape, weighted by Rarity.
            var MapZooProbability = this.Generator.Manifest.Zoos.List.Where(Z => Map.Difficulty >= Z.Difficulty).ToProbability(M => M.Rarity);

            // One budget of 6 to 10 spawn attempts covers the whole map, shared by every zoo and
            // spawn; once it is spent, later squares can still pick a zoo but place nothing.
            var TotalTries = (1.d5() + 5).Roll();

            foreach (var Square in Map.GetSquares())
            {
                if (Generator.CanPlaceCharacter(Square) && Chance.OneIn10.Hit())
                {
                    var Zoo = MapZooProbability.GetRandomOrNull();

                    if (Zoo != null)
                    {
                        foreach (var Spawn in Zoo.Spawns)
                        {
                            // A null Count leaves the spawn limited only by the shared budget;
                            // e.g. with 7 tries left, a Count rolling 3 uses 3 and leaves 4 for
                            // the next spawn.
                            var SpawnTries = Spawn.Count?.Roll();

                            var SpawnProbability = Spawn.Entities.ToProbability(E => E.Frequency);

                            // zoos contain one or more kind of features.
                            while (TotalTries > 0 && (SpawnTries == null || SpawnTries > 0))
                            {
                                // apply the chance of the spawn type being executed.
                                if (Spawn.Chance.Hit())
                                {
                                    // A single-entity spawn uses that entity directly; otherwise a
                                    // weighted draw may give null.
                                    var Entity = Spawn.Entities.Count == 1 ? Spawn.Entities[0] : SpawnProbability.GetRandomOrNull();

                                    // Creatures land on a square found by searching outward from
                                    // the chosen one with a limit of 10.
                                    var Neighbour = this.Engine.ConcentricFindSquare(Square, 10);

                                    // Places when a neighbour is found and either the spawn has no
                                    // weighted entities, giving a random character, or an entity
                                    // was drawn.
                                    if (Neighbour != null && (SpawnProbability.CheckCount() == 0 || Entity != null))
                                    {
                                        // A zoo with sunken ground floods only neighbours whose
                                        // floor is not already sunken.
                                        if (Zoo.Ground != null && Zoo.Ground.IsSunken() && !Neighbour.Floor.Ground.IsSunken())
                                            Generator.PlaceFloor(Neighbour, Zoo.Ground);

                                        if (Entity == null)
                                            this.Generator.PlaceRandomCharacter(Neighbour);
                                        else
                                            this.Generator.PlaceSpecificCharacter(Neighbour, Entity);

                                        // Promote the level of randomly generated monsters.
                                        if (Neighbour.Character != null)
                                            this.Generator.PromoteCharacter(Neighbour.Character, LevelAdjustment);
                                    }
                                }

                                if (SpawnTries != null)
                                    SpawnTries--;

                                // Each pass spends one try whether or not Spawn.Chance hit or
                                // anything was placed, so the loop always ends.
                                TotalTries--;
                            }
                        }
                    }
                }
            }
        }

        private void ExecuteCoinDistraction(Map Map, int LevelAdjustment)
        {
            // One concealed encounter entity of Medium size or smaller is chosen for the whole
            // map, so every monster placed here is the same kind.
            var Monster = this.Generator.Manifest.Entities.List.Where(E => E.IsEncounter && E.Concealment != null && E.Size <= Size.Medium).GetRandomOrNull();

            foreach (var Square in Map.GetSquares())
            {
                // The coin roll happens only when no monster is placed on the square, which means
                // on every square when no monster qualified.
                if (Monster != null && Generator.CanPlaceCharacter(Square) && Chance.OneIn10.Hit())
                {
                    Generator.PlaceSpecificCharacter(Square, Monster);

                    if (Square.Character != null)
                        this.Generator.PromoteCharacter(Square.Character, LevelAdjustment);
                }
                else if (this.Generator.CoinItems.Count > 0 && this.Generator.CanPlaceAsset(Square) && Chance.OneIn10.Hit())
                    this.Generator.PlaceSpecificAsset(Square, this.Generator.CoinItems.GetRandom(), null);
            }
        }

        /// <summary>
        /// Adds 7 to 12 extra passages using the up passage's portal together with
        /// Level.DownSquare, on squares whose ground matches the up square's floor.
        /// </summary>
        private void ExecuteTrickPassages(Level Level)
        {
            var UpSquare = Level.UpSquare;

            // Without an up square that has both a floor and a passage there is nothing to copy,
            // and the level is left alone.
            if (UpSquare != null && UpSquare.Floor != null && UpSquare.Passage != null)
            {
                var TotalTries = (1.d6() + 6).Roll();

                var TrapSquares = Level.Map.GetSquares().Where(S => Generator.CanPlacePortal(S) && S.Floor.Ground == UpSquare.Floor.Ground).ToDistinctList();

                for (var Index = 0; Index < TotalTries; Index++)
                {
                    var PassageSquare = TrapSquares.GetRandomOrNull();

                    if (PassageSquare != null)
                    {
                        Generator.PlacePassage(PassageSquare, UpSquare.Passage.Portal, Level.DownSquare);

                        // Removing the used square keeps the passages on distinct squares; once
                        // candidates run out, the remaining tries place nothing.
                        TrapSquares.Remove(PassageSquare);
                    }
                }
            }
        }

        private void ExecuteMimicWalls(Map Map, int LevelAdjustment)
        {
            // Keeps encounter entities of Giant size or larger whose concealment has mimicry but
            // no mimic item, weighted by Frequency; without any, no wall changes.
            var Mimics = Generator.Manifest.Entities.List.Where(E => E.IsEncounter && E.Size >= Size.Giant && E.Concealment != null && E.Concealment.Mimicry && E.Concealment.MimicItem == null).ToProbability(I => I.Frequency);

            if (Mimics.HasChecks())
            {
                foreach (var Square in Map.GetSquares())
                {
                    if (Square.Wall != null && !Square.Wall.IsPermanent())
                    {
                        // Only non-permanent horizontal or vertical walls qualify, each at 1 in 3.
                        if ((Square.Wall.IsHorizontal() || Square.Wall.IsVertical()) && Chance.OneIn3.Hit())
                        {
                            // A wall square may lack a floor, so one is laid from the wall's
                            // underlay before the wall is removed.
                            if (Square.Floor == null)
                                Generator.PlaceFloor(Square, Square.Wall.Barrier.Underlay);

                            Generator.RemoveWall(Square);

                            Generator.PlaceSpecificCharacter(Square, Mimics.GetRandomOrNull());

                            if (Square.Character is Character Character)
                            {
                                // Each mimic is made resident of its former wall square, then
                                // promoted.
                                Generator.ResidentSquare(Character, Square);
                                Generator.PromoteCharacter(Character, LevelAdjustment);
                            }
                        }
                    }
                }
            }
        }

        private void ExecuteAnimatedObjects(Map Map, int LevelAdjustment)
        {
            // One animated entity is chosen for the whole map and used for every animated object.
            var Animator = Generator.RandomAnimatedEntity();

            foreach (var Square in Map.GetSquares())
            {
                // Per square a boulder is tried first, then a trap, then the top asset.
                if (Square.Boulder != null)
                {
                    var Boulder = Square.Boulder;

                    // The boulder comes off before the placement check and is put back whenever no
                    // character ends up on the square.
                    Generator.RemoveBoulder(Square);

                    if (Generator.CanPlaceCharacter(Square))
                    {
                        Generator.PlaceSpecificCharacter(Square, Animator);

                        if (Square.Character is Character Character)
                            this.Engine.AnimateBoulder(Character, Boulder, LevelAdjustment);
                        else
                            Square.SetBoulder(Boulder);
                    }
                    else
                        Square.SetBoulder(Boulder);
                }
                else if (Square.Trap != null)
                {
                    var Trap = Square.Trap;

                    // The trap is handled like the boulder above: removed first, then restored if
                    // no character is placed.
                    Generator.RemoveTrap(Square);

                    if (Generator.CanPlaceCharacter(Square))
                    {
                        Generator.PlaceSpecificCharacter(Square, Animator);

                        if (Square.Character is Character Character)
                            this.Engine.AnimateTrap(Character, Trap, LevelAdjustment);
                        else
                            Square.SetTrap(Trap);
                    }
                    else
                        Square.SetTrap(Trap);
                }
                else if (Square.HasAssets() && Generator.CanPlaceCharacter(Square))
                {
                    var Asset = Square.TopAsset();

                    // Replicated assets and coins are never animated, and the asset leaves the
                    // square only after a character has been placed.
                    if (!Asset.Replicated && Asset.Item.Type != ItemType.Coin)
                    {
                        Generator.PlaceSpecificCharacter(Square, Animator);

                        if (Square.Character is Character Character)
                        {
                            Square.RemoveAsset(Asset);

                            this.Engine.AnimateAsset(Character, Asset, LevelAdjustment);
                        }
                    }
                }
            }
        }
    }
}
