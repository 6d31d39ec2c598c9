/*
 * Holds records for attributes, equipment slots and their rows, item stocks, utilities and cast
 * details. The InvString alias shortens the StringHelper calls that give Attribute and Slot their
 * identifier-style ToString output. Utility wraps a Precept built from purpose, property, element
 * and items, together with an optional skill and level. Cast gathers a beam, explosion or strike
 * with range and behaviour flags, and Attack.IsRanged reads its RangeDice.
 */
using System;
using System.Collections.Generic;
using InvString = global::Inv.Support.StringHelper;

namespace Pathos
{
	public sealed class Attribute : ManifestRecord
	{
		private Attribute()
		{
		}

		private Attribute(int Index) : base(Index)
		{
		}

		public string Code { get; internal set; }
		public string Name { get; internal set; }
		public string Description { get; internal set; }
		public string Good { get; internal set; }
		public string Bad { get; internal set; }

		public Sonic GainSonic { get; internal set; }
		public Sonic LoseSonic { get; internal set; }

		/// <summary>
		/// Title-cases Name and then converts it to identifier form.
		/// </summary>
		public override string ToString() => InvString.ConvertToCSharpIdentifier(InvString.ToTitleCase(Name));
	}

	public sealed class Slot : ManifestRecord
	{
		private Slot()
		{
		}

		private Slot(int Index) : base(Index)
		{
			RequiresAnatomyArray = Array.Empty<Anatomy>();
		}

		public string Name { get; internal set; }
		public Glyph Glyph { get; internal set; }
		public bool Autostack { get; internal set; }
		public bool Held { get; internal set; }
		public IReadOnlyList<Anatomy> RequiresAnatomies => RequiresAnatomyArray;

		public override string ToString() => InvString.ConvertToCSharpIdentifier(InvString.ToTitleCase(Name));

		internal Anatomy[] RequiresAnatomyArray { get; set; }
	}

	public sealed class SlotRow
	{
		private SlotRow()
		{
		}

		/// <summary>
		/// A passed array is kept by reference, so later changes made by the caller show through
		/// SlotArray.
		/// </summary>
		public SlotRow(params Slot[] SlotArray)
		{
			this.SlotArray = SlotArray;
		}

		public Slot[] SlotArray { get; }
	}

	public sealed class Stock : ManifestRecord
	{
		private Stock()
		{
		}

		private Stock(int Index) : base(Index)
		{
			ItemList = new Inv.DistinctList<Item>();
		}

		public string Name { get; internal set; }
		public Glyph Glyph { get; internal set; }
		public int Rarity { get; internal set; }
		public IReadOnlyList<Item> Items => ItemList;

		public override string ToString() => Name;

		internal Inv.DistinctList<Item> ItemList { get; }
	}

	public sealed class Utility
	{
		private Utility()
		{
		}
		/// <summary>
		/// Only Purpose is required; the property, element and items go into the Precept, and Level
		/// defaults to 0.
		/// </summary>
		public Utility(Purpose Purpose, Skill Skill = null, Property Property = null, Element Element = null, Item[] ItemArray = null, int Level = 0)
		{
			Precept = new Precept(Purpose, Property, Element, ItemArray);
			this.Skill = Skill;
			this.Level = Level;
		}

		public Precept Precept { get; }
		public Skill Skill { get; }
		public int Level { get; }
		/// <summary>
		/// Trim strips only the ends: a null Skill leaves a double space between Precept and Level,
		/// and Level always prints, even when it is 0.
		/// </summary>
		public override string ToString() => $"{Precept} {Skill} {Level}".Trim();
	}

	public sealed class Cast
	{
		/// <summary>
		/// Every property keeps its default until set: null references, false flags and an
		/// Audibility of 0.
		/// </summary>
		internal Cast()
		{
		}

		public Beam Beam { get; internal set; }
		public Explosion Explosion { get; internal set; }
		public Strike Strike { get; internal set; }
		/// <summary>
		/// Attack.IsRanged treats a RangeDice of Dice.Zero or Dice.One as not ranged.
		/// </summary>
		public Dice RangeDice { get; internal set; }
		public int Audibility { get; internal set; }

		public bool Bounces { get; internal set; }
		public bool Reflects { get; internal set; }
		public bool Penetrates { get; internal set; }
		public bool Beholds { get; internal set; }
		public bool Objects { get; internal set; }
		public bool TargetSelf { get; internal set; }
		public bool Terminates { get; internal set; }
		public bool PunishmentOverride { get; internal set; }
		public bool AfflictionOverride { get; internal set; }

		public bool AssetIndividualised { get; internal set; }
		public bool AssetDiscoveredOnly { get; internal set; }
		public AssetFilter AssetFilter { get; internal set; }
	}
}
