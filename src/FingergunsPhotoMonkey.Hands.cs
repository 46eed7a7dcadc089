using Elements.Core;
using FrooxEngine;
using HarmonyLib;
using Renderite.Shared;

namespace FingergunsPhoto
{
    internal sealed partial class FingergunsPhotoMonkey
    {
        /// <summary>
        ///     Each update, measures both hands and, while the finger-guns frame is up, returns it in place of
        ///     Resonite's own gesture, with the shutter pressed while an index finger is pulled.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(MediaCaptureManager), nameof(MediaCaptureManager.DetectGesture))]
        private static bool DetectGesturePrefix(MediaCaptureManager __instance, ref MediaCaptureManager.GestureData? __result)
        {
            if (!ConfigSection.Enabled.GetValue())
            {
                // Returning true lets Resonite's own DetectGesture run unchanged while the mod is
                // off.
                return true;
            }

            Slot leftSlot = __instance.LeftHandSlot;
            Slot rightSlot = __instance.RightHandSlot;
            HandPose left = MeasurePose(__instance.LeftHand);
            HandPose right = MeasurePose(__instance.RightHand);
            float indexFacing = IndexFacing(left.Hand, right.Hand, leftSlot, rightSlot);
            float thumbFacing = ThumbFacing(left, right, leftSlot, rightSlot);
            // Dividing by UserScale measures in the user's own size: 0.6 m at scale 2 counts as
            // 0.3 m.
            float separation = MathX.Distance(leftSlot.GlobalPosition, rightSlot.GlobalPosition) / __instance.UserScale;
            bool pointsApart = FacesApart(indexFacing, ConfigSection.PointingApart.GetValue());
            bool thumbsApart = FacesApart(thumbFacing, ConfigSection.ThumbPointingApart.GetValue());
            double now = __instance.World.Time.WorldTime;

            if (!_framing)
            {
                // Starting needs the full pose; _lastHeld is stamped here so the grace counts from
                // the update framing began.
                _framing = left.IsFingergun
                    && right.IsFingergun
                    && separation <= ConfigSection.StartSeparation.GetValue()
                    && pointsApart
                    && thumbsApart;
                _lastHeld = now;
            }
            else if (left.IsHoldingPose && right.IsHoldingPose && separation <= ConfigSection.HoldSeparation.GetValue())
            {
                _lastHeld = now;
            }
            else if (now - _lastHeld >= ConfigSection.PoseGrace.GetValue())
            {
                _framing = false;
            }

            if (ConfigSection.DrawDebugVectors.GetValue())
            {
                DrawFingerChecks(__instance.World.Debug, left, leftSlot);
                DrawFingerChecks(__instance.World.Debug, right, rightSlot);
                DrawFacingChecks(__instance, left, right, leftSlot, rightSlot, pointsApart, thumbsApart);
            }

            LogState(__instance, left, right, indexFacing, thumbFacing, left.Curl, right.Curl, separation, _framing);
            if (!_framing)
            {
                return AllowVanilla(ref __result);
            }

            // Either hand can press the shutter, and it stays pressed for as long as that index
            // stays pulled.
            bool shutter = IsPulled(left) || IsPulled(right);
            __result = new MediaCaptureManager.GestureData(leftSlot.GlobalPosition, rightSlot.GlobalPosition, shutter);
            // Returning false skips Resonite's own detection, so this frame replaces its result.
            return false;
        }

        /// <summary>
        ///     Whether a hand that holds the pose has its index finger pulled like a trigger.
        /// </summary>
        private static bool IsPulled(HandPose pose) =>
            pose.IsHoldingPose && pose.Curl >= ShutterCurl;

        /// <summary>
        ///     Whether a facing angle, in degrees past perpendicular, reaches the configured percentage of 90 degrees;
        ///     a percentage of 0 turns the check off.
        /// </summary>
        private static bool FacesApart(float facing, float percentage) =>
            percentage <= 0f || facing >= percentage / 100f * 90f;

        /// <summary>
        ///     How straight a finger is: 1 when straight and 0 when folded fully back, from the angle between its first
        ///     bone and its last.
        /// </summary>
        private static float Straightness(Finger finger) =>
            1f - (MathX.Angle(FingerDirection(finger), SegmentDirection(finger.Distal, finger.Tip)) / 180f);

        /// <summary>
        ///     Draws a tracked hand's index, middle, ring and pinky checks along the fingers.
        /// </summary>
        private static void DrawFingerChecks(IDebugVisualizer debug, HandPose pose, Slot handSlot)
        {
            // A hand without finger tracking draws no finger checks.
            if (!pose.HasFingerTracking)
            {
                return;
            }

            const float length = 0.05f;
            Hand hand = pose.Hand;
            DrawFingerCheck(debug, handSlot, hand.Index, length, pose.IndexExtended, HandPose.IndexTightness != null);
            DrawFingerCheck(debug, handSlot, hand.Middle, length, pose.MiddleCurled, HandPose.MiddleTightness != null);
            DrawFingerCheck(debug, handSlot, hand.Ring, length, pose.RingCurled, HandPose.RingTightness != null);
            DrawFingerCheck(debug, handSlot, hand.Pinky, length, pose.PinkyCurled, HandPose.PinkyTightness != null);
        }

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
            WorldDirection(handSlot, hand, ThumbSideDirection(hand));

        private static bool TryGetIndexDirection(Hand hand, Slot handSlot, out float3 direction)
        {
            // An untracked hand yields the zero vector rather than a bone direction.
            direction = HasFingerTracking(hand)
                ? WorldDirection(handSlot, hand, FingerDirection(hand.Index))
                : float3.Zero;
            return IsUsableDirection(direction);
        }

        /// <summary>
        /// Normalising makes every line exactly length long, whatever the direction's magnitude.
        /// </summary>
        private static void DrawLine(IDebugVisualizer debug, in float3 origin, in float3 direction, float length, colorX color) =>
            debug.Line(origin, origin + (direction.Normalized * length), color);
    }
}
