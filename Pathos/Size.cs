/*
 * Seven sizes in rising order, from Tiny at 0 to Gigantic at 6.
 */
namespace Pathos
{
    public enum Size
    {
        Tiny,
        Small,
        Medium,
        Large,
        Huge,
        Giant,
        Gigantic
    }
}
