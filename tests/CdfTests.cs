/*
 * Round-trips runs through netCDF: a run built by TestRun.Make is written with ExportCDF and read
 * back with U20.Load, then its signal, rate and header fields are compared. Files written straight
 * through cdf.Save check unit scaling and how the rate follows from the run length, and a plain
 * text file checks refusal. Each test writes into its own fresh temporary folder from TestRun.Dir,
 * so fixed names such as run.cdf never meet an earlier file.
 */
using System.IO;
using Common;
using Common.Data;
using Common.UserMgr;
using U2000.data;
using Xunit;

public class CdfTests
{
    /// <summary>
    /// The first user in Gbl.users serves as both login and owner for every load here.
    /// </summary>
    static readonly User admin = Gbl.users[0];
    readonly string dir = TestRun.Dir();

    U20 Loaded(string file)
    {
        var r = new U20();
        // Fails the test at once if the file cannot be read.
        Assert.True(r.Load(admin, admin, file));
        return r;
    }

    [Fact]
    public void ExportThenLoadGivesTheRunBackAndNeverOverwrites()
    {
        // 300 samples at 10 a second: a peak of 50 at sample 150 with sigma 20 samples, shifted
        // down 1.5 so both ends are negative.
        var u = TestRun.Make(dir, 10, i => TestRun.Gauss(i, 150, 20, 50) - 1.5f, 300);
        u.experiment_title = "标题 T1";
        u.separation_experiment_type = "HPLC";
        u.detector_name = "UV";
        u.detection_method_name = "M1";
        u.detection_method_comments = "c";
        u.injection_date_time_stamp = "20240102030405+0800";
        u.operator_name = "张";
        u.sample_injection_volume = 20;
        u.actual_delay_time = 0.5f;
        u.detector_unit = "mAu";
        u.method.ItgResult.Integral.SampleAmount = 2;
        Assert.True(u.ExportCDF());

        // Make set path to dir and name to run, so the export lands as run.cdf.
        var r = Loaded(Path.Combine(dir, "run.cdf"));
        Assert.Equal(u.ordinate_values, r.ordinate_values);
        Assert.Equal(10, r.analyse.argu.freq, 3);
        // retention_unit was never set on u, yet it reads back as seconds.
        Assert.Equal(new[] { "标题 T1", "HPLC", "UV", "mAu", "M1", "c", "20240102030405+0800", "seconds", "张" },
            new[] { r.experiment_title, r.separation_experiment_type, r.detector_name, r.detector_unit, r.detection_method_name,
                r.detection_method_comments, r.injection_date_time_stamp, r.retention_unit, r.operator_name });
        Assert.Equal(new[] { 20, 0.5f, 2 }, new[] { r.sample_injection_volume, r.actual_delay_time, r.method.ItgResult.Integral.SampleAmount });

        // run.cdf now exists, so the second export must take the name run(2).cdf instead of
        // replacing it.
        Assert.True(u.ExportCDF());
        Assert.True(File.Exists(Path.Combine(dir, "run(2).cdf")));
    }

    [Fact]
    public void AuValuesAreScaledToMau()
    {
        var file = Path.Combine(dir, "au.cdf");
        Assert.True(new cdf { detector_unit = "AU", retention_unit = "seconds", actual_run_time_length = 2, ordinate_values = { 0.125f, -0.25f } }.Save(ref file));
        var r = Loaded(file);
        // AU values come back multiplied by 1000 with the unit renamed: 0.125 AU reads as 125 mAu.
        Assert.Equal(new[] { 125f, -250f }, r.ordinate_values);
        Assert.Equal("mAu", r.detector_unit);
    }

    [Fact]
    public void RunLengthInMinutesOrSecondsGivesTheSameRate()
    {
        // 18000 samples over 30 minutes or over 1800 seconds both give 18000 / 1800 = 10 a second,
        // and the unit reads back as seconds either way.
        foreach (var (unit, length) in new[] { ("minutes", 30f), ("seconds", 1800f) })
        {
            var file = Path.Combine(dir, unit + ".cdf");
            var c = new cdf { retention_unit = unit, actual_run_time_length = length };
            c.ordinate_values.AddRange(new float[18000]);
            Assert.True(c.Save(ref file));
            var r = Loaded(file);
            Assert.Equal(10, r.analyse.argu.freq);
            Assert.Equal("seconds", r.retention_unit);
        }
    }

    [Fact]
    public void AFileThatIsNotNetcdfIsRefused()
    {
        var file = Path.Combine(dir, "x.cdf");
        // Two tab-separated number lines, which are not netCDF.
        File.WriteAllText(file, "0\t1\n1\t2\n");
        // Checked on the reader first, so a throwing reader fails here instead of opening a box.
        Assert.False(new aia().Load(file, false));
        Assert.False(new U20().Load(admin, admin, file));
    }
}
