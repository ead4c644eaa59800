/*
 * Contract for a cable tray design strategy run through DesignCableTrays.
 */
namespace CalviRen.modeling.cableTrays.interfaces
{
    public interface ICableTrayDesignBehaviour
    {
        void DesignCableTrays();
    }
}
