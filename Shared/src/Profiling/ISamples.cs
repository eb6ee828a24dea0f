/*
 * Sample sink that also exposes the running minimum, maximum, count, sum and average.
 */
namespace Shared.Profiling
{
    public interface ISamples<T> : ISampleStorage<T>
    {
        T Min { get; }
        T Max { get; }
        long Hit { get; }
        T Sum { get; }
        T Avg { get; }
    }
}
