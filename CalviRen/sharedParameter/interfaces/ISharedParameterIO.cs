/*
 * Contract for shared parameter file handling: creating an empty file, making a path the active
 * file, saving it, returning the previous file, and finding a definition group by name.
 */
using Autodesk.Revit.DB;

namespace CalviRen.sharedParameter.interfaces
{
    public interface ISharedParameterIO
    {
        bool CreateEmptySharedParameterFile(string path);
        DefinitionFile SetSharedParameterFile(string path);
        void SaveActiveSharedParameterFile();
        string GetOldSharedParameterFile();
        DefinitionGroup GetExistingDefinitionGroupByName(DefinitionFile definitionFile, string groupName);
    }
}
