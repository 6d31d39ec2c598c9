namespace Pathos
{
    /// <summary>
    /// A row of controls across the top of a palette.
    /// </summary>
    internal sealed class PaletteBand : Inv.Panel<Inv.Stack>
    {
        internal PaletteBand(Inv.Surface Surface)
        {
            this.Base = Surface.NewHorizontalStack();
        }
    }
}
