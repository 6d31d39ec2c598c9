/*
 * Register of Punishment entries, adding only the constructors that Manifest invokes through
 * reflection.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestPunishments : ManifestRegister<PunishmentEditor, Punishment>
    {
        private ManifestPunishments()
        {
        }
        private ManifestPunishments(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
