/*
 * Static state read across the add-in: the product model, which
 * GalnerelService.CheckWhetherLocalDataIsOutdated replaces when backend data is newer, and the
 * Revit document whose project information it checks. Setup reads the local settings file and
 * stores its values as M2M.AuthConfig, so it has to run before code that depends on that
 * configuration.
 */
using Autodesk.Revit.DB;
using CalviRen.garsatroProductModel;
using CalviRen.http;
using TalteNex.Basics.auth;

namespace CalviRen.auth
{
    public static class Config
    {
        public static ICableTrayProductModel ProductModel { get; set; }

        public static Document Document { get; set; }

        public static void Setup()
        {
            Settings settings = GalnerelService.GetSettingsFromLocalFile();
            M2M.AuthConfig = new AuthConfig(settings.ApiHost, null, settings.ClientId, settings.ClientSecret, settings.Scopes, null);
        }
    }
}
