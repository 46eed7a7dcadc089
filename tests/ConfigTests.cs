/*
 * Checks the loaded monkey's start-up log line and config defaults, and that values the key
 * validators refuse throw without changing the key.
 */
using System;
using Xunit;

namespace FingergunsPhoto.Tests
{
    public sealed class ConfigTests : HostTest
    {
        [Fact]
        public void LoadedMonkeyHoldsTheDefaultsAndRefusesInvalidValues()
        {
            Assert.Contains("[INFO] Loaded FingergunsPhotoMonkey, patching CoreEngine (ExclusiveMajor)", Monkey.Log.Messages);
            Assert.True(Config.Enabled.GetValue());
            Assert.False(Config.AllowVanillaGesture.GetValue());
            Assert.Equal(0.5f, Config.StartSeparation.GetValue());
            Assert.Equal(0.25f, Config.PoseGrace.GetValue());

            // SetValue throws before it assigns, so after both refusals the keys still read 0.5
            // and 55.
            Assert.Throws<ArgumentException>(() => Config.StartSeparation.SetValue(0f));
            Assert.Throws<ArgumentException>(() => Config.MiddleCurl.SetValue(101f));
            Assert.Equal(0.5f, Config.StartSeparation.GetValue());
            Assert.Equal(55f, Config.MiddleCurl.GetValue());
        }
    }
}
