/*
 * Register of Qualification entries, with a lookup from a rating to a qualification.
 */
using System.Collections.Generic;
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestQualifications : ManifestRegister<QualificationEditor, Qualification>
    {
        private ManifestQualifications()
        {
        }
        private ManifestQualifications(Manifest Manifest) : base(Manifest)
        {
        }

        /// <summary>
        /// Expects ratings to ascend in list order: it keeps the last entry whose Rating is at or
        /// below the input and stops at the first higher one. With ratings 0, 10 and 20, an input
        /// of 15 gives the 10 entry; an input below the first rating gives null.
        /// </summary>
        internal Qualification GetQualification(int Rating)
        {
            Qualification Result = null;

            foreach (var Qualification in List)
            {
                if (Rating >= Qualification.Rating)
                {
                    Result = Qualification;
                }
                else if (Rating < Qualification.Rating)
                {
                    break;
                }
            }

            return Result;
        }
    }
}
