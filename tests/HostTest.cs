using System;
using System.Collections.Generic;
using Elements.Core;
using FrooxEngine;
using MonkeyLoader.Configuration;
using MonkeyLoader.Resonite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FingergunsPhoto.Tests
{
    /// <summary>
    ///     The host that the tests share, since the mod keeps static state: the monkey is loaded once, the world's clock
    ///     only goes forward, and each test starts with open hands and no frame, and puts back the settings it changes.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        protected static readonly ResoniteMonkey Monkey = ResoniteMonkey.Load(typeof(FingergunsPhotoConfig).Assembly);
        protected static readonly MediaCaptureManager Manager = new MediaCaptureManager(new World());
        private readonly List<Action> _restore = new List<Action>();

        protected HostTest()
        {
            Manager.RecognizedGesture = null;
            Drop();
        }

        protected static FingergunsPhotoConfig Config => (FingergunsPhotoConfig)Monkey.Config;

        protected void Set<T>(DefiningConfigKey<T> key, T value)
        {
            T old = key.GetValue();
            // Inserting at the front makes Dispose undo changes in reverse order, so a key set
            // twice goes back to its value from before the first Set.
            _restore.Insert(0, () => key.SetValue(old));
            key.SetValue(value);
        }

        /// <summary>
        /// xUnit disposes each test's instance after the test, which puts the settings back before
        /// the next one.
        /// </summary>
        public void Dispose() => _restore.ForEach(restore => restore());

        /// <summary>
        ///     Holds both hands up in the finger-guns frame, the given distance apart: index fingers pointing away from
        ///     each other, thumbs one up and one down, the other fingers curled by <paramref name="curl"/>.
        /// </summary>
        protected static void Frame(float separation = 0.3f, float leftIndex = 0f, float rightIndex = 0f, float curl = 0.8f)
        {
            Place(Manager.LeftHandSlot, -1f, separation);
            Place(Manager.RightHandSlot, 1f, separation);
            Manager.LeftHand.Pose(leftIndex, curl, curl, curl, 1f);
            Manager.RightHand.Pose(rightIndex, curl, curl, curl, 1f);
        }

        /// <summary>
        ///     Opens both hands at scale 1 and waits long enough for any frame to close.
        /// </summary>
        protected static void Drop()
        {
            Manager.UserScale = 1f;
            // Drop resets the scale before Frame, so scale 1 is restored even when a test changed
            // it.
            Frame(curl: 0f);
            // One second outlasts the default 0.25 s grace, so the mod's static frame is closed
            // before the next test.
            Step(1.0);
        }

        protected static void Step(double seconds = 0.1)
        {
            Manager.World.Time.WorldTime += seconds;
            // Clearing before each update leaves only that update's debug lines to count.
            Manager.World.Debug.Lines.Clear();
            Manager.Update();
        }

        /// <summary>
        ///     Holds a hand up before the face, its index finger pointing out to its side (-1 left, 1 right), its thumb up
        ///     on the left and down on the right.
        /// </summary>
        private static void Place(Slot slot, float side, float separation)
        {
            // At ±separation/2 on x the hands are exactly separation apart; for example, 0.3 gives
            // ±0.15 m.
            slot.GlobalPosition = new float3(side * separation / 2f, 1.5f, 0.4f);
            slot.Forward = new float3(side, 0f, 0f);
            // The hand's x axis, where its thumb sits, maps to world up on the left and down on
            // the right.
            slot.Right = new float3(0f, -side, 0f);
            slot.Up = new float3(0f, 0f, 1f);
        }
    }
}
