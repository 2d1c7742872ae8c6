/*
 * Declares the event delegate signatures used by the restore UI controls and the event-argument
 * classes they pass, only one of which carries any data.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;
using Xceed.Zip;

namespace Restore.UIControls
{
    /// <summary>
    /// Check and per-file restore-done events both use FileIDEventArgs, which declares no fields,
    /// so their handlers get nothing beyond the sender.
    /// </summary>
    public delegate void CheckEventHandler(object sender, FileIDEventArgs e);
    public delegate void RestoreDoneEventHandler(object sender, EventArgs e);
    public delegate void RestoreEventHandler(object sender, EventArgs e);
    public delegate void SearchEventHandler(object sender, SelectInfoEventArgs e);
    public delegate void FileRestoreDoneEventHandler(object sender, FileIDEventArgs e);
    public delegate void FileInfoEventHandler(object sender, FileEventArgs e);

    /// <summary>
    /// Carries the restore item whose file information is requested.
    /// </summary>
    public class FileEventArgs : System.EventArgs
    {
        public RestoreClass RestoreItem;

        /// <summary>
        /// Keeps the reference as given, with no null check, so RestoreItem may be null.
        /// </summary>
        public FileEventArgs(RestoreClass cItem)
        {
            RestoreItem = cItem;
        }
    }
    public class FileIDEventArgs : System.EventArgs
    {
    }
    public class SelectInfoEventArgs : System.EventArgs
    {
    }
}
