/*
 * Names the two unit systems, metric and imperial.
 */
namespace Pathos
{
    public enum MeasurementSystem
    {
        Metric,
        Imperial
    }
}
