// Stands in for FrooxEngine and Renderite.Shared, Resonite's engine: the world, slots, tracked hands, debug lines and
// the photo capture host whose gesture the mod patches. The hand tracker is a device: Hand.Pose lays out real joint
// positions from a few amounts. Resonite's own gesture recogniser is not rebuilt: the host's driver says what it saw.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Elements.Core;
using Renderite.Shared;

namespace Renderite.Shared
{
    public enum FingerSegmentType
    {
        Metacarpal,
        Proximal,
        Intermediate,
        Distal,
        Tip
    }
}

namespace FrooxEngine
{
    public sealed class World
    {
        public WorldClock Time { get; } = new WorldClock();

        public DebugManager Debug { get; } = new DebugManager();
    }

    public sealed class WorldClock
    {
        /// <summary>
        ///     Seconds since the world started; the host advances it.
        /// </summary>
        public double WorldTime { get; set; }
    }

    public interface IDebugVisualizer
    {
        void Line(in float3 start, in float3 end, colorX color);
    }

    public sealed class DebugManager : IDebugVisualizer
    {
        /// <summary>
        ///     The lines drawn, until the host clears them.
        /// </summary>
        public List<(float3 Start, float3 End, colorX Color)> Lines { get; } = new List<(float3, float3, colorX)>();

        public void Line(in float3 start, in float3 end, colorX color) => Lines.Add((start, end, color));
    }

    public sealed class Slot
    {
        public float3 GlobalPosition { get; set; }

        /// <summary>
        ///     The world directions of the slot's own x, y and z axes.
        /// </summary>
        public float3 Right { get; set; } = new float3(1f, 0f, 0f);

        public float3 Up { get; set; } = new float3(0f, 1f, 0f);

        public float3 Forward { get; set; } = new float3(0f, 0f, 1f);

        public float3 LocalDirectionToGlobal(in float3 direction) =>
            (Right * direction.x) + (Up * direction.y) + (Forward * direction.z);

        public float3 LocalPointToGlobal(in float3 point) => GlobalPosition + LocalDirectionToGlobal(point);
    }

    public sealed class FingerSegment
    {
        /// <summary>
        ///     Where the joint is, in its hand's own space.
        /// </summary>
        public float3 Position { get; set; }

        public bool IsTracking { get; set; } = true;
    }

    public sealed class Finger
    {
        private readonly FingerSegment[] _segments = { new(), new(), new(), new(), new() };

        public Finger(Hand hand) => Hand = hand;

        public Hand Hand { get; }

        public FingerSegment this[FingerSegmentType type] => _segments[(int)type];

        public FingerSegment Metacarpal => this[FingerSegmentType.Metacarpal];

        public FingerSegment Proximal => this[FingerSegmentType.Proximal];

        public FingerSegment Intermediate => this[FingerSegmentType.Intermediate];

        public FingerSegment Distal => this[FingerSegmentType.Distal];

        public FingerSegment Tip => this[FingerSegmentType.Tip];

        /// <summary>
        ///     Lays the joints out from the knuckle: the metacarpal behind it, then three bones that each bend a further
        ///     curl times 90 degrees from forward toward the palm, so that 1 folds the finger fully back.
        /// </summary>
        internal void Lay(in float3 knuckle, in float3 forward, float curl)
        {
            float3 palm = new float3(0f, -1f, 0f);
            float[] lengths = { 0.045f, 0.025f, 0.02f };
            float3 joint = knuckle;
            Metacarpal.Position = knuckle - (forward * 0.06f);
            for (int bone = 0; bone < lengths.Length; bone++)
            {
                _segments[bone + 1].Position = joint;
                float angle = curl * MathF.PI / 2f * (bone + 1);
                joint += ((forward * MathF.Cos(angle)) + (palm * MathF.Sin(angle))) * lengths[bone];
            }

            Tip.Position = joint;
        }
    }

    public sealed class Hand
    {
        public Hand()
        {
            Thumb = new Finger(this);
            Index = new Finger(this);
            Middle = new Finger(this);
            Ring = new Finger(this);
            Pinky = new Finger(this);
        }

        public bool IsTracking { get; set; } = true;

        public Finger Thumb { get; }

        public Finger Index { get; }

        public Finger Middle { get; }

        public Finger Ring { get; }

        public Finger Pinky { get; }

        /// <summary>
        ///     Poses the hand as the tracker reports it: each finger curled from 0 (straight) to 1 (folded fully back),
        ///     and the thumb spread from 0 (folded into the palm) to 1 (straight out). The fingers point along z, the
        ///     palm faces -y and the thumb is on the x side.
        /// </summary>
        public void Pose(float index, float middle, float ring, float pinky, float thumbSpread)
        {
            float3 forward = new float3(0f, 0f, 1f);
            Index.Lay(new float3(0.02f, 0f, 0.08f), forward, index);
            Middle.Lay(new float3(0f, 0f, 0.08f), forward, middle);
            Ring.Lay(new float3(-0.02f, 0f, 0.08f), forward, ring);
            Pinky.Lay(new float3(-0.04f, 0f, 0.08f), forward, pinky);
            Thumb.Lay(new float3(0.04f, -0.01f, 0.03f), new float3(0.7071f, 0f, 0.7071f), 1f - thumbSpread);
        }
    }

    /// <summary>
    ///     Resonite's photo capture host: each update it asks for the photo gesture, keeps the preview open while there
    ///     is one, and takes a photo each time the shutter goes from released to pressed.
    /// </summary>
    public sealed class MediaCaptureManager
    {
        private bool _shutterWasPressed;

        public MediaCaptureManager(World world) => World = world;

        public World World { get; }

        public Hand LeftHand { get; } = new Hand();

        public Hand RightHand { get; } = new Hand();

        public Slot LeftHandSlot { get; } = new Slot();

        public Slot RightHandSlot { get; } = new Slot();

        public float UserScale { get; set; } = 1f;

        /// <summary>
        ///     What Resonite's own gesture recogniser saw this update, as the host's driver says.
        /// </summary>
        public GestureData? RecognizedGesture { get; set; }

        public bool PreviewOpen { get; private set; }

        public int PhotosTaken { get; private set; }

        /// <summary>
        ///     Resonite's own finger photo gesture: null when there is none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GestureData? DetectGesture() => RecognizedGesture;

        public void Update()
        {
            GestureData? gesture = DetectGesture();
            bool shutter = gesture?.ShutterPressed == true;
            PreviewOpen = gesture is not null;
            PhotosTaken += shutter && !_shutterWasPressed ? 1 : 0;
            _shutterWasPressed = shutter;
        }

        /// <summary>
        ///     The frame that the host turns into its preview: the two hands' points in the world, and whether the
        ///     shutter is pressed.
        /// </summary>
        public readonly record struct GestureData(float3 Left, float3 Right, bool ShutterPressed);
    }
}
