/*
 * Register of Property entries, with a filter that yields registered properties contained in a
 * PropertySet.
 */
using System;
using System.Collections.Generic;
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestProperties : ManifestRegister<PropertyEditor, Property>
    {
        private ManifestProperties()
        {
        }
        private ManifestProperties(Manifest Manifest) : base(Manifest)
        {
        }

        /// <summary>
        /// Lazily yields, in register order, each registered property the set contains; nothing
        /// runs until the result is enumerated.
        /// </summary>
        internal IEnumerable<Property> GetProperties(PropertySet PropertySet)
        {
            foreach (var Property in List)
            {
                if (PropertySet.Contains(Property))
                    yield return Property;
            }
        }
    }
}
