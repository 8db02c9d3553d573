/*
 * Checks the session recorder through typed commands: how session folders are numbered, how long a
 * session runs and which camera it uses, the image format and size, where boxes land, and how
 * switching camera ends capture. Every test works under a new Data folder in a fresh working
 * directory.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class RecordingTests : SceneTest
{
    /// <summary>
    /// Field initialisers run in declaration order, so the fresh working folder is current before
    /// the scene is built.
    /// </summary>
    readonly string data = Path.Combine(EnterNewFolder("sim2"), "Data");
    readonly ExampleScene scene = new ExampleScene();

    string Session(int number, string file) => Path.Combine(data, $"session_{number}", file);

    void Run(params string[] commands)
    {
        foreach (string command in commands) scene.Execute(command);
    }

    [Fact]
    public void NewSessionsAreNumberedAfterTheLargestUnderAPathWithADigit()
    {
        // Two start-and-stop pairs make session_0 and session_1. With session_7 added by hand, the
        // next session must be 8, one past the largest, and the digit in the folder name sim2 must
        // not affect it.
        Run("record", "record", "record", "record");
        Directory.CreateDirectory(Path.Combine(data, "session_7"));
        Run("record", "record");

        Assert.Equal(new[] { "session_0", "session_1", "session_7", "session_8" }, Directory.GetDirectories(data).Select(Path.GetFileName).OrderBy(n => n));
        Assert.All(new[] { "gt", "det", "img1" }, folder => Assert.True(Directory.Exists(Session(8, folder))));
    }

    [Fact]
    public void SessionsStopAfterTheirFramesAndRepeatPerCameraInTurn()
    {
        // At 2 frames per second for 1 second, each session holds 2 frames, and 2 repetitions over
        // the two cameras give 4 sessions.
        Run("spawn 1", "fps 2", "seconds 1", "repetitions 2");
        Assert.Throws<FormatException>(() => scene.Execute("seconds x"));
        // Off the centre of camera 1's view, straight ahead of camera 2's.
        scene.Spawner.spawnedHumans[0].transform.position = new Vector3(3, 0, 0);
        Run("record");
        Assert.Equal("Stop recording", scene.RecordLabel.text);

        // Each session sets the time scale for its fps anew: (1 / 2) / (1 / 60) * 0.25.
        Run("frames 3");
        Assert.Equal(7.5f, Time.timeScale, 3);
        string log = Console(() => Run("frames 7"));

        Assert.Contains("AudioSource on Cameras plays", log);
        Assert.Equal("Record", scene.RecordLabel.text);
        Assert.False(scene.CameraManager.IsRecording());
        Assert.Equal(4, Directory.GetDirectories(data).Length);
        for (int session = 0; session < 4; session++)
        {
            // Waits for both images, which are written on threads of their own, before listing.
            Assert.All(new[] { "000001.ppm", "000002.ppm" }, name => ReadImage(Session(session, "img1/" + name)));
            Assert.Equal(new[] { "000001.ppm", "000002.ppm" }, Directory.GetFiles(Session(session, "img1")).Select(Path.GetFileName).OrderBy(n => n));
            string[] gt = File.ReadAllLines(Session(session, "gt/gt.txt"));
            string[] det = File.ReadAllLines(Session(session, "det/det.txt"));
            Assert.Equal(2, gt.Length);
            // Annotation lines are split on comma and space: frame, id, then the box as x, y,
            // width and height. The gt file carries the person's id, and det carries -1 with the
            // same box.
            float[] box = gt[0].Split(", ").Skip(2).Take(4).Select(float.Parse).ToArray();
            Assert.True(box[0] >= 0 && box[1] >= 0 && box[0] + box[2] <= 800 && box[1] + box[3] <= 600);
            Assert.Equal(gt[0].Split(", ")[1], scene.Spawner.spawnedHumans[0].GetComponent<Human>().id.ToString());
            Assert.Equal(gt[0].Split(", ").Skip(2), det[0].Split(", ").Skip(2));
            Assert.Equal("-1", det[0].Split(", ")[1]);
            float centre = box[0] + box[2] / 2;
            // Sessions 0 and 1 come from the first camera, where the person stands right of
            // centre. Sessions 2 and 3 come from the second camera, which sees them near the
            // middle of the 800-pixel width.
            Assert.True(session < 2 ? centre > 450 : Math.Abs(centre - 400) < 20, $"session {session}: box centre {centre}");
        }
    }

    [Fact]
    public void FormatAndSizeShowInTheImages()
    {
        Run("width 320", "height 240");
        Assert.Throws<FormatException>(() => scene.Execute("width abc"));
        foreach (var (format, length, header) in new[] { ("PNG", 0, "89504E47"), ("JPG", 0, "FFD8FF"), ("RAW", 320 * 240 * 3, "000000") })
        {
            Run("format " + format, "record", "frames 1", "record");
            int session = Directory.GetDirectories(data).Length - 1;
            byte[] image = ReadImage(Session(session, $"img1/000001.{format.ToLower()}"));
            // PNG and JPG are checked only by their leading signature bytes, since compressed
            // length varies. RAW must be exactly 320 × 240 × 3 = 230,400 bytes.
            Assert.StartsWith(header, Convert.ToHexString(image));
            if (length > 0) Assert.Equal(length, image.Length);
            // Bytes 16 to 23 of a PNG hold the big-endian width and height from its IHDR chunk, so
            // here they must read 320 and 240.
            if (format == "PNG") Assert.Equal("00000140000000F0", Convert.ToHexString(image, 16, 8));
        }
    }

    [Fact]
    public void BoxesAreInThePixelsOfTheRecordedImageThroughTheRecordingCamera()
    {
        // Untagging every camera leaves no main camera, so boxes can only come from projecting
        // through the recording camera.
        foreach (var camera in scene.CameraManager.GetComponentsInChildren<Camera>()) camera.gameObject.tag = "Untagged";
        Run("width 320", "height 240", "spawn 2");
        scene.Spawner.spawnedHumans[0].transform.position = Vector3.zero;
        // Just past the right edge of camera 1's 320-pixel image, well inside the 800-pixel screen.
        scene.Spawner.spawnedHumans[1].transform.position = new Vector3(13, 0, 0);
        Run("record", "frames 1", "record");

        // Only the person at the origin may produce a line, with a box centred near x = 160 in the
        // 320 by 240 image. The person at x = 13 falls outside that image even though they are
        // inside the screen.
        float[] box = Assert.Single(File.ReadAllLines(Session(0, "gt/gt.txt"))).Split(", ").Skip(2).Take(4).Select(float.Parse).ToArray();
        Assert.True(Math.Abs(box[0] + box[2] / 2 - 160) < 5 && box[1] >= 0 && box[1] + box[3] <= 240, string.Join(", ", box));
    }

    [Fact]
    public void WithoutASessionImagesGoToScreenshotsImg1NumberedAfterThoseThere()
    {
        string img1 = Path.Combine(Application.dataPath, "screenshots", "img1");
        if (Directory.Exists(img1)) Directory.Delete(img1, true);
        scene.Recorder.enabled = true;
        Run("frames 2");
        Scene.Unload();
        new ExampleScene().Recorder.enabled = true;
        Scene.RunFrame();

        Assert.All(new[] { "000000.ppm", "000001.ppm", "000002.ppm" }, name => ReadImage(Path.Combine(img1, name)));
        Assert.Equal(3, Directory.GetFiles(img1).Length);
    }

    [Fact]
    public void SwitchingCameraLeavesOnlyThatOneOnAndStopsCapture()
    {
        var cameras = scene.CameraManager.GetComponentsInChildren<Camera>();
        Run("record", "camera 1");
        Assert.Equal(new[] { false, true }, cameras.Select(c => c.enabled));
        Assert.False(scene.CameraManager.IsRecording());

        // SetNextCamera returns false when it wraps from the last of the two cameras back to the
        // first, and true when it moves on to the next.
        Assert.False(scene.CameraManager.SetNextCamera());
        Assert.Equal(new[] { true, false }, cameras.Select(c => c.enabled));
        Assert.True(scene.CameraManager.SetNextCamera());
        Assert.Equal(1, scene.CameraManager.GetCurrentCameraIndex());
    }
}
