/*
 * Adds an asset to a list, merging stacked items into a matching existing entry instead of
 * appending them.
 */
using System.Collections.Generic;

namespace Pathos
{
    internal static class AssetSupport
    {
        public static void Stack(this Inv.DistinctList<Asset> AssetList, Asset Asset)
        {
            if (Asset.Item.Stacked)
            {
                // When a match is found it absorbs the asset through Merge, and the incoming asset
                // itself is not added.
                var Existing = AssetList.Find(A => A.CanStack(Asset));
                if (Existing != null)
                    Existing.Merge(Asset);
                else
                    AssetList.Add(Asset);
            }
            else
                AssetList.Add(Asset);
        }
    }
}
