namespace Pathos
{
    /// <summary>
    /// Register of recipes for this manifest, built by reflection.
    /// </summary>
    public sealed class ManifestRecipes : ManifestRegister<RecipeEditor, Recipe>
    {
        private ManifestRecipes()
        {
        }
        private ManifestRecipes(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
