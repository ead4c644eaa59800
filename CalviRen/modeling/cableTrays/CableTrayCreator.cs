using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Windows;
using CalviRen.modeling.cableTrays.interfaces;
using CalviRen.garsatroProductModel;

namespace CalviRen.modeling.cableTrays
{
    /// <summary>
    /// Resolves the cable tray type in the constructor, then places elements through whichever
    /// behaviour is set afterwards.
    /// </summary>
    public class CableTrayCreator
    {
        /// <summary>
        /// NONE has no case in SetBehaviour. Choosing it keeps any earlier behaviour and still
        /// returns true.
        /// </summary>
        public enum CableTrayDesignBehaviour { NONE, PICK_POINTS, PICK_LINES, CHANGETYPE }
        private ICableTrayDesignBehaviour _designBehaviour;
        private CableTrayProduct _product;
        private UIApplication _uiApp;
        private Document _doc;
        private CableTrayType _type;
        private ICableTrayTypeValidation _typeValidator;

        public ICableTrayDesignBehaviour DesignBehaviour { get => _designBehaviour; }
        public CableTrayType Type { get => _type; }

        /// <summary>
        /// Contructs a cable-tray-creator instance by narrowing down the json object-content to a chosen type
        /// </summary>
        /// <param name="uiApp">Revit-application instance</param>
        /// <param name="product">Json object that contains all properties of a cable-tray type</param>
        public CableTrayCreator(UIApplication uiApp, CableTrayProduct product)
        {
            _uiApp = uiApp;
            _doc = uiApp.ActiveUIDocument.Document;
            _product = product;
            _typeValidator = new CableTrayTypeValidator(_doc, _product);

            // If resolution fails, _type stays null, so SetBehaviour returns false and nothing can
            // be placed.
            GetCableTrayType();
        }

        /// <summary>
        /// Resolves or creates the cable-tray type for further processing.
        /// </summary>
        private void GetCableTrayType()
        {
            try
            {
                _type = _typeValidator.GetCableTrayType();
            }
            catch (Exception ex)
            {
                // Every exception is swallowed and shown under this one title, whatever the cause.
                MessageBox.Show(ex.Message, "File not found!", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Determines different types of behaviour, in which cable-tray elements can be placed or type can be changed.
        /// </summary>
        /// <param name="behaviour">Enum-type of desired behaviour</param>
        public bool SetBehaviour(CableTrayDesignBehaviour behaviour)
        {
            // A null type means resolution failed in the constructor. No behaviour is assigned.
            if (_type is null) 
                return false;
            
            switch (behaviour)
            {
                case CableTrayDesignBehaviour.PICK_POINTS:
                    _designBehaviour = new BehaviourPickPoints(_uiApp, _type);
                    break;
                case CableTrayDesignBehaviour.PICK_LINES:
                    _designBehaviour = new BehaviourPickLines(_uiApp, _type);
                    break;
                case CableTrayDesignBehaviour.CHANGETYPE:
                    _designBehaviour = new BehaviourChangeCableTrayType(_uiApp, _type);
                    break;
            }

            // Also returns true for NONE, even though no behaviour was set.
            return true;
        }

        /// <summary>
        /// Calls behaviour-specific implementation of deign certain cable-tray element.
        /// </summary>
        public void CreateCableTray()
        {
            if (_designBehaviour is not null)
                _designBehaviour.DesignCableTrays();

            // Runs whether or not a behaviour was set or any tray was drawn.
            _typeValidator.DeleteBackUpTypeIDs();
        }

    }
}
