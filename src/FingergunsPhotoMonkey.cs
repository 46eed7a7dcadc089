/*
 * Measures each tracked hand against the configured finger-gun pose and supplies the geometry,
 * drawing and logging helpers around it. MeasurePose turns a Hand into a HandPose of per-finger
 * measurements, whose properties compare those values against thresholds read from the config
 * section on every access. OpposingAngle converts pairs of index or thumb directions into degrees
 * past perpendicular for the two-hand facing checks. The drawing helpers colour debug lines by
 * pass, fail or disabled, and LogState writes throttled reports using a static timestamp shared by
 * every caller.
 */
using System.Collections.Generic;
using System.Text;
using Elements.Core;
using FrooxEngine;
using HarmonyLib;
using MonkeyLoader.Configuration;
using MonkeyLoader.Patching;
using MonkeyLoader.Resonite;
using MonkeyLoader.Resonite.Features;
using MonkeyLoader.Resonite.Features.FrooxEngine;
using Renderite.Shared;

namespace FingergunsPhoto
{
    [HarmonyPatch]
    [HarmonyPatchCategory(nameof(FingergunsPhotoMonkey))]
    internal sealed partial class FingergunsPhotoMonkey : ConfiguredResoniteMonkey<FingergunsPhotoMonkey, FingergunsPhotoConfig>
    {
        private static bool _framing;
        /// <summary>
        /// World time of the last debug log line. Being static, it is shared across every
        /// MediaCaptureManager, and because it starts at 0 the first report waits until world time
        /// reaches the interval.
        /// </summary>
        private static double _lastDebugLog;
        private static double _lastHeld;
        private const float ShutterCurl = 0.75f;

        /// <summary>
        /// Measurements produced by MeasurePose, where an untracked hand gets zeros in every field.
        /// Curl holds IndexCurl's cosine, from -1 to 1, and Thumb is a length ratio that can exceed
        /// 1.
        /// </summary>
        private readonly record struct HandPose(
            Hand Hand,
            float Index,
            float Middle,
            float Ring,
            float Pinky,
            float Thumb,
            float Curl)
        {
            /// <summary>
            /// Same test as the static HasFingerTracking further down, which MeasurePose uses to
            /// decide whether to measure at all, so both must change together.
            /// </summary>
            public bool HasFingerTracking =>
                Hand != null
                && Hand.IsTracking
                && Hand.Index.Proximal.IsTracking;

            /// <summary>
            ///     The configured index straightness as a fraction (0-1) that the index measurement must reach.
            ///     null means the check is disabled.
            /// </summary>
            internal static float? IndexTightness =>
                FractionIfEnabled(
                    ConfigSection.IndexStraightness.GetValue());

            /// <summary>
            ///     The configured middle curl as a fraction (0-1); the middle measurement must stay at or below one minus it.
            ///     null means the check is disabled.
            /// </summary>
            internal static float? MiddleTightness =>
                FractionIfEnabled(
                    ConfigSection.MiddleCurl.GetValue());

            internal static float? RingTightness =>
                FractionIfEnabled(
                    ConfigSection.RingCurl.GetValue());

            internal static float? PinkyTightness =>
                FractionIfEnabled(
                    ConfigSection.PinkyCurl.GetValue());

            /// <summary>
            ///     The configured thumb spread as a fraction (0-1) of the index finger's length that the thumb must reach.
            ///     null means the check is disabled.
            /// </summary>
            internal static float? ThumbTightness =>
                FractionIfEnabled(
                    ConfigSection.ThumbRaise.GetValue());

            /// <summary>
            /// Non-positive settings switch the check off by returning null; otherwise the
            /// percentage is divided by 100, so 60 becomes 0.6.
            /// </summary>
            private static float? FractionIfEnabled(float tightness) =>
                tightness <= 0f ? null : tightness / 100f;

            /// <summary>
            /// The pattern "is not float tightness" is true when the threshold is null, so a
            /// disabled check always passes.
            /// </summary>
            public bool IndexExtended =>
                IndexTightness is not float tightness || Index >= tightness;

            /// <summary>
            /// Curl checks bound straightness from above: MiddleCurl 55 gives tightness 0.55, so a
            /// middle straightness of 0.4 passes and 0.5 fails.
            /// </summary>
            public bool MiddleCurled =>
                MiddleTightness is not float tightness || Middle <= 1f - tightness;

            public bool RingCurled =>
                RingTightness is not float tightness || Ring <= 1f - tightness;

            public bool PinkyCurled =>
                PinkyTightness is not float tightness || Pinky <= 1f - tightness;

            public bool ThumbUp =>
                ThumbTightness is not float tightness || Thumb >= tightness;

            /// <summary>
            /// IsHoldingPose leaves out the index check, so a hand with a bent index can still hold
            /// the pose, while IsFingergun needs the index extended as well.
            /// </summary>
            public bool IsFingergun => IndexExtended && IsHoldingPose;

            /// <summary>
            /// HasFingerTracking must come first, because an untracked hand's zeros would otherwise
            /// pass every curl check, since 0 is at most 1 minus any tightness.
            /// </summary>
            public bool IsHoldingPose =>
                HasFingerTracking
                && MiddleCurled
                && RingCurled
                && PinkyCurled
                && ThumbUp;

            /// <summary>
            ///     A compact readable report of each measurement and which checks failed.
            /// </summary>
            public string Describe()
            {
                if (!HasFingerTracking)
                {
                    return "no finger tracking";
                }

                // Collects the names of failing checks, each followed by a space that is trimmed
                // below; the thumb comes last, so it needs none.
                StringBuilder failed = new StringBuilder();
                if (!IndexExtended)
                {
                    failed.Append("index ");
                }

                if (!MiddleCurled)
                {
                    failed.Append("middle ");
                }

                if (!RingCurled)
                {
                    failed.Append("ring ");
                }

                if (!PinkyCurled)
                {
                    failed.Append("pinky ");
                }

                if (!ThumbUp)
                {
                    failed.Append("thumb");
                }

                // Measurements are printed as whole percentages, so 0.456 shows as 46%, and Curl
                // is not included.
                return $"[index {Index * 100:F0}%, middle {Middle * 100:F0}%, " +
                       $"ring {Ring * 100:F0}%, pinky {Pinky * 100:F0}%, thumb {Thumb * 100:F0}%, " +
                       $"fails: {(failed.Length == 0 ? "none" : failed.ToString().Trim())}]";
            }
        }

        /// <summary>
        /// Written in Harmony's prefix form: returning true lets the original method run, while
        /// returning false skips it and leaves the null written to __result as its return value,
        /// which suppresses the built-in gesture.
        /// </summary>
        private static bool AllowVanilla(ref MediaCaptureManager.GestureData? __result)
        {
            if (ConfigSection.AllowVanillaGesture.GetValue())
            {
                return true;
            }

            __result = null;
            return false;
        }

        /// <summary>
        ///     Measures everything the gesture cares about for one hand.
        /// </summary>
        private static HandPose MeasurePose(Hand hand)
        {
            // Without tracking, the per-finger measurements are skipped and all zeros are
            // returned.
            if (!HasFingerTracking(hand))
            {
                return new HandPose(hand, 0f, 0f, 0f, 0f, 0f, 0f);
            }

            return new HandPose(
                hand,
                Index: Straightness(hand.Index),
                Middle: Straightness(hand.Middle),
                Ring: Straightness(hand.Ring),
                Pinky: Straightness(hand.Pinky),
                Thumb: ThumbReach(hand),
                Curl: IndexCurl(hand));
        }

        private static void LogState(
            MediaCaptureManager manager,
            HandPose left,
            HandPose right,
            float indexFacing,
            float thumbFacing,
            float leftPull,
            float rightPull,
            float distanceBetweenHands,
            bool framing)
        {
            float interval = ConfigSection.GestureDebugInterval.GetValue();
            if (interval <= 0f)
            {
                return;
            }

            double now = manager.World.Time.WorldTime;
            // Throttles output: with an interval of 1 and a last log at 10.0, a call at 10.5
            // returns here and one at 11.0 logs.
            if (now - _lastDebugLog < interval)
            {
                return;
            }

            _lastDebugLog = now;

            // Facing angles are shown as a share of the 90 degrees OpposingAngle can reach, so 45
            // degrees prints as 50%.
            Logger.Info(() =>
                $"Fingerguns: separation {distanceBetweenHands:F2} m, " +
                $"facing {indexFacing / 90f * 100:F0}%, thumbs {thumbFacing / 90f * 100:F0}%, " +
                $"curls L={leftPull:F2} R={rightPull:F2}, framing={framing}. " +
                $"Left: {left.Describe()} Right: {right.Describe()}");
        }

        /// <summary>
        ///     How closely the index and middle fingers point the same way, as the cosine between their directions: 1 when
        ///     aligned, 0 when perpendicular, and -1 when opposite.
        /// </summary>
        private static float IndexCurl(Hand hand)
        {
            // Missing tracking or unusable directions give 0, the same value as perpendicular
            // fingers, so callers cannot tell the two cases apart.
            if (!HasFingerTracking(hand))
            {
                return 0f;
            }

            float3 index = LocalFingerDirection(hand.Index);
            float3 middle = LocalFingerDirection(hand.Middle);

            if (!IsUsableDirection(index) || !IsUsableDirection(middle))
            {
                return 0f;
            }

            // Both directions are normalized first, so the dot product is the cosine; a middle
            // finger folded back against a straight index gives about -1.
            return MathX.Dot(index.Normalized, middle.Normalized);
        }

        private static void DrawFacingChecks(
            MediaCaptureManager manager,
            HandPose left,
            HandPose right,
            Slot leftSlot,
            Slot rightSlot,
            bool pointsApart,
            bool thumbsApart)
        {
            DebugManager debug = manager.World.Debug;

            // A setting of 0 disables the matching check, which ColorFor shows as blue whether the
            // check passes or fails.
            bool pointingApartEnabled = ConfigSection.PointingApart.GetValue() > 0f;
            bool thumbsApartEnabled = ConfigSection.ThumbPointingApart.GetValue() > 0f;
            
            const float length = 0.1f;
            DrawHandDirection(debug, left, leftSlot, pointsApart, pointingApartEnabled, length);
            DrawHandDirection(debug, right, rightSlot, pointsApart, pointingApartEnabled, length);

            // Thumb lines are drawn at 70% of the index line length, 0.07 against 0.1.
            const float thumbLength = length * 0.7f;
            DrawThumbDirection(debug, left, leftSlot, thumbsApart, thumbsApartEnabled, thumbLength);
            DrawThumbDirection(debug, right, rightSlot, thumbsApart, thumbsApartEnabled, thumbLength);
        }

        private static void DrawHandDirection(
            IDebugVisualizer debug,
            HandPose pose,
            Slot slot,
            bool passes,
            bool enabled,
            float length)
        {
            float3 origin = slot.GlobalPosition;
            // Untracked hands fall back to the slot's forward axis, so a line is still drawn for
            // them.
            float3 direction = pose.HasFingerTracking
                ? WorldDirection(slot, pose.Hand, FingerDirection(pose.Hand.Index))
                : slot.Forward;

            DrawLine(debug, origin, direction, length, ColorFor(passes, enabled));
        }

        private static void DrawThumbDirection(
            IDebugVisualizer debug,
            HandPose pose,
            Slot slot,
            bool passes,
            bool enabled,
            float length)
        {
            // Unlike the index line, no thumb line is drawn at all without finger tracking or a
            // usable thumb direction.
            if (!pose.HasFingerTracking)
            {
                return;
            }

            Hand hand = pose.Hand;
            float3 raised = ThumbWorldDirection(hand, slot);
            if (!IsUsableDirection(raised))
            {
                return;
            }

            // The thumb line is anchored through FingerWorldPoint on the index finger's proximal
            // segment rather than on any thumb segment.
            float3 origin = FingerWorldPoint(slot, hand, hand.Index, FingerSegmentType.Proximal);

            DrawLine(debug, origin, raised, length, ColorFor(passes, enabled));
        }

        /// <summary>
        /// A per-finger counterpart to DrawHandDirection that is anchored on the finger's proximal
        /// segment and uses the finger's own Hand for the world conversion.
        /// </summary>
        private static void DrawFingerCheck(IDebugVisualizer debug, Slot handSlot, Finger finger, float length, bool passes, bool enabled)
        {
            float3 origin = FingerWorldPoint(handSlot, finger.Hand, finger, FingerSegmentType.Proximal);
            float3 direction = FingerWorldDirection(handSlot, finger.Hand, finger);

            DrawLine(debug, origin, direction, length, ColorFor(passes, enabled));
        }

        private static float3 FingerWorldDirection(Slot handSlot, Hand hand, Finger finger) =>
            WorldDirection(handSlot, hand, FingerDirection(finger));
            
        /// <summary>
        /// Disabled takes precedence, so a turned-off check is blue even when passes is false.
        /// </summary>
        private static colorX ColorFor(bool passes, bool enabled)
        {
            if (!enabled)
            {
                return colorX.Blue;
            }
            else if (!passes)
            {
                return colorX.Red;
            }
            else
            {
                return colorX.Green;
            }
        }

        private static bool HasFingerTracking(Hand hand) =>
            hand != null
            && hand.IsTracking
            && hand.Index.Proximal.IsTracking;

        /// <summary>
        ///     Spread of the thumb: the distance from its base to its tip, relative to the index finger's length.
        /// </summary>
        private static float ThumbReach(Hand hand)
        {
            // Thumb span is measured from the metacarpal, while the index length starts at the
            // proximal segment.
            float3 thumbBase = hand.Thumb.Metacarpal.Position;
            float3 thumbTip = hand.Thumb.Tip.Position;
            float3 indexBase = hand.Index.Proximal.Position;
            float3 indexTip = hand.Index.Tip.Position;

            // Positions go through IsUsableDirection, so a point within 0.0001 of the zero vector,
            // or one whose x is NaN, is treated as missing and gives 0.
            if (!IsUsableDirection(thumbBase)
                || !IsUsableDirection(thumbTip)
                || !IsUsableDirection(indexBase)
                || !IsUsableDirection(indexTip))
            {
                return 0f;
            }

            // Guards the division below against a collapsed index finger.
            float fingerLength = MathX.Distance(in indexBase, in indexTip);
            if (fingerLength < 0.0001f)
            {
                return 0f;
            }

            // For example, a 0.076 thumb span over a 0.08 index gives 0.95, which just meets the
            // default ThumbRaise of 95.
            return MathX.Distance(in thumbBase, in thumbTip) / fingerLength;
        }

        private static float IndexFacing(Hand left, Hand right, Slot leftSlot, Slot rightSlot)
        {
            // Both directions are needed, and if either cannot be obtained the result is 0, which
            // reads as not pointing apart at all.
            if (!TryGetIndexDirection(left, leftSlot, out float3 leftIndex)
                || !TryGetIndexDirection(right, rightSlot, out float3 rightIndex))
            {
                return 0f;
            }

            return OpposingAngle(leftIndex, rightIndex);
        }

        private static float ThumbFacing(HandPose left, HandPose right, Slot leftSlot, Slot rightSlot)
        {
            if (!left.HasFingerTracking || !right.HasFingerTracking)
            {
                return 0f;
            }

            float3 leftThumb = ThumbWorldDirection(left.Hand, leftSlot);
            float3 rightThumb = ThumbWorldDirection(right.Hand, rightSlot);

            if (!IsUsableDirection(leftThumb) || !IsUsableDirection(rightThumb))
            {
                return 0f;
            }

            return OpposingAngle(leftThumb, rightThumb);
        }

        /// <summary>
        ///     The direction of the thumb's shaft with the index finger's pointing direction removed, leaving only how far
        ///     the thumb points off to its side. Zero when nothing usable is left.
        /// </summary>
        private static float3 ThumbSideDirection(Hand hand)
        {
            float3 indexDirection = SegmentDirection(hand.Index.Proximal, hand.Index.Intermediate).Normalized;
            float3 thumbShaft = SegmentDirection(hand.Thumb.Proximal, hand.Thumb.Distal);

            // MathX.Reject removes the part of the thumb shaft along the normalized index
            // direction. A thumb parallel to the index leaves a near-zero vector, so zero is
            // returned.
            float3 side = MathX.Reject(thumbShaft, indexDirection);
            if (!IsUsableDirection(side))
            {
                return float3.Zero;
            }

            return side.Normalized;
        }

        /// <summary>
        ///     How far, in degrees, the angle between two directions goes past perpendicular; zero when it does not.
        /// </summary>
        private static float OpposingAngle(in float3 a, in float3 b)
        {
            // MathX.Angle is in degrees, so the result runs from 0 to 90: directions 180 degrees
            // apart give 90, 120 degrees gives 30, and anything up to 90 gives 0.
            return MathX.Max(0f, MathX.Angle(a.Normalized, b.Normalized) - 90f);
        }

        /// <summary>
        /// Only the x component is tested for NaN, and the magnitude floor of 0.0001 rejects zero
        /// vectors, which have no direction to normalize.
        /// </summary>
        private static bool IsUsableDirection(in float3 direction) =>
            direction.Magnitude > 0.0001f && !float.IsNaN(direction.x);

        /// <summary>
        /// Declares a single feature patch on CoreEngine with ExclusiveMajor compatibility.
        /// </summary>
        protected sealed override IEnumerable<IFeaturePatch> GetFeaturePatches()
        {
            yield return new FeaturePatch<CoreEngine>(PatchCompatibility.ExclusiveMajor);
        }
    }
}
