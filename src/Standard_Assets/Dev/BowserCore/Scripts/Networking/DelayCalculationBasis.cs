/*
 * Names four bases for delay calculation; Average is the zero default.
 */
namespace Bowser.Networking
{
    public enum DelayCalculationBasis
    {
        Average,
        MinMax,
        Max,
        Min
    }
}
