/*
 * Writes a list of external parameters into a temporary shared parameter file and binds them to
 * the given categories of a document. It then switches back to the earlier shared parameter file
 * and deletes the temporary one. The constructor calls SaveActiveSharedParameterFile, and the
 * restore step later reads GetOldSharedParameterFile. An instance should therefore be built before
 * the temporary file is set. SetValue is a separate static helper that writes a boxed value to a
 * Revit parameter through the Set overload chosen by the value kind.
 */
using Autodesk.Revit.DB;
using CalviRen.sharedParameter.interfaces;
using CalviRen.utils;
using System.Collections.Generic;



namespace CalviRen.sharedParameter
{
    public class ParameterIO : IParameterIO
    {
        private Document _doc;

        private List<ExternalParameter> _parameters;

        private ICollection<Category> _categories;

        /// <summary>
        /// Selects which Set overload SetValue calls.
        /// </summary>
        public enum ParameterValueType { ID, INT, DOUBLE, STRING }

        ISharedParameterIO _sharedParameterIO;

        public ParameterIO(Document doc, List<ExternalParameter> parameters, ICollection<Category> categories)
        {
            _doc = doc;
            _parameters = parameters;
            _categories = categories;
            _sharedParameterIO = new SharedParameterIO(doc.Application);
            _sharedParameterIO.SaveActiveSharedParameterFile();
        }

        public void AddParametersToCategories(string definitionGroupName, string pathOfNewDefinitionFile)
        {
            DefinitionFile definitionFile = CreateDefinitionFile(pathOfNewDefinitionFile);

            ISharedParameterFileWriter sharedParameterFileWriter = new SharedParameterFileWriter(_doc.Application, definitionFile);
            sharedParameterFileWriter.WriteExternalParametersToDefinitionFile(_parameters, definitionGroupName);

            ISharedParameterBinder binder = new SharedParameterBinder(_doc, definitionFile, definitionGroupName, _categories);
            binder.BindDefinitionsToCategorySet();

            // restore the old shared parameter file if the path is not null
            if (_sharedParameterIO.GetOldSharedParameterFile() != null) _sharedParameterIO.SetSharedParameterFile(_sharedParameterIO.GetOldSharedParameterFile());

            // delete the new shared parameter file if it exists
            if (System.IO.File.Exists(pathOfNewDefinitionFile)) System.IO.File.Delete(pathOfNewDefinitionFile);
        }

        private DefinitionFile CreateDefinitionFile(string path)
        {
            // Stops with an exception here, because the writer and binder below need a definition
            // file opened from this path.
            if (!_sharedParameterIO.CreateEmptySharedParameterFile(path)) throw new System.Exception("The shared parameter file could not be created: " + path);
            DefinitionFile definitionFile = _sharedParameterIO.SetSharedParameterFile(path);
            return definitionFile;
        }

        /// <summary>
        /// Does nothing for a null parameter. The value must hold the exact boxed type, because an
        /// unboxing cast needs it: for example, a boxed int passed with DOUBLE throws on
        /// (double)value.
        /// </summary>
        public static void SetValue(Parameter parameter, object value, ParameterValueType valueType)
        {
            if (parameter != null)
            {
                switch (valueType)
                {
                    case ParameterValueType.ID: parameter.Set(value as ElementId); break;
                    case ParameterValueType.DOUBLE: parameter.Set((double)value); break;
                    case ParameterValueType.STRING: parameter.Set((string)value); break;
                    case ParameterValueType.INT: parameter.Set((int)value); break;
                }
            }
        }
    }
}
