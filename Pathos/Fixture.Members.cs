namespace Pathos
{
    public sealed partial class Fixture
    {
        /// <summary>
        /// The creature an effigy fixture is made in the likeness of.
        /// </summary>
        public Entity Effigy { get; }
    }
}
