/*
 * Contract that binds parameter definitions to a category set.
 */
namespace CalviRen.sharedParameter.interfaces
{
    public interface ISharedParameterBinder
    {
        void BindDefinitionsToCategorySet();
    }
}
