/*
 * Times each update with one shared stopwatch, records the milliseconds into a 120-sample
 * AverageTester, and draws the running average as red text at (10, 10). UpdateStart must come
 * before UpdateEnd on each update, and all of this state is static and shared by every caller.
 */
using System.Diagnostics;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Eltenia.Diagnostics
{
    public static class DebugStopWatch
    {
        private const string UpdateAverageText = "Average time spent updating: {0}";

        public static long frameRateTime;

        private static readonly StringBuilder _stringBuilder;

        private static readonly Vector2 _updateTextPosition;

        private static readonly Stopwatch _updateStopwatch;

        public static readonly AverageTester AverageTimeUpdating;

        static DebugStopWatch()
        {
            frameRateTime = 0;

            _stringBuilder = new StringBuilder();
            _updateTextPosition = new Vector2(10, 10);

            _updateStopwatch = new Stopwatch();

            AverageTimeUpdating = new AverageTester(120);
        }

        public static void Draw(SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            _stringBuilder.Clear();
            _stringBuilder.AppendFormat(UpdateAverageText, AverageTimeUpdating.Average());

            spriteBatch.DrawString(spriteFont, _stringBuilder, _updateTextPosition, Color.Red);
        }

        public static void UpdateStart()
        {
            // Reset comes before Start, so each measurement covers only the current update instead
            // of adding to earlier ones.
            _updateStopwatch.Reset();
            _updateStopwatch.Start();
        }

        public static void UpdateEnd()
        {
            _updateStopwatch.Stop();
            // ElapsedMilliseconds drops the fraction of a millisecond, so an update under 1 ms
            // adds a 0 sample.
            AverageTimeUpdating.Add(_updateStopwatch.ElapsedMilliseconds);
        }
    }
}
