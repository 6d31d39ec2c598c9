/*
 * Holds one element's protection percentage. The element is fixed at construction, while the
 * internal Set changes the percentage in place; no range is enforced here.
 */
namespace Pathos
{
    /// <summary>
    /// A percentage of protection against one element.
    /// </summary>
    public sealed class Resistance
    {
        internal Resistance(Element Element, int Percent)
        {
            this.Element = Element;
            this.Percent = Percent;
        }

        public Element Element { get; }
        public int Percent { get; private set; }

        internal void Set(int Percent) => this.Percent = Percent;

        public override string ToString() => $"{Element} {Percent}%";
    }
}
