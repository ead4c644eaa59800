/*
 * Describes one parameter to be written to a shared parameter file: its name, its type id and a
 * Guid that is either supplied or newly generated for each instance.
 */
using Autodesk.Revit.DB;
using System;

namespace CalviRen.utils
{
    public class ExternalParameter
    {
        public string Name { get; set; }

        public ForgeTypeId ParameterType { get; set; }

        public Guid Guid;

        public ExternalParameter(string name, ForgeTypeId parameterType, Guid guid)
        {
            Name = name;
            ParameterType = parameterType;
            Guid = guid;
        }

        public ExternalParameter(string name, ForgeTypeId parameterType)
        {
            Name = name;
            ParameterType = parameterType;
            Guid = Guid.NewGuid();
        }
    }
}
