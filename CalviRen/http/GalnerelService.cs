/*
 * Connects local data with the backend. It reads the settings file, fetches product data, and
 * mirrors the family files of one remote folder into the local fittings folder. It also decides
 * whether the open document's last data sync predates a backend change. Local paths are resolved
 * next to the executing assembly. CheckWhetherLocalDataIsOutdated compares the sync time stored in
 * the project information with per-article modification times. When any article is newer, it
 * replaces Config.ProductModel with freshly fetched data.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CalviRen.auth;
using CalviRen.commands;
using CalviRen.dtos;
using CalviRen.garsatroProductModel;
using CalviRen.sharedParameter;
using TalteNex.Basics.io;

namespace CalviRen.http
{
    public static class GalnerelService
    {
        /// <summary>
        /// The remote folder whose files are mirrored into the local fittings folder.
        /// </summary>
        private const string REVIT_FAMILIES = "RevitFamilies/2023/GARSATRO";

        public static Settings GetSettingsFromLocalFile()
        {
            return JsonIO.ReadJsonFile<Settings>(GetDataPath(PathReferences.SETTINGS));
        }

        public static async Task<CableTrayProductCollection> FetchGARSATROProductData()
        {
            return await FileEndpoints.Get<CableTrayProductCollection>("galnerel/product-data");
        }

        public static async Task SyncGARSATROFiles()
        {
            string directory = GetDataPath(PathReferences.FITTINGS);
            FileMetaData[] localFiles = FileMetaData.GetFileMetaDataOfDirectory(directory, [".rfa", ".csv"]) ?? [];
            // The answer lists the files to fetch, which are written below directory, and the
            // files to remove.
            FileSyncData fileSyncData = await FileEndpoints.DownloadRevitFiles(REVIT_FAMILIES, directory, new FileMetaDataPayload { LocalFiles = localFiles });
            // Local files are removed only after every download has finished. If a download fails,
            // it throws first and nothing is removed.
            CmdApiTest.RemoveFilesFromSystem(fileSyncData.DeletedFiles, directory);
        }

        public static async Task<bool> CheckWhetherLocalDataIsOutdated()
        {
            // A missing document, missing project information or a missing LastDataSync parameter
            // all count as up to date, and no request is made.
            if (Config.Document?.ProjectInformation?.LookupParameter("LastDataSync") == null)
                return false;

            string lastDataSync = ProjectInfoService.GetDocumentMetadata(Config.Document, "LastDataSync");
            // An empty stored value likewise counts as up to date.
            if (string.IsNullOrEmpty(lastDataSync))
                return false;

            // written as DateTime.UtcNow.ToString()
            DateTime lastSync = DateTime.SpecifyKind(DateTime.Parse(lastDataSync), DateTimeKind.Utc);
            // lastSync was parsed in the current culture and only relabelled as UTC, so its clock
            // value is not shifted. Text that does not parse throws FormatException. Each backend
            // timestamp is converted to UTC before the comparison.
            ArticleModificationTimestamp[] timestamps = await FileEndpoints.GetDataModificationTimestamps();
            // A single article changed after the last sync is enough to refresh. An empty
            // timestamp array means up to date.
            if (!timestamps.Any(t => t.Timestamp.ToUniversalTime() > lastSync))
                return false;

            // Only Collection is set on the new model, so every other member keeps the
            // CableTrayProductModel default.
            Config.ProductModel = new CableTrayProductModel { Collection = await FetchGARSATROProductData() };
            return true;
        }

        // native separators, so that the local file names begin with the synced folder's name
        private static string GetDataPath(string pathReference)
        {
            // For example, "Data\Fittings" becomes "Data/Fittings" where the separator is '/'.
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), pathReference.Replace('\\', Path.DirectorySeparatorChar));
        }
    }
}
