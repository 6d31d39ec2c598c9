/*
 * Holds three corner points and gives their bounding box. It lists the whole-number points inside
 * or on the triangle by testing each point of that box against the three edges.
 */
namespace Pathos
{
    /// <summary>
    /// Three corner points and the whole-number points they enclose.
    /// </summary>
    public sealed class Triangle
    {
        public Triangle(Inv.Point A, Inv.Point B, Inv.Point C)
        {
            this.A = A;
            this.B = B;
            this.C = C;
        }

        public Inv.Point A { get; }
        public Inv.Point B { get; }
        public Inv.Point C { get; }

        public Inv.Point MinimumBound() => new Inv.Point(Math.Min(A.X, Math.Min(B.X, C.X)), Math.Min(A.Y, Math.Min(B.Y, C.Y)));
        public Inv.Point MaximumBound() => new Inv.Point(Math.Max(A.X, Math.Max(B.X, C.X)), Math.Max(A.Y, Math.Max(B.Y, C.Y)));
        /// <summary>
        /// Every point inside the triangle or on its edges.
        /// </summary>
        public IEnumerable<Inv.Point> GetAreaPoints()
        {
            var Minimum = MinimumBound();
            var Maximum = MaximumBound();

            // This is the cross product of edge PQ with the vector from P to (X, Y). It is
            // positive on one side of the line, negative on the other and zero on it; using long
            // keeps the products from overflowing int.
            long Side(Inv.Point P, Inv.Point Q, int X, int Y) => (long)(Q.X - P.X) * (Y - P.Y) - (long)(Q.Y - P.Y) * (X - P.X);

            for (var Y = Minimum.Y; Y <= Maximum.Y; Y++)
            {
                for (var X = Minimum.X; X <= Maximum.X; X++)
                {
                    var AB = Side(A, B, X, Y);
                    var BC = Side(B, C, X, Y);
                    var CA = Side(C, A, X, Y);

                    // Taking all three non-negative or all non-positive accepts either corner
                    // order. For A(0,0), B(2,0), C(0,2), point (1,1) gives AB=2, BC=0 and CA=2, so
                    // it lies on edge BC and is yielded.
                    if ((AB >= 0 && BC >= 0 && CA >= 0) || (AB <= 0 && BC <= 0 && CA <= 0))
                        yield return new Inv.Point(X, Y);
                }
            }
        }

        public override string ToString() => $"{A} {B} {C}";
    }
}
