namespace Pathos
{
    public sealed partial class Generator
    {
        // The opus module places a named entity under this name.
        public void PlaceCharacter(Square Square, Entity Entity) => PlaceSpecificCharacter(Square, Entity);
    }
}
