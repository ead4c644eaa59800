/*
 * Names two view identifiers: a property view and a filter view.
 */
namespace CalviRen_UI.enums
{
    public abstract class Enumerations
    {
        public enum View
        {
            PROPERTYVIEW,
            FILTERVIEW
        }
    }
}
