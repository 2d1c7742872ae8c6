/*
 * Reads command-line options into the restore control's list. In silent mode it then runs the
 * restore on the calling thread and turns the outcome into an exit code; otherwise it shows the
 * control in a form. Options starting with "--" must come before the location and restore folder,
 * and each argument after those two becomes one item.
 */
using System;
using System.Windows.Forms;
using Restore.UIControls;

// Hosts the restore control:
// RestoreExample [--silent] [--user NAME] [--password WORD] [--language FILE] LOCATION RESTOREFOLDER ITEM...
// with ITEM SubFolder/FileName[+BaseFileName][@StoreName].
static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        RestoreUIControl cControl = new RestoreUIControl();
        RestoreList cList = cControl.RestoreList;
        bool bSilent = false;
        int i = 0;
        // Value options take the following argument through ++i, and an unknown "--" option is
        // skipped.
        for (; args[i].StartsWith("--"); i++)
        {
            if (args[i] == "--silent")
                bSilent = true;
            else if (args[i] == "--user")
                cList.UserName = args[++i];
            else if (args[i] == "--password")
                cList.Password = args[++i];
            else if (args[i] == "--language")
                cControl.LanguageFile = args[++i];
        }
        cList.Location = args[i++];
        cList.RestoreFolder = args[i++];
        for (; i < args.Length; i++)
        {
            string[] sStore = args[i].Split('@');
            string[] sFiles = sStore[0].Split('+');
            // For day/inc.zip+full.zip@MailDB, sStore is [day/inc.zip+full.zip, MailDB] and sFiles
            // is [day/inc.zip, full.zip]; the last slash is at 3, giving folder day, file inc.zip,
            // base full.zip and store MailDB, and a missing part becomes an empty string.
            int iSlash = sFiles[0].LastIndexOf('/');
            cList.Add(new RestoreClass(sFiles[0].Substring(0, iSlash), sFiles[0].Substring(iSlash + 1), sFiles.Length > 1 ? sFiles[1] : "", sStore.Length > 1 ? sStore[1] : ""));
        }
        cControl.FileInfoRequested += (s, e) => Console.WriteLine("File: " + e.RestoreItem.SubFolder + "/" + e.RestoreItem.FileName);
        cControl.RestoreFinished += (s, e) => Console.WriteLine("Restore finished: " + cList.RestoreErrorCount + " failed");
        cControl.Cancelled += (s, e) => Console.WriteLine("Restore cancelled");
        // Setting e.Cancel keeps the process running, so Ctrl+C only raises the shared flag, which
        // the silent exit code also checks.
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; Manager.ProcessCancelled = true; };
        if (bSilent)
        {
            cControl.RestoreSilent();
            // Exit code 0 needs no failed items, no item refused by the mail store and no cancel;
            // the form path always returns 0.
            return cList.RestoreErrorCount == 0 && cList.Exists(c => c.State == "Mail store refused") == false && Manager.ProcessCancelled == false ? 0 : 1;
        }
        Form cForm = new Form();
        cForm.Text = "Restore";
        cForm.ClientSize = cControl.Size;
        cControl.Dock = DockStyle.Fill;
        cForm.Controls.Add(cControl);
        Application.Run(cForm);
        return 0;
    }
}
