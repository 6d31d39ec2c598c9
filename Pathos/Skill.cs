/*
 * A skill record holding its name, description, glyph, category, armour-related dexterity cap and
 * speed penalties, and the sonics for gaining and losing it. All values are set within the
 * assembly after construction.
 */
using System;

namespace Pathos
{
	public sealed partial class Skill : ManifestRecord
	{
		private Skill()
		{
		}

		private Skill(int Index) : base(Index)
		{
		}

		public string Name { get; internal set; }
		public string Description { get; internal set; }
		public bool AbolitionCandidate { get; internal set; }
		public Glyph Glyph { get; internal set; }
		public bool WeaponRotation { get; internal set; }
		public int ArmourCapDexterityModifier { get; internal set; }
		public float ArmourSkilledSpeedPenalty { get; internal set; }
		public float ArmourUnskilledSpeedPenalty { get; internal set; }
		public SkillCategory Category { get; internal set; }
		public bool IlliteracyBlocked { get; internal set; }

		public Sonic GainSonic { get; internal set; }
		public Sonic LoseSonic { get; internal set; }

		public override string ToString() => Name;
	}
}
