/*
 * Registers a device record whose name, description, glyph and material are filled in through the
 * base editor's New callback.
 */
namespace Pathos
{
    public sealed class DeviceEditor : ManifestEditor<Device>
    {
        public Device Add(string Name, string Description, Glyph Glyph, Material Material)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Description = Description;
                R.Glyph = Glyph;
                R.Material = Material;
            });
        }
    }
}
