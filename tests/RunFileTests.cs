/*
 * Covers saving and loading of the native .u20 file, import of .txt and .dat signals, and the
 * access that ServerLoad grants by login rank and file owner. The constructor appends six users to
 * the shared Gbl.users and Dispose removes everyone after the first, so each test sees admin plus
 * these; this relies on the assembly running tests one at a time. Owners form a chain: vice, vice2
 * and u1 under admin, u2 and u3 under vice.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Common;
using Common.Data;
using Common.Display;
using Common.ICtrls;
using Common.UserMgr;
using U2000.data;
using Xunit;

public class RunFileTests : IDisposable
{
    static readonly User admin = Gbl.users[0];
    /// <summary>
    /// Ranks: −2 for the two deputies, 0 for the guest, 1 to 3 for the users.
    /// </summary>
    static readonly User vice = new User { name = "V", rank = -2, Owner = admin };
    static readonly User vice2 = new User { name = "V2", rank = -2, Owner = admin };
    static readonly User guest = new User { name = "G", rank = 0 };
    static readonly User u1 = new User { name = "U1", rank = 1, Owner = admin };
    static readonly User u2 = new User { name = "U2", rank = 2, Owner = vice };
    static readonly User u3 = new User { name = "U3", rank = 3, Owner = vice };
    readonly string dir = TestRun.Dir();

    public RunFileTests() { Gbl.users.AddRange(new[] { vice, vice2, guest, u1, u2, u3 }); }
    /// <summary>
    /// Keeps only index 0, the admin.
    /// </summary>
    public void Dispose() { Gbl.users.RemoveRange(1, Gbl.users.Count - 1); }

    /// <summary>
    /// Saves a 20-sample run named after the owner, with U2000_sample holding that owner's UI, and
    /// returns its full path.
    /// </summary>
    string Saved(User owner, string name)
    {
        var u = TestRun.Make(dir, 10, i => i, 20);
        u.name = name;
        u.U2000_sample = owner.UI;
        u.U2000_expinfo = "标题|T|&+";
        Assert.True(u.Save());
        return u.fullname;
    }

    [Fact]
    public void SaveThenLoadGivesTheRunBack()
    {
        // 300 samples of i mod 7 at 5 a second.
        var u = TestRun.Make(dir, 5, i => i % 7, 300);
        u.experiment_title = "T1";
        u.detector_unit = "mAu";
        var c = new Content();
        c.Append("泵", "A");
        var t = new CusTable { Style = AuxStyle.icGradient, Columns = "T|B%" };
        t.AddRow(0f, 10f);
        t.AddRow(5f, 90f);
        c.Append(t);
        u.U2000_insconfig = c.LocalStr;
        u.U2000_expinfo = "样品|S1|&+";
        u.scAuxis.Add(new ShowCurve(false) { style = AuxStyle.icFlowRate, name = "Flow", unit = "mL/min", values = new float[] { 1, 2 } });
        u.background = new Background { file = "bk.u20", freq = 5, smooth = new float[] { 3, 4 } };
        u.U2000_sample = u1.UI;
        u.BackupTarget = "http://h";
        // A-02 is added first and has MinHeight 7; after loading it is the current archive and its
        // MinHeight is in r.method.
        foreach (var n in new[] { "A-02", "A-01" })
        {
            var a = new Archive { name = n, text = admin.Text };
            a.method.ItgResult.Integral.MinHeight = n == "A-02" ? 7 : 3;
            u.archives.Add(a);
        }
        Assert.True(u.Save());
        // fullname is dir/run.u20 once backslashes are turned into slashes.
        Assert.Equal(Path.Combine(dir, "run.u20"), u.fullname.Replace('\\', '/'));

        var r = new U20();
        Assert.True(r.Load(admin, admin, u.fullname));
        Assert.Equal(u.ordinate_values, r.ordinate_values);
        Assert.Equal(5, r.analyse.argu.freq);
        Assert.Equal(new[] { "T1", "mAu", "http://h", "bk.u20" }, new[] { r.experiment_title, r.detector_unit, r.BackupTarget, r.background.file });
        Assert.Equal(new float[] { 1, 2 }, r.scAuxis.Single().values);
        Assert.Equal("mL/min", r.RetAuxUnit(AuxStyle.icFlowRate));
        Assert.Equal(2, r.archives.Count);
        Assert.Equal("A-02", r.CurArchive.name);
        Assert.Equal(7, r.method.ItgResult.Integral.MinHeight);
        // The gradient table comes back from U2000_insconfig, with its B% column read into flow.
        var tab = r.RetGraphIcTable1(AuxStyle.icGradient);
        Assert.Equal(new[] { "T", "B%" }, tab.Columns);
        Assert.Equal(new[] { 0f, 5f }, tab.Rows.Select(row => row.time));
        Assert.Equal(90, tab.Rows[1].flow);
        Assert.True(r.IcImage.Width > 10 && r.EiImage.Height > 5);
        // Loaded as admin, the run is writable.
        Assert.True(r.rWrite);
        // Without the USB key there is no check string, so an own run reads as unmodified.
        r.SetMake();
        r.experiment_title = "T2";
        Assert.Equal("", r.U2000_make);
        Assert.False(r.Modified);
        Assert.Equal("", r.PrefixName);

        // A new owner adds one entry to the owner history.
        r.U2000_current = u2.UI;
        Assert.True(r.Save());
        var r2 = new U20();
        Assert.True(r2.Load(admin, admin, r.fullname));
        // One history entry, starting with Administrator|, and the current owner is now U2.
        Assert.Single(r2.U2000_currents);
        Assert.StartsWith("Administrator|", r2.U2000_currents[0]);
        Assert.Equal("U2", r2.Current.name);
    }

    [Fact]
    public void TxtAndDatImports()
    {
        var txt = Path.Combine(dir, "a.txt");
        // The unparsable lines are skipped, leaving three values at times 0, 1 and 2.
        File.WriteAllLines(txt, new[] { "0\t1", "bad line", "x\ty", "1\t2", "2\t3" });
        var u = new U20();
        Assert.True(u.Load(admin, admin, txt));
        Assert.Equal(new float[] { 1, 2, 3 }, u.ordinate_values);
        // 3 / 120 matches three samples over the 0 to 2 span counted as 120 seconds.
        Assert.Equal(3 / 120f, u.analyse.argu.freq, 5);
        Assert.Equal("mAu", u.detector_unit);
        Assert.False(u.IsMy);
        // An imported file is not the user's own and gets the 外部. prefix.
        Assert.Equal("外部.", u.PrefixName);

        var dat = Path.Combine(dir, "a.dat");
        using (var bw = new BinaryWriter(File.Create(dat)))
            for (int i = 0; i < 10; i++) { bw.Write(12345 * i); bw.Write(0); }
        Assert.True(u.Load(admin, admin, dat));
        // The first value is read divided by 1000: 12345 × 9 / 1000 = 111.105, in mV, at the fixed
        // N2000DatFreq rate.
        Assert.Equal(12.345f * 9, u.ordinate_values[9], 3);
        Assert.Equal("mV", u.detector_unit);
        Assert.Equal(U20.N2000DatFreq, u.analyse.argu.freq);
        using (var bw = new BinaryWriter(File.Create(dat)))
            for (int i = 0; i < 9; i++) { bw.Write(i); bw.Write(0); }
        // Nine records are refused, though ten were read.
        Assert.False(u.Load(admin, admin, dat));
        // A missing file returns false.
        Assert.False(u.Load(admin, admin, Path.Combine(dir, "none.u20")));
    }

    [Fact]
    public void AccessRightsFollowTheLoginsRank()
    {
        // One saved file per owner, keyed by that owner.
        var files = new[] { admin, vice, u1, u2, u3, guest }.ToDictionary(o => o, o => Saved(o, o.name));
        // login, owner, expected: null refused, true read-write, false read-only
        var cases = new (User, User, bool?)[]
        {
            (admin, u3, true), (vice, admin, null), (vice2, vice, null), (vice, vice, true), (vice, u2, true), (vice, u1, false),
            (guest, guest, true), (guest, u1, null), (u2, admin, null), (u2, u1, null), (u2, u3, false), (u3, u2, true),
            (u1, u3, false), (u1, guest, true),
        };
        // A null message means the load was allowed, and then rWrite must equal the expected
        // value; the message goes into the failure text.
        foreach (var (login, owner, expected) in cases)
        {
            var r = new U20();
            string msg = r.ServerLoad(login, files[owner]);
            Assert.True(expected == null ? msg != null : msg == null && r.rWrite == expected, login.name + "/" + owner.name + ": " + msg);
        }
        // A rank of −3, outside those above, gets this fixed message.
        Assert.Equal("未知登录级别", new U20().ServerLoad(new User { rank = -3 }, files[guest]));
    }

    [Fact]
    public void ServerLoadsStopAfterTheBackupFields()
    {
        var u = TestRun.Make(dir, 10, i => i, 20);
        u.U2000_expinfo = "x|&+";
        u.BackupName = "n1";
        u.archives.Add(new Archive { name = "A" });
        Assert.True(u.Save());
        var s = new U20();
        // Null means success: the backup name and the samples are read, but the archives stay
        // empty.
        Assert.Null(s.ServerLoad(admin, u.fullname));
        Assert.Equal("n1", s.BackupName);
        Assert.Equal(20, s.ordinate_values.Count);
        Assert.Empty(s.archives);
        // The static form returns the file's raw bytes, the same as SaveBytes.
        Assert.Null(U20.ServerLoad(u.fullname, out byte[] bytes));
        Assert.Equal(u.SaveBytes, bytes);
        // A missing file gives a message and null bytes.
        Assert.NotNull(U20.ServerLoad(Path.Combine(dir, "none"), out bytes));
        Assert.Null(bytes);
    }
}
