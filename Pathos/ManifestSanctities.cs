/*
 * Register of Sanctity entries, with a settable Mundane reference and lookups for the entries at
 * either end of the Factor ordering.
 */
using System.Collections.Generic;
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestSanctities : ManifestRegister<SanctityEditor, Sanctity>
    {
        private ManifestSanctities()
        {
        }
        private ManifestSanctities(Manifest Manifest) : base(Manifest)
        {
        }

        /// <summary>
        /// Set by outside code; it starts null.
        /// </summary>
        public Sanctity Mundane { get; set; }

        internal Sanctity GetBest()
        {
            return List.LastByOrder(S => S.Factor);
        }
        internal Sanctity GetWorst()
        {
            return List.FirstByOrder(S => S.Factor);
        }
    }
}
