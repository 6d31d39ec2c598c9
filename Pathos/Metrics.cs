/*
 * Holds body, grouping and diet records. Each Anatomy gets a bitmix flag built from its index, and
 * AnatomySet wraps an Inv.BitmixSet of those flags so Figure can answer Has and HasAll by flag
 * lookup. Figure.Mask builds a new figure by overlaying another figure's non-null values and
 * anatomy mask onto this one. Horde groups minions and cavalry under an optional leader, and Diet
 * lists materials with an optional specific anatomy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
	public sealed class Anatomy : ManifestRecord
	{
		private Anatomy()
		{
		}

		/// <summary>
		/// The flag comes from the manifest index, so two Anatomy records only share a flag if they
		/// share an index.
		/// </summary>
		private Anatomy(int Index) : base(Index)
		{
			Flag = new Inv.BitmixFlag(Index);
		}

		public string Name { get; internal set; }
		public string AbsenceText { get; internal set; }
		internal readonly Inv.BitmixFlag Flag;

		public override string ToString() => Name;
	}

	public sealed class Figure
	{
		internal Figure()
		{
			AnatomySet = new AnatomySet();
		}

		public Material Material { get; internal set; }
		public Skill MountSkill { get; internal set; }
		public Skill CombatSkill { get; internal set; }

		public bool Has(Anatomy Anatomy) => AnatomySet.Contains(Anatomy);
		public bool HasAll(IReadOnlyList<Anatomy> Anatomies) => AnatomySet.ContainsAll(Anatomies);
		public override string ToString() => $"{Material}";

		/// <summary>
		/// Builds a new Figure: each of the other figure's Material and skills wins when non-null,
		/// otherwise this figure's value is kept. For example, a mask with only Material set keeps
		/// this figure's CombatSkill and MountSkill.
		/// </summary>
		internal Figure Mask(Figure Figure)
		{
			var Result = new Figure()
			{
				Material = Figure.Material ?? Material,
				CombatSkill = Figure.CombatSkill ?? CombatSkill,
				MountSkill = Figure.MountSkill ?? MountSkill,
			};
			// Copy first, so MaskSet then works on this figure's anatomy inside the new result
			// rather than on the new set's starting contents.
			Result.AnatomySet.Assign(AnatomySet);
			Result.AnatomySet.MaskSet(Figure.AnatomySet);
			return Result;
		}
		internal AnatomySet AnatomySet { get; }
	}

	public sealed class AnatomySet
	{
		internal AnatomySet() : this(new Inv.BitmixSet())
		{
		}
		private AnatomySet(Inv.BitmixSet BitSet)
		{
			this.Base = BitSet;
		}

		/// <summary>
		/// Each Anatomy is mapped to its Flag before the set test, so every list entry must be
		/// non-null.
		/// </summary>
		internal bool ContainsAll(IReadOnlyList<Anatomy> AnatomyList) => Base.ContainsAll(AnatomyList.Select(A => A.Flag));
		internal bool Contains(Anatomy Anatomy) => Base.Contains(Anatomy.Flag);
		internal void Assign(AnatomySet AnatomySet) => Base.Assign(AnatomySet.Base);
		internal void MaskSet(AnatomySet AnatomySet) => Base.MaskSet(AnatomySet.Base);
		internal void Add(Anatomy Anatomy) => Base.AddFlag(Anatomy.Flag);

		private Inv.BitmixSet Base;
	}

	public sealed class Gender : ManifestRecord
	{
		private Gender()
		{
		}

		internal Gender(int Index) : base(Index)
		{
		}

		public string Name { get; internal set; }
		public string He { get; internal set; }
		public string Him { get; internal set; }
		public string His { get; internal set; }
		public string Himself { get; internal set; }
		public bool Recognised { get; internal set; }

		public override string ToString() => Name;
	}

	public sealed class Horde : ManifestRecord
	{
		private Horde()
		{

		}

		internal Horde(int Index) : base(Index)
		{
			MinionList = new Inv.DistinctList<Minion>();
			CavalryList = new Inv.DistinctList<Cavalry>();
			// Start values chosen so any later smaller minimum or larger maximum replaces them;
			// until both are set, MinimumDifficulty is greater than MaximumDifficulty.
			MinimumDifficulty = int.MaxValue;
			MaximumDifficulty = 0;
		}

		public string Name { get; internal set; }
		public Sonic ArriveSonic { get; internal set; }
		public Entity LeaderEntity { get; internal set; }
		public int MinimumDifficulty { get; internal set; }
		public int MaximumDifficulty { get; internal set; }
		public IReadOnlyList<Minion> Minions => MinionList;
		public IReadOnlyList<Cavalry> Cavalries => CavalryList;
		/// <summary>
		/// True when at least one minion's Entity has a Frequency above zero; the leader and
		/// cavalry are not checked, and an empty minion list gives false.
		/// </summary>
		public bool IsGenerated => MinionList.Any(M => M.Entity.Frequency > 0);

		/// <summary>
		/// Falls back in order: leader glyph, first minion's glyph, first cavalry rider's glyph,
		/// and null when none of these exist.
		/// </summary>
		public Glyph GetGlyph() => LeaderEntity?.Glyph ?? MinionList.FirstOrDefault()?.Entity.Glyph ?? CavalryList.FirstOrDefault()?.RiderEntity.Glyph;
		/// <summary>
		/// Each cavalry unit's potential counts twice, matching its rider and steed entities; for
		/// example, minion dice worth 3 plus cavalry dice worth 2 gives 3 + 4 = 7.
		/// </summary>
		public Potential GetPotential() => MinionList.Sum(M => M.NumberDice.AsPotential()) + CavalryList.Sum(C => C.NumberDice.AsPotential() * 2);
		public override string ToString() => Name;

		internal Inv.DistinctList<Minion> MinionList { get; }
		internal Inv.DistinctList<Cavalry> CavalryList { get; }
	}

	public sealed class Cavalry
	{
		private Cavalry()
		{
		}

		internal Cavalry(Entity RiderEntity, Entity SteedEntity, Dice NumberDice)
		{
			this.RiderEntity = RiderEntity;
			this.SteedEntity = SteedEntity;
			this.NumberDice = NumberDice;
		}

		public Entity RiderEntity { get; }
		public Entity SteedEntity { get; }
		public Dice NumberDice { get; }

		public override string ToString() => $"{NumberDice} x {RiderEntity.Name} on {SteedEntity.Name}";
	}

	public sealed class Minion
	{
		private Minion()
		{
		}

		internal Minion(Entity Entity, Dice NumberDice)
		{
			this.Entity = Entity;
			this.NumberDice = NumberDice;
		}

		public Entity Entity { get; }
		public Dice NumberDice { get; }

		public override string ToString() => $"{NumberDice} x {Entity.Name}";
	}

	public sealed class Diet : ManifestRecord
	{
		private Diet()
		{
		}

		internal Diet(int Index) : base(Index)
		{
			MaterialArray = Array.Empty<Material>();
		}

		public string Name { get; internal set; }
		public Anatomy SpecificAnatomy { get; internal set; }
		public IReadOnlyList<Material> Materials => MaterialArray;
		/// <summary>
		/// True only when there are no materials and no specific anatomy; either one alone makes
		/// the diet non-empty.
		/// </summary>
		public bool IsNone() => MaterialArray.Length == 0 && SpecificAnatomy == null;
		/// <summary>
		/// Name is title-cased and then converted to identifier form, so ToString does not return
		/// the raw Name.
		/// </summary>
		public override string ToString() => Inv.Support.StringHelper.ConvertToCSharpIdentifier(Inv.Support.StringHelper.ToTitleCase(Name));

		internal Material[] MaterialArray { get; set; }
	}
}
