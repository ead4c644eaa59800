/*
 * Contract that adds a definition group's parameters to categories, given a definition file path.
 */
namespace CalviRen.sharedParameter.interfaces
{
    public interface IParameterIO
    {
        void AddParametersToCategories(string definitionGroupName, string pathOfNewDefinitionFile);
    }
}
