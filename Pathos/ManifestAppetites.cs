/*
 * Register of Appetite entries, with a lookup from a nutrition score to an appetite.
 */
using System.Collections.Generic;
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestAppetites : ManifestRegister<AppetiteEditor, Appetite>
    {
        private ManifestAppetites()
        {
        }
        private ManifestAppetites(Manifest Manifest) : base(Manifest)
        {
        }

        /// <summary>
        /// Returns the first entry in list order whose Threshold the score reaches, and Last when
        /// none matches.
        /// </summary>
        internal Appetite Find(int NutritionScore)
        {
            foreach (var Appetite in List)
            {
                if (NutritionScore >= Appetite.Threshold)
                    return Appetite;
            }

            return Last;
        }
    }
}
