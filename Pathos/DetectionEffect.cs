/*
 * Sealed Effect subclass that carries arrays of Stock, Kind and Device, which only this assembly
 * can assign.
 */
namespace Pathos
{
    public sealed class DetectionEffect : Effect
    {
        public DetectionEffect()
        {
        }

        public Stock[] StockArray { get; internal set; }
        public Kind[] KindArray { get; internal set; }
        public Device[] DeviceArray { get; internal set; }
    }
}
