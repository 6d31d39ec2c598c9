/*
 * Builds the creature records. A shared helper fills in each creature's body, attributes, life,
 * mana and single attack, and small wrappers make people and uniques on top of it; the groups are
 * then added one by one into public fields. Races are made lazily, one per kind, and shared by
 * every entity of that kind, while people all take the human race. Each dragon colour is made as
 * four linked ages and recorded in DragonFamilies for the egg page. The traits, kinds, anatomies,
 * materials, skills, qualifications and elements pages must already exist, since their fields are
 * read here.
 */
using System.Collections.Generic;

namespace Pathos
{
    internal sealed class CodexEntities
    {
        internal CodexEntities(Codex Codex)
        {
            var T = Codex.Traits;
            var K = Codex.Kinds;
            var A = Codex.Anatomies;
            // Both forms of every entity are initialised over this manifest list, and each
            // attribute in it then gets a score.
            var Attributes = Codex.Manifest.Attributes.List;
            // Every entity gets this same pair of genders, people included.
            var AnimalGenders = new[] { T.male, T.female };
            // Holds the race made for each non-person kind, so only the first entity of a kind
            // creates that race.
            var KindRaces = new Dictionary<Kind, Race>();

            // Every entity has eyes, ears, a mind, limbs and a voice, ten in each attribute (at
            // most eighteen), one attack and life of ten plus a d8 a level. The people are human;
            // every other entity is of its kind's race, named after the kind.
            Entity Add(string Name, Kind Kind, int Difficulty, int Frequency, Size Size, int Pounds, Dice Damage, AttackType AttackType = null, bool Hands = false)
            {
                // The glyph name is lower-cased while the title keeps its case: Assassin_Mortimer
                // is titled "Assassin Mortimer" and uses glyph "assassin_mortimer". Difficulty is
                // passed to the editor twice.
                var Result = Codex.Manifest.Entities.Editor.Add(Codex.Title(Name), Codex.Describe(Name), Codex.GetGlyph(Name.ToLowerInvariant()), Difficulty, Difficulty, Size, Weight.FromPounds(Pounds));
                Result.Kind = Kind;
                // The race is fixed here from the kind given at creation, so changing Kind later
                // leaves it as it is. For example, sewer_rat creates the race "rodent" with glyph
                // "rodent", and giant_rat and rat_king reuse that race.
                Result.Race = Kind == K.person ? T.human : KindRaces.GetOrAdd(Kind, Key => Codex.Manifest.Races.Editor.Add(Key.Name, Codex.GetGlyph(Key.Name)));
                Result.Frequency = Frequency;
                // Frequency zero keeps an entity out of random encounters; Unique later forces
                // both fields to those values.
                Result.IsEncounter = Frequency > 0;
                Result.Challenge = Difficulty;
                Result.Speed = Speed.Normal;
                Result.Genders = AnimalGenders;
                Result.Diet = T.omnivore;
                // Every figure starts as animal material; animated_object replaces it with stone
                // afterwards.
                Result.Figure.Material = Codex.Materials.animal;
                // Hands adds a sixth part; mounted is never given here.
                foreach (var Anatomy in Hands ? new[] { A.eyes, A.ears, A.mind, A.limbs, A.voice, A.hands } : new[] { A.eyes, A.ears, A.mind, A.limbs, A.voice })
                    Result.Figure.AnatomySet.Add(Anatomy);
                // Both forms are initialised over the attribute list before the loop sets a score
                // for each attribute in them.
                Result.DefaultForm.Initialise(Attributes);
                Result.LimitForm.Initialise(Attributes);
                foreach (var Attribute in Attributes)
                {
                    Result.DefaultForm[Attribute].Score = 10;
                    Result.LimitForm[Attribute].Score = 18;
                }
                // Life is ten plus one d8 per level, so a level-3 entity adds 3d8 to its base of
                // ten; mana has no base and adds one d2 per level.
                Result.LifeAdvancement.HardBase = 10;
                Result.LifeAdvancement.LevelDice = 1.d8();
                Result.ManaAdvancement.HardBase = 0;
                Result.ManaAdvancement.LevelDice = 1.d2();

                // An explicit attack type wins; otherwise entities with hands use a weapon and the
                // rest bite. So the chicken bites for 1d2, and the kobold swings a weapon for 1d4.
                var Type = AttackType ?? (Hands ? T.weapon : T.bite);
                // Every attack deals physical damage, and its damage type comes from the attack
                // type, falling back to bludgeon when that has none.
                Result.AttackList.Add(new Attack(Result) { Type = Type, DamageElement = Codex.Elements.physical, DamageDice = Damage, DamageType = Type.DamageType ?? DamageType.Bludgeon });

                return Result;
            }
            // People are medium, weigh 150 pounds, are of the person kind, and have hands, so they
            // get a weapon attack.
            Entity Person(string Name, int Difficulty, int Frequency, Dice Damage) => Add(Name, K.person, Difficulty, Frequency, Size.Medium, 150, Damage, null, Hands: true);
            // Marks the entity unique and removes it from random encounters, then returns that
            // same entity so the call can wrap an Add.
            Entity Unique(Entity Entity)
            {
                Entity.IsUnique = true;
                Entity.Frequency = 0;
                Entity.IsEncounter = false;
                return Entity;
            }
            // Registers the given entities, in order, as one evolution in the manifest.
            void Evolve(params Entity[] EntityArray) => Codex.Manifest.Evolutions.Editor.Add(EntityArray);

            // people.
            human = Person(nameof(human), 1, 0, 1.d6());
            // Like human, the mayor, shopkeeper and priest have frequency zero: they are never
            // random encounters, yet they are not unique.
            mayor = Person(nameof(mayor), 5, 0, 1.d6());
            shopkeeper = Person(nameof(shopkeeper), 12, 0, 2.d8());
            priest = Person(nameof(priest), 10, 0, 2.d6());
            // Of all the people, only the sellsword is flagged as a mercenary.
            sellsword = Person(nameof(sellsword), 3, 2, 1.d8());
            sellsword.IsMercenary = true;
            musketeer = Person(nameof(musketeer), 4, 2, 1.d10());
            grenadier = Person(nameof(grenadier), 7, 1, 2.d6());
            // The outposts weigh their firearm guards by how far below the strongest they are.
            foreach (var Gunner in new[] { musketeer, grenadier })
                Gunner.Startup.GraduationList.Add(new Graduation(Codex.Skills.firearms, Codex.Qualifications.proficient));
            proudfoot = Person(nameof(proudfoot), 2, 1, 1.d4());
            // Unique wraps a finished person, so these keep the human race and a weapon attack.
            Oracle = Unique(Person(nameof(Oracle), 12, 0, 1.d4()));
            Assassin_Mortimer = Unique(Person(nameof(Assassin_Mortimer), 10, 0, 2.d6()));

            // farm animals.
            chicken = Add(nameof(chicken), K.livestock, 0, 1, Size.Tiny, 5, 1.d2());
            // Passing T.hit replaces the default bite; the chicken, pig and seal keep the bite.
            sheep = Add(nameof(sheep), K.livestock, 1, 1, Size.Medium, 150, 1.d3(), T.hit);
            lamb = Add(nameof(lamb), K.livestock, 0, 1, Size.Small, 50, 1.d2(), T.hit);
            goat = Add(nameof(goat), K.livestock, 1, 1, Size.Medium, 100, 1.d4(), T.hit);
            pig = Add(nameof(pig), K.livestock, 1, 1, Size.Medium, 200, 1.d4());
            cow = Add(nameof(cow), K.livestock, 2, 1, Size.Large, 1000, 1.d6(), T.hit);
            bull = Add(nameof(bull), K.livestock, 4, 1, Size.Large, 1500, 2.d6(), T.hit);
            seal = Add(nameof(seal), K.livestock, 2, 1, Size.Medium, 300, 1.d4());
            // The pony, horse and warhorse share the equine race, which the pony creates.
            pony = Add(nameof(pony), K.equine, 2, 1, Size.Medium, 500, 1.d6(), T.hit);
            horse = Add(nameof(horse), K.equine, 3, 1, Size.Large, 1000, 1.d8(), T.hit);
            warhorse = Add(nameof(warhorse), K.equine, 5, 1, Size.Large, 1500, 1.d10(), T.hit);

            // beasts.
            sewer_rat = Add(nameof(sewer_rat), K.rodent, 1, 4, Size.Tiny, 5, 1.d3());
            giant_rat = Add(nameof(giant_rat), K.rodent, 2, 3, Size.Small, 20, 1.d4());
            // The rat king has frequency zero and is made unique, and it shares the rodent race
            // with the other rats.
            rat_king = Unique(Add(nameof(rat_king), K.rodent, 6, 0, Size.Medium, 80, 2.d4()));
            jackal = Add(nameof(jackal), K.canine, 1, 3, Size.Small, 30, 1.d3());
            wolf = Add(nameof(wolf), K.canine, 4, 2, Size.Medium, 100, 2.d4());
            panther = Add(nameof(panther), K.feline, 6, 2, Size.Medium, 150, 1.d10(), T.claw);
            tiger = Add(nameof(tiger), K.feline, 8, 2, Size.Large, 300, 2.d6(), T.claw);
            snake = Add(nameof(snake), K.snake, 3, 3, Size.Small, 20, 1.d6());
            python = Add(nameof(python), K.snake, 6, 2, Size.Large, 250, 1.d8());
            cave_spider = Add(nameof(cave_spider), K.spider, 1, 3, Size.Tiny, 2, 1.d2());
            giant_spider = Add(nameof(giant_spider), K.spider, 5, 2, Size.Large, 200, 2.d4());

            // pit dwellers.
            lichen = Add(nameof(lichen), K.fungus, 1, 3, Size.Small, 20, 1.d2(), T.hit);
            acid_blob = Add(nameof(acid_blob), K.blob, 1, 3, Size.Tiny, 30, 1.d3(), T.hit);
            floating_eye = Add(nameof(floating_eye), K.eye, 2, 2, Size.Small, 10, 1.d2(), T.hit);
            blue_jelly = Add(nameof(blue_jelly), K.jelly, 4, 2, Size.Medium, 50, 1.d6(), T.hit);
            brown_pudding = Add(nameof(brown_pudding), K.pudding, 5, 2, Size.Medium, 500, 1.d8(), T.hit);
            // Unlike the rest of this group, which hit, the giant worm keeps the default bite.
            giant_worm = Add(nameof(giant_worm), K.worm, 3, 2, Size.Large, 300, 1.d6());

            // kobolds and trolls.
            kobold = Add(nameof(kobold), K.kobold, 1, 3, Size.Small, 40, 1.d4(), null, Hands: true);
            // Kobolds pass null for the attack type so they keep the weapon default while setting
            // Hands by name.
            large_kobold = Add(nameof(large_kobold), K.kobold, 2, 3, Size.Small, 60, 1.d6(), null, Hands: true);
            // The troll has hands but claws, because an explicit attack type outranks the weapon
            // default.
            troll = Add(nameof(troll), K.troll, 7, 2, Size.Large, 800, 2.d6(), T.claw, Hands: true);

            // lycanthropes in human form, then in beast form.
            werejackal = Person(nameof(werejackal), 3, 1, 1.d4());
            wererat = Person(nameof(wererat), 4, 1, 1.d4());
            werespider = Person(nameof(werespider), 6, 1, 1.d6());
            weresnake = Person(nameof(weresnake), 7, 1, 1.d6());
            werewolf = Person(nameof(werewolf), 8, 1, 2.d4());
            werepanther = Person(nameof(werepanther), 9, 1, 2.d4());
            weretiger = Person(nameof(weretiger), 10, 1, 2.d6());
            // The human forms are made as people and only then moved to the lycanthrope kind, so
            // they keep the human race, hands and weapon attack.
            foreach (var Were in new[] { werejackal, wererat, werespider, weresnake, werewolf, werepanther, weretiger })
                Were.Kind = K.lycanthrope;
            // The beast forms are made with the lycanthrope kind directly, so the first of them
            // creates a shared "lycanthrope" race. They have no hands and bite, except the panther
            // and tiger forms, which claw.
            jackalwere = Add(nameof(jackalwere), K.lycanthrope, 3, 1, Size.Small, 30, 1.d4());
            ratwere = Add(nameof(ratwere), K.lycanthrope, 4, 1, Size.Small, 20, 1.d4());
            spiderwere = Add(nameof(spiderwere), K.lycanthrope, 6, 1, Size.Medium, 100, 1.d6());
            snakewere = Add(nameof(snakewere), K.lycanthrope, 7, 1, Size.Medium, 100, 1.d6());
            wolfwere = Add(nameof(wolfwere), K.lycanthrope, 8, 1, Size.Medium, 100, 2.d4());
            pantherwere = Add(nameof(pantherwere), K.lycanthrope, 9, 1, Size.Medium, 150, 2.d4(), T.claw);
            tigerwere = Add(nameof(tigerwere), K.lycanthrope, 10, 1, Size.Large, 300, 2.d6(), T.claw);

            // dragons, four ages of each colour.
            var DragonFamilyList = new List<(string Colour, Entity[] Ages)>();
            // Makes the four ages of one colour and links them as an evolution. Difficulty runs 4,
            // 8, 13 and 18, while size, weight and damage grow with each age.
            Entity[] Dragons(string Colour)
            {
                // Names follow age_colour_dragon, so "red" gives titles from "baby red dragon" to
                // "ancient red dragon".
                var Result = new[]
                {
                    Add("baby_" + Colour + "_dragon", K.dragon, 4, 1, Size.Medium, 500, 2.d6()),
                    Add("young_" + Colour + "_dragon", K.dragon, 8, 1, Size.Large, 1500, 3.d6()),
                    Add("adult_" + Colour + "_dragon", K.dragon, 13, 1, Size.Huge, 3000, 4.d6()),
                    Add("ancient_" + Colour + "_dragon", K.dragon, 18, 1, Size.Gigantic, 4500, 5.d6()),
                };
                Evolve(Result);
                // Families are recorded in call order, and the egg page walks them in that order.
                DragonFamilyList.Add((Colour, Result));
                return Result;
            }
            (baby_black_dragon, young_black_dragon, adult_black_dragon, ancient_black_dragon) = Four(Dragons("black"));
            (baby_blue_dragon, young_blue_dragon, adult_blue_dragon, ancient_blue_dragon) = Four(Dragons("blue"));
            (baby_deep_dragon, young_deep_dragon, adult_deep_dragon, ancient_deep_dragon) = Four(Dragons("deep"));
            (baby_green_dragon, young_green_dragon, adult_green_dragon, ancient_green_dragon) = Four(Dragons("green"));
            (baby_orange_dragon, young_orange_dragon, adult_orange_dragon, ancient_orange_dragon) = Four(Dragons("orange"));
            (baby_red_dragon, young_red_dragon, adult_red_dragon, ancient_red_dragon) = Four(Dragons("red"));
            (baby_shimmering_dragon, young_shimmering_dragon, adult_shimmering_dragon, ancient_shimmering_dragon) = Four(Dragons("shimmering"));
            (baby_white_dragon, young_white_dragon, adult_white_dragon, ancient_white_dragon) = Four(Dragons("white"));
            (baby_yellow_dragon, young_yellow_dragon, adult_yellow_dragon, ancient_yellow_dragon) = Four(Dragons("yellow"));
            // Exposed only after all nine colours are recorded.
            DragonFamilies = DragonFamilyList;
            // Ixoth is added outside Dragons, so it belongs to no family or evolution, and the egg
            // page gives it no eggs.
            Ixoth = Unique(Add(nameof(Ixoth), K.dragon, 20, 0, Size.Gigantic, 4500, 6.d6(), T.claw));

            // demons.
            imp = Add(nameof(imp), K.demon, 3, 2, Size.Tiny, 20, 1.d4(), T.claw);
            fiend = Add(nameof(fiend), K.demon, 9, 1, Size.Large, 500, 2.d8(), T.claw, Hands: true);
            // The named demons share kind, race, hands, claw attack and weight; they differ only
            // in difficulty, size and damage.
            Huhetotl = Unique(Add(nameof(Huhetotl), K.demon, 15, 0, Size.Large, 1500, 3.d8(), T.claw, Hands: true));
            Maugneshaagar = Unique(Add(nameof(Maugneshaagar), K.demon, 15, 0, Size.Large, 1500, 3.d8(), T.claw, Hands: true));
            Nalzok = Unique(Add(nameof(Nalzok), K.demon, 15, 0, Size.Large, 1500, 3.d8(), T.claw, Hands: true));
            Dispater = Unique(Add(nameof(Dispater), K.demon, 18, 0, Size.Large, 1500, 4.d6(), T.claw, Hands: true));
            Geryon = Unique(Add(nameof(Geryon), K.demon, 18, 0, Size.Huge, 1500, 4.d6(), T.claw, Hands: true));
            Baalzebub = Unique(Add(nameof(Baalzebub), K.demon, 20, 0, Size.Large, 1500, 4.d8(), T.claw, Hands: true));
            Asmodeus = Unique(Add(nameof(Asmodeus), K.demon, 20, 0, Size.Large, 1500, 4.d8(), T.claw, Hands: true));

            // Made with the person kind, so it takes the human race, but without hands, so it
            // hits. Frequency zero keeps it out of encounters, though it is not unique.
            animated_object = Add(nameof(animated_object), K.person, 3, 0, Size.Medium, 100, 1.d6(), T.hit);
            animated_object.IsAnimate = true;
            // Stone replaces the animal material set in Add.
            animated_object.Figure.Material = Codex.Materials.stone;

            // nest bosses.
            Arachne = Unique(Add(nameof(Arachne), K.spider, 14, 0, Size.Huge, 1000, 3.d6()));
            // Medusa is of the snake kind but has hands, so she carries a weapon instead of
            // biting.
            Medusa = Unique(Add(nameof(Medusa), K.snake, 14, 0, Size.Medium, 150, 3.d6(), null, Hands: true));

            // Read after every Add above, so it already contains all the entities this page
            // registers.
            List = Codex.Manifest.Entities.List;
        }

        /// <summary>
        /// Splits a four-age array for tuple assignment; an array shorter than four throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static (Entity, Entity, Entity, Entity) Four(Entity[] Array) => (Array[0], Array[1], Array[2], Array[3]);

        public readonly IReadOnlyList<Entity> List;
        /// <summary>
        /// Each dragon colour with its four ages, baby to ancient, in the order they were added.
        /// </summary>
        public readonly IReadOnlyList<(string Colour, Entity[] Ages)> DragonFamilies;
        public readonly Entity human, mayor, shopkeeper, priest, sellsword, musketeer, grenadier, proudfoot, Oracle, Assassin_Mortimer;
        public readonly Entity chicken, sheep, lamb, goat, pig, cow, bull, seal, pony, horse, warhorse;
        public readonly Entity sewer_rat, giant_rat, rat_king, jackal, wolf, panther, tiger, snake, python, cave_spider, giant_spider;
        public readonly Entity lichen, acid_blob, floating_eye, blue_jelly, brown_pudding, giant_worm, kobold, large_kobold, troll;
        public readonly Entity werejackal, wererat, werespider, weresnake, werewolf, werepanther, weretiger, jackalwere, ratwere, spiderwere, snakewere, wolfwere, pantherwere, tigerwere;
        public readonly Entity baby_black_dragon, young_black_dragon, adult_black_dragon, ancient_black_dragon;
        public readonly Entity baby_blue_dragon, young_blue_dragon, adult_blue_dragon, ancient_blue_dragon;
        public readonly Entity baby_deep_dragon, young_deep_dragon, adult_deep_dragon, ancient_deep_dragon;
        public readonly Entity baby_green_dragon, young_green_dragon, adult_green_dragon, ancient_green_dragon;
        public readonly Entity baby_orange_dragon, young_orange_dragon, adult_orange_dragon, ancient_orange_dragon;
        public readonly Entity baby_red_dragon, young_red_dragon, adult_red_dragon, ancient_red_dragon;
        public readonly Entity baby_shimmering_dragon, young_shimmering_dragon, adult_shimmering_dragon, ancient_shimmering_dragon;
        public readonly Entity baby_white_dragon, young_white_dragon, adult_white_dragon, ancient_white_dragon;
        public readonly Entity baby_yellow_dragon, young_yellow_dragon, adult_yellow_dragon, ancient_yellow_dragon;
        public readonly Entity animated_object, Ixoth, imp, fiend, Huhetotl, Maugneshaagar, Nalzok, Dispater, Geryon, Baalzebub, Asmodeus, Arachne, Medusa;
    }
}
