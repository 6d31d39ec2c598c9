// Stands in for Inv.Orientation of the Inv framework: the direction a stack or scroll lays out its children.
namespace Inv
{
    public enum Orientation
    {
        Horizontal,
        Vertical
    }
}
