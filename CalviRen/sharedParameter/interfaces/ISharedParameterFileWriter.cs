/*
 * Contract that writes external parameters under a group name into a shared parameter file and
 * returns the resulting definitions.
 */
using Autodesk.Revit.DB;
using CalviRen.utils;
using System.Collections.Generic;

namespace CalviRen.sharedParameter.interfaces
{
    public interface ISharedParameterFileWriter
    {
        ICollection<ExternalDefinition> WriteExternalParametersToDefinitionFile(List<ExternalParameter> parameters, string groupname);
    }
}
