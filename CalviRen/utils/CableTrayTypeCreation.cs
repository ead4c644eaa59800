using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using CalviRen.internationalization;
using CalviRen.math;
using CalviRen.garsatroProductModel;
using CalviRen.sharedParameter;
using System;

namespace CalviRen.utils
{
    /// <summary>
    /// Creates cable tray types from product catalogue data.
    /// </summary>
    public abstract class CableTrayTypeCreation
    {
        public static void CreateNewCableTrayTypes(Document doc, CableTrayProductCollection collection, CableTrayShape shape, bool isWithFittings)
        {
            // copy an existing type of a cable tray with the desired characteristics and change all the information
            CableTrayType sourceType = RevitUtils.GetCableTrayType(doc, shape, isWithFittings);
            // A type with the requested shape and fitting flag must already exist to serve as the
            // template for duplication.
            if (sourceType == null) throw new Exception("Missing requirements: The project must contain the one type of the following families: Channel Cable Tray, Ladder Cable Tray");

            // All products share one transaction, so an exception from any product leaves it
            // uncommitted and rolls back the types of the whole batch.
            using (Transaction transComponents = new Transaction(doc))
            {
                transComponents.Start("adding cable tray types to the active document");

                foreach (var product in collection.Products)
                {
                    // A type is reused only if it has the article's name and also the same shape
                    // and fitting flag. Otherwise the template is duplicated under the article
                    // name, and Duplicate throws if a type with another shape or flag already has
                    // that name.
                    CableTrayType newType = RevitUtils.GetCableTrayType(doc, shape, isWithFittings, product.article) ?? sourceType.Duplicate(product.article) as CableTrayType;
                    SetGARSATROProductDataToCableTrayElement(newType, product);
                }

                transComponents.Commit();
            }
        }

        public static void SetGARSATROProductDataToCableTrayElement(CableTrayType cableTrayType, CableTrayProduct product)
        {
            // Writes only when the type's name equals the article, so a type with any other name
            // is left unchanged.
            if (cableTrayType.Name.Equals(product.article))
            {
                SetValue(cableTrayType, "productManufacturer", product.manufacturer, ParameterIO.ParameterValueType.STRING);
                SetValue(cableTrayType, "productCode", product.article, ParameterIO.ParameterValueType.STRING);
                // Catalogue values are converted to internal units before setting, for example a
                // width of 100 mm becomes about 0.328 ft. Areas are given in cm² and loads in
                // kN/m.
                SetValue(cableTrayType, "crossSectionArea", UnitUtils.ConvertToInternalUnits(product.crossSectionArea, CommonUnits.SquareCentimeters), ParameterIO.ParameterValueType.DOUBLE);
                SetValue(cableTrayType, "distributedLoadControlCable", UnitUtils.ConvertToInternalUnits(product.distributedLoadControlCable, CommonUnits.KilonewtonsPerMeter), ParameterIO.ParameterValueType.DOUBLE);
                SetValue(cableTrayType, "distributedLoadPowerCable", UnitUtils.ConvertToInternalUnits(product.distributedLoadPowerCable, CommonUnits.KilonewtonsPerMeter), ParameterIO.ParameterValueType.DOUBLE);
                SetValue(cableTrayType, "materialThickness", UnitUtils.ConvertToInternalUnits(product.thickness, CommonUnits.Millimeters), ParameterIO.ParameterValueType.DOUBLE);
                SetValue(cableTrayType, "maximumLength", UnitUtils.ConvertToInternalUnits(product.maxLength, CommonUnits.Millimeters), ParameterIO.ParameterValueType.DOUBLE);
                SetValue(cableTrayType, "maximumLoad", UnitUtils.ConvertToInternalUnits(product.maximumLoad, CommonUnits.Kilonewtons), ParameterIO.ParameterValueType.DOUBLE);
                SetValue(cableTrayType, "productCategory", product.productCategory, ParameterIO.ParameterValueType.STRING);
                SetValue(cableTrayType, "productDescription", product.productDescription, ParameterIO.ParameterValueType.STRING);
                SetValue(cableTrayType, "productMaterial", product.material, ParameterIO.ParameterValueType.STRING);
                SetValue(cableTrayType, "productMaterialDescription", product.materialDescription, ParameterIO.ParameterValueType.STRING);
                SetValue(cableTrayType, "productNote", product.productNote, ParameterIO.ParameterValueType.STRING);
                SetValue(cableTrayType, "productType", product.productType, ParameterIO.ParameterValueType.STRING);
                SetValue(cableTrayType, "weight", UnitUtils.ConvertToInternalUnits(product.weight, CommonUnits.Kilograms), ParameterIO.ParameterValueType.DOUBLE);
                SetValue(cableTrayType, "imageURL", product.imageURL, ParameterIO.ParameterValueType.STRING);
                SetValue(cableTrayType, "dataSheetURL", product.dataSheetURL, ParameterIO.ParameterValueType.STRING);
                SetValue(cableTrayType, "assemblingInstructionsURL", product.assemblingInstructionsURL, ParameterIO.ParameterValueType.STRING);
                SetValue(cableTrayType, "height", UnitUtils.ConvertToInternalUnits(product.height, CommonUnits.Millimeters), ParameterIO.ParameterValueType.DOUBLE);
                SetValue(cableTrayType, "width", UnitUtils.ConvertToInternalUnits(product.width, CommonUnits.Millimeters), ParameterIO.ParameterValueType.DOUBLE);
            }
        }

        /// <summary>
        /// Parameters the type lacks are skipped. The value must be boxed as the type named by
        /// valueType, or the cast throws.
        /// </summary>
        private static void SetValue(CableTrayType cableTrayType, string parameterName, object value, ParameterIO.ParameterValueType valueType)
        {
            Parameter parameter = DataDictionary.GetTypeParameter(cableTrayType, parameterName);

            if (parameter != null)
            {
                switch (valueType)
                {
                    case ParameterIO.ParameterValueType.ID: parameter.Set(value as ElementId); break;
                    case ParameterIO.ParameterValueType.DOUBLE: parameter.Set((double)value); break;
                    case ParameterIO.ParameterValueType.STRING: parameter.Set((string)value); break;
                    case ParameterIO.ParameterValueType.INT: parameter.Set((int)value); break;
                }
            }
        }
    }
}
