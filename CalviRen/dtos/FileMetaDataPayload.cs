/*
 * Request body wrapping the client's list of local file metadata, with a ToString that lists the
 * names (e.g. "LocalFiles: [a.rfa, b.csv, ]"), plus a name-and-timestamp pair type.
 */
using System;

namespace CalviRen.dtos
{
    public class FileMetaDataPayload
    {
        public FileMetaData[] LocalFiles { get; set; }

        public override string ToString()
        {
            string info = "LocalFiles: [";
            foreach (FileMetaData fileInfo in LocalFiles)
                info += fileInfo.Name + ", ";
            info += "]";

            return info;
        }
    }

    public class FileModificationTimestamp
    {
        public string Name { get; set; }
        public DateTime LastModified { get; set; }
    }
}
