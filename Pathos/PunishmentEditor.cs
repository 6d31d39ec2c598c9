/*
 * Registers punishment records; it adds no members beyond its ManifestEditor base.
 */
namespace Pathos
{
    public sealed class PunishmentEditor : ManifestEditor<Punishment>
    {
    }
}
