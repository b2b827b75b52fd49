using System.IO;
using System.IO.Compression;

namespace BB2StatsLib.Helpers
{
    public static class Zipper
    {
        /// <summary>
        /// A .bbrz replay is a zip whose one entry is the replay XML.
        /// Returns the path of a temp file holding that XML.
        /// </summary>
        public static string UnzipReplay(string replayFile)
        {
            string xmlFile = Path.GetTempFileName();
            using (ZipArchive zip = ZipFile.OpenRead(replayFile))
            {
                zip.Entries[0].ExtractToFile(xmlFile, true);
            }
            return xmlFile;
        }
    }
}
