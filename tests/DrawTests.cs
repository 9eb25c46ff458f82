/*
 * Paints analysed runs into a white 400 by 200 bitmap and checks them by counting pixels of a
 * colour class in small rectangles around points that At maps from minutes and signal. Run builds
 * and analyses a 10-minute run, Paint draws it through a U20Dis and keeps that display in last for
 * later inspection. The view field sets the window for both the display and At, so a test that
 * replaces view before painting moves both together. Colour classes are loose thresholds, so tests
 * compare counts with zero or with a full rectangle rather than exact pixels.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Common.Data;
using Common.Display;
using Common.ICtrls;
using Xunit;

/// <summary>Runs drawn into a bitmap as the program draws them: shadow, run, finish.</summary>
public class DrawTests
{
    const int W = 400, H = 200;
    readonly string dir = TestRun.Dir();
    /// <summary>
    /// Minutes 0 to 10 across, signal -100 to 150 up; xUnit builds a new test object per test, so a
    /// replaced view does not carry over.
    /// </summary>
    DisLg view = new DisLg(false) { X1 = 0, X2 = 10, Y1 = -100, Y2 = 150 };
    /// <summary>
    /// The display from the latest Paint call.
    /// </summary>
    U20Dis last;

    /// <summary>10 min at 10 per second: peaks (apex, height) on a baseline at 20.</summary>
    U20 Run(params (float apex, float height)[] peaks)
    {
        // i / 600 turns a sample index into minutes at 10 a second, so 6000 samples cover 10
        // minutes and a peak at 5 minutes has its apex at sample 3000; sigma is 0.1 minute.
        var u = TestRun.Make(dir, 10, i => 20 + peaks.Sum(p => TestRun.Gauss(i / 600f, p.apex, 0.1f, p.height)), 6000);
        u.ParasFromMethod();
        // The peaks in analyse.mpeaks that the tests read come from this call.
        u.analysis(true, true, true);
        return u;
    }

    Bitmap Paint(U20 u, Action<U20Dis> set = null, bool finish = true)
    {
        var b = new Bitmap(W, H);
        using (var g = Graphics.FromImage(b))
        {
            g.Clear(Color.White);
            // The display fills the whole bitmap and shares the view, which At assumes.
            last = new U20Dis(g, new Rectangle(0, 0, W, H), u.method.GraphOpt) { disLg = view };
            set?.Invoke(last);
            u.DrawShadow(last);
            u.Draw(last, true);
            // Leaving out the finishing pass lets a test tell what that pass adds, as the gradient
            // test does.
            if (finish) u.CurDrawFinish(last);
        }
        return b;
    }

    /// <summary>The pixel of (minutes, signal) in the view, worked out here rather than by the display.</summary>
    Point At(float t, float v)
    {
        // Example with the default view: t = 5, v = 20 gives x = 5 / 10 × 400 = 200 and y = 200 −
        // 120 / 250 × 200 = 104.
        return new Point((int)Math.Round((t - view.X1) / (view.X2 - view.X1) * W), (int)Math.Round(H - (v - view.Y1) / (view.Y2 - view.Y1) * H));
    }

    static int Count(Bitmap b, Rectangle r, Func<Color, bool> f)
    {
        int n = 0;
        // Clipped to the bitmap, so a rectangle past an edge counts only the pixels inside it.
        for (int x = Math.Max(0, r.Left); x < Math.Min(W, r.Right); x++)
            for (int y = Math.Max(0, r.Top); y < Math.Min(H, r.Bottom); y++)
                if (f(b.GetPixel(x, y))) n++;
        return n;
    }
    /// <summary>
    /// A square of side 2r + 1 centred on p: r = 3 gives 49 pixels and r = 2 gives 25, the full
    /// counts asserted below.
    /// </summary>
    static Rectangle Around(Point p, int r) { return new Rectangle(p.X - r, p.Y - r, 2 * r + 1, 2 * r + 1); }
    /// <summary>
    /// Dark means a channel sum below 300; Light means every channel above 200.
    /// </summary>
    static bool Dark(Color c) { return c.R + c.G + c.B < 300; }
    static bool Light(Color c) { return c.R > 200 && c.G > 200 && c.B > 200; }
    static bool Red(Color c) { return c.R > 200 && c.G < 80 && c.B < 80; }
    static bool Blue(Color c) { return c.B > 200 && c.R < 80 && c.G < 80; }

    [Fact]
    public void ZoomedRunIsDarkAtItsApexAndLightAwayFromTheTrace()
    {
        var u = Run((5f, 100f));
        // Zoom to 4 to 6 minutes; At reads the new view too.
        view = new DisLg(false) { X1 = 4, X2 = 6, Y1 = 0, Y2 = 150 };
        var b = Paint(u);
        Assert.True(Count(b, Around(At(5, u.analyse.mpeaks[0].pkv.Y), 1), Dark) > 0);
        // At 4.3 minutes the peak is 7 sigma away, so the trace sits on the baseline of 20.
        Assert.True(Count(b, Around(At(4.3f, 20), 1), Dark) > 0);
        // All 49 pixels of a 7 by 7 square above the baseline are light: nothing is drawn there.
        Assert.Equal(49, Count(b, Around(At(4.3f, 100), 3), Light));
        // Only the samples in view, at most one per pixel column, spread across the rectangle.
        var ss = u.scSmooth.AsyncWritePlay(last);
        Assert.True(ss.Length <= W);
        Assert.True(ss.Select(p => (int)p.X).Distinct().Count() > W / 2);
    }

    [Fact]
    public void ApexMarksAreRedAbovePositiveAndBlueBelowNegativePeaks()
    {
        // Peaks of +100 at 3 minutes and −100 at 7 on the baseline of 20, so their apexes are at
        // 120 and −80.
        var u = Run((3f, 100f), (7f, -100f));
        Assert.Equal(new[] { true, false }, u.analyse.mpeaks.Select(p => p.Positive));
        var b = Paint(u);
        Point pos = At(3, 120), neg = At(7, -80);
        // 13 by 12 rectangles directly above the positive apex and directly below the negative
        // one.
        Assert.True(Count(b, new Rectangle(pos.X - 6, pos.Y - 12, 13, 12), Red) > 0);
        Assert.True(Count(b, new Rectangle(neg.X - 6, neg.Y + 1, 13, 12), Blue) > 0);
    }

    [Fact]
    public void OffsetDisplayDrawsTheShiftedTraceOnly()
    {
        var u = Run((5f, 100f));
        // With an offset of 20 the apex is drawn at 140 and the baseline at 40; the unshifted
        // baseline at 20 stays light and no red apex marks appear.
        u.scSmooth.offset = 20;
        var b = Paint(u, d => d.OffsetDis = true);
        Assert.True(Count(b, Around(At(5, 140), 1), Dark) > 0);
        Assert.True(Count(b, Around(At(2, 40), 1), Dark) > 0);
        Assert.Equal(25, Count(b, Around(At(2, 20), 2), Light));
        Assert.Equal(0, Count(b, new Rectangle(0, 0, W, H), Red));
    }

    [Fact]
    public void SelectedPeakIsShadedOnlyWithPkShow1AndAControl()
    {
        var u = Run((5f, 100f));
        // A point in minutes and signal under the peak, between the baseline of 20 and the apex of
        // 120.
        var inside = new PointF(5, 60);
        u.MouseClick(inside);
        Assert.True(((Peak)u.analyse.mpeaks[0]).selected);
        using (var panel = new Panel())
        {
            // Paints with the given pk_show and control and reads the pixel at that point; the
            // white background has R = 255 and shading brings it below 230.
            Func<int, Control, Color> mid = (show, ctrl) => Paint(u, d => { d.pk_show = show; d.ctrl = ctrl; }).GetPixel(At(inside.X, inside.Y).X, At(inside.X, inside.Y).Y);
            Assert.True(mid(1, panel).R < 230);
            Assert.Equal(255, mid(1, null).R);
            Assert.Equal(255, mid(0, panel).R);
            // 2 draws the width construction instead.
            Assert.Equal(255, mid(2, panel).R);
            // A plain FrameDis has no pk_show: the selected peak is drawn without its width construction.
            using (var g = Graphics.FromImage(new Bitmap(W, H))) u.Draw(new FrameDis(g, new Rectangle(0, 0, W, H), u.method.GraphOpt) { disLg = view }, true);
            ((Peak)u.analyse.mpeaks[0]).selected = false;
            // Once deselected the peak is not shaded even with both conditions met.
            Assert.Equal(255, mid(1, panel).R);
        }
    }

    [Fact]
    public void GradientTableIsDrawnAndLabelledWhenShown()
    {
        var u = Run((5f, 100f));
        var c = new Content();
        var t = new CusTable { Style = AuxStyle.icGradient, Columns = "T|B%" };
        // Gradient rows (0 min, 60 %) and (10 min, 100 %).
        t.AddRow(0f, 60f);
        t.AddRow(10f, 100f);
        c.Append(t);
        u.U2000_insconfig = c.LocalStr;
        u.InitEiIc();
        u.CreateEiIcImages();
        // 70 lies on the straight line between them at 2.5 minutes: 60 + 40 × 2.5 / 10.
        Point line = At(2.5f, 70), start = At(0, 60);
        // The label "60" lies right of and below its point, clear of the line.
        var label = new Rectangle(start.X + 1, start.Y + 3, 12, 8);

        var b = Paint(u);
        // Without auxStyle neither the gradient line nor its label is drawn.
        Assert.Equal(0, Count(b, Around(line, 1), Dark) + Count(b, label, Dark));
        b = Paint(u, d => d.auxStyle = AuxStyle.icGradient, false);
        Assert.True(Count(b, Around(line, 1), Dark) > 0);
        // The line comes from the main drawing, the label only from the finishing pass.
        Assert.Equal(0, Count(b, label, Dark));
        b = Paint(u, d => d.auxStyle = AuxStyle.icGradient);
        Assert.True(Count(b, label, Dark) > 0);
    }

    [Fact]
    public void AuxCurveSummariesFollowTheirStyle()
    {
        var u = new U20();
        // Builds a flow-rate curve with the given name, unit and values.
        Func<string, string, float[], ShowCurve> curve = (name, unit, values) => new ShowCurve(false) { style = AuxStyle.icFlowRate, name = name, unit = unit, values = values };
        u.scAuxis.Add(curve("P1", "bar", new float[] { -3, -1 }));
        u.scAuxis.Add(new ShowCurve(false) { style = AuxStyle.icProgTemp, name = "T", values = new float[] { 40 } });
        // One flow curve: its name and unit are reported, and with all values negative the maximum
        // reported is 0.
        Assert.Equal(new object[] { 0f, "P1", "bar" }, new object[] { u.RetAuxMaxV(AuxStyle.icFlowRate), u.RetAuxTxt(AuxStyle.icFlowRate), u.RetAuxUnit(AuxStyle.icFlowRate) });
        // A curve without a unit reports a null unit.
        Assert.Equal(new object[] { 40f, "T", null }, new object[] { u.RetAuxMaxV(AuxStyle.icProgTemp), u.RetAuxTxt(AuxStyle.icProgTemp), u.RetAuxUnit(AuxStyle.icProgTemp) });
        u.scAuxis.Add(curve("P2", "bar", new float[] { 2, 5 }));
        // Two flow curves: the maximum covers both, the name becomes null, and the shared unit
        // stays.
        Assert.Equal(new object[] { 5f, null, "bar" }, new object[] { u.RetAuxMaxV(AuxStyle.icFlowRate), u.RetAuxTxt(AuxStyle.icFlowRate), u.RetAuxUnit(AuxStyle.icFlowRate) });
        u.scAuxis.Add(curve("P3", "MPa", new float[] { 1 }));
        u.scAuxis.Add(curve("P4", "", new float[] { 1 }));
        // Differing units, here bar, MPa and empty, report [?].
        Assert.Equal("[?]", u.RetAuxUnit(AuxStyle.icFlowRate));
        // A style with no curve gives 0 and two nulls.
        Assert.Equal(new object[] { 0f, null, null }, new object[] { u.RetAuxMaxV(AuxStyle.icGradient), u.RetAuxTxt(AuxStyle.icGradient), u.RetAuxUnit(AuxStyle.icGradient) });
    }
}
