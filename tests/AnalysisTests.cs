/*
 * Runs the whole analysis on synthetic runs from TestRun.Make, built from Gaussian peaks, slopes,
 * ripple and backgrounds whose apex, height, area and width are known in closed form. Each test
 * changes method or integral settings, calls analysis with the steps it needs, and checks the
 * detected peaks, their flags and widths, threshold filtering, negative peaks, background
 * deduction, the noise report of a growing run, manual commands, manual names and mouse selection.
 * Time is in minutes throughout: sample i of a 10-per-second run lies at i / 600.
 */
using System;
using System.Drawing;
using System.Linq;
using Common.Data;
using U2000.analysis;
using U2000.data;
using Xunit;

public class AnalysisTests
{
    /// <summary>
    /// Run's peaks share this width of 0.05 min, which is 3 s.
    /// </summary>
    const float Sigma = 0.05f;
    readonly string dir = TestRun.Dir();

    /// <summary>10 min at 10 per second: peaks (apex, height) on a baseline 5 + t, with a small ripple.</summary>
    U20 Run(params (float apex, float height)[] peaks)
    {
        var u = TestRun.Make(dir, 10, i =>
        {
            float t = i / 600f;
            // The ±0.02 ripple stays far below every peak, and the test expects detection to add
            // no peaks for it.
            return 5 + t + 0.02f * (float)Math.Sin(i * 1.7) + peaks.Sum(p => TestRun.Gauss(t, p.apex, Sigma, p.height));
        }, 6000);
        u.ParasFromMethod();
        return u;
    }

    /// <summary>
    /// Apex times in minutes, in mpeaks order.
    /// </summary>
    static float[] Apexes(U20 u) { return u.analyse.mpeaks.Select(p => p.pkv.X).ToArray(); }

    [Fact]
    public void GaussianPeaksOnASlopeAreFoundOnceWithTheirHeightAndArea()
    {
        var peaks = new[] { (2f, 100f), (4.5f, 20f), (7f, 300f) };
        var u = Run(peaks);
        u.analysis(true, true, true);
        Assert.Equal(3, u.analyse.mpeaks.Count);
        for (int i = 0; i < 3; i++)
        {
            var pk = u.analyse.mpeaks[i];
            Assert.True(pk.Positive);
            // The apex must fall within one sample, 1/600 min.
            Assert.InRange(pk.pkv.X, peaks[i].Item1 - 1 / 600f, peaks[i].Item1 + 1 / 600f);
            Assert.InRange(pk.height, peaks[i].Item2 * 0.98f, peaks[i].Item2 * 1.02f);
            // Closed-form area in height·seconds: a peak 100 high gives 100 × 0.05 × 2.5066 × 60 ≈
            // 752.
            float area = peaks[i].Item2 * Sigma * (float)Math.Sqrt(2 * Math.PI) * 60;
            Assert.InRange(pk.area, area * 0.98f, area * 1.02f);
            Assert.Equal(pk.vs.Length, pk.bs.Length);
            // Width0 50 %: the width points lie about 2.355 sigma apart.
            Assert.InRange(pk.wthR.X - pk.wthL.X, 2.3f * Sigma, 2.4f * Sigma);
        }
        // With no compounds and default result settings, the result peaks are exactly the detected
        // peaks.
        Assert.Equal(u.analyse.mpeaks, u.RltPeaks);
        // Tangents at the inflection points (60.7 %) meet the baseline about 4 sigma apart.
        u.method.Calculate.D.WidthStyle = 1;
        // Re-detects on the existing smoothing, because only the width style changed.
        u.analysis(false, true, false);
        var p0 = u.analyse.mpeaks[0];
        Assert.InRange(p0.wthR.X - p0.wthL.X, 3.9f * Sigma, 4.1f * Sigma);
        // The left width point lies on the baseline drawn from bk1v to bk2v, to two decimals.
        Assert.Equal(p0.bk1v.Y + (p0.bk2v.Y - p0.bk1v.Y) * (p0.wthL.X - p0.bk1v.X) / (p0.bk2v.X - p0.bk1v.X), p0.wthL.Y, 2);
    }

    [Fact]
    public void ThresholdsLockTimeAndLockRowsDropPeaks()
    {
        // Each filter removes one peak: LockTime the peak at 1, MinHeight the 5-high peak at 3,
        // the lock row the peak at 5, MinArea 800 the peak at 7 (area ≈ 752), and MinWidth the
        // peak at 9.
        var u = Run((1f, 100f), (3f, 5f), (5f, 100f), (7f, 100f), (9f, 100f));
        var itg = u.method.ItgResult.Integral;
        itg.LockTime = 1.5f;
        itg.MinHeight = 10;
        itg.pps.Add(new ProgPara { TimeA = 4.8f, TimeB = 5.2f, Lock = true });
        itg.pps.Add(new ProgPara { TimeA = 6.5f, TimeB = 7.5f, MinArea = 800 });
        itg.pps.Add(new ProgPara { TimeA = 8.5f, TimeB = 9.5f, MinWidth = 0.2f });
        u.analysis(true, true, false);
        Assert.Empty(Apexes(u));
        itg.pps.Clear();
        itg.LockTime = 0;
        u.analysis(true, true, false);
        // MinHeight 10 still removes the 5-high peak at 3.
        Assert.Equal(new[] { 1f, 5, 7, 9 }, Apexes(u).Select(x => (float)Math.Round(x, 1)));
    }

    [Fact]
    public void NegativeThresholdFollowsTheHelpTextExample()
    {
        // Two positive peaks whose shared valley lies 10 below the baseline.
        var u = TestRun.Make(dir, 10, i =>
        {
            float t = i / 600f;
            // The dip's depth adds back what the two wide peaks contribute at 2.3, so the signal
            // there is exactly −10.
            return TestRun.Gauss(t, 2, 0.1f, 100) + TestRun.Gauss(t, 2.6f, 0.1f, 100) - TestRun.Gauss(t, 2.3f, 0.05f, 10 + 2 * TestRun.Gauss(2.3f, 2, 0.1f, 100));
        }, 3000);
        u.ParasFromMethod();
        // A threshold of −15 is deeper than the −10 valley, so no negative peak is reported.
        u.method.ItgResult.Integral.Negtive = -15;
        u.analysis(true, true, false);
        Assert.Equal(new[] { true, true }, u.analyse.mpeaks.Select(p => p.Positive));
        // The valley passes the −5 threshold, so it becomes a negative peak at 2.3 min between the
        // two positive ones.
        u.method.ItgResult.Integral.Negtive = -5;
        u.analysis(true, true, false);
        Assert.Equal(new[] { true, false, true }, u.analyse.mpeaks.Select(p => p.Positive));
        Assert.InRange(u.analyse.mpeaks[1].pkv.X, 2.29f, 2.31f);
    }

    [Fact]
    public void DeductBkgndRemovesTheBackground()
    {
        var u = Run((3f, 100f));
        // A background hump at 6 min, sampled at half the run's rate.
        u.background = new Background { freq = 5, smooth = Enumerable.Range(0, 3000).Select(i => TestRun.Gauss(i / 300f, 6, 0.1f, 80)).ToArray() };
        // The same hump is added to the raw run, so without deduction it shows up as a second
        // peak.
        for (int i = 0; i < 6000; i++) u.ordinate_values[i] += TestRun.Gauss(i / 600f, 6, 0.1f, 80);
        u.analysis(true, true, false);
        Assert.Equal(2, u.analyse.mpeaks.Count);
        u.method.ItgResult.Integral.DeductBkgnd = true;
        u.analysis(true, true, false);
        Assert.Equal(3f, Apexes(u).Single(), 2);
        // After OriSmooth(true) the hump is back, giving two peaks again.
        u.OriSmooth(true);
        Assert.Equal(2, u.analyse.mpeaks.Count);
    }

    [Fact]
    public void BaseTestMeasuresNoiseAndDriftAsTheRunGrows()
    {
        // The run starts with zero samples, and the loop grows it one sample at a time.
        var u = TestRun.Make(dir, 10, i => 0, 0);
        // Drift 2 per minute; a square ripple of 0.4 peak to peak.
        Func<int, float> signal = i => 2 * i / 600f + (i % 2 == 0 ? 0.2f : -0.2f);
        for (int i = 0; i < 1800; i++)
        {
            u.ordinate_values.Add(signal(i));
            // BaseTest succeeds after every new sample, however short the run is.
            Assert.True(u.BaseTest());
            // At 1199 samples, one short of two minutes, only placeholders are shown.
            if (i == 1198) Assert.Equal("噪声: ...  漂移: ...", u.BaseNoiseDrift);
        }
        // After three minutes, peak-to-peak noise reads 0.40 and drift reads 2 per minute, in the
        // detector unit.
        Assert.Matches(@"^噪声: 0\.40\d* mV  漂移: 2 mV/min$", u.BaseNoiseDrift);
        var mc = new ManuCommand(ManualStyle.PkToPk, 2, 1);
        // An end time before the start time is refused with the ParaFail text.
        Assert.False(u.analyse.Execute(mc, "mV"));
        Assert.Equal("参数错误", mc.result);
        // The window runs to 4 min but the run holds only 3, so the result is NotEnoughField.
        mc.time1 = 2; mc.time2 = 4;
        Assert.False(u.analyse.Execute(mc, "mV"));
        Assert.Equal("数据不足", mc.result);
    }

    [Fact]
    public void ManualNamesGoToTheClosestPeakOnly()
    {
        var u = Run((3.1f, 100f), (3.3f, 100f), (6f, 100f), (8f, 50f));
        // Peaks at 3.1 and 3.3 both lie near A at 3.0, but only the nearer one, at 3.1, takes the
        // name.
        u.method.ItgResult.ManuNames.Add(new ManuName { name = "A", time = 3.0f });
        u.method.ItgResult.ManuNames.Add(new ManuName { name = "B", time = 6.4f });
        u.method.ItgResult.ManuNames.Add(new ManuName { name = "C", time = 8.5f });
        u.ParasFromMethod();
        u.analysis(true, true, false);
        // C at 8.5 names no peak, so the last peak stays blank.
        Assert.Equal(new[] { "A", "", "B", "" }, u.analyse.mpeaks.Select(p => p.name));
        Assert.Same(u.analyse.mpeaks[2], u.RetPeak("B"));
        // Unnamed peaks are not found by the empty name.
        Assert.Null(u.RetPeak(""));

        var pk = u.analyse.mpeaks[3];
        // A click 10 below the apex selects only that peak, and a click 10 above it clears every
        // selection.
        u.MouseClick(new PointF(pk.pkv.X, pk.pkv.Y - 10));
        Assert.Equal(new[] { false, false, false, true }, u.analyse.mpeaks.Select(p => ((Peak)p).selected));
        u.MouseClick(new PointF(pk.pkv.X, pk.pkv.Y + 10));
        Assert.DoesNotContain(u.analyse.mpeaks, p => ((Peak)p).selected);
    }
}
