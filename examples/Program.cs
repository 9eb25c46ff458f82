/*
 * A caller's use of the library: loads the run file named on the command line (.txt, .u20 or .cdf)
 * as the administrator, analyses it with the default method, draws it into a PNG, previews its
 * report into PNG pages, saves it as .u20, exports it as .cdf, and prints what it wrote.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Common;
using Common.Data;
using Common.Display;

static class Program
{
    /// <summary>A grid with the columns U20 prints; a program's window hands in its own.</summary>
    static DataGridView Grid(bool rowHeaders, params string[] columns)
    {
        var gv = new DataGridView { RowHeadersVisible = rowHeaders };
        foreach (var c in columns) gv.Columns.Add(c, c.Substring(c.TakeWhile(char.IsLower).Count()));
        return gv;
    }

    static int Main(string[] args)
    {
        var admin = Gbl.users[0];
        var u = new U20();
        if (args.Length != 1 || !u.Load(admin, admin, Path.GetFullPath(args[0])))
        {
            Console.Error.WriteLine("usage: Example.exe <run.txt|run.u20|run.cdf>");
            return 1;
        }
        string dir = u.path;
        var before = Directory.GetFiles(dir);
        u.ParasFromMethod();
        u.analysis(true, true, true);
        Console.WriteLine(u.analyse.mpeaks.Count + " peaks");

        using (var image = new Bitmap(1000, 500))
        using (var g = Graphics.FromImage(image))
        {
            g.Clear(Color.White);
            var dis = new U20Dis(g, new Rectangle(0, 0, image.Width, image.Height), u.method.GraphOpt);
            float lo = u.analyse.smooth.Min(), hi = u.analyse.smooth.Max();
            dis.disLg = new DisLg(false) { X1 = 0, X2 = u.analyse.Minutes, Y1 = lo - (hi - lo) / 20, Y2 = hi + (hi - lo) / 10 };
            u.DrawShadow(dis);
            u.Draw(dis, true);
            u.CurDrawFinish(dis);
            image.Save(Path.Combine(dir, u.name + ".png"));
        }

        U20.gvItgGlobal = Grid(false, "cigbMinWidth", "cigbMinHeight", "cigbMinArea", "cigbLockTime", "cigbAutoWidth", "cigbDrift", "cigbNegtive", "cigbDeductBkgnd");
        U20.gvItgTimeProg = Grid(true, "citpTimeA", "citpTimeB", "citpMinWidth", "citpMinHeight", "citpMinArea", "citpDrift", "citpNegtive", "citpLock", "citpHold", "citpTail");
        U20.gvItgManual = Grid(true, "cimManuStyle", "cimTimeA", "cimTimeB", "cimReturnV");
        U20.gvCmpds = Grid(true, "ccpdCmpdName", "ccpdRetainT", "ccpdTimeWidth", "ccpdInternal", "ccpdInternalAmt", "ccpdFreeFractor", "ccpdRecsNum");
        U20.gvCalibLevels = Grid(true, "cclResponse", "cclAmount", "cclUse");
        U20.gvResult = Grid(true, u.method.ItgResult.Result.Select(c => c.clm_name).ToArray());
        var pages = u.Preview(admin, admin);
        for (int i = 0; i < pages.Count; i++) pages[i].Save(Path.Combine(dir, u.name + "-page" + (i + 1) + ".png"));

        if (!u.Save() || !u.ExportCDF()) return 1;
        foreach (var f in Directory.GetFiles(dir).Except(before).Union(new[] { Path.Combine(dir, u.name + ".u20") }).OrderBy(f => f))
            Console.WriteLine(f);
        return 0;
    }
}
