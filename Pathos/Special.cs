/*
 * A special record that changes an entity through its material, diet, figure mask, speed, weight,
 * combat modifiers, defence bias, advancements, starting kit and transformations. The constructor
 * sets neutral defaults, so an unmodified special changes nothing: zero speed delta, a weight
 * multiplier of 1, zero attack and defence modifiers, and no transformations. MaskFigure starts
 * null.
 */
using System;
using System.Collections.Generic;

namespace Pathos
{
	public sealed class Special : ManifestRecord
	{
		private Special()
		{
		}

		private Special(int Index) : base(Index)
		{
			Chemistry = new Chemistry();
			Startup = new Startup();
			LifeAdvancement = new Advancement();
			ManaAdvancement = new Advancement();
			SpeedRateDelta = 0.0f;
			// 1.0 is the identity for a multiplier, so weight is unchanged unless this is set.
			WeightMultiplier = 1.0f;
			AttackModifier = Modifier.Zero;
			DefenceModifier = Modifier.Zero;
			DefenceBias = new DefenceBias();
			TransformationArray = Array.Empty<Entity>();
		}

		public string Name { get; internal set; }
		public string Description { get; internal set; }
		public Glyph Glyph { get; internal set; }
		public Material Material { get; internal set; }
		public Diet Diet { get; internal set; }
		public Chemistry Chemistry { get; }
		public Startup Startup { get; }
		public Figure MaskFigure { get; internal set; }
		public float SpeedRateDelta { get; internal set; }
		public float WeightMultiplier { get; internal set; }
		public Modifier AttackModifier { get; internal set; }
		public Modifier DefenceModifier { get; internal set; }
		public DefenceBias DefenceBias { get; }
		public Advancement LifeAdvancement { get; }
		public Advancement ManaAdvancement { get; }
		public IReadOnlyCollection<Entity> Transformations => TransformationArray;

		public override string ToString() => Name;

		internal Entity[] TransformationArray { get; set; }
	}
}
