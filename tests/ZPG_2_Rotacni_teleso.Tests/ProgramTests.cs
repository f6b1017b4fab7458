/*
 * Runs the built program end to end on small profile files and checks its console listing, its
 * saved mesh file and its error path. Start writes the profile into a fresh temp folder and
 * launches the program under mono, and Stop kills it and deletes that folder. Run polls until the
 * mesh file is whole, while the error test drives the program's windows through xdotool.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

public class ProgramTests
{
    // Three profile points: 3 rings of 20 points, 2 bands of 40 triangles.
    private const string Profile = "a b 3 1 0 2 1 1 2";

    // Starts the built program on a profile file, as a user does.
    private static Process Start(string profile, out string input)
    {
        // A fresh folder per run keeps each output file, named after its input, apart from other
        // runs.
        input = Path.Combine(Directory.CreateTempSubdirectory().FullName, "profile.txt");
        File.WriteAllText(input, profile + "\n");
        string exe = typeof(ProgramTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .Single(a => a.Key == "ProgramExe").Value;

        var start = new ProcessStartInfo("mono", new[] { exe, input }) { RedirectStandardOutput = true };
        // The C locale is set because the point coordinates below are parsed with the invariant
        // culture.
        start.Environment["LC_ALL"] = "C";
        return Process.Start(start);
    }

    private static void Stop(Process process, string input)
    {
        // Kill(true) ends the whole process tree, not just the mono process.
        process.Kill(true);
        process.WaitForExit();
        Directory.Delete(Path.GetDirectoryName(input), true);
    }

    // Runs the program on Profile and ends it once the mesh file is whole.
    private static (string console, string[] mesh) Run()
    {
        using var process = Start(Profile, out string input);
        // Reading stdout asynchronously from the start keeps it drained while the loop polls, and
        // the text is taken only after Stop.
        var console = process.StandardOutput.ReadToEndAsync();
        string output = input + "_out.txt";
        string[] mesh = null;
        // Up to 600 polls 100 ms apart, about a minute; an early exit leaves mesh null so the
        // assertion fails.
        for (int wait = 0; wait < 600 && mesh == null; wait++)
        {
            Thread.Sleep(100);
            if (process.HasExited) break;
            string text = File.Exists(output) ? File.ReadAllText(output) : "";
            string[] lines = text.Split('\n');
            // A whole file ends with a newline and splits into 143 pieces: the triangle count, 80
            // triangle lines, the point count, 60 point lines, and the empty piece after the last
            // newline.
            if (text.EndsWith("\n") && lines.Length == 1 + 1 + 80 + 1 + 60)
                mesh = lines;
        }
        Stop(process, input);
        Assert.NotNull(mesh);
        return (console.Result, mesh);
    }

    // Acts on the program's windows as a user does. A window that closes while xdotool looks
    // through them fails the call, so it is tried again, for up to 30 seconds.
    private static string Xdotool(params string[] args)
    {
        var watch = Stopwatch.StartNew();
        while (true)
        {
            using var process = Process.Start(new ProcessStartInfo("timeout", new[] { "30", "xdotool" }.Concat(args))
                { RedirectStandardOutput = true, RedirectStandardError = true });
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // Each attempt is capped by timeout at 30 s, and the loop returns on success or once
            // 30 s have passed.
            if (process.ExitCode == 0 || watch.Elapsed.TotalSeconds > 30)
                return output.Trim();
        }
    }

    /// <summary>
    /// Triangle lines hold three neighbour ids first, then three vertex indices.
    /// </summary>
    private static int[] Numbers(string line) => line.Split(' ').Select(int.Parse).ToArray();

    [Fact]
    public void TurnsTheProfileIntoAMeshAndSavesIt()
    {
        var (console, mesh) = Run();

        Assert.Contains("0[1; 0]", console);
        Assert.Contains("1[2; 1]", console);
        Assert.Contains("2[1; 2]", console);
        Assert.Equal("80", mesh[0]);
        Assert.Equal("60", mesh[81]);

        // Point 22 is ring 1, which is profile point (2; 1), at position 2. With 20 points a ring,
        // that is 2 × 18° = 36° at radius 2.
        float[] point = mesh[82 + 22].Split(' ').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        double angle = 36 * Math.PI / 180;
        Assert.Equal(2 * Math.Sin(angle), point[0], 4);
        Assert.Equal(1, point[1], 4);
        Assert.Equal(2 * Math.Cos(angle), point[2], 4);

        // Triangles 38 and 39 close the first band across the seam, linking vertex 19 back to 0.
        Assert.Equal(new[] { 19, 0, 39 }, Numbers(mesh[1 + 38])[3..]);
        Assert.Equal(new[] { 39, 0, 20 }, Numbers(mesh[1 + 39])[3..]);
    }

    [Fact]
    public void NeighbourIdsAreTheTrianglesSharingAnEdge()
    {
        var (_, mesh) = Run();
        int[][] triangles = mesh.Skip(1).Take(80).Select(Numbers).ToArray();

        for (int i = 0; i < 80; i++)
        {
            // Two triangles are neighbours when they share exactly two vertex indices, that is, an
            // edge.
            int[] sharing = Enumerable.Range(0, 80)
                .Where(j => j != i && triangles[j][3..].Intersect(triangles[i][3..]).Count() == 2).ToArray();
            int[] ids = triangles[i][..3];
            Assert.Equal(sharing.OrderBy(j => j), ids.Where(id => id != -1).OrderBy(j => j));
            // Each missing neighbour is written as -1, so the ids fill all three slots.
            Assert.Equal(3 - sharing.Length, ids.Count(id => id == -1));
        }
    }

    [Fact]
    public void AProfileThatCannotBeReadIsReportedAndNothingIsBuilt()
    {
        // The count says three points, but only two pairs follow.
        using var process = Start("a b 3 1 0 2 1", out string input);
        // Return dismisses the error dialog, after which the renderer window must still appear.
        Xdotool("search", "--sync", "--name", "Can not read input file", "key", "--window", "%1", "Return");
        string title = Xdotool("search", "--sync", "--name", "OpenGLRenderer - ", "getwindowname", "%1");
        bool saved = File.Exists(input + "_out.txt");
        Stop(process, input);

        Assert.Equal("OpenGLRenderer - 0 triangles", title);
        Assert.False(saved);
    }
}
