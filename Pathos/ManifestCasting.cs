/*
 * Holds the attribute and the anatomy list used for casting. Set assigns both together and refuses
 * changes once the manifest is final. CastAnatomies exposes the very array given to Set and is
 * null before Set runs.
 */
using System;
using System.Collections.Generic;

namespace Pathos
{
    public sealed class ManifestCasting
    {
        private ManifestCasting()
        {
        }
        private ManifestCasting(Manifest Manifest)
        {
            this.Manifest = Manifest;
        }

        public Attribute CastAttribute { get; private set; }
        public IReadOnlyList<Anatomy> CastAnatomies => CastAnatomyArray;

        public void Set(Attribute CastAttribute, Anatomy[] CastAnatomyArray)
        {
            Manifest.CheckFinal();

            this.CastAttribute = CastAttribute;
            this.CastAnatomyArray = CastAnatomyArray;
        }

        private readonly Manifest Manifest;
        private Anatomy[] CastAnatomyArray;
    }
}
