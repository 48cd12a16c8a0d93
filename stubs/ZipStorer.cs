// Stand-in for the ZipStorer source file (a small zip reader/writer class that the program compiled in).
// Only what the program uses is here (Open for reading, ReadCentralDir, ExtractFile, Close),
// handed on to the framework's System.IO.Compression.ZipArchive.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace dalsavan
{
    public class ZipStorer
    {
        public struct ZipFileEntry
        {
            public string FilenameInZip;
        }

        private ZipArchive archive;

        public static ZipStorer Open(string filename, FileAccess access)
        {
            ZipStorer zip = new ZipStorer();
            FileStream fs = new FileStream(filename, FileMode.Open, access);
            zip.archive = new ZipArchive(fs, access == FileAccess.Read ? ZipArchiveMode.Read : ZipArchiveMode.Update);
            return zip;
        }

        public List<ZipFileEntry> ReadCentralDir()
        {
            List<ZipFileEntry> liste = new List<ZipFileEntry>();
            foreach (ZipArchiveEntry e in archive.Entries)
            {
                ZipFileEntry z;
                z.FilenameInZip = e.FullName;
                liste.Add(z);
            }
            return liste;
        }

        public bool ExtractFile(ZipFileEntry entry, string filename)
        {
            ZipArchiveEntry e = archive.GetEntry(entry.FilenameInZip);
            if (e == null) return false;
            // dossier dans l'archive : rien a extraire
            if (entry.FilenameInZip.EndsWith("/")) return true;
            using (Stream src = e.Open())
            using (FileStream dst = new FileStream(filename, FileMode.Create, FileAccess.Write))
                src.CopyTo(dst);
            return true;
        }

        public void Close()
        {
            archive.Dispose();
        }
    }
}
