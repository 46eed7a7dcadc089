/*
 * Checks that debug lines appear only while DrawDebugVectors is on and are coloured by check, and
 * that the gesture log writes at the configured interval.
 */
using System.Linq;
using Elements.Core;
using Xunit;

namespace FingergunsPhoto.Tests
{
    public sealed class DebugTests : HostTest
    {
        [Fact]
        public void DebugVectorsShowEachCheckInItsColourOnlyWhenOn()
        {
            Frame();
            Step();
            Assert.Empty(Manager.World.Debug.Lines);

            Set(Config.DrawDebugVectors, true);
            Step();
            // A held frame with every check passing draws twelve lines, all green.
            Assert.Equal(12, Lines(colorX.Green));

            // With RingCurl at 0 and the left pinky opened, the twelve lines split into one red,
            // two blue and nine green.
            Set(Config.RingCurl, 0f);
            Manager.LeftHand.Pose(0f, 0.8f, 0.8f, 0f, 1f);
            Step();
            Assert.Equal(1, Lines(colorX.Red));
            Assert.Equal(2, Lines(colorX.Blue));
            Assert.Equal(9, Lines(colorX.Green));
        }

        [Fact]
        public void GestureDebugLogWritesOneLineAnInterval()
        {
            Frame();
            // The gesture log is off by default, so eight updates log nothing.
            Assert.Equal(0, LogLines());

            Set(Config.GestureDebugInterval, 1f);
            // At a one-second interval, eight quarter-second steps span two seconds, so two lines
            // are logged; the frame's hands are 0.3 m apart at scale 1.
            Assert.Equal(2, LogLines());
            Assert.Contains("Fingerguns: separation 0.30 m, facing 100%, thumbs 100%", Monkey.Log.Messages.Last());
        }

        private static int Lines(colorX color) =>
            Manager.World.Debug.Lines.Count(line => line.Color == color);

        /// <summary>
        ///     How many lines the mod logs over eight updates, a quarter of a second apart.
        /// </summary>
        private static int LogLines()
        {
            int before = Monkey.Log.Messages.Count;
            for (int update = 0; update < 8; update++)
            {
                Step(0.25);
            }

            return Monkey.Log.Messages.Count - before;
        }
    }
}
