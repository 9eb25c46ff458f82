/*
 * Checks how compounds, calibration levels and calculation settings turn detected peaks into
 * names, amounts, result rows, groups and custom columns. The constructor builds four peaks and
 * four compounds, each with a window of ±0.25 min. A converts response to amount at 0.01, B at 1,
 * C at 0.01 and D at 0.03. C and D both reach the peak at 8, which goes to the nearer C, so D has
 * no peak. Tests call PrepareRltPeaks alone when a change leaves detection unaffected.
 */
using System;
using System.Linq;
using Common.Data;
using Common.MethodUC;
using U2000.analysis;
using U2000.calibrate;
using Xunit;

public class CalibrationTests
{
    readonly U20 u;
    readonly Cmpd a, b, c, d;

    public CalibrationTests()
    {
        // Peaks at 2, 4, 6 (unknown) and 8 min on a flat baseline.
        u = TestRun.Make(TestRun.Dir(), 10, i => new[] { (2f, 100f), (4f, 50f), (6f, 30f), (8f, 40f) }.Sum(p => TestRun.Gauss(i / 600f, p.Item1, 0.05f, p.Item2)), 6000);
        var list = u.method.Compounds.D.List;
        list.Add(a = Cmpd("A", 2.1f, (0, 0), (1000, 10), (2000, 20)));
        list.Add(b = Cmpd("B", 3.95f, (0, 0), (1, 1)));
        list.Add(c = Cmpd("C", 8, (0, 0), (100, 1)));
        list.Add(d = Cmpd("D", 8.2f, (0, 0), (100, 3)));
        // C and D share group G.
        c.group = d.group = "G";
        u.ParasFromMethod();
    }

    static Cmpd Cmpd(string name, float rt, params (float resp, float amt)[] levels)
    {
        var c = new Cmpd { name = name, PeakRT = rt, timeWidth = 0.5f };
        c.levels.AddRange(levels.Select(l => new Level { Response = l.resp, Amount = l.amt }));
        return c;
    }

    /// <summary>
    /// Peaks are found by the compound name they were given.
    /// </summary>
    Peak Pk(string name) { return u.RetPeak(name); }

    [Fact]
    public void AmountsComeFromTheCalibrationsAndSettings()
    {
        u.calcu.UncalFactor = 0.5f;
        Assert.Equal("-", u.AmountUnit);
        u.analysis(true, true, false);
        Assert.Equal(new[] { "A", "B", "", "C" }, u.RltPeaks.Select(p => p.name));
        // A's amount is area × 10 / 1000.
        Assert.Equal(Pk("A").area * 0.01f, Pk("A").amount, 3);
        Assert.Equal(Pk("C").area * 0.01f, Pk("C").amount, 3);
        // The peak at 6 is uncalibrated, so its amount is area × UncalFactor 0.5.
        Assert.Equal(u.RltPeaks[2].area * 0.5f, u.RltPeaks[2].amount, 3);
        Assert.Equal(100, u.RltPeaks.Sum(p => p.areaPer), 3);

        // Internal standard: B's response over A's, times A's amount in B.
        u.cmpds.AmtStyle = AmtStyle.Internal;
        b.istd = a;
        b.istdAmount = 5;
        u.calcu.UseAmtScale = true;
        u.calcu.AmtScaleF = 1000;
        u.calcu.ScaleUnit = "μg";
        Assert.Equal("μg", u.AmountUnit);
        u.cmpds.RespStyle = RespStyle.Height;
        // Only result settings changed, so PrepareRltPeaks is enough without re-detecting.
        u.PrepareRltPeaks();
        // B's amount is its identity calibration of hB / hA, times istdAmount 5, times scale 1000.
        // A has no standard, so its amount is 0.01 × hA × 1000 = 10 hA.
        Assert.Equal(5000 * Pk("B").height / Pk("A").height, Pk("B").amount, 1);
        Assert.Equal(10 * Pk("A").height, Pk("A").amount, 1);

        // Calibrated peaks only, without the internal standard.
        u.calcu.ResultStyle = 1;
        u.calcu.HideInternal = true;
        u.PrepareRltPeaks();
        // The calibrated peaks are A, B and C; A is B's standard, so it is hidden.
        Assert.Equal(new[] { "B", "C" }, u.RltPeaks.Select(p => p.name));
        Assert.Equal(100, u.RltPeaks.Sum(p => ((Peak)p).heightPer), 3);

        // One peak a compound: A's window now holds the peaks at 2 and 6 min; 6 is nearer, 2 stays uncalibrated.
        a.PeakRT = 5.5f;
        a.timeWidth = 8;
        u.calcu.ResultStyle = 0;
        u.calcu.HideInternal = false;
        u.PrepareRltPeaks();
        // The window is now 1.5 to 9.5. The peak at 4 stays with B, 0.05 away, rather than A, 1.5
        // away, and the peak at 8 stays with C.
        Assert.Equal(new[] { "", "B", "A", "C" }, u.RltPeaks.Select(p => p.name));
        Assert.Equal(6, Pk("A").pkv.X, 1);
        // The uncalibrated amount is area × 0.5 × the still active scale 1000, which is area ×
        // 500.
        Assert.Equal(u.RltPeaks[0].area * 500, u.RltPeaks[0].amount, 1);
    }

    [Fact]
    public void ResultColumnsGroupsAndCustomFormulas()
    {
        // The help text's examples of custom formulas (txtAbout, "计算-自定义列").
        var formulas = new[] { "√面积/2 + 峰高", "√(面积/2)", "(面积+高度)/2", "面积/组分1.面积" };
        for (int i = 0; i < 4; i++)
        {
            Assert.Contains(formulas[i].Replace(" ", ""), new Common.txtAbout().AboutDescriptOff.Replace(" ", ""));
            u.calcu.CusCalcus[i].header = "F" + (i + 1);
            u.calcu.CusCalcus[i].formula = formulas[i];
        }
        u.analysis(true, true, false);
        var pa = Pk("A");
        var pc = Pk("C");
        // 组分1 refers to the first compound, A.
        var values = new[] { Math.Sqrt(pc.area) / 2 + pc.height, Math.Sqrt(pc.area / 2), (pc.area + pc.height) / 2, pc.area / pa.area };
        for (int i = 0; i < 4; i++) Assert.Equal(values[i], (float)ItgResultUC.pk_result(pc, false, "clmCustom" + (i + 1), null), 3);
        // Another run's column shows the value whose header matches.
        Assert.Equal(ItgResultUC.pk_result(pc, false, "clmCustom2", null), ItgResultUC.pk_result(pc, true, "clmCustom4", "F2"));
        // No value is headed X, so the result is NaN.
        Assert.True(float.IsNaN((float)ItgResultUC.pk_result(pc, true, "clmCustom2", "X")));
        Assert.Equal("C", ItgResultUC.pk_result(pc, false, "clmCmpdName", null));
        Assert.Equal(pc.areaPer, ItgResultUC.pk_result(pc, false, "clmAreaPer", null));

        // D's window has no peak of its own, so group G sums C alone; a broken formula is blank.
        Assert.Equal(new[] { "G" }, u.analyse.groups);
        var rps = u.RltPeaks.ToArray();
        Assert.Equal("G", ItgResultUC.gp_result("G", false, "clmCmpdName", rps));
        Assert.Equal(pc.area, (float)ItgResultUC.gp_result("G", false, "clmArea", rps), 3);
        u.calcu.CusCalcus[1].formula = "面积 +";
        u.PrepareRltPeaks();
        // An incomplete formula yields NaN.
        Assert.True(float.IsNaN((float)ItgResultUC.pk_result(pc, false, "clmCustom2", null)));
    }

    [Fact]
    public void CalibrationFunctionFitsItsUsedLevels()
    {
        // y = 2x² + 3x through the origin; the unused level is off the curve.
        var q = Cmpd("Q", 1, (1, 5), (2, 14), (3, 27), (4, 99));
        // The fourth level is left out of the fit.
        q.levels[3].used = false;
        q.func.curveFit = CurveFit.Quadratic;
        q.func.original = true;
        // The original fit passes through 0: 2 + 3 = 5, 8 + 6 = 14, 18 + 9 = 27.
        Assert.Equal("y = 2x² + 3x + 0", q.func.GetEquationStr());
        Assert.Equal("1.00000", q.func.GetCorrFactorTxt());
        // 2 × 16 + 3 × 4 = 44.
        Assert.Equal(44, q.func.Amount(4), 3);
        var part = new Compounds();
        Assert.Equal("含量 = 2x² + 3x + 0 (x: 面积): 0, 0, 0", q.func.GetResiduumTxt(Common.MyPrinter.funcdis.LinkFunc(part, q)));
        q.func.curveFit = CurveFit.Linear;
        q.func.original = false;
        // Least squares over the three used levels gives slope 22 / 2 = 11 and intercept 15.333 −
        // 2 × 11 = −6.667.
        Assert.Equal("y = 11x + -6.6667", q.func.GetEquationStr());
    }
}
