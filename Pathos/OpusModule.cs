/*
 * Defines a game module that sets its intro and outro sounds, title track and terms when built,
 * and hands map generation to a maker object whenever it runs.
 */
using System.Collections.Generic;
using Inv.Support;
using Pathos;

namespace Pathos
{
    internal sealed class OpusModule : Module
    {
        internal OpusModule(Codex Codex)
            : base("opus", "Kaloi Opus", "Explore a vast, procedurally generated overland map containing side dungeons, elaborate set pieces and intriguing encounters.", ColourHelper.Darken(Inv.Colour.Red, 0.15F), "Jordan Reeve", "jordan.reeve@mail.example", false)
        {
            // Execute needs this later to build the maker.
            this.Codex = Codex;

            SetIntroduction(Codex.Sonics.introduction);
            SetConclusion(Codex.Sonics.conclusion);
            SetTrack(Codex.Tracks.pixel_title);
            AddTerms(OpusTerms.List);
        }
        public override void Execute(Generator Generator)
        {
            // Each run creates a fresh maker from the same codex.
            new OpusMaker(Codex, Generator).Make();
        }

        private readonly Codex Codex;
    }
}
