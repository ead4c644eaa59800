/*
 * Adds external parameter definitions to a shared parameter definition file. It creates the named
 * group when it is missing and reuses any definition already in that group under the same name.
 * New definitions take the parameter's name, type and GUID and are marked as not user-modifiable.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using CalviRen.sharedParameter.interfaces;
using CalviRen.utils;
using System.Collections.Generic;

namespace CalviRen.sharedParameter
{
    public class SharedParameterFileWriter : ISharedParameterFileWriter
    {
        private Application _app;
        private DefinitionFile _definitionFile;

        public SharedParameterFileWriter(Application app, DefinitionFile definitionFile)
        {
            _app = app;
            _definitionFile = definitionFile;
        }

        public ICollection<ExternalDefinition> WriteExternalParametersToDefinitionFile(List<ExternalParameter> parameters, string groupname)
        {
            ICollection<ExternalDefinition> definitions = new List<ExternalDefinition>();
            // The output keeps the input order with one entry per parameter. Repeated names in the
            // input return the same definition more than once, because later lookups find the one
            // created first.
            foreach (ExternalParameter param in parameters)
            {
                definitions.Add(CreateNewExternalDefinition(param, groupname));
            }

            return definitions;
        }

        public ExternalDefinition CreateNewExternalDefinition(ExternalParameter parameter, string groupname)
        {
            // The group is looked up again for every parameter, so after the first call this finds
            // the group created earlier.
            DefinitionGroup group = CreateNewDefinitionGroup(groupname);
            ExternalDefinition externalDefinition = CheckForExistingExternalDefinition(group, parameter);
            // Matching is by name only and is case-sensitive. A found definition is returned
            // unchanged even when its type or GUID differs from the requested parameter.
            if (externalDefinition != null) return externalDefinition;
            else
            {
                ExternalDefinitionCreationOptions extDefCreationOpts = new ExternalDefinitionCreationOptions(parameter.Name, parameter.ParameterType);
                extDefCreationOpts.UserModifiable = false; 
                extDefCreationOpts.GUID = parameter.Guid;
                ExternalDefinition extDef = (ExternalDefinition)group.Definitions.Create(extDefCreationOpts);
                return extDef;
            }
        }

        public ExternalDefinition CheckForExistingExternalDefinition(DefinitionGroup defGroup, ExternalParameter parameter)
        {
            foreach (ExternalDefinition extDef in defGroup.Definitions)
            {
                if (extDef.Name.Equals(parameter.Name))
                {
                    return extDef;
                }
            }
            return null;
        }

        public DefinitionGroup CreateNewDefinitionGroup(string groupName)
        {
            DefinitionGroups groups = _definitionFile.Groups;
            ISharedParameterIO sharedParamIO = new SharedParameterIO(_app);
            DefinitionGroup defGroup = sharedParamIO.GetExistingDefinitionGroupByName(_definitionFile, groupName);
            if (defGroup == null) defGroup = groups.Create(groupName);

            return defGroup;
        }

    }
}
