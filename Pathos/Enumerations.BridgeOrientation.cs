/*
 * Enumerates bridge orientations; Horizontal is the first member, so it is the default value.
 */
namespace Pathos
{
    public enum BridgeOrientation
    {
        Horizontal,
        Vertical,
        Auto,
    }
}
