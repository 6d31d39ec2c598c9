/*
 * Names two internal generation kinds, module and quest.
 */
namespace Pathos
{
    internal enum GenerationType
    {
        Module,
        Quest,
    }
}
