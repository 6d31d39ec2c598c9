/*
 * Describes attacks as data records. AttackType holds the flags for one kind of attack. An Attack
 * pairs a type with a damage element, damage dice and an optional Cast. Retaliation and Reaction
 * describe triggered responses, each guarded by a Chance. Properties have internal setters so
 * values are filled within the assembly, while each Apply object is created in its constructor and
 * exposed read-only so it can be filled later.
 */
using System;

namespace Pathos
{
	#region AttackType

	public sealed class AttackType : ManifestRecord
	{
		private AttackType()
		{
		}

		internal AttackType(int Index)
			: base(Index)
		{
		}

		public string Name { get; internal set; }
		public DamageType? DamageType { get; internal set; }
		public bool IsExploding { get; internal set; }
		public bool IsCasting { get; internal set; }
		public bool IsIndirect { get; internal set; }
		public bool IsStrengthIgnored { get; internal set; }
		public bool IsOpenWielding { get; internal set; }
		public bool IsVoice { get; internal set; }
		public bool IsVision { get; internal set; }
		public bool IsSummoning { get; internal set; }

		public override string ToString() => Name;
	}

	public sealed class Retaliation
	{
		private Retaliation()
		{
		}

		internal Retaliation(Entity Entity)
		{
			Apply = new Apply();
		}

		/// <summary>
		/// Null means the retaliation has no alive/dead condition, and ToString then prints no
		/// prefix; true prints "when dead " and false prints "when alive ".
		/// </summary>
		public bool? WhenDeceased { get; internal set; }
		public Chance Chance { get; internal set; }

		public AttackType Type { get; internal set; }
		public Cast Cast { get; internal set; }
		public Apply Apply { get; }

		public override string ToString() => $"{(!WhenDeceased.HasValue ? "" : WhenDeceased.Value ? "when dead " : "when alive ")}{Chance} {Type}";
	}

	public sealed class Reaction
	{
		private Reaction()
		{
		}

		internal Reaction(Element Element, Chance Chance)
		{
			this.Element = Element;
			this.Chance = Chance;
			this.Apply = new Apply();
		}

		public Element Element { get; }
		public Chance Chance { get; }

		public Apply Apply { get; }

		public override string ToString() => $"{Element} {Chance}";
	}

	public sealed class Attack
	{
		private Attack()
		{
		}

		internal Attack(Entity Entity)
		{
			Apply = new Apply();
		}

		public AttackType Type { get; internal set; }
		public Element DamageElement { get; internal set; }
		public Dice DamageDice { get; internal set; }
		public DamageType? DamageType { get; internal set; }
		public Cast Cast { get; internal set; }

		public Apply Apply { get; }

		/// <summary>
		/// True for voice attacks, or when a Cast exists whose RangeDice is neither Dice.Zero nor
		/// Dice.One, so a cast with range One still counts as not ranged. Type is read first and
		/// must not be null.
		/// </summary>
		public bool IsRanged() => Type.IsVoice || (Cast != null && Cast.RangeDice != Dice.Zero && Cast.RangeDice != Dice.One);
		public override string ToString() => $"{Type} {DamageElement} {DamageDice}";
	}

	#endregion
}
