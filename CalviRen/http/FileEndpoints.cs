/*
 * Wraps the backend's file and timestamp routes. DownloadRevitFiles posts the local file list to
 * the sync route and downloads each listed file through its signed URL into the local folder. It
 * then returns the answer so the caller can handle the deleted files. Get turns a response without
 * data into an exception that carries the status and the message.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using CalviRen.dtos;
using TalteNex.Basics.http;

namespace CalviRen.http
{
    public static class FileEndpoints
    {
        public static async Task<FileSyncData> DownloadRevitFiles(string mainFileDirectory, string localDirectory, FileMetaDataPayload payload)
        {
            // mainFileDirectory is appended to the route as it is, slashes included.
            HttpResponse<FileSyncData> response = await HttpBase.Post<FileMetaDataPayload, FileSyncData>("galnerel/revit-files/sync/" + mainFileDirectory, payload);
            // Null data counts as failure whatever the status code, so nothing is downloaded.
            if (response.Data == null)
                throw new Exception($"GALNEREL backend: {response.StatusCode} {response.Message}");

            using (WebClient client = new WebClient())
            {
                foreach (FileMetaData file in response.Data.FilesToDownload)
                {
                    string path = Path.Combine(localDirectory, file.Name);
                    // Names may contain subfolders, so the target folder is created first.
                    // CreateDirectory does nothing if the folder exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // Downloads run one after another on a single WebClient, which does not allow
                    // concurrent operations. A failing download throws and leaves the files
                    // already written in place.
                    await client.DownloadFileTaskAsync(file.SignedUrl, path);
                }
            }

            return response.Data;
        }

        public static async Task<ArticleModificationTimestamp[]> GetDataModificationTimestamps()
        {
            return await Get<ArticleModificationTimestamp[]>("galnerel/product-data/timestamps");
        }

        public static async Task<FileMetaData[]> GetFileMetadata(string directory)
        {
            return await Get<FileMetaData[]>("galnerel/revit-files/metadata/" + directory);
        }

        /// <summary>
        /// Internal so GalnerelService can fetch product data with the same failure handling.
        /// </summary>
        internal static async Task<R> Get<R>(string route)
        {
            HttpResponse<R> response = await HttpBase.Get<R>(route);
            if (response.Data == null)
                throw new Exception($"GALNEREL backend: {response.StatusCode} {response.Message}");

            return response.Data;
        }
    }
}
