namespace Pathos
{
    public sealed class RecipeEditor : ManifestEditor<Recipe>
    {
        public Recipe Add(string Name) => New(R => R.Name = Name);
    }
}
