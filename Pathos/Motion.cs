/*
 * Describes an action as a record: present and past names, the attribute and skill linked to it,
 * the anatomies it uses, and a set of flags for its requirements and effects. UseAnatomyArray
 * starts empty and is exposed read-only through UseAnatomies.
 */
using System;
using System.Collections.Generic;

namespace Pathos
{
	public sealed class Motion : ManifestRecord
	{
		private Motion()
		{
		}

		internal Motion(int Index) : base(Index)
		{
			UseAnatomyArray = Array.Empty<Anatomy>();
		}

		public string PresentName { get; internal set; }
		public string PastName { get; internal set; }
		public Attribute InfluencingAttribute { get; internal set; }
		public Skill PractisingSkill { get; internal set; }
		public IReadOnlyList<Anatomy> UseAnatomies => UseAnatomyArray;
		public bool UseVision { get; internal set; }
		public bool UseVoice { get; internal set; }
		public bool UseConcentration { get; internal set; }
		public bool Repeating { get; internal set; }
		public bool Landing { get; internal set; }
		public bool Grounding { get; internal set; }
		public bool Impacting { get; internal set; }
		public bool Digging { get; internal set; }
		public bool Ingesting { get; internal set; }
		/// <summary>
		/// Nullable, so it holds three states: true, false, or null when left unset.
		/// </summary>
		public bool? RequiresCharacter { get; internal set; }
		public bool Aliasing { get; internal set; }
		public bool Inscribing { get; internal set; }

		/// <summary>
		/// Shown in title case from PresentName; PastName is not used here.
		/// </summary>
		public override string ToString() => Inv.Support.StringHelper.ToTitleCase(PresentName);

		internal Anatomy[] UseAnatomyArray { get; set; }
	}
}
