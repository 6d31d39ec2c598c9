/*
 * Holds the fixed set of help guides and renders them together as one text. Each guide is a
 * read-only field of GuideSet, and List gathers them in a set order for Text to join.
 */
using System;
using System.Linq;

namespace Pathos
{
    /// <summary>
    /// The help guides that screens open by subject.
    /// </summary>
    internal sealed class HelpContext
    {
        public HelpContext()
        {
            this.Guides = new GuideSet();
        }

        public GuideSet Guides { get; }
        /// <summary>
        /// Each guide becomes one "Title: Text" line, joined with the platform newline in List
        /// order, so the first line reads "Karma: Praying spends karma; ...".
        /// </summary>
        public string Text => string.Join(Environment.NewLine, Guides.List.Select(G => G.Title + ": " + G.Text));

        internal sealed class GuideSet
        {
            public readonly Guide Karma = new Guide("Karma", "Praying spends karma; good conduct earns it back over time.");
            public readonly Guide Polymorph = new Guide("Polymorph", "Polymorphing changes your form into a known race; reverting returns you to your own.");
            public readonly Guide Teleport = new Guide("Teleport", "Teleporting moves you to another square of the map.");
            public readonly Guide MasterMode = new Guide("Master mode", "Master mode unlocks powers for exploring and testing; the adventure is then not eligible for the hall of fame.");

            /// <summary>
            /// A new array is built on each read; a guide added as a field appears in Text only
            /// once it is also listed here.
            /// </summary>
            public Guide[] List => new[] { Karma, Polymorph, Teleport, MasterMode };
        }
    }
}
