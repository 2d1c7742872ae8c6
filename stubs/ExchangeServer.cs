// Stand-in for the Exchange mail server, which cannot run here: it takes a restored mail store
// whose folder holds files and refuses an empty one.
using System.IO;

namespace Restore.UIControls
{
    public static class ExchangeServer
    {
        public static bool RestoreStore(string sStoreName, string sStoreFolder)
        {
            return Directory.Exists(sStoreFolder) && Directory.GetFiles(sStoreFolder, "*", SearchOption.AllDirectories).Length > 0;
        }
    }
}
