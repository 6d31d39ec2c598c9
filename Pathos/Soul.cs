/*
 * Describes a character's make-up: qualification ratings, a Form of per-attribute Abilities, and
 * class definitions with life and mana advancement, avatars, level feats and a starting kit.
 * Startup gathers skills (through Graduation), spell grimoires, loot kits and starting properties.
 * Form stores abilities in an array indexed by Attribute.Index, so Initialise or Assign must run
 * before the indexer is used. Class picks an avatar for a race and gender through an ordered chain
 * of fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
	public sealed class Qualification : ManifestRecord
	{
		private Qualification()
		{
		}

		private Qualification(int Index) : base(Index)
		{
		}

		public string Code { get; internal set; }
		public string Name { get; internal set; }
		public int Rating { get; internal set; }

		/// <summary>
		/// Shows Code and Rating only; Name is not included.
		/// </summary>
		public override string ToString() => $"{Code} {Rating}";
	}

	public sealed class Form
	{
		/// <summary>
		/// Starts with no abilities, so the indexer throws until Initialise or Assign fills the
		/// array.
		/// </summary>
		internal Form()
		{
			this.AbilityArray = Array.Empty<Ability>();
		}
		internal Form(IReadOnlyList<Attribute> AttributeList)
		{
			Initialise(AttributeList);
		}

		public IReadOnlyList<Ability> Abilities => AbilityArray;
		/// <summary>
		/// Indexes straight by Attribute.Index; an attribute whose index is beyond the array throws
		/// IndexOutOfRangeException.
		/// </summary>
		public Ability this[Attribute Attribute] => AbilityArray[Attribute.Index];

		public override string ToString() => Inv.Support.StringHelper.AsSeparatedText(Abilities.Select(A => $"{A.Attribute.Code} {A.Score:D2}"), " | ");
		/// <summary>
		/// True when every score equals Score; a form with no abilities also returns true, because
		/// All is true on an empty sequence.
		/// </summary>
		public bool IsAllAssigned(int Score) => AbilityArray.All(A => A.Score == Score);

		/// <summary>
		/// Resizes to the list count and puts a fresh Ability, with score 0, at each attribute's
		/// Index. Indexes are expected to run from 0 to Count-1 once each: a gap leaves a slot
		/// holding an old or null value, and an index at or above Count throws. For example, six
		/// attributes indexed 0 to 5 give six fresh abilities.
		/// </summary>
		internal void Initialise(IReadOnlyList<Attribute> AttributeList)
		{
			Array.Resize(ref AbilityArray, AttributeList.Count);
			foreach (var Attribute in AttributeList)
				this.AbilityArray[Attribute.Index] = new Ability(Attribute);
		}
		/// <summary>
		/// Copies each ability into a new Ability object with the same attribute and score, so
		/// later score changes on either form do not affect the other.
		/// </summary>
		internal void Assign(Form Form)
		{
			Array.Resize(ref AbilityArray, Form.Abilities.Count);
			foreach (var Ability in Form.Abilities)
				this.AbilityArray[Ability.Attribute.Index] = new Ability(Ability.Attribute)
				{
					Score = Ability.Score
				};
		}

		private Ability[] AbilityArray;
	}

	public sealed class Ability
	{
		private Ability()
		{
		}

		internal Ability(Attribute Attribute)
		{
			this.Attribute = Attribute;
		}

		public Attribute Attribute { get; }
		public int Score { get; internal set; }

		/// <summary>
		/// Rank is Score / 2 - 5 using integer division: a score of 10 gives 0, 15 gives 2, 18
		/// gives 4, 3 gives -4, and 0 gives -5.
		/// </summary>
		public Modifier GetModifier() => Modifier.FromRank(Score / 2 - 5);
		public override string ToString() => Attribute.Code + " " + Score;
	}

	public sealed class Advancement
	{
		internal Advancement()
		{

		}

		public int? HardBase { get; internal set; }
		public Dice LevelDice { get; internal set; }

		/// <summary>
		/// A null HardBase prints as empty text, so the result starts with " + ".
		/// </summary>
		public override string ToString() => HardBase.ToString() + " + " + LevelDice.ToString() + " per level";
	}

	public sealed class Avatar
	{
		private Avatar()
		{
		}

		internal Avatar(Race Race, Gender Gender, Glyph Glyph)
		{
			this.Race = Race;
			this.Gender = Gender;
			this.Glyph = Glyph;
		}

		public Race Race { get; }
		public Gender Gender { get; }
		public Glyph Glyph { get; }

		public override string ToString() => $"{Race}/{Gender}={Glyph}";
	}

	public sealed partial class Class : ManifestRecord
	{
		private Class()
		{
		}

		private Class(int Index) : base(Index)
		{
			LifeAdvancement = new Advancement();
			ManaAdvancement = new Advancement();
			AvatarList = new Inv.DistinctList<Avatar>();
			FeatList = new Inv.DistinctList<Feat>();
			Startup = new Startup();
		}

		public string Name { get; internal set; }
		public string Description { get; internal set; }
		public bool AbolitionCandidate { get; internal set; }
		public Advancement LifeAdvancement { get; }
		public Advancement ManaAdvancement { get; }
		public Startup Startup { get; }
		public IReadOnlyList<Attribute> Distributions => DistributionArray;
		public Item Backpack { get; internal set; }

		public IReadOnlyList<Feat> Feats => FeatList;
		public IReadOnlyList<Avatar> Avatars => AvatarList;
		/// <summary>
		/// Prefers a race-less avatar of the given gender, otherwise takes the first avatar; First
		/// throws when the class has no avatars.
		/// </summary>
		public Avatar RepresentativeAvatar(Gender Gender) => AvatarList.Find(A => A.Race == null && A.Gender == Gender) ?? AvatarList.First();
		/// <summary>
		/// Tries four steps in order: exact race and gender; same race with no gender; same gender
		/// with no race; then the first avatar, or null when there are none. For example, with no
		/// exact match but a race-only entry, that entry is returned before any gender-only one.
		/// </summary>
		public Avatar GetAvatar(Race Race, Gender Gender)
		{
			var Result = AvatarList.Find(R => R.Race == Race && R.Gender == Gender);
			if (Result == null)
			{
				Result = AvatarList.Find(R => R.Race == Race && R.Gender == null);
				if (Result == null)
				{
					Result = AvatarList.Find(R => R.Gender == Gender && R.Race == null);
					if (Result == null)
						Result = AvatarList.FirstOrDefault();
				}
			}

			return Result;
		}

		public override string ToString() => Name;

		internal Inv.DistinctList<Feat> FeatList { get; }
		internal Inv.DistinctList<Avatar> AvatarList { get; }
		internal Attribute[] DistributionArray { get; set; }
	}

	public sealed class Feat
	{
		private Feat()
		{

		}

		/// <summary>
		/// A feat carries either talents or resistances; each constructor fills one array and sets
		/// the other to empty.
		/// </summary>
		internal Feat(int Level, Property[] TalentArray)
		{
			this.Level = Level;
			this.TalentArray = TalentArray;
			ResistanceArray = Array.Empty<Element>();
		}
		internal Feat(int Level, Element[] ResistanceArray)
		{
			this.Level = Level;
			TalentArray = Array.Empty<Property>();
			this.ResistanceArray = ResistanceArray;
		}

		public int Level { get; }
		public IReadOnlyList<Property> Talents => TalentArray;
		public IReadOnlyList<Element> Resistances => ResistanceArray;

		/// <summary>
		/// Talent and resistance names are joined with Union, so a name appearing in both lists is
		/// shown only once.
		/// </summary>
		public override string ToString() => $"{Level}={Inv.Support.StringHelper.AsSeparatedText(Talents.Select(T => T.Name).Union(Resistances.Select(R => R.Name)), ", ")}";

		private readonly Property[] TalentArray;
		private readonly Element[] ResistanceArray;
	}

	public sealed class Startup
	{
		internal Startup()
		{
			GraduationList = new Inv.DistinctList<Graduation>();
			GrimoireList = new Inv.DistinctList<Grimoire>();
			Loot = new Loot();
			TalentArray = Array.Empty<Property>();
			AcquisitionArray = Array.Empty<Property>();
			ResistanceArray = Array.Empty<Element>();
		}

		public IReadOnlyList<Property> Talents => TalentArray;
		public IReadOnlyList<Property> Acquisitions => AcquisitionArray;
		public IReadOnlyList<Element> Resistances => ResistanceArray;
		public IReadOnlyList<Graduation> Graduations => GraduationList;
		public IReadOnlyList<Grimoire> Grimoires => GrimoireList;
		public IReadOnlyList<Item> Recognitions => RecognitionArray;
		public Punishment Punishment { get; internal set; }
		public Affliction Affliction { get; internal set; }
		public Loot Loot { get; }
		public Skill ExerciseSkill { get; internal set; }
		public SkillCategory? AbuseSkillCategory { get; internal set; }

		/// <summary>
		/// A skill counts as held when any graduation names it; duplicate graduations for one skill
		/// still count once here.
		/// </summary>
		public bool HasSkill(Skill Skill) => GraduationList.Any(G => G.Skill == Skill);
		public IEnumerable<Skill> GetSkills() => GraduationList.Select(G => G.Skill);

		internal Inv.DistinctList<Graduation> GraduationList { get; }
		internal Inv.DistinctList<Grimoire> GrimoireList { get; }
		internal Property[] TalentArray { get; set; }
		internal Property[] AcquisitionArray { get; set; }
		internal Element[] ResistanceArray { get; set; }
		internal Item[] RecognitionArray { get; set; }
	}
	public sealed class Graduation
	{
		private Graduation()
		{

		}

		internal Graduation(Skill Skill, Qualification Qualification)
		{
			this.Skill = Skill;
			this.Qualification = Qualification;
		}

		public Skill Skill { get; }
		public Qualification Qualification { get; }

		public override string ToString() => $"{Skill} {Qualification}";
	}
	public sealed class Loot
	{
		internal Loot()
		{
			KitList = new Inv.DistinctList<Kit>();
		}

		public IReadOnlyList<Kit> Kits => KitList;

		internal Inv.DistinctList<Kit> KitList { get; }
	}
	public sealed class Enchantment
	{
		internal Enchantment()
		{

		}
		internal Enchantment(Modifier Modifier)
		{
			this.Modifier = Modifier;
		}

		public Modifier Modifier { get; }

		public override string ToString() => Modifier.ToString();
	}
	public sealed class Kit
	{
		private Kit()
		{

		}

		internal Kit(Dice Repeat, Chance Chance, Dice Quantity, Sanctity Sanctity, Item[] ItemArray, Enchantment[] EnchantmentArray)
		{
			RepeatDice = Repeat;
			IssueChance = Chance;
			QuantityDice = Quantity;
			this.Sanctity = Sanctity;
			this.ItemArray = ItemArray;
			this.EnchantmentArray = EnchantmentArray;
		}

		public Dice RepeatDice { get; }
		public Chance IssueChance { get; }
		public Dice QuantityDice { get; }
		public Sanctity Sanctity { get; }
		public IReadOnlyList<Item> Items => ItemArray;
		public IReadOnlyList<Enchantment> Enchantments => EnchantmentArray;

		/// <summary>
		/// Omits parts that carry default values: a RepeatDice of One, an IssueChance of Always,
		/// and a QuantityDice of One. A QuantityDice of Zero prints as "random x". Enchantments are
		/// joined with "/" and items with ", ".
		/// </summary>
		public override string ToString() => $"{(RepeatDice == Dice.One ? "" : "(" + RepeatDice + ") ")}{(IssueChance == Chance.Always ? "" : IssueChance + " ")}{(QuantityDice == Dice.Zero ? "random x " : QuantityDice == Dice.One ? "" : QuantityDice + " x ")}{Sanctity}{(EnchantmentArray.Length == 0 ? "" : Inv.Support.StringHelper.AsSeparatedText(EnchantmentArray.Select(E => E.ToString()), "/") + " ")}{Inv.Support.StringHelper.AsSeparatedText(Items.Select(I => I.ToString()), ", ")}";

		private readonly Item[] ItemArray;
		private readonly Enchantment[] EnchantmentArray;
	}
	public sealed class Grimoire
	{
		private Grimoire()
		{

		}

		internal Grimoire(Dice RepeatDice, Spell[] SpellArray)
		{
			this.RepeatDice = RepeatDice;
			this.SpellArray = SpellArray;
		}

		public Dice RepeatDice { get; }
		public IReadOnlyList<Spell> Spells => SpellArray;

		/// <summary>
		/// Shows the repeat dice followed by the comma-separated spell names.
		/// </summary>
		public override string ToString() => $"{RepeatDice} {Inv.Support.StringHelper.AsSeparatedText(SpellArray.Select(S => S.Name), ", ")}";

		private readonly Spell[] SpellArray;
	}
}
