/*
 * The backup jobs of U20 (verify, download, delete) against the backup server stand-in, hosted
 * in-process on loopback over a temporary folder.
 */
using System;
using System.IO;
using System.ServiceModel;
using BackupServer;
using Common;
using Common.Data;
using Common.UserMgr;
using Xunit;

public class BackupTests : IDisposable
{
    /// <summary>
    /// Target host handed to the backup calls; the server itself listens at Server.Address.
    /// </summary>
    const string Target = "http://localhost";
    static readonly User admin = Gbl.users[0];
    readonly string store = TestRun.Dir(), dir = TestRun.Dir();
    readonly ServiceHost host;

    /// <summary>
    /// xUnit makes a new instance for each test, so each test opens its own host on the same port
    /// and Dispose closes it before the next test.
    /// </summary>
    public BackupTests() { host = Server.Start(store); }
    public void Dispose() { host.Close(); }

    /// <summary>Saves an own run as folder/run.u20 and returns it loaded back, as a caller has it.</summary>
    static U20 Own(string folder, Func<int, float> signal)
    {
        // Writes 30 samples at 10 per second into folder.
        var u = TestRun.Make(folder, 10, signal, 30);
        u.U2000_expinfo = "样品|S|&+";
        Assert.True(u.Save());
        var r = new U20();
        Assert.True(r.Load(admin, admin, Path.Combine(folder, "run.u20")));
        return r;
    }

    [Fact]
    public void DownloadWritesTheStoredRunBesideTheLocalOneUnderAFreeName()
    {
        // In the stored run sample i is 2i, so sample 29 reads 58 after the download.
        Own(Path.Combine(store, "F"), i => 2 * i);
        var local = Own(dir, i => 0);
        var before = File.ReadAllBytes(Path.Combine(dir, "run.u20"));
        U20 told = null;
        // The callback records which U20 finished a backup job.
        local.Set(u => told = u);

        // Mode 3 downloads. run.u20 already exists in dir, so the copy is named run(2).u20.
        local.CmdBackup(Target, "F", "run.u20", 3);
        Assert.Equal("", local.BackupInfo);
        Assert.Same(local, told);
        // Separators are unified so the check holds with either path separator.
        Assert.Equal(Path.Combine(dir, "run(2).u20"), local.BackupGetFile.Replace('\\', '/'));
        Assert.Equal(before, File.ReadAllBytes(Path.Combine(dir, "run.u20")));
        var got = new U20();
        Assert.True(got.Load(admin, admin, local.BackupGetFile));
        // The downloaded copy records where it came from and is marked as backed up.
        Assert.Equal(new[] { Target, "F", "run.u20" }, new[] { got.BackupTarget, got.BackupFolder, got.BackupName });
        Assert.True(got.Backuped);
        Assert.Equal(58f, got.ordinate_values[29]);

        // A second download takes the next free name, run(3).
        local.CmdBackup(Target, "F", "run.u20", 3);
        Assert.Equal(Path.Combine(dir, "run(3).u20"), local.BackupGetFile.Replace('\\', '/'));

        told = null;
        // A missing name still reports through the callback, with FileNoExists in place of a path.
        local.CmdBackup(Target, "F", "none.u20", 3);
        Assert.Equal(Txts.Backup.FileNoExists, local.BackupGetFile);
        Assert.Same(local, told);
    }

    [Fact]
    public void DeleteRemovesTheStoredRunOnce()
    {
        var stored = Path.Combine(store, "F", "run.u20");
        Own(Path.Combine(store, "F"), i => i);
        var local = Own(dir, i => i);

        // Mode 4 deletes only the stored run; the local file stays.
        local.CmdBackup(Target, "F", "run.u20", 4);
        Assert.Equal(new[] { "", Txts.Backup.FileDeleted }, new[] { local.BackupInfo, local.BackupDelete });
        Assert.False(File.Exists(stored));
        Assert.True(File.Exists(Path.Combine(dir, "run.u20")));

        // The second delete finds no stored file.
        local.CmdBackup(Target, "F", "run.u20", 4);
        Assert.Equal(Txts.Backup.FileNoExists, local.BackupDelete);
    }

    [Fact]
    public void VerifyNeedsTheKeyAndImportedRunsAreRefused()
    {
        var stored = Path.Combine(store, "F", "run.u20");
        Own(Path.Combine(store, "F"), i => i);
        var local = Own(dir, i => i);
        U20 told = null;
        local.Set(u => told = u);
        // gbl.HasDog is false here, so verifying stops at NoKey and BackupVerify stays null, yet
        // the callback still fires.
        local.CmdBackupVerify(Target, "F", "run.u20");
        Assert.Equal(Txts.Backup.NoKey, local.BackupInfo);
        Assert.Null(local.BackupVerify);
        Assert.Same(local, told);

        var txt = Path.Combine(dir, "a.txt");
        // Two tab-separated lines make a run imported from text rather than one of the program's
        // own.
        File.WriteAllLines(txt, new[] { "0\t1", "1\t2" });
        var imported = new U20();
        Assert.True(imported.Load(admin, admin, txt));
        // Neither delete nor download runs for an imported run: both report FileIsnotMy and leave
        // the stored file in place.
        imported.CmdBackup(Target, "F", "run.u20", 4);
        Assert.Equal(Txts.Backup.FileIsnotMy, imported.BackupInfo);
        imported.CmdBackup(Target, "F", "run.u20", 3);
        Assert.Equal(Txts.Backup.FileIsnotMy, imported.BackupInfo);
        Assert.Null(imported.BackupDelete ?? imported.BackupGetFile);
        Assert.True(File.Exists(stored));
    }
}
