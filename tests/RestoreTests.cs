/*
 * xUnit tests drive the restore control end to end against a fresh temporary store. Each instance
 * builds a unique folder whose day subfolder holds three archives, sends the log there and clears
 * the cancel flag. Helpers then make a control and host it in a shown form, and the tests either
 * click Restore while pumping messages or call RestoreSilent directly. Results are checked through
 * the files written under out, the log text, the list boxes and the events raised.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Restore.UIControls;
using Xunit;

public class RestoreTests
{
    /// <summary>
    /// The field initializer runs before the constructor: it creates temp/guid/day and keeps the
    /// guid folder as the store.
    /// </summary>
    private string sStore = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "day")).Parent.FullName;

    public RestoreTests()
    {
        Manager.LogFile = Path.Combine(sStore, "Restore.log");
        Manager.ProcessCancelled = false;
        // Base and increment overlap only on a.txt, so restoring both should give new a and old b,
        // while the empty archive yields no files.
        Zip("full.zip", "docs/a.txt", "old a", "docs/b.txt", "old b");
        Zip("inc.zip", "docs/a.txt", "new a");
        Zip("empty.zip");
    }

    private void Zip(string sName, params string[] sEntries)
    {
        using (ZipArchive cZip = new ZipArchive(File.Create(Path.Combine(sStore, "day", sName)), ZipArchiveMode.Create))
        {
            // Arguments come as name and content pairs, hence the step of two.
            for (int i = 0; i < sEntries.Length; i += 2)
            {
                using (StreamWriter cWriter = new StreamWriter(cZip.CreateEntry(sEntries[i]).Open()))
                    cWriter.Write(sEntries[i + 1]);
            }
        }
    }

    private RestoreUIControl Control(string sLocation, params RestoreClass[] cItems)
    {
        RestoreUIControl cControl = new RestoreUIControl();
        cControl.RestoreList.Location = sLocation;
        cControl.RestoreList.RestoreFolder = Path.Combine(sStore, "out");
        cControl.RestoreList.AddRange(cItems);
        // PerformClick only acts on a button that can be selected, so the control must sit in a
        // visible form.
        new Form().Controls.Add(cControl);
        cControl.Parent.Show();
        return cControl;
    }

    private static RestoreClass Item(string sFile, string sBase, string sStoreName)
    {
        return new RestoreClass("day", sFile, sBase, sStoreName);
    }

    private static T Find<T>(Control cControl, string sName) where T : Control
    {
        return (T)cControl.Controls.Find(sName, true)[0];
    }

    // Pumps messages until bDone or the time is up.
    private static bool WaitFor(Func<bool> bDone, int iMilliseconds)
    {
        Stopwatch cWatch = Stopwatch.StartNew();
        while (bDone() == false && cWatch.ElapsedMilliseconds < iMilliseconds)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
        // Checks once more, so a condition met just at the deadline still counts as success.
        return bDone();
    }

    // Clicks Restore and pumps messages until bDone, then a little longer.
    private static ListBox ClickRestore(RestoreUIControl cControl, Func<bool> bDone)
    {
        Find<Button>(cControl, "btnRestore").PerformClick();
        WaitFor(bDone, 20000);
        // A fixed half second of extra pumping lets messages queued after bDone turns true be
        // handled before the caller inspects the lists and buttons.
        WaitFor(() => false, 500);
        return Find<ListBox>(cControl, "lstStatus");
    }

    private string Out(string sFile)
    {
        return File.ReadAllText(Path.Combine(sStore, "out", sFile));
    }

    private string Log()
    {
        return File.ReadAllText(Manager.LogFile).TrimEnd();
    }

    [Fact]
    public void InteractiveRestoreExtractsBaseThenIncrementAndFinishesOnceAndCancelsOnce()
    {
        RestoreUIControl cControl = Control(sStore, Item("inc.zip", "full.zip", ""));
        int iFinished = 0;
        string sInfo = null;
        cControl.RestoreFinished += (s, e) => iFinished++;
        cControl.FileInfoRequested += (s, e) => sInfo = e.RestoreItem.FileName;
        // The first run restores the increment over its base, and the finish event must fire
        // exactly once and report the increment's file.
        ListBox lstStatus = ClickRestore(cControl, () => iFinished > 0);
        Assert.Equal(1, iFinished);
        Assert.Equal("inc.zip", sInfo);
        Assert.Equal("new a", Out("docs/a.txt"));
        Assert.Equal("old b", Out("docs/b.txt"));
        Assert.Equal("Restore Complete.", lstStatus.Items[lstStatus.Items.Count - 1]);
        Assert.Contains("day/inc.zip    Restored", Find<ListBox>(cControl, "lstProgress").Items.Cast<string>());
        Assert.True(Find<Button>(cControl, "btnRestore").Enabled && Find<Button>(cControl, "btnList").Enabled);

        int iCancelled = 0;
        cControl.Cancelled += (s, e) => iCancelled++;
        // With the flag set before the click, the second run must raise Cancelled exactly once.
        Manager.ProcessCancelled = true;
        ClickRestore(cControl, () => iCancelled > 0);
        Assert.Equal(1, iCancelled);
    }

    [Fact]
    public void SilentRestoreWithMissingArchiveReturnsWithErrorsAndRestartNotice()
    {
        // Set beforehand so the test can see the restore report the restart notice and clear the
        // flag.
        Manager.bSysStateRestoreCompleted = true;
        // The missing archive fails but the next item is still restored, so the errors line is
        // followed by the restart notice instead of ending the log.
        Thread cThread = new Thread(Control(sStore, Item("missing.zip", "", ""), Item("inc.zip", "", "")).RestoreSilent);
        cThread.Start();
        Assert.True(cThread.Join(20000));
        Assert.Equal("new a", Out("docs/a.txt"));
        Assert.Contains("Restore Completed With Errors." + Environment.NewLine, Log());
        Assert.EndsWith("The Machine has to be restarted for the System State Restore to take effect.", Log());
        Assert.False(Manager.bSysStateRestoreCompleted);
    }

    [Fact]
    public void ServerRestoreNeedsTheRightPasswordAndCancelEndsTheSilentRestore()
    {
        // Port 0 asks the system for a free port, and the listener is stopped so the FTP server
        // can bind it.
        TcpListener cListener = new TcpListener(IPAddress.Loopback, 0);
        cListener.Start();
        int iPort = ((IPEndPoint)cListener.LocalEndpoint).Port;
        cListener.Stop();
        using (Process cServer = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m pyftpdlib -p " + iPort + " -u user -P secret -d " + sStore) { UseShellExecute = false, RedirectStandardError = true }))
        {
            try
            {
                // Retries a TCP connect until the server accepts one, since the process needs time
                // to start listening.
                WaitFor(() => { try { new TcpClient("127.0.0.1", iPort).Close(); return true; } catch (SocketException) { return false; } }, 20000);
                RestoreUIControl cControl = Control("ftp://127.0.0.1:" + iPort, Item("inc.zip", "full.zip", ""));
                cControl.RestoreList.UserName = "user";
                cControl.RestoreList.Password = "secret";
                cControl.RestoreSilent();
                Assert.Equal("new a", Out("docs/a.txt"));
                Assert.EndsWith("Restore Complete.", Log());

                // A wrong password makes the silent restore log a connection failure and keep
                // running until the cancel flag is set. After that it must finish, raise Cancelled
                // once and set CanClose.
                cControl = Control("ftp://127.0.0.1:" + iPort, Item("inc.zip", "", ""));
                cControl.RestoreList.UserName = "user";
                cControl.RestoreList.Password = "wrong";
                int iCancelled = 0;
                cControl.Cancelled += (s, e) => iCancelled++;
                Thread cThread = new Thread(cControl.RestoreSilent);
                cThread.Start();
                Assert.True(WaitFor(() => Log().EndsWith("Unable to connect to server.."), 20000));
                Manager.ProcessCancelled = true;
                Assert.True(cThread.Join(5000));
                Assert.Equal(1, iCancelled);
                Assert.True(Manager.CanClose);
            }
            finally
            {
                // Runs in finally so a failed assert does not leave the server process running.
                cServer.Kill();
            }
        }
    }

    [Fact]
    public void MailStoreRestoreTakesAFilledStoreAndReportsARefusedOne()
    {
        // With a store name the files land under out/MailDB; the empty archive leaves an empty
        // store, which is refused and logged as errors.
        Control(sStore, Item("inc.zip", "", "MailDB")).RestoreSilent();
        Assert.Equal("new a", Out("MailDB/docs/a.txt"));
        Assert.EndsWith("Restore Complete.", Log());
        Control(sStore, Item("empty.zip", "", "EmptyDB")).RestoreSilent();
        Assert.EndsWith("Restore Completed With Errors.", Log());
    }

    [Fact]
    public void LanguageFileGivesTextsWithEnglishFallbacks()
    {
        string sLanguage = Path.Combine(sStore, "lang.ini");
        // Only keys in the restore section are used, and spaces around the equals sign are
        // dropped; missing keys keep their English text.
        File.WriteAllLines(sLanguage, new[] { "[other]", "cmbBeforedate=Wrong", "[restore]", "cmbAll=Alle", "cmbOndate = Am Datum", "RestoreCompleted=Fertig." });
        RestoreUIControl cControl = Control(sStore, Item("inc.zip", "", ""));
        cControl.LanguageFile = sLanguage;
        int iFinished = 0;
        cControl.RestoreFinished += (s, e) => iFinished++;
        // The combo box already holds these texts before any restore runs.
        Assert.Equal(new[] { "Alle", "Am Datum", "Before Date", "After Date", "Between Dates" }, Find<ComboBox>(cControl, "cmbDate").Items.Cast<string>());
        ListBox lstStatus = ClickRestore(cControl, () => iFinished > 0);
        Assert.Equal("Fertig.", lstStatus.Items[lstStatus.Items.Count - 1]);
        Assert.EndsWith("Fertig.", Log());
    }
}
