// Stand-in for Xceed Zip for .NET, which no registry here serves: only the unzip call that the
// restore's extract makes, handed on to System.IO.Compression.
using System.IO;
using System.IO.Compression;

namespace Xceed.Zip
{
    public static class QuickZip
    {
        public static void Unzip(string sZipFileName, string sDestinationFolder, bool bReplaceExistingFiles, bool bPreservePaths)
        {
            using (ZipArchive cArchive = ZipFile.OpenRead(sZipFileName))
            {
                foreach (ZipArchiveEntry cEntry in cArchive.Entries)
                {
                    string sPath = Path.Combine(sDestinationFolder, bPreservePaths ? cEntry.FullName : cEntry.Name);
                    Directory.CreateDirectory(Path.GetDirectoryName(sPath));
                    if (cEntry.Name != "")
                    {
                        cEntry.ExtractToFile(sPath, bReplaceExistingFiles);
                    }
                }
            }
        }
    }
}
