/*
 * Root object for one named set of game definitions, with one category object in each public
 * readonly field. The public constructor fills every public instance field by reflection. For each
 * field's type it finds a declared constructor taking exactly one Manifest and invokes it with the
 * new manifest, so each category object keeps a link back to its owner. The settings objects shown
 * call CheckFinal before changing anything, and Final switches the manifest into a state where
 * those calls throw. All setup therefore has to happen before Final is called.
 */
using System;
using System.Linq;
using System.Reflection;
using Inv.Support;

namespace Pathos
{
    public sealed class Manifest
    {
        /// <summary>
        /// Every public instance field here is filled by the reflection loop in the constructor, so
        /// a new field needs a type that declares a constructor with a single Manifest parameter.
        /// </summary>
        public readonly ManifestAfflictions Afflictions;
        public readonly ManifestAnatomies Anatomies;
        public readonly ManifestAppetites Appetites;
        public readonly ManifestAtmospheres Atmospheres;
        public readonly ManifestAttackTypes AttackTypes;
        public readonly ManifestAttributes Attributes;
        public readonly ManifestBarriers Barriers;
        public readonly ManifestBeams Beams;
        public readonly ManifestBlocks Blocks;
        public readonly ManifestClasses Classes;
        public readonly ManifestCompanions Companions;
        public readonly ManifestDevices Devices;
        public readonly ManifestDiets Diets;
        public readonly ManifestEggs Eggs;
        public readonly ManifestElements Elements;
        public readonly ManifestEncumbrances Encumbrances;
        public readonly ManifestEngulfments Engulfments;
        public readonly ManifestEntities Entities;
        public readonly ManifestEvolutions Evolutions;
        public readonly ManifestExplosions Explosions;
        public readonly ManifestFeatures Features;
        public readonly ManifestGates Gates;
        public readonly ManifestGenders Genders;
        public readonly ManifestGlyphs Glyphs;
        public readonly ManifestGrades Grades;
        public readonly ManifestGrounds Grounds;
        public readonly ManifestHeroes Heroes;
        public readonly ManifestHordes Hordes;
        public readonly ManifestItems Items;
        public readonly ManifestKinds Kinds;
        public readonly ManifestMaterials Materials;
        public readonly ManifestMotions Motions;
        public readonly ManifestPlatforms Platforms;
        public readonly ManifestPortals Portals;
        public readonly ManifestProperties Properties;
        public readonly ManifestPunishments Punishments;
        public readonly ManifestQualifications Qualifications;
        public readonly ManifestRaces Races;
        public readonly ManifestRecipes Recipes;
        public readonly ManifestRecruitments Recruitments;
        public readonly ManifestRumours Rumours;
        public readonly ManifestSanctities Sanctities;
        public readonly ManifestSchools Schools;
        public readonly ManifestServices Services;
        public readonly ManifestShops Shops;
        public readonly ManifestShrines Shrines;
        public readonly ManifestSkills Skills;
        public readonly ManifestSlots Slots;
        public readonly ManifestSonics Sonics;
        public readonly ManifestSpecials Specials;
        public readonly ManifestSpells Spells;
        public readonly ManifestStandings Standings;
        public readonly ManifestStocks Stocks;
        public readonly ManifestStrikes Strikes;
        public readonly ManifestTracks Tracks;
        public readonly ManifestTricks Tricks;
        public readonly ManifestVolatiles Volatiles;
        public readonly ManifestWarnings Warnings;
        public readonly ManifestZoos Zoos;
        public readonly ManifestLevelling Levelling;
        public readonly ManifestBlinking Blinking;
        public readonly ManifestCasting Casting;
        public readonly ManifestJumping Jumping;
        public readonly ManifestKicking Kicking;
        public readonly ManifestPraying Praying;
        public readonly ManifestSearching Searching;
        public readonly ManifestSliding Sliding;
        public readonly ManifestTelekinesis Telekinesis;
        public readonly ManifestTrading Trading;
        public readonly ManifestTunnelling Tunnelling;

        /// <summary>
        /// Leaves every field null, since the reflection loop runs only in the public constructor.
        /// </summary>
        private Manifest()
        {
        }

        public Manifest(string Name)
        {
            this.Name = Name;

            // Name is a property, not a field, so the loop skips it; static and non-public fields
            // are filtered out as well.
            foreach (var FieldInfo in ReflectionHelper.GetReflectionFields(ReflectionHelper.GetReflectionInfo(GetType())).Where(F => !F.IsStatic && F.IsPublic))
            {
                // DeclaredConstructors includes private constructors, which is how the private
                // (Manifest) constructors of the category classes are reached. The match is on
                // parameter count and the exact parameter type.
                var RegisterInfo = IEnumerableHelper.Find(FieldInfo.FieldType.GetTypeInfo().DeclaredConstructors, C => C.GetParameters().Length == 1 && C.GetParameters()[0].ParameterType == typeof(Manifest));
                // Each category constructor receives this manifest while it is still being built,
                // so fields the loop has not reached yet are still null at that moment.
                var Value = RegisterInfo.Invoke(new Manifest[] { this });

                FieldInfo.SetValue(this, Value);
            }
        }

        public string Name { get; }
        public bool IsFinal { get; private set; }

        public override string ToString()
        {
            return Name;
        }
        /// <summary>
        /// One-way switch: nothing clears IsFinal, and a second call has no effect.
        /// </summary>
        public void Final()
        {
            if (!IsFinal)
                IsFinal = true;
        }
        /// <summary>
        /// Guard called at the start of each mutating method; it throws a plain Exception once
        /// Final has run, and does nothing before that.
        /// </summary>
        internal void CheckFinal()
        {
            if (IsFinal)
                throw new Exception("Manifest has been marked as final and cannot be changed.");
        }
    }
}
