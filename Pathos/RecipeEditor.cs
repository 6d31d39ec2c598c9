/*
 * Editor for Recipe records, adding nothing to the generic ManifestEditor.
 */
namespace Pathos
{
    public sealed class RecipeEditor : ManifestEditor<Recipe>
    {
    }
}
