/*
 * Relative paths to the data files; each one is built from DATA at type initialization, so
 * reassigning DATA later leaves them unchanged.
 */
namespace CalviRen
{
    public abstract class PathReferences
    {
        public static string DATA = "data\\";
        public static string SCHEDULE_TEMPLATE = DATA + "ScheduleTemplate.rvt";
        public static string PRODUCT_DATA = DATA + "ProductData.json";
        public static string BACKUP_LADDER = DATA + "BackUpLadder.rvt";
        public static string FITTINGS = DATA + "GARSATRO\\";
        public static string SETTINGS = DATA + "Settings.json";
    }
}
