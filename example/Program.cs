// Starts the mod the way MonkeyLoader does, then does the host's part: applies Key=Value settings from the command
// line, and steps a world with two posed hands through the finger-guns photo gesture.
using System;
using System.Linq;
using Elements.Core;
using FingergunsPhoto;
using FrooxEngine;
using MonkeyLoader.Configuration;
using MonkeyLoader.Resonite;

ResoniteMonkey monkey = ResoniteMonkey.Load(typeof(FingergunsPhotoConfig).Assembly);
foreach (string setting in args)
{
    // Splitting at most once keeps any further '=' in the value; a setting with no '=' gives one
    // part and is refused below.
    string[] parts = setting.Split('=', 2);
    IDefiningConfigKey? key = monkey.Config.Keys.FirstOrDefault(key => key.Id == parts[0]);
    // Only ArgumentException and FormatException are reported as a bad setting; any other
    // exception still ends the program.
    try
    {
        if (key is null || parts.Length < 2)
        {
            throw new ArgumentException("there is no such setting; give Key=Value.");
        }

        key.SetValue(parts[1]);
    }
    catch (Exception error) when (error is ArgumentException or FormatException)
    {
        Console.Error.WriteLine($"{setting}: {error.Message}");
        // The first bad setting ends the run with exit code 1, before any world is built.
        return 1;
    }
}

World world = new World();
MediaCaptureManager manager = new MediaCaptureManager(world);
Place(manager.LeftHandSlot, -1f);
Place(manager.RightHandSlot, 1f);

(string Phase, float Index, float Curl, int Updates)[] phases =
{
    ("hands open", 0f, 0f, 2),
    ("finger guns", 0f, 0.8f, 2),
    ("index pulled", 0.8f, 0.8f, 2),
    ("hands dropped", 0f, 0f, 4),
};
// The four "hands dropped" updates span 0.4 s, longer than the default pose grace of 0.25 s, so
// the frame is seen to close.
foreach ((string phase, float index, float curl, int updates) in phases)
{
    manager.LeftHand.Pose(0f, curl, curl, curl, 1f);
    // Only the right index ever curls, so "index pulled" presses the shutter from that hand alone.
    manager.RightHand.Pose(index, curl, curl, curl, 1f);
    for (int update = 0; update < updates; update++)
    {
        world.Time.WorldTime += 0.1;
        // Clearing each update makes the printed count that update's lines alone.
        world.Debug.Lines.Clear();
        manager.Update();
        Console.WriteLine(
            $"{world.Time.WorldTime:F1} s, {phase}: preview {(manager.PreviewOpen ? "open" : "closed")}, " +
            $"photos {manager.PhotosTaken}, debug lines {world.Debug.Lines.Count}");
    }
}

return 0;

// Holds a hand up before the face, its index finger pointing out to its side (-1 left, 1 right), its thumb up on
// the left and down on the right.
static void Place(Slot slot, float side)
{
    // At ±0.15 m the hands are 0.3 m apart, inside the default start separation of 0.5 m.
    slot.GlobalPosition = new float3(side * 0.15f, 1.5f, 0.4f);
    slot.Forward = new float3(side, 0f, 0f);
    // The hand's x axis, where its thumb sits, maps to world up on the left and down on the right.
    slot.Right = new float3(0f, -side, 0f);
    slot.Up = new float3(0f, 0f, 1f);
}
