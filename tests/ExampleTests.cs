/*
 * Runs a typed script of spawn, record, frames and record in a fresh working folder and checks the
 * session_0 output it leaves behind.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

public class ExampleTests : SceneTest
{
    [Fact]
    public void TypedScriptRecordsOneSessionOfFiveFrames()
    {
        string session = Path.Combine(EnterNewFolder(), "Data", "session_0");
        var scene = new ExampleScene();
        var labels = new List<string>();

        foreach (string line in new[] { "spawn 3", "record", "frames 5", "record" })
        {
            scene.Execute(line);
            if (line == "record") labels.Add(scene.RecordLabel.text);
        }

        Assert.Equal(new[] { "Stop recording", "Record" }, labels);
        for (int frame = 1; frame <= 5; frame++)
        {
            byte[] image = ReadImage(Path.Combine(session, "img1", $"{frame:D6}.ppm"));
            // The P6 header "P6\n800 600\n255\n" is 15 bytes, followed by 800 × 600 pixels of 3
            // bytes each, for 1,440,015 bytes in all.
            Assert.Equal("P6\n800 600\n255\n", Encoding.ASCII.GetString(image, 0, 15));
            Assert.Equal(15 + 800 * 600 * 3, image.Length);
        }
        // There must be no sixth image, and both annotation files must carry frame numbers 1 to 5
        // in their first column.
        Assert.False(File.Exists(Path.Combine(session, "img1", "000006.ppm")));
        foreach (string annotations in new[] { "gt/gt.txt", "det/det.txt" })
            Assert.Equal(Enumerable.Range(1, 5), File.ReadLines(Path.Combine(session, annotations)).Select(l => int.Parse(l.Split(',')[0])).Distinct());
    }
}
