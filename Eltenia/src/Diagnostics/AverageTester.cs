/*
 * Keeps a fixed-size ring of timing samples, averages them, and maps the average onto a frame-rate
 * figure that is capped at 60.
 */
namespace Eltenia.Diagnostics
{
    public class AverageTester
    {
        private const double millisecondsPerFrame = 16.0;
        private const double desiredFrameRate = 60.0;

        private int _counter;
        private readonly double[] _samples;
        private readonly int _count;

        private double _average;

        public AverageTester(int count)
        {
            _count = count;
            _samples = new double[_count];

            _counter = 0;
        }

        public void Add(long sample)
        {
            // The counter wraps to slot zero once count is reached, so new samples overwrite the
            // oldest; with count 3, the fourth sample replaces the first.
            if (_counter >= _count)
            {
                _counter = 0;
            }

            _samples[_counter] = sample;
            _counter++;
        }

        public double Average()
        {
            _average = 0.0;

            // Every slot is summed, with unfilled ones counting as zero, so the result runs low
            // until the ring first fills; a count of zero returns 0.
            for (int i = 0; i < _count; i++)
            {
                _average = _average + _samples[i];
            }

            if (_average > 0.0)
            {
                _average = _average / _count;
            }

            return _average;
        }

        public int ToFrameRate()
        {
            var average = Average();

            if (average <= millisecondsPerFrame)
            {
                return (int)desiredFrameRate;
            }

            // This reduces to average/16*60 - 60, so 20 ms gives 75 - 60 = 15; results above 60 or
            // below zero return 60.
            var frameRate = (average / millisecondsPerFrame) * 100.0 * desiredFrameRate / 100 - desiredFrameRate;

            if (frameRate > desiredFrameRate) {
                return (int) desiredFrameRate;
            }

            if (frameRate < 0.0)
            {
                return (int) desiredFrameRate;
            }

            return (int)frameRate;
        }
    }
}
