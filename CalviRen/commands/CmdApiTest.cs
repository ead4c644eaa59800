/*
 * Test command that configures authentication with the client id and secret from local settings,
 * then syncs a local folder of Revit family files with a remote store on a background task. The
 * task gets an access token and gathers metadata of the local .rfa and .csv files under
 * data\GARSATRO next to the add-in assembly. It sends that metadata to
 * FileEndpoints.DownloadRevitFiles and deletes the files the answer lists as deleted.
 */
using System;
using System.Threading.Tasks;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CalviRen.auth;
using CalviRen.dtos;
using CalviRen.http;
using static TalteNex.Basics.auth.Auth;

namespace CalviRen.commands
{
    [Transaction(TransactionMode.Manual)]
    public class CmdApiTest : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Document doc = uidoc.Document;

            Settings settings = GalnerelService.GetSettingsFromLocalFile();
            TalteNex.Basics.auth.M2M.AuthConfig = new TalteNex.Basics.auth.AuthConfig(
                apiHost: settings.ApiHost,
                baseRoute: null,
                clientId: settings.ClientId,
                clientSecret: settings.ClientSecret,
                scopes: "galnerel_product_data_read galnerel_revit_file_read galnerel_revit_file_write galnerel_revit_file_delete galnerel_plugin_version_read",
                vault: null);

            // The task is not awaited: Execute returns Succeeded at once while the sync runs on a
            // thread-pool thread, so a failure inside it does not change the command result.
            Task.Run(async () =>
            {
                await TalteNex.Basics.auth.Auth.AquireAccessToken();

                string pathToData = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "data");

                string mainFileDirectory = "RevitFamilies/2023/GARSATRO";
                string downloadFolder = "GARSATRO";
                // If the folder does not exist yet this yields null, and that null is sent as
                // LocalFiles.
                FileMetaData[] localFiles = FileMetaData.GetFileMetaDataOfDirectory(pathToData + $"\\{downloadFolder}", [".rfa", ".csv"]);

                // Get files to download and files to delete from system
                FileSyncData fileSyncData = await FileEndpoints.DownloadRevitFiles(mainFileDirectory, pathToData + $"\\{downloadFolder}", new FileMetaDataPayload { LocalFiles = localFiles });
                RemoveFilesFromSystem(fileSyncData.DeletedFiles, pathToData + $"\\{downloadFolder}");
            });

            return Result.Succeeded;
        }

        /// <summary>
        /// The base folder gets a trailing separator so the prefix test cannot match a sibling such
        /// as GARSATRO2. Each name is resolved to a full path first, so ..\x.rfa under
        /// C:\data\GARSATRO\ becomes C:\data\x.rfa, fails the test and is skipped. Files that no
        /// longer exist are skipped as well.
        /// </summary>
        internal static void RemoveFilesFromSystem(FileMetaData[] filesToDelete, string directory)
        {
            string baseDirectory = System.IO.Path.GetFullPath(directory);
            if (!baseDirectory.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                baseDirectory += System.IO.Path.DirectorySeparatorChar;

            foreach (FileMetaData file in filesToDelete) 
            {
                string path = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseDirectory, file.Name));
                if (!path.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (System.IO.File.Exists(path))
                    System.IO.File.Delete(path);
            }
        }
    }
}
