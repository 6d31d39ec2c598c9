/*
 * Creates attribute records through New, copying the code, name, description and the good and bad
 * texts straight from the arguments.
 */
namespace Pathos
{
    public sealed class AttributeEditor : ManifestEditor<Attribute>
    {
        public Attribute Add(string Code, string Name, string Description, string Good, string Bad)
        {
            return New(R =>
            {
                R.Code = Code;
                R.Name = Name;
                R.Description = Description;
                R.Good = Good;
                R.Bad = Bad;
            });
        }
    }
}
