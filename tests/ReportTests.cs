/*
 * Exercises the report output of an analysed run. Analysed saves and reloads a run with a
 * compound, calibration levels, a manual command, a time-program line, a custom formula and an
 * archive; the tests then render it with Preview, split its result table with the non-public
 * get_ppsResult, paginate that with MyPrinter.Table, and print it with Print. The grids set by
 * Grids are static fields on U20 shared by every test, so each Analysed call replaces them for
 * all; the assembly runs tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Common;
using Common.Data;
using Common.ICtrls;
using Common.MethodUC;
using U2000.analysis;
using U2000.calibrate;
using Xunit;

public class ReportTests
{
    static DataGridView Grid(bool rowHeaders, params string[] columns)
    {
        var gv = new DataGridView { RowHeadersVisible = rowHeaders };
        // The column name is c and its header is c without its first four characters, so
        // cigbMinWidth shows as MinWidth; every column formats numbers as 0.00.
        foreach (var c in columns) gv.Columns.Add(c, c.Substring(4));
        foreach (DataGridViewColumn c in gv.Columns) c.DefaultCellStyle.Format = "0.00";
        return gv;
    }

    /// <summary>The grids a caller hands in, with the column names U20 prints.</summary>
    static void Grids()
    {
        U20.gvItgGlobal = Grid(false, "cigbMinWidth", "cigbMinHeight", "cigbMinArea", "cigbLockTime", "cigbAutoWidth", "cigbDrift", "cigbNegtive", "cigbDeductBkgnd");
        U20.gvItgTimeProg = Grid(true, "citpTimeA", "citpTimeB", "citpMinWidth", "citpMinHeight", "citpMinArea", "citpDrift", "citpNegtive", "citpLock", "citpHold", "citpTail");
        U20.gvItgManual = Grid(true, "cimManuStyle", "cimTimeA", "cimTimeB", "cimReturnV");
        U20.gvCmpds = Grid(true, "ccpdCmpdName", "ccpdRetainT", "ccpdTimeWidth", "ccpdInternal", "ccpdInternalAmt", "ccpdFreeFractor", "ccpdRecsNum");
        U20.gvCalibLevels = Grid(true, "cclResponse", "cclAmount", "cclUse");
        // The result grid takes its column names from a fresh ItgResult, so it matches that
        // class's result columns.
        U20.gvResult = Grid(true, new ItgResult().Result.Select(c => c.clm_name).ToArray());
    }

    /// <summary>An analysed, saved and loaded run with compounds, levels, manual commands and archives.</summary>
    static U20 Analysed(int peaks)
    {
        Grids();
        var dir = TestRun.Dir();
        // peaks Gaussians at k × 9 / (peaks + 1) minutes with height 20k: with 3 peaks, apexes at
        // 2.25, 4.5 and 6.75 minutes with heights 20, 40 and 60.
        var u = TestRun.Make(dir, 10, i => Enumerable.Range(1, peaks).Sum(k => TestRun.Gauss(i / 600f, k * 9f / (peaks + 1), 0.03f, 20 * k)), 6000);
        var c = new Content();
        c.Append("样品", "S1");
        var t = new CusTable { Style = AuxStyle.icGradient, Columns = "T|B%" };
        t.AddRow(0f, 10f);
        c.Append(t);
        u.U2000_expinfo = u.U2000_insconfig = c.LocalStr;
        var m = u.method;
        // Compound A sits at the first peak; its levels (0, 0) and (100, 1) set one amount unit
        // per 100 of response.
        var a = new Cmpd { name = "A", PeakRT = 9f / (peaks + 1) };
        a.levels.AddRange(new[] { new Level { Response = 0, Amount = 0 }, new Level { Response = 100, Amount = 1 } });
        m.Compounds.D.List.Add(a);
        // The manual command (9.2, 9.9) and the time-program line (9.5 to 9.9 minutes) lie past
        // every apex, even with 40 peaks.
        m.ItgResult.Integral.mcs.Add(new ManuCommand(ManualStyle.PkToPk, 9.2f, 9.9f));
        m.ItgResult.Integral.pps.Add(new ProgPara { TimeA = 9.5f, TimeB = 9.9f, Lock = true });
        m.Calculate.D.CusCalcus[0].formula = "面积/2";
        m.Calculate.D.CusCalcus[0].header = "半面积";
        u.archives.Add(new Archive { name = "A-01", text = Gbl.users[0].Text, method = m });
        u.archives[0].items.Add(new Common.UserMgr.AuditItem("计算: 死时间", "1", "0"));
        // Saving and reloading makes the report use only what the file keeps; the loaded copy is
        // then analysed again.
        Assert.True(u.Save());
        var r = new U20();
        Assert.True(r.Load(Gbl.users[0], Gbl.users[0], u.fullname));
        r.ParasFromMethod();
        r.analysis(true, true, true);
        return r;
    }

    [Fact]
    public void PreviewGivesPagesWithEverySection()
    {
        var u = Analysed(3);
        var pages = u.Preview(Gbl.users[0], Gbl.users[0]);
        Assert.NotEmpty(pages);
        Assert.Equal(new Size(827, 1169), pages[0].Size);
        // Text and the graph leave dark pixels on the first page.
        int dark = 0;
        // Samples every second pixel in both directions and counts those with brightness under
        // 0.5.
        for (int x = 0; x < 827; x += 2) for (int y = 0; y < 1169; y += 2) if (pages[0].GetPixel(x, y).GetBrightness() < 0.5f) dark++;
        Assert.True(dark > 500);
        // Every section off leaves only the title and the file line, on one page.
        foreach (var f in typeof(ReportEdit).GetFields().Where(f => f.FieldType == typeof(bool))) f.SetValue(u.method.ReportEdit, false);
        u.method.ReportEdit.Page.SysInfo = false;
        Assert.Single(u.Preview(Gbl.users[0], Gbl.users[0]));
    }

    [Fact]
    public void WideTablesSplitRepeatingTheirFirstColumnAndLongOnesGoOn()
    {
        // 40 peaks give a 40-row result; with a 400 by 300 page and every result column visible
        // the table is too wide for one page.
        var u = Analysed(40);
        u.method.ReportEdit.Page.Size = new Size(400, 300);
        foreach (var c in u.method.ItgResult.Result) c.visible = true;
        var pages = u.Preview(Gbl.users[0], Gbl.users[0]);
        Assert.True(pages.Count > 3);
        var g = Graphics.FromImage(pages[0]);
        // get_ppsResult is non-public and takes the page graphics and value font, so it is invoked
        // by reflection.
        var parts = (List<PrintPart>)typeof(U20).GetMethod("get_ppsResult", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(u, new object[] { g, u.method.ReportEdit.Page.ValueFont });
        Assert.True(parts.Count > 1);
        // Every part repeats the same first-column object.
        Assert.All(parts, p => Assert.Same(parts[0].clms[0], p.clms[0]));
        // Each part is either that column plus one other or narrower than 280 pixels.
        Assert.All(parts, p => Assert.True(p.clms.Length == 2 || p.Width < 400 - 120));
        // The first column's last row reads 40.
        Assert.Equal("40", parts[0].clms[0].values[39]);

        // A table longer than a page stops at the row that does not fit and the next page goes on from it.
        var margin = new Rectangle(0, 0, 300, 100);
        // ppi is the part index, ri the row index, starting before the first row, and y the height
        // used so far on the page.
        int ppi = 0, ri = -1, more = 0;
        float y = 0;
        // A 100-pixel margin cannot hold the table, so the first call returns false still on part
        // 0 with ri stopped inside it.
        Assert.False(MyPrinter.Table(0, g, u.method.ReportEdit.Page, margin, parts, ref ppi, ref ri, ref y));
        Assert.Equal(0, ppi);
        Assert.InRange(ri, 1, 39);
        // Each pass resets y as a new page would, until Table returns true; more stops the test
        // after 100 pages.
        for (y = 0; !MyPrinter.Table(0, g, u.method.ReportEdit.Page, margin, parts, ref ppi, ref ri, ref y); y = 0) Assert.True(more++ < 100);
        // Finishing leaves ppi one past the last part.
        Assert.Equal(parts.Count, ppi);
    }

    [Fact]
    public void PrintWritesAPdfAndLogsIt()
    {
        var u = Analysed(2);
        // Print writes into a PDF folder under HOME, created here in case it does not exist.
        var pdf = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
        Directory.CreateDirectory(pdf);
        int before = Directory.GetFiles(pdf).Length;
        var log = new List<string>();
        // WriteLog is a static delegate; replacing it captures each log call as one joined line.
        MyPrintDoc.WriteLog = (style, operate, note1, note2) => log.Add(style + "|" + operate + "|" + note1 + "|" + note2);
        u.Print("打印", "n1", "n2");
        Assert.Equal(new[] { "RptPrint|打印|n1|n2" }, log);
        // Waits up to 60 × 0.5 s = 30 s for the new PDF, since it may appear after Print returns.
        for (int i = 0; i < 60 && Directory.GetFiles(pdf).Length == before; i++) System.Threading.Thread.Sleep(500);
        Assert.Equal(before + 1, Directory.GetFiles(pdf).Length);
    }
}
