/*
 * Records profiling samples into an ISampleStorage when a profiler is disposed, so each profiler
 * wraps one measured span in a using block. ElapsedTimeProfiler adds the time between construction
 * and Dispose, and CountingProfiler adds the last value given to SetValue, or 0 if none was set.
 * Counter and ElapsedTime accumulate the samples as running min, max, count and sum, and derive
 * the average on read.
 */
using System;
using System.Diagnostics;

namespace Shared.Profiling
{
    public class ElapsedTimeProfiler : IDisposable
    {
        private readonly Stopwatch _stopWatch;
        private readonly ISampleStorage<TimeSpan> _samples;

        public ElapsedTimeProfiler(ISampleStorage<TimeSpan> samples)
        {
            _samples = samples;

            _stopWatch = new Stopwatch();
            _stopWatch.Start();
        }

        public void Dispose()
        {
            _stopWatch.Stop();
            // The sample is added only here, so a profiler that is never disposed records nothing.
            _samples.Add(_stopWatch.Elapsed);
        }
    }

    public class CountingProfiler : IDisposable
    {
        private double _value;
        private readonly ISampleStorage<double> _samples;

        public CountingProfiler(ISampleStorage<double> samples)
        {
            _samples = samples;
            _value = 0;
        }

        public void SetValue(double value)
        {            
            // Only the last call before Dispose counts; earlier values are overwritten, not
            // summed.
            _value = value;            
        }

        public void Dispose()
        {
            _samples.Add(_value);
        }
    }

    public class Counter : ISampleStorage<double>
    {
        public void Add(double sample)
        {
            // Checking Hit == 0 lets the first sample seed both Min and Max; for samples 5 then 3
            // this gives Min 3 and Max 5, rather than a Min stuck at the initial 0.
            if (Hit == 0 || sample > Max)
                Max = sample;
            if (Hit == 0 || sample < Min)
                Min = sample;
            Sum += sample;
            Hit++;
        }

        public double Min { get; private set; }
        public double Max { get; private set; }
        public long Hit { get; private set; }
        public double Sum { get; private set; }
        public double Avg
        {
            get
            {
                // With no samples this returns 0 instead of dividing 0 by 0.
                if (Hit == 0)
                    return 0;
                return Sum / Hit;
            }
        }

        public override string ToString()
        {
            return string.Format("Min: {0}, Max: {1}, Hit: {2}, Sum: {3}, Avg: {4}", Min, Max, Hit, Sum, Avg);
        }

    }

    public class ElapsedTime : ISamples<TimeSpan>
    {
        private double _min;
        private double _max;
        private double _sum;

        public void Add(TimeSpan sample)
        {
            // Totals are kept as double milliseconds and turned back into TimeSpan on read.
            var value = sample.TotalMilliseconds;

            if (Hit == 0 || value > _max)
                _max = value;
            if (Hit == 0 || value < _min)
                _min = value;
            _sum += value;
            Hit++;
        }

        public TimeSpan Min
        {
            get { return TimeSpan.FromMilliseconds(_min); }
        }

        public TimeSpan Max
        {
            get { return TimeSpan.FromMilliseconds(_max); }
        }

        public long Hit { get; private set; }

        public TimeSpan Sum
        {
            get { return TimeSpan.FromMilliseconds(_sum); }
        }

        public TimeSpan Avg
        {
            // For samples of 10 ms and 20 ms, _sum is 30 and Hit is 2, so Avg is 15 ms; with no
            // samples it is zero.
            get { return TimeSpan.FromMilliseconds(Hit != 0 ? _sum / Hit : 0); }
        }

        public override string ToString()
        {
            return string.Format("Min: {0}, Max: {1}, Hit: {2}, Sum: {3}, Avg: {4}", Min, Max, Hit, Sum, Avg);
        }
    }
}
