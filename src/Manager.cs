using System;

namespace Restore.UIControls
{
    /// <summary>
    /// State shared by the host and the restore control: the log and the flags the host sets.
    /// </summary>
    public static class Manager
    {
        public static string LogFile = "Restore.log";
        // A line is written when its level is at most this setting.
        public static int LogLevel = 1;
        public static volatile bool ProcessCancelled;
        public static volatile bool CanClose;
        public static volatile bool bBlockingDecryption;
        public static volatile bool bSysStateRestoreCompleted;
        private static object cLock = new object();

        public static void WriteLog(string sMessage, int iLevel)
        {
            if (iLevel <= LogLevel)
            {
                lock (cLock)
                {
                    System.IO.File.AppendAllText(LogFile, System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + sMessage + System.Environment.NewLine);
                }
            }
        }
    }
}
