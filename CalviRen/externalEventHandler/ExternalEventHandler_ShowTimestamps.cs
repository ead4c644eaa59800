/*
 * Fetches data modification timestamps and remote family file metadata into static fields. Execute
 * stores the active document and starts two independent, unawaited tasks. Each field is therefore
 * filled whenever its own request finishes, in no fixed order and after Execute has returned.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CalviRen.dtos;
using CalviRen.http;
using System;
using System.Threading.Tasks;

namespace CalviRen.externalEventHandler
{
    public class ExternalEventHandler_ShowTimestamps : IExternalEventHandler
    {
        public static ArticleModificationTimestamp[] DataTimestamps;
        public static FileMetaData[] FileMetadata;
        public static Autodesk.Revit.DB.Document Document;

        public void Execute(UIApplication uiApp)
        {
            Document = uiApp.ActiveUIDocument.Document;
            GetTimestamps();
        }
        public void GetTimestamps()
        {
            Task.Run(async () =>
            {
                DataTimestamps = await FileEndpoints.GetDataModificationTimestamps();
            });
            Task.Run(async () =>
            {
                FileMetadata = await FileEndpoints.GetFileMetadata("RevitFamilies/2023/GARSATRO");
            });
        }

        public string GetName()
        {
            return "ExternalEventHandler_ShowTimestamps";
        }
    }
}
