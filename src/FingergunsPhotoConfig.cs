/*
 * Defines the configuration section that the gesture code reads: switches for the mod's gesture
 * and the built-in one, hand-separation limits, per-finger strictness percentages, a grace period
 * and two debugging aids. Each key carries a default, and each numeric key has a validator that
 * rejects out-of-range values. The description and version come from the running assembly's name,
 * and the id comes from the class name.
 */
using System;
using System.Reflection;
using MonkeyLoader.Configuration;

namespace FingergunsPhoto
{
    /// <summary>
    ///     The config for our Monkey.
    /// </summary>
    public sealed class FingergunsPhotoConfig : ConfigSection
    {
        /// <summary>
        /// FullName carries the assembly's version, culture and public key token as well as its
        /// simple name.
        /// </summary>
        public override string Description => Assembly.GetExecutingAssembly().GetName().FullName;

        public override Version Version => Assembly.GetExecutingAssembly().GetName().Version!;

        /// <summary>
        /// The id is the runtime type name, so renaming the class changes the section id.
        /// </summary>
        public override string Id => GetType().Name;

        public readonly DefiningConfigKey<bool> Enabled =
            new(
                "Enabled",
                "Whether the mod's gesture replaces Resonite's own finger photo gesture.",
                () => true);

        /// <summary>
        /// AllowVanilla reads this on every call, and when it is false it replaces the built-in
        /// gesture's result with null.
        /// </summary>
        public readonly DefiningConfigKey<bool> AllowVanillaGesture =
            new(
                "AllowVanillaGesture",
                "Whether Resonite's own finger photo gesture can still be triggered too.",
                () => false);

        /// <summary>
        /// The validator accepts only values strictly above zero, so 0 is rejected here, unlike the
        /// percentage keys where 0 means disabled.
        /// </summary>
        public readonly DefiningConfigKey<float> StartSeparation =
            new(
                "StartSeparation",
                "How far apart the hands may be to start the frame, in metres at scale 1. Higher makes it easier to start the frame further apart; lower makes starting stricter.",
                () => 0.5f,
                valueValidator: value => value > 0f);

        public readonly DefiningConfigKey<float> HoldSeparation =
            new(
                "HoldSeparation",
                "How far apart the hands may get while holding the frame, in metres at scale 1. Higher keeps the camera up at wider distances; lower makes it close if you hold your hands too far apart.",
                () => 2f,
                valueValidator: value => value > 0f);

        /// <summary>
        /// HandPose.FractionIfEnabled turns these percentages into fractions. 0 becomes null, which
        /// makes the check pass unconditionally, and the default 60 means the index measurement
        /// must be at least 0.6.
        /// </summary>
        public readonly DefiningConfigKey<float> IndexStraightness =
            new(
                "IndexStraightness",
                "How strictly the index finger must be straight, as a percentage. 0 disables the check, small values are loosest, and 100 requires a perfectly straight finger.",
                () => 60f,
                valueValidator: value => value >= 0f && value <= 100f);

        /// <summary>
        /// Curl keys are applied inverted: the default 55 requires the middle straightness
        /// measurement to be at most 1 - 0.55 = 0.45, and 100 requires it to be 0 or less.
        /// </summary>
        public readonly DefiningConfigKey<float> MiddleCurl =
            new(
                "MiddleCurl",
                "How strictly the middle finger must be curled, as a percentage. 0 disables the check, small values are loosest, and 100 requires it fully folded.",
                () => 55f,
                valueValidator: value => value >= 0f && value <= 100f);

        public readonly DefiningConfigKey<float> RingCurl =
            new(
                "RingCurl",
                "How strictly the ring finger must be curled, as a percentage. 0 disables the check, small values are loosest, and 100 requires it fully folded.",
                () => 55f,
                valueValidator: value => value >= 0f && value <= 100f);

        public readonly DefiningConfigKey<float> PinkyCurl =
            new(
                "PinkyCurl",
                "How strictly the pinky finger must be curled, as a percentage. 0 disables the check, small values are loosest, and 100 requires it fully folded.",
                () => 30f,
                valueValidator: value => value >= 0f && value <= 100f);

        /// <summary>
        /// Compared against ThumbReach, which is the thumb's base-to-tip distance divided by the
        /// index finger's base-to-tip distance. With the default 95, a 0.08 m index needs a thumb
        /// span of at least 0.076 m.
        /// </summary>
        public readonly DefiningConfigKey<float> ThumbRaise =
            new(
                "ThumbRaise",
                "How far the thumb must be spread from its base to count as raised, as a percentage of the index finger's length. 0 disables the check, small values are loosest, and higher values require a more clearly spread thumb.",
                () => 95f,
                valueValidator: value => value >= 0f && value <= 100f);

        /// <summary>
        /// The debug log also reports measured facing as a percentage: degrees past perpendicular
        /// divided by 90, so 50% there means 135 degrees between the index directions.
        /// </summary>
        public readonly DefiningConfigKey<float> PointingApart =
            new(
                "PointingApart",
                "How strictly the two index fingers must point apart, as a percentage. 0 disables the check, small values are loosest, and 100 requires them directly opposite.",
                () => 50f,
                valueValidator: value => value >= 0f && value <= 100f);

        /// <summary>
        /// At 0, DrawFacingChecks colours the thumb lines blue instead of red or green, and
        /// PointingApart at 0 does the same for the index lines.
        /// </summary>
        public readonly DefiningConfigKey<float> ThumbPointingApart =
        new(
            "ThumbPointingApart",
            "How far apart the two thumbs must point, as a percentage (0 = disabled, 100 = directly opposite). Higher requires them to face further apart (stricter); lower accepts them more similarly (looser).",
             () => 50f,
            valueValidator: value => value >= 0f && value <= 100f);

        public readonly DefiningConfigKey<float> PoseGrace =
            new(
                "PoseGrace",
                "How long in seconds the camera stays up after the pose is lost. Higher is more forgiving of brief wobbles; lower closes the camera sooner; 0 closes it at once.",
                () => 0.25f,
                valueValidator: value => value >= 0f);

        public readonly DefiningConfigKey<bool> DrawDebugVectors =
            new(
                "DrawDebugVectors",
                "Draw each pose check as a line on the hands, green when it passes and red when it fails. Probably best not to enable this if you're with other people, as it's untested outside your local home.",
                () => false);

        /// <summary>
        /// While this is 0, LogState returns at once. Otherwise it skips any call that comes less
        /// than this many world-time seconds after the last logged one.
        /// </summary>
        public readonly DefiningConfigKey<float> GestureDebugInterval =
            new(
                "GestureDebugInterval",
                "How often to write the measured pose values to the log, in seconds. 0 disables it. There's no reason to enable this unless you need to debug the mod.",
                () => 0f,
                valueValidator: value => value >= 0f);
    }
}
