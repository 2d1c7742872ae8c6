/*
 * Keeps the files to restore and fetches each archive, or the base archive it builds on, into a
 * fresh temporary folder through WebClient, which treats folder, http and ftp locations alike.
 * Three separate cursors hand out items for restoring, for base downloads and for own downloads. A
 * download reads the shared RestoreClass field and the folders set by UpdateLocations, so the
 * caller sets both before queuing RestoreBaseFTP or RestoreFTP. Each download updates the item's
 * State and one of the done or error counters, then clears DownloadinProgress.
 */
using System;
using System.IO;
using System.Net;

namespace Restore.UIControls
{
    /// <summary>
    /// One file to restore: its archive at Location/SubFolder/FileName and, for an incremental
    /// backup, the base archive it builds on beside it. An item with a StoreName is a mail store.
    /// </summary>
    public class RestoreClass
    {
        public string SubFolder, FileName, BaseFileName, StoreName;
        /// <summary>
        /// ExchRestoreCount matches State against the exact text "Restored".
        /// </summary>
        public string State = "Waiting";
        public string LocalFile, LocalBaseFile;

        public RestoreClass(string sSubFolder, string sFileName, string sBaseFileName, string sStoreName)
        {
            SubFolder = sSubFolder;
            FileName = sFileName;
            BaseFileName = sBaseFileName;
            StoreName = sStoreName;
        }
    }

    /// <summary>
    /// The files to restore and where they are stored: a folder, cloud storage (http) or the
    /// backup server (ftp). Downloads run one at a time on the thread pool.
    /// </summary>
    public class RestoreList : System.Collections.Generic.List<RestoreClass>
    {
        public string Location = "", UserName = "anonymous", Password = "", RestoreFolder = "";
        public int DownloadDoneCount, DownloadErrorCount, BaseDownloadDoneCount, BaseDownloadErrorCount;
        public int RestoreDoneCount, RestoreErrorCount, ExtractCount;
        public volatile bool DownloadinProgress;
        public bool bSkipServerAuth;
        public RestoreClass RestoreClass;
        /// <summary>
        /// Each cursor only moves forward and none is ever reset, so each list can be walked once
        /// per cursor.
        /// </summary>
        private int iNextFile, iNextBase, iNextDownload;
        private bool bConnected;
        private string sRemoteFolder, sLocalFolder;
        /// <summary>
        /// A new GUID per list keeps its downloads apart from other lists in the temp folder.
        /// </summary>
        private string sDownloadFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private WebClient cClient;

        public bool bCloud
        {
            get { return Location.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || Location.StartsWith("https://", StringComparison.OrdinalIgnoreCase); }
        }

        public bool bLocal
        {
            // Any location that is not http, https or ftp counts as local, an empty one included.
            get { return bCloud == false && Location.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase) == false; }
        }

        public int BaseCount
        {
            // Base names "", "a.zip" and "b.zip" give a count of 2.
            get { return FindAll(cItem => cItem.BaseFileName != "").Count; }
        }

        public RestoreClass getNextFile()
        {
            // Each call consumes one item and returns null once all have been handed out.
            return iNextFile < Count ? this[iNextFile++] : null;
        }

        public RestoreClass getNextBaseDownload()
        {
            // Base names "", "x" and "" give the second item first, then null.
            while (iNextBase < Count && this[iNextBase].BaseFileName == "")
                iNextBase++;
            return iNextBase < Count ? this[iNextBase++] : null;
        }

        public RestoreClass getNextDownload()
        {
            return iNextDownload < Count ? this[iNextDownload++] : null;
        }

        public void UpdateLocations(string sSubFolder, string sStoreName)
        {
            string sLocation = bLocal ? new Uri(Path.GetFullPath(Location)).AbsoluteUri : Location;
            // Trimming the slash avoids a double slash when Location already ends in one.
            sRemoteFolder = sLocation.TrimEnd('/') + "/" + sSubFolder;
            // Path.Combine skips an empty store name, so ordinary files land directly under the
            // subfolder.
            sLocalFolder = Path.Combine(sDownloadFolder, sSubFolder, sStoreName);
        }

        public void RestoreBaseFTP(object state)
        {
            Download(true);
        }

        public void RestoreFTP(object state)
        {
            Download(false);
        }

        // Downloads the base or the own archive of the current item and counts it done or failed.
        private void Download(bool bBase)
        {
            // The item is read once, so reassigning RestoreClass mid-download does not change
            // where this result is recorded.
            RestoreClass cItem = RestoreClass;
            string sFile = bBase ? cItem.BaseFileName : cItem.FileName;
            string sLocal = Path.Combine(sLocalFolder, sFile);
            try
            {
                Directory.CreateDirectory(sLocalFolder);
                // One client with the credentials is reused until ReleaseFTPComponent disposes it.
                if (cClient == null)
                {
                    cClient = new WebClient();
                    cClient.Credentials = new NetworkCredential(UserName, Password);
                }
                cClient.DownloadFile(new Uri(sRemoteFolder + "/" + sFile), sLocal);
                if (bBase)
                {
                    cItem.LocalBaseFile = sLocal;
                    BaseDownloadDoneCount++;
                }
                else
                {
                    cItem.LocalFile = sLocal;
                    DownloadDoneCount++;
                }
                cItem.State = bBase ? "Base downloaded" : "Downloaded";
            }
            catch (System.Exception ex)
            {
                // Level 0 is written at every LogLevel of 0 or more.
                Manager.WriteLog("Error downloading " + sRemoteFolder + "/" + sFile + ", Error: " + ex.Message, 0);
                if (bBase)
                    BaseDownloadErrorCount++;
                else
                    DownloadErrorCount++;
                cItem.State = bBase ? "Base download failed" : "Download failed";
            }
            // Cleared after success and failure alike, so a waiting caller is never left blocked.
            DownloadinProgress = false;
        }

        public void IncrementExtractCount()
        {
            ExtractCount++;
        }

        // Restored mail stores not yet handed to the mail server.
        public int ExchRestoreCount()
        {
            // Only mail store items count, and only while their State is still "Restored".
            return FindAll(cItem => cItem.StoreName != "" && cItem.State == "Restored").Count;
        }

        // Local and cloud storage need no login; the server is asked for its folder with the credentials.
        public bool Login()
        {
            if (bLocal == false && bCloud == false)
            {
                WebRequest cRequest = WebRequest.Create(Location);
                cRequest.Method = WebRequestMethods.Ftp.ListDirectory;
                cRequest.Credentials = new NetworkCredential(UserName, Password);
                // A wrong login or an unreachable server throws here, so bConnected stays false
                // and the exception reaches the caller.
                cRequest.GetResponse().Close();
                bConnected = true;
            }
            // Failure shows only as an exception; a normal return is always true.
            return true;
        }

        public bool FTPConnected()
        {
            return bConnected;
        }

        public void Logout()
        {
            bConnected = false;
        }

        public void ReleaseFTPComponent()
        {
            if (cClient != null)
                cClient.Dispose();
            // The next download then creates a fresh client.
            cClient = null;
        }
    }
}
