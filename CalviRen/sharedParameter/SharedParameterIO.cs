/*
 * Wraps the application's shared parameter file setting. It can create an empty file, switch the
 * active file, look up groups by name, and remember the previously active file so a caller can
 * switch back. The remembered path belongs to one instance, so SaveActiveSharedParameterFile and
 * GetOldSharedParameterFile must be called on the same object.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using CalviRen.sharedParameter.interfaces;
using System;
using System.IO;

namespace CalviRen.sharedParameter
{
    public class SharedParameterIO : ISharedParameterIO
    {
        Application app;
        private string oldSharedParameterFile;

        public SharedParameterIO(Application app)
        {
            this.app = app;
        }

        public bool CreateEmptySharedParameterFile(string path)
        {
            try
            {
                // File.Create truncates an existing file at this path.
                FileStream fileStream = File.Create(path);
                fileStream.Close();
                return true;
            }
            catch (Exception ex)
            {
                // Failures are only written to the console and signalled through the false return.
                Console.WriteLine(ex.Message);
            }

            return false;
        }

        public DefinitionFile SetSharedParameterFile(string path)
        {
            // Existence is checked before the application setting changes, so a bad path leaves
            // the current file active.
            if (!File.Exists(path)) throw new Exception("There was no valid shared parameter file selected!");
            app.SharedParametersFilename = path;
            return app.OpenSharedParameterFile();
        }

        public string GetActiveSharedParameterFile()
        {
            return app.OpenSharedParameterFile() != null ? app.OpenSharedParameterFile().Filename : null;
        }

        public void SaveActiveSharedParameterFile()
        {
            // The saved path is null when no file is active or the active file cannot be opened.
            oldSharedParameterFile = app.OpenSharedParameterFile() != null ? app.OpenSharedParameterFile().Filename : null;
        }

        public DefinitionGroup GetExistingDefinitionGroupByName(DefinitionFile definitionFile, string groupName)
        {
            DefinitionGroups groups = definitionFile.Groups;
            foreach (DefinitionGroup group in groups)
            {
                // Returns the first group whose name matches exactly, with case-sensitive
                // comparison.
                if (group.Name.Equals(groupName))
                {
                    return group;
                }
            }

            return null;
        }

        public string GetOldSharedParameterFile()
        {
            return oldSharedParameterFile;
        }
    }
}
