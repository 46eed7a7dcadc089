/*
 * Drives the patched DetectGesture through the shared host to check when the finger-guns frame
 * opens, holds and closes the preview, when it takes photos, and when Resonite's own gesture shows
 * instead.
 */
using System;
using Elements.Core;
using FrooxEngine;
using Xunit;

namespace FingergunsPhoto.Tests
{
    public sealed class GestureTests : HostTest
    {
        [Fact]
        public void FrameStartsOnThePoseAndTakesOnePhotoAPull()
        {
            int photos = Manager.PhotosTaken;
            Frame();
            Step();
            Assert.True(Manager.PreviewOpen);
            Assert.Equal(photos, Manager.PhotosTaken);

            // The host counts only a released-to-pressed edge, so a held pull over two steps adds
            // one photo.
            Frame(rightIndex: 0.8f);
            Step();
            Step();
            Assert.True(Manager.PreviewOpen);
            Assert.Equal(photos + 1, Manager.PhotosTaken);

            // Releasing for one step lets the left index make a new edge and a second photo.
            Frame();
            Step();
            Frame(leftIndex: 0.8f);
            Step();
            Assert.Equal(photos + 2, Manager.PhotosTaken);
        }

        [Fact]
        public void FrameHoldsThroughACurledIndexAndClosesAfterPoseGrace()
        {
            Frame();
            Step();
            // Once framing, the looser hold rule applies, so hands 1.5 m apart with a half-curled
            // index still keep the preview open.
            Frame(separation: 1.5f, leftIndex: 0.4f);
            Step(1.0);
            Assert.True(Manager.PreviewOpen);

            // At 2.5 m the hold fails and the frame closes once PoseGrace (default 0.25 s) has
            // passed since the last hold: open at 0.2 s, closed at 0.3 s.
            Frame(separation: 2.5f);
            Step(0.2);
            Assert.True(Manager.PreviewOpen);
            Step(0.1);
            Assert.False(Manager.PreviewOpen);

            Set(Config.PoseGrace, 0f);
            Frame();
            Step();
            Frame(curl: 0f);
            Step(0.01);
            Assert.False(Manager.PreviewOpen);
        }

        [Fact]
        public void EnabledAndAllowVanillaGestureDecideWhetherResonitesGestureRuns()
        {
            // Without a frame, Resonite's reported gesture shows only while AllowVanillaGesture is
            // on.
            Manager.RecognizedGesture = new MediaCaptureManager.GestureData(float3.Zero, float3.Zero, false);
            Step();
            Assert.False(Manager.PreviewOpen);

            Set(Config.AllowVanillaGesture, true);
            Step();
            Assert.True(Manager.PreviewOpen);

            Set(Config.AllowVanillaGesture, false);
            // Disabled, the prefix returns true at once, so Resonite's gesture shows even with
            // AllowVanillaGesture off.
            Set(Config.Enabled, false);
            Step();
            Assert.True(Manager.PreviewOpen);

            Manager.RecognizedGesture = null;
            Frame();
            Step();
            Assert.False(Manager.PreviewOpen);
        }

        [Fact]
        public void FrameStartsOnlyCloseEnoughPointingApartAndCurledUnlessACheckIsOff()
        {
            // Separation is divided by UserScale, so 0.6 m is too far at scale 1 but counts as 0.3
            // m at scale 2.
            Assert.False(Starts(() => Frame(separation: 0.6f)));
            Assert.True(Starts(() =>
            {
                Frame(separation: 0.6f);
                Manager.UserScale = 2f;
            }));

            Action sameWay = () =>
            {
                Frame();
                // Turning the right hand makes both index fingers point the same way.
                Manager.RightHandSlot.Forward = new float3(-1f, 0f, 0f);
            };
            Assert.False(Starts(sameWay));
            Set(Config.PointingApart, 0f);
            Assert.True(Starts(sameWay));

            Action middleOpen = () =>
            {
                Frame();
                Manager.LeftHand.Pose(0f, 0f, 0.8f, 0.8f, 1f);
            };
            Assert.False(Starts(middleOpen));
            Set(Config.MiddleCurl, 0f);
            Assert.True(Starts(middleOpen));
        }

        /// <summary>
        /// Drops the hands after reading the preview, so the next case starts with no frame.
        /// </summary>
        private static bool Starts(Action pose)
        {
            pose();
            Step();
            bool started = Manager.PreviewOpen;
            Drop();
            return started;
        }
    }
}
