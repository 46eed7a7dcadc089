using Elements.Core;
using FrooxEngine;
using Renderite.Shared;

namespace FingergunsPhoto
{
    internal sealed partial class FingergunsPhotoMonkey
    {
        /// <summary>
        ///     How straight a finger is: 1 when straight and 0 when folded fully back, from the angle between its first
        ///     bone and its last.
        /// </summary>
        private static float Straightness(Finger finger) =>
            1f - (MathX.Angle(FingerDirection(finger), SegmentDirection(finger.Distal, finger.Tip)) / 180f);

        private static float3 SegmentDirection(FingerSegment from, FingerSegment to) =>
            to.Position - from.Position;

        /// <summary>
        ///     Where a finger points, along its first bone, in the hand's space.
        /// </summary>
        private static float3 FingerDirection(Finger finger) =>
            SegmentDirection(finger.Proximal, finger.Intermediate);

        /// <summary>
        ///     From a finger's base to its tip, in the hand's space, so that a curled finger points back to the palm.
        /// </summary>
        private static float3 LocalFingerDirection(Finger finger) =>
            SegmentDirection(finger.Proximal, finger.Tip);

        private static float3 WorldDirection(Slot handSlot, Hand hand, in float3 direction) =>
            handSlot.LocalDirectionToGlobal(direction);

        private static float3 FingerWorldPoint(Slot handSlot, Hand hand, Finger finger, FingerSegmentType segment) =>
            handSlot.LocalPointToGlobal(finger[segment].Position);

        private static float3 ThumbWorldDirection(Hand hand, Slot handSlot) =>
            WorldDirection(handSlot, hand, ExpectedThumbDirection(hand));

        private static bool TryGetIndexDirection(Hand hand, Slot handSlot, out float3 direction)
        {
            direction = HasFingerTracking(hand)
                ? WorldDirection(handSlot, hand, FingerDirection(hand.Index))
                : float3.Zero;
            return IsUsableDirection(direction);
        }

        private static void DrawLine(IDebugVisualizer debug, in float3 origin, in float3 direction, float length, colorX color) =>
            debug.Line(origin, origin + (direction.Normalized * length), color);
    }
}
