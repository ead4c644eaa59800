/*
 * Reads, writes and creates text parameters on the document's Project Information element.
 * Creating a parameter takes several steps. It records the user's active shared parameter file,
 * creates an empty ProjectInfo.txt next to the project (or in the temp folder for an unsaved
 * project), and makes that file active. It then defines and binds the parameter in one transaction
 * and switches back to the recorded file when one was recorded. Setting a value opens its own
 * transaction, so no other transaction may be open on the document at that moment.
 */
using Autodesk.Revit.DB;
using CalviRen.sharedParameter.interfaces;
using CalviRen.utils;
using System;

namespace CalviRen.sharedParameter
{
    public abstract class ProjectInfoService
    {
        public static void SetDocumentMetadata(Document doc, string parameterName, object value, ParameterIO.ParameterValueType parameterType)
        {
            using (Transaction t = new Transaction(doc, "Set Document Metadata Value"))
            {
                t.Start();

                ProjectInfo projectInfo = doc.ProjectInformation;
                Parameter param = projectInfo.LookupParameter(parameterName);
                // A missing or read-only parameter is skipped without notice, and the transaction
                // still commits.
                if (param != null && !param.IsReadOnly) ParameterIO.SetValue(param, value, parameterType);

                t.Commit();
            }
        }

        public static void CreateProjectInfoParameter(Document doc, string parameterName)
        {
            // Returns early when Project Information already has a parameter with this name, so
            // repeated calls do not define it again.
            if (ParameterExists(doc, parameterName)) return;

            ISharedParameterIO sharedParamIO = new SharedParameterIO(doc.Application);
            sharedParamIO.SaveActiveSharedParameterFile();
            string definitionFilePath = GetPathOfDefinitionFile(doc, "ProjectInfo.txt");
            // File.Create truncates any existing ProjectInfo.txt at this path, so the definition
            // file always starts empty.
            if (!sharedParamIO.CreateEmptySharedParameterFile(definitionFilePath)) throw new Exception("The shared parameter file could not be created: " + definitionFilePath);
            sharedParamIO.SetSharedParameterFile(definitionFilePath);

            using (Transaction t = new Transaction(doc, "Create Project Info Parameter"))
            {
                t.Start();

                DefinitionFile defFile = doc.Application.OpenSharedParameterFile();
                if (defFile == null) throw new Exception("No shared parameter file found.");


                // Creating the group cannot collide with an existing one, because the file was
                // just emptied.
                DefinitionGroup defGroup = defFile.Groups.Create("ProjectInfo");
                ExternalDefinitionCreationOptions opt = new ExternalDefinitionCreationOptions(parameterName, SpecTypeId.String.Text);
                Definition def = defGroup.Definitions.Create(opt);

                CategorySet cats = new CategorySet();
                // Binding to Project Information alone makes this an instance parameter of that
                // single element.
                cats.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_ProjectInformation));
                InstanceBinding binding = new InstanceBinding(cats);
                doc.ParameterBindings.Insert(def, binding);

                t.Commit();
            }

            // restore the user's shared parameter file
            if (sharedParamIO.GetOldSharedParameterFile() != null) sharedParamIO.SetSharedParameterFile(sharedParamIO.GetOldSharedParameterFile());
        }

        public static string GetDocumentMetadata(Document doc, string parameterName)
        {
            ProjectInfo projectInfo = doc.ProjectInformation;
            Parameter param = projectInfo.LookupParameter(parameterName);
            return RevitUtils.GetParameterValue(param);
        }

        private static bool ParameterExists(Document doc, string parameterName)
        {
            ProjectInfo projectInfo = doc.ProjectInformation;
            Parameter param = projectInfo.LookupParameter(parameterName);
            return param != null;
        }

        private static string GetPathOfDefinitionFile(Document doc, string defFileName)
        {
            // An unsaved document has an empty PathName, so the file goes to the system temp
            // folder instead.
            if (string.IsNullOrEmpty(doc.PathName)) return System.IO.Path.Combine(System.IO.Path.GetTempPath(), defFileName);
            // Removes the text after the last backslash and keeps the separator. For example,
            // C:\proj\a.rvt gives C:\proj\ProjectInfo.txt.
            string[] parts = doc.PathName.Split('\\');
            string lastPart = parts[parts.Length - 1];

            string pathOfActiveDocument = doc.PathName.Remove(doc.PathName.Length - lastPart.Length, lastPart.Length);
            return pathOfActiveDocument + defFileName;
        }
    }
}
