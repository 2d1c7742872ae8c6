/*
 * Runs a restore as a polled sequence of steps inside a Windows Forms user control. Each pass
 * reads the counters of the shared RestoreList and can queue one download on the thread pool and
 * extract one downloaded archive. Once all of that is done, it hands restored mail stores to the
 * mail server and then reports completion. Interactive restores are paced by tmrRestore, which the
 * Restore button starts, while RestoreSilent runs the same steps in a blocking loop on the
 * caller's thread and writes its output only to the log. Base downloads are fetched before regular
 * ones, and hosts follow progress through the FileInfoRequested, RestoreFinished and Cancelled
 * events.
 */
using System;
using System.Windows.Forms;
using System.Threading ;
using Microsoft.Win32 ;
using Microsoft.VisualBasic;

namespace Restore.UIControls
{
    public partial class RestoreUIControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// bOperationinProgress stops a tick from starting its work while an earlier tick is still
        /// inside it. bLoginStatus keeps the last login result, so later passes log in again only
        /// after a failure. bLoadCustom becomes true once LanguageFile is set.
        /// bExchRestoreinProgress is true from the start of ExchangeRestore until its end and keeps
        /// the finish branch closed meanwhile.
        /// </summary>
        private bool bOperationinProgress, bLoginStatus, bLoadCustom, bExchRestoreinProgress;
        /// <summary>
        /// hasExchangeRestoreErrors is set when the mail server refuses a store and makes the
        /// finish message report errors. bSilentInterface, once set by RestoreSilent, is not
        /// cleared again here, so from then on AddStatus only logs.
        /// </summary>
        private bool hasExchangeRestoreErrors, bSilentInterface;
        /// <summary>
        /// Path of the ini file behind LanguageFile; GetIniFileString returns its default whenever
        /// this file does not exist.
        /// </summary>
        private string langfile = "";
        /// <summary>
        /// Passed to every queued download callback; nothing here assigns it, so the callbacks
        /// receive null and find their item through cRestoreList.RestoreClass instead.
        /// </summary>
        private object state;
        /// <summary>
        /// Created with the control and returned by the RestoreList property, so the host fills
        /// this same instance; the queued download work runs against it on pool threads.
        /// </summary>
        private RestoreList cRestoreList = new RestoreList();
        /// <summary>
        /// The item picked most recently by either loop; it is overwritten when the base or regular
        /// download is chosen right after the FileInfoRequested pick.
        /// </summary>
        private RestoreClass cRestItem;
        /// <summary>
        /// Holds the arguments of the last FileInfoRequested event.
        /// </summary>
        private FileEventArgs fArgs;

        /// <summary>
        /// Raised once for each item returned by getNextFile, before that pass chooses a download.
        /// </summary>
        public event FileInfoEventHandler FileInfoRequested;
        /// <summary>
        /// Raised in the finish branch before the final status line is written, with
        /// EventArgs.Empty.
        /// </summary>
        public event RestoreDoneEventHandler RestoreFinished;
        /// <summary>
        /// Raised when Manager.ProcessCancelled is seen, after logout and release of the FTP
        /// component.
        /// </summary>
        public event RestoreEventHandler Cancelled;

        /// <summary>
        /// bLoadCustom is still false here, so the date list is filled with the built-in English
        /// texts.
        /// </summary>
        public RestoreUIControl()
        {
            InitializeComponent();
            BindDateSearch();
        }

        /// <summary>
        /// The files to restore, where they are stored and the folder to restore them to.
        /// </summary>
        public RestoreList RestoreList
        {
            // Read-only: callers fill the returned list rather than replacing it, because the
            // ticks keep using this one instance.
            get { return cRestoreList; }
        }

        /// <summary>
        /// Names the language file whose [restore] section holds the control's texts.
        /// </summary>
        public string LanguageFile
        {
            // Write-only. Setting it switches every later status text and the date list to lookups
            // in the file, and each lookup re-reads the file.
            set
            {
                langfile = value;
                bLoadCustom = true;
                // Rebinding clears the date combo and adds the five entries again, so any
                // selection made before is lost.
                BindDateSearch();
            }
        }

        /// <summary>
        /// Restores with the silent interface on the calling thread and returns when done.
        /// </summary>
        public void RestoreSilent()
        {
            // Must come before Restore_Tick, because AddStatus checks the flag and would otherwise
            // write to lstStatus from the silent loop.
            bSilentInterface = true;
            Restore_Tick();
        }

        /// <summary>
        /// Starts an interactive restore. Both buttons stay disabled until the finish branch of the
        /// tick re-enables them; the cancel branch does not.
        /// </summary>
        private void btnRestore_Click(object sender, System.EventArgs e)
        {
            btnList.Enabled = false;
            btnRestore.Enabled = false;
            // Fills the progress list with one row per item before the first tick, so later
            // single-row updates find their row in place.
            UpdateAllItems();
            tmrRestore.Enabled = true;
        }

        private void tmrRestore_Tick(object sender, System.EventArgs e)
        {
            // Level 3 on this per-tick log line, while failures and results use level 0.
            Manager.WriteLog("calling tmrRestore_tick()..", 3);
            // A tick that arrives while the flag is still set does nothing; the flag is cleared at
            // the end even after an exception, because the catch sits inside this block.
            if (bOperationinProgress == false)
            {
                bOperationinProgress = true;

                // Logs in once up front; the result is cached so later ticks skip this while it is
                // true.
                if (bLoginStatus == false)
                    bLoginStatus = DoLogin(true);


                cRestoreList.FTPConnected();
                try
                {
                    if (Manager.ProcessCancelled == true)
                    {
                        cRestoreList.Logout();
                        Manager.CanClose = true;
                        cRestoreList.ReleaseFTPComponent();
                        OnCancelled(e);
                        // The timer is stopped so the cancel work and the event run only once.
                        tmrRestore.Enabled = false;
                    }
                    else
                    {
                        // With an empty list the pass does nothing except refresh rows, so neither
                        // the finish nor the extract branch can run.
                        if (cRestoreList.Count > 0)
                        {
                            // The download stage runs while either regular or base downloads have
                            // items neither done nor failed. For example, with Count 4, 3 done and
                            // 1 failed, and BaseCount 2 with 1 done, the base side still
                            // qualifies.
                            if ((cRestoreList.DownloadDoneCount + cRestoreList.DownloadErrorCount < cRestoreList.Count) || (cRestoreList.BaseDownloadDoneCount + cRestoreList.BaseDownloadErrorCount < cRestoreList.BaseCount))
                            {
                                // Only one download at a time: the flag is set below before the
                                // work is queued, so the next ticks skip this block while it stays
                                // true.
                                if (cRestoreList.DownloadinProgress == false)
                                {

                                    // This pick serves only the FileInfoRequested event; the item
                                    // actually downloaded is chosen again below.
                                    cRestItem = cRestoreList.getNextFile();
                                    if (cRestItem != null)
                                    {
                                        fArgs = new FileEventArgs(cRestItem);
                                        OnFileInfoRequested(fArgs);
                                    }
                                    if (bLoadCustom == true)
                                    {
                                        AddStatus(GetIniFileString(langfile, "restore", "Msg2", "Restore in Progress..."));
                                    }
                                    else
                                    {
                                        AddStatus("Restore in Progress...");
                                    }
                                    // Base downloads are drained first; regular downloads start
                                    // only once every base download is done or failed.
                                    if (cRestoreList.BaseDownloadDoneCount + cRestoreList.BaseDownloadErrorCount < cRestoreList.BaseCount)
                                    {
                                        cRestItem = cRestoreList.getNextBaseDownload();
                                        if (cRestItem != null)
                                        {
                                            // The flag, the current item and its locations are all
                                            // set before queueing, so the pool thread reads the
                                            // item through RestoreClass rather than through the
                                            // null state argument.
                                            cRestoreList.DownloadinProgress = true;
                                            cRestoreList.RestoreClass = cRestItem;
                                            cRestoreList.UpdateLocations(cRestItem.SubFolder, cRestItem.StoreName);
                                            // Local and cloud sources are queued without a login;
                                            // otherwise a login and a live connection are needed,
                                            // unless server authentication is skipped.
                                            if ((cRestoreList.bLocal) || (cRestoreList.bCloud))
                                            {
                                                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(cRestoreList.RestoreBaseFTP), state);
                                            }
                                            else if (!cRestoreList.bSkipServerAuth)
                                            {
                                                if (bLoginStatus == false)
                                                    bLoginStatus = DoLogin(true);


                                                if (cRestoreList.FTPConnected())
                                                {
                                                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(cRestoreList.RestoreBaseFTP), state);
                                                }
                                                else
                                                {
                                                    AddStatus("Unable to connect to server..");
                                                }

                                            }
                                            // Refreshes only the row of the item just started.
                                            UpdateProgressItem(cRestItem);
                                        }
                                    }
                                    else
                                    {
                                        // Reached only when all base downloads are done or failed;
                                        // queues the regular download through RestoreFTP instead
                                        // of RestoreBaseFTP.
                                        cRestItem = cRestoreList.getNextDownload();
                                        if (cRestItem != null)
                                        {
                                            cRestoreList.DownloadinProgress = true;
                                            cRestoreList.RestoreClass = cRestItem;
                                            cRestoreList.UpdateLocations(cRestItem.SubFolder, cRestItem.StoreName);
                                            if ((cRestoreList.bLocal) || (cRestoreList.bCloud))
                                            {
                                                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(cRestoreList.RestoreFTP), state);
                                            }
                                            else if (!cRestoreList.bSkipServerAuth)
                                            {
                                                if (bLoginStatus == false)
                                                    bLoginStatus = DoLogin(true);


                                                // With no connection, nothing is queued this pass
                                                // and only a status line is written.
                                                if (cRestoreList.FTPConnected())
                                                {
                                                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(cRestoreList.RestoreFTP), state);
                                                }
                                                else
                                                {
                                                    AddStatus("Unable to connect to server..");
                                                }

                                            }
                                            UpdateProgressItem(cRestItem);
                                        }
                                    }
                                }
                            }

                            // Extraction trails the downloads by count. Failed downloads count as
                            // handled, so an error never leaves an extraction slot waiting. For
                            // example, 2 done plus 1 failed downloads against 2 restored gives 2 <
                            // 3, so one more extraction runs this pass.
                            if (cRestoreList.RestoreDoneCount + cRestoreList.RestoreErrorCount < cRestoreList.DownloadDoneCount + cRestoreList.DownloadErrorCount)
                            {
                                try
                                {
                                    // While Manager.bBlockingDecryption is true, extraction is
                                    // held back and retried on a later pass.
                                    if (Manager.bBlockingDecryption == false)
                                    {
                                        // StartRestore takes its item from the index ExtractCount
                                        // - 1, so the count has to move before the call.
                                        cRestoreList.IncrementExtractCount();
                                        StartRestore();
                                    }
                                }
                                catch (Exception) { }
                            }
                            else if (cRestoreList.RestoreDoneCount + cRestoreList.RestoreErrorCount > 0)
                            {
                                if (cRestoreList.RestoreDoneCount + cRestoreList.RestoreErrorCount == (cRestoreList.DownloadDoneCount + cRestoreList.DownloadErrorCount))
                                {
                                    // Every regular item is finished only when restore and
                                    // download totals match and the download total reaches Count.
                                    if ((cRestoreList.DownloadDoneCount + cRestoreList.DownloadErrorCount) >= cRestoreList.Count)
                                    {
                                        // Mail stores are handed over once before finishing. The
                                        // finish branch below opens only when ExchRestoreCount()
                                        // is zero and no hand-over is running.
                                        if ((cRestoreList.ExchRestoreCount() > 0) && (bExchRestoreinProgress == false))
                                        {
                                            bExchRestoreinProgress = true;
                                            ExchangeRestore();
                                        }
                                        else if ((cRestoreList.ExchRestoreCount() == 0) && (bExchRestoreinProgress == false) && ((cRestoreList.DownloadDoneCount + cRestoreList.DownloadErrorCount) >= cRestoreList.Count))
                                        {
                                            // Refreshes every row with its final state, then
                                            // brings the progress tab to the front in interactive
                                            // mode.
                                            UpdateAllItems();
                                            if (bSilentInterface == false)
                                                tabRestoreProgress.Show();

                                            OnRestoreFinished();
                                            // One failed extraction or one refused mail store is
                                            // enough for the error message.
                                            if ((cRestoreList.RestoreErrorCount > 0) || hasExchangeRestoreErrors)
                                            {
                                                if (bLoadCustom == true)
                                                {
                                                    AddStatus(GetIniFileString(langfile, "restore", "Msg3", "Restore Completed With Errors."));
                                                }
                                                else
                                                {
                                                    AddStatus("Restore Completed With Errors.");
                                                }
                                            }
                                            else
                                            {
                                                if (bLoadCustom == true)
                                                {
                                                    AddStatus(GetIniFileString(langfile, "restore", "RestoreCompleted", "Restore Complete."));
                                                }
                                                else
                                                {
                                                    AddStatus("Restore Complete.");
                                                }

                                            }
                                            // Stopping the timer here ends the run, so the finish
                                            // work and RestoreFinished happen once.
                                            tmrRestore.Enabled = false;
                                            if (bSilentInterface == false)
                                            {
                                                btnList.Enabled = true;
                                                btnRestore.Enabled = true;
                                            }
                                            // The restart notice is given once and the flag is
                                            // cleared, so a later restore does not repeat it.
                                            if (Manager.bSysStateRestoreCompleted == true)
                                            {
                                                if (bSilentInterface == true)
                                                {
                                                    Manager.WriteLog("The Machine has to be restarted for the System State Restore to take effect.", 0);
                                                }
                                                else
                                                {
                                                    MessageBox.Show("The Machine has to be restarted for the System State Restore to take effect.", "System State Restore", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                                }
                                                Manager.bSysStateRestoreCompleted = false;
                                            }
                                        }
                                    }
                                }
                            }

                            // Refreshes all rows even on passes that started nothing.
                            UpdateAllItems();
                        }
                        UpdateAllItems();
                    }

                }
                catch (System.Exception ex)
                {
                    // Any exception ends only this pass; the timer keeps running, so the next tick
                    // tries again.
                    Manager.WriteLog("Error in Timer_Event, Error: " + ex.Message, 0);
                }
                bOperationinProgress = false;
            }

        }
        /// <summary>
        /// The silent counterpart of the timer tick. It polls the same state in a loop every 100 ms
        /// on the calling thread and reports only to the log. It returns when the finish or the
        /// cancel branch sets CanClose or an exception leaves the loop.
        /// </summary>
        private void Restore_Tick()
        {
            // Unlike the timer, this loop does not use bOperationinProgress, because it is never
            // re-entered and runs one pass at a time.
            Manager.WriteLog("Restore_Tick()", 3);
            bool CanClose = false;
            // An empty EventArgs is built here because there is no timer event to forward to
            // OnCancelled.
            System.EventArgs e = new System.EventArgs();
            try
            {
                while (CanClose == false)
                {
                    // Cancellation ends the loop after the cancel work.
                    if (Manager.ProcessCancelled == true)
                    {
                        cRestoreList.Logout();
                        Manager.CanClose = true;
                        cRestoreList.ReleaseFTPComponent();
                        OnCancelled(e);
                        CanClose = true;
                    }
                    else
                    {
                        // Matches the timer tick's download stage without its "Restore in
                        // Progress" status line.
                        if (cRestoreList.Count > 0)
                        {
                            if ((cRestoreList.DownloadDoneCount + cRestoreList.DownloadErrorCount < cRestoreList.Count) || (cRestoreList.BaseDownloadDoneCount + cRestoreList.BaseDownloadErrorCount < cRestoreList.BaseCount))
                            {
                                if (cRestoreList.DownloadinProgress == false)
                                {

                                    // This pick serves only the FileInfoRequested event; the base
                                    // or regular pick below chooses the download.
                                    cRestItem = cRestoreList.getNextFile();
                                    if (cRestItem != null)
                                    {
                                        fArgs = new FileEventArgs(cRestItem);
                                        OnFileInfoRequested(fArgs);
                                    }
                                    // As in the timer tick, base downloads are drained before
                                    // regular downloads start.
                                    if (cRestoreList.BaseDownloadDoneCount + cRestoreList.BaseDownloadErrorCount < cRestoreList.BaseCount)
                                    {
                                        cRestItem = cRestoreList.getNextBaseDownload();
                                        if (cRestItem != null)
                                        {
                                            // The in-progress flag, the current item and its
                                            // locations are set before queueing, so the worker
                                            // reads the item from the list.
                                            cRestoreList.DownloadinProgress = true;
                                            cRestoreList.RestoreClass = cRestItem;
                                            cRestoreList.UpdateLocations(cRestItem.SubFolder, cRestItem.StoreName);
                                            if ((cRestoreList.bLocal) || (cRestoreList.bCloud))
                                            {
                                                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(cRestoreList.RestoreBaseFTP), state);
                                            }
                                            else if (!cRestoreList.bSkipServerAuth)
                                            {
                                                if (bLoginStatus == false)
                                                    bLoginStatus = DoLogin(true);

                                                if (cRestoreList.FTPConnected())
                                                {
                                                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(cRestoreList.RestoreBaseFTP), state);
                                                }
                                                else
                                                {
                                                    // AddStatus only logs here, because bSilentInterface
                                                    // was set before the loop began.
                                                    AddStatus("Unable to connect to server..");
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Reached only when all base downloads are done or failed.
                                        cRestItem = cRestoreList.getNextDownload();
                                        if (cRestItem != null)
                                        {
                                            cRestoreList.DownloadinProgress = true;
                                            cRestoreList.RestoreClass = cRestItem;
                                            cRestoreList.UpdateLocations(cRestItem.SubFolder, cRestItem.StoreName);
                                            if ((cRestoreList.bLocal) || (cRestoreList.bCloud))
                                            {
                                                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(cRestoreList.RestoreFTP), state);
                                            }
                                            else if (!cRestoreList.bSkipServerAuth)
                                            {
                                                if (bLoginStatus == false)
                                                    bLoginStatus = DoLogin(true);

                                                if (cRestoreList.FTPConnected())
                                                {
                                                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(cRestoreList.RestoreFTP), state);
                                                }
                                                else
                                                {
                                                    AddStatus("Unable to connect to server..");
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Failed downloads count as handled here too, as in the timer tick.
                            if (cRestoreList.RestoreDoneCount + cRestoreList.RestoreErrorCount < cRestoreList.DownloadDoneCount + cRestoreList.DownloadErrorCount)
                            {
                                try
                                {
                                    // While decryption blocks, the loop simply sleeps and checks
                                    // again 100 ms later.
                                    if (Manager.bBlockingDecryption == false)
                                    {
                                        // Must move before StartRestore, which reads the item at
                                        // ExtractCount - 1.
                                        cRestoreList.IncrementExtractCount();
                                        StartRestore();
                                    }
                                }
                                catch (Exception) { }
                            }
                            else if (cRestoreList.RestoreDoneCount + cRestoreList.RestoreErrorCount > 0)
                            {
                                // Same completion test as the tick: restore totals must match
                                // download totals, and downloads must reach Count.
                                if (cRestoreList.RestoreDoneCount + cRestoreList.RestoreErrorCount == (cRestoreList.DownloadDoneCount + cRestoreList.DownloadErrorCount))
                                {
                                    if ((cRestoreList.DownloadDoneCount + cRestoreList.DownloadErrorCount) >= cRestoreList.Count)
                                    {
                                        if ((cRestoreList.ExchRestoreCount() > 0) && (bExchRestoreinProgress == false))
                                        {
                                            bExchRestoreinProgress = true;
                                            // Runs the mail store hand-over on this thread; its
                                            // flag is cleared before it returns, so a later pass
                                            // can reach the finish branch.
                                            ExchangeRestore();
                                        }
                                        else if ((cRestoreList.ExchRestoreCount() == 0) && (bExchRestoreinProgress == false) && ((cRestoreList.DownloadDoneCount + cRestoreList.DownloadErrorCount) >= cRestoreList.Count))
                                        {
                                            // RestoreFinished is raised before the result is
                                            // logged. No rows are refreshed and no UI is shown in
                                            // silent mode.
                                            OnRestoreFinished();
                                            if ((cRestoreList.RestoreErrorCount > 0) || hasExchangeRestoreErrors)
                                            {
                                                Manager.WriteLog("Restore Completed With Errors.", 0);
                                            }
                                            else
                                            {
                                                Manager.WriteLog("Restore Complete.", 0);
                                            }
                                            // Ends the loop after this pass; the restart notice
                                            // below still runs first.
                                            CanClose = true;
                                            if (Manager.bSysStateRestoreCompleted == true)
                                            {
                                                Manager.WriteLog("The Machine has to be restarted for the System State Restore to take effect.", 0);
                                                Manager.bSysStateRestoreCompleted = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (CanClose == false)
                    {
                        // Waits between passes only while the restore continues, so a finished or
                        // cancelled run returns at once.
                        System.Threading.Thread.Sleep(100);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Manager.WriteLog("Error in Restore_Tick, Error: " + ex.Message, 0);
            }
        }

        /// <summary>
        /// Fills cmbDate with five entries in a fixed order; each localized entry falls back to its
        /// English text when the file lacks the key.
        /// </summary>
        private void BindDateSearch()
        {
            if (bLoadCustom == true)
            {
                cmbDate.Items.Clear();
                cmbDate.Items.Add(GetIniFileString(langfile, "restore", "cmbAll", "All"));
                cmbDate.Items.Add(GetIniFileString(langfile, "restore", "cmbOndate", "On Date"));
                cmbDate.Items.Add(GetIniFileString(langfile, "restore", "cmbBeforedate", "Before Date"));
                cmbDate.Items.Add(GetIniFileString(langfile, "restore", "cmbAfterdate", "After Date"));
                cmbDate.Items.Add(GetIniFileString(langfile, "restore", "cmbBetweendates", "Between Dates"));
            }
            else
            {
                cmbDate.Items.Clear();
                cmbDate.Items.Add("All");
                cmbDate.Items.Add("On Date");
                cmbDate.Items.Add("Before Date");
                cmbDate.Items.Add("After Date");
                cmbDate.Items.Add("Between Dates");
            }
        }
        /// <summary>
        /// Disposes the designer components and then the base control; an exception during disposal
        /// is caught here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Returns the result of cRestoreList.Login. A thrown exception becomes false, so the
        /// caller caches a failed login, and it is logged only when bLogError is true.
        /// </summary>
        private bool DoLogin(bool bLogError)
        {
            try
            {
                return cRestoreList.Login();
            }
            catch (System.Exception ex)
            {
                if (bLogError == true)
                    Manager.WriteLog("Login failed, Error: " + ex.Message, 0);
                return false;
            }
        }

        /// <summary>
        /// Always writes the text to the log at level 0, and shows it in lstStatus only when not
        /// silent.
        /// </summary>
        private void AddStatus(string sText)
        {
            if (bSilentInterface == false)
                lstStatus.Items.Add(sText);
            Manager.WriteLog(sText, 0);
        }

        // Reads key=value under [section] of an ini file; the default when the file, section or key is absent.
        private string GetIniFileString(string sFile, string sSection, string sKey, string sDefault)
        {
            // A missing file gives the default for every key, which is how the built-in texts
            // survive a wrong path.
            if (System.IO.File.Exists(sFile) == false)
                return sDefault;
            string sCurrent = "";
            foreach (string sLine in System.IO.File.ReadAllLines(sFile))
            {
                string sText = sLine.Trim();
                int iEquals = sText.IndexOf('=');
                // A bracketed line switches the current section. For example, "[ Restore ]" sets
                // it to "Restore", which still matches "restore" because the comparison ignores
                // case.
                if (sText.StartsWith("[") && sText.EndsWith("]"))
                    sCurrent = sText.Substring(1, sText.Length - 2).Trim();
                else if (iEquals > 0 && string.Compare(sCurrent, sSection, true) == 0 && string.Compare(sText.Substring(0, iEquals).Trim(), sKey, true) == 0)
                    return sText.Substring(iEquals + 1).Trim();
            }
            return sDefault;
        }

        private void UpdateProgressItem(RestoreClass cItem)
        {
            // Finds the item's row by its position in the list, so rows line up with list order.
            UpdateProgressRow(cRestoreList.IndexOf(cItem));
        }

        private void UpdateAllItems()
        {
            // Rewrites rows 0 to Count - 1; the rows only change when the text differs.
            for (int iIndex = 0; iIndex < cRestoreList.Count; iIndex++)
                UpdateProgressRow(iIndex);
        }

        // Shows the item at iIndex and its state in the progress list.
        private void UpdateProgressRow(int iIndex)
        {
            // Each row reads "SubFolder/FileName", four spaces, then State, for example
            // "docs/a.zip    Restored".
            RestoreClass cItem = cRestoreList[iIndex];
            string sText = cItem.SubFolder + "/" + cItem.FileName + "    " + cItem.State;
            // Pads with empty rows up to iIndex; for index 3 with one row present, three blanks
            // are added before row 3 is set.
            while (lstProgress.Items.Count <= iIndex)
                lstProgress.Items.Add("");
            // Only changed rows are rewritten, so the full refresh on every pass leaves unchanged
            // rows alone.
            if (lstProgress.Items[iIndex].ToString() != sText)
                lstProgress.Items[iIndex] = sText;
        }

        // Extracts the item at the extract count: its base archive, if any, then its own over it.
        private void StartRestore()
        {
            // ExtractCount has already been raised by the caller, so a count of 1 selects item 0.
            RestoreClass cItem = cRestoreList[cRestoreList.ExtractCount - 1];
            // All archives of a store land in one folder under RestoreFolder; an empty StoreName
            // makes Path.Combine return RestoreFolder itself.
            string sFolder = System.IO.Path.Combine(cRestoreList.RestoreFolder, cItem.StoreName);
            try
            {
                // When the item has a base archive, it is unpacked first and the item's own
                // archive second, into the same folder.
                if (cItem.BaseFileName != "")
                    Xceed.Zip.QuickZip.Unzip(cItem.LocalBaseFile, sFolder, true, true);
                Xceed.Zip.QuickZip.Unzip(cItem.LocalFile, sFolder, true, true);
                cItem.State = "Restored";
                // Exactly one of the two counters rises per call, which is what lets the restore
                // totals catch up with the download totals.
                cRestoreList.RestoreDoneCount++;
            }
            catch (System.Exception ex)
            {
                Manager.WriteLog("Error restoring " + cItem.FileName + ", Error: " + ex.Message, 0);
                cItem.State = "Restore failed";
                // A failed unzip still counts as handled, so the completion check can still be met
                // with errors.
                cRestoreList.RestoreErrorCount++;
            }
        }

        // Hands each restored mail store to the mail server.
        private void ExchangeRestore()
        {
            // Handles every eligible item in one synchronous pass, so in interactive mode the UI
            // thread waits for the mail server throughout.
            foreach (RestoreClass cItem in cRestoreList)
            {
                // Only items with a store name whose extraction succeeded are handed over; failed
                // or plain-file items keep their state.
                if (cItem.StoreName != "" && cItem.State == "Restored")
                {
                    if (ExchangeServer.RestoreStore(cItem.StoreName, System.IO.Path.Combine(cRestoreList.RestoreFolder, cItem.StoreName)) == true)
                    {
                        cItem.State = "Mail store restored";
                    }
                    else
                    {
                        cItem.State = "Mail store refused";
                        // Stays set for the rest of the control's life, because nothing here
                        // clears it.
                        hasExchangeRestoreErrors = true;
                    }
                }
            }
            // Cleared only after every item is handled, which lets a later pass recheck
            // ExchRestoreCount and finish.
            bExchRestoreinProgress = false;
        }

        /// <summary>
        /// Hands the same FileEventArgs to every handler; nothing is raised when no handler is
        /// attached.
        /// </summary>
        protected virtual void OnFileInfoRequested(FileEventArgs e)
        {
            if (FileInfoRequested != null)
                FileInfoRequested(this, e);
        }

        /// <summary>
        /// Raised from both the timer and the silent loop, after logout and release of the FTP
        /// component.
        /// </summary>
        protected virtual void OnCancelled(System.EventArgs e)
        {
            if (Cancelled != null)
                Cancelled(this, e);
        }

        /// <summary>
        /// Nothing is raised when no handler is attached; being virtual, a derived control can
        /// override it.
        /// </summary>
        protected virtual void OnRestoreFinished()
        {
            if (RestoreFinished != null)
                RestoreFinished(this, System.EventArgs.Empty);
        }
    }
}
