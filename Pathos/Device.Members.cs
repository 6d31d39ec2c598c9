namespace Pathos
{
    public sealed partial class Device
    {
        /// <summary>
        /// Whether a polymorphed trap may become this device.
        /// </summary>
        public bool Polymorphable { get; internal set; }
    }
}
