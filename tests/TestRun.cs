using System;
using System.IO;
using Common.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Temporary folders and runs for the tests.</summary>
static class TestRun
{
    public static string Dir()
    {
        var d = Path.Combine(Path.GetTempPath(), "u20t-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(d);
        return d;
    }

    /// <summary>A run in dir with the given signal and rate (samples a second).</summary>
    public static U20 Make(string dir, float freq, Func<int, float> signal, int count)
    {
        var u = new U20 { path = dir, name = "run" };
        u.analyse.argu.freq = freq;
        for (int i = 0; i < count; i++) u.ordinate_values.Add(signal(i));
        return u;
    }

    public static float Gauss(float t, float apex, float sigma, float height)
    {
        return height * (float)Math.Exp(-(t - apex) * (t - apex) / (2 * sigma * sigma));
    }
}
