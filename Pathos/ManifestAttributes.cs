/*
 * Register of Attribute entries, with six named references that are publicly settable, stay null
 * until assigned and have no final-state check on their setters.
 */
using System;
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestAttributes : ManifestRegister<AttributeEditor, Attribute>
    {
        private ManifestAttributes()
        {
        }
        private ManifestAttributes(Manifest Manifest) : base(Manifest)
        {
        }

        public Attribute strength { get; set; }
        public Attribute dexterity { get; set; }
        public Attribute constitution { get; set; }
        public Attribute intelligence { get; set; }
        public Attribute wisdom { get; set; }
        public Attribute charisma { get; set; }
    }
}
