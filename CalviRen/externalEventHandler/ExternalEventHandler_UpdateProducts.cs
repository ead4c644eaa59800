/*
 * Refreshes product data on every cable tray in the active document and records the sync time.
 * Products from Config.ProductModel are indexed by article. Each tray whose type name equals an
 * article gets that product's data written to its type, with invalid instance values adjusted,
 * inside its own transaction. Trays whose values were adjusted are then selected, and LastDataSync
 * is set to the current UTC time.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CalviRen.auth;
using CalviRen.garsatroProductModel;
using CalviRen.sharedParameter;
using CalviRen.utils;
using System.Collections.Generic;

namespace CalviRen.externalEventHandler
{
    public class ExternalEventHandler_UpdateProducts : IExternalEventHandler
    {
        public void Execute(UIApplication uiApp)
        {
            Document doc = uiApp.ActiveUIDocument.Document;
            UpdateProducts(uiApp.ActiveUIDocument, doc);
        }

        public static void UpdateProducts(UIDocument uiDoc, Document doc)
        {
            UpdateProductData(uiDoc, doc);

            ProjectInfoService.SetDocumentMetadata(doc, "LastDataSync", DateTime.UtcNow.ToString(), ParameterIO.ParameterValueType.STRING);
        }

        private static void UpdateProductData(UIDocument uiDoc, Document doc)
        {
            ICollection<Autodesk.Revit.DB.Electrical.CableTray> cableTrays = GetAllCableTrays(doc);

            Dictionary<string, CableTrayProduct> cableTrayTypeDic = new Dictionary<string, CableTrayProduct>();

            // Dictionary.Add throws if two products share an article, so articles must be unique.
            foreach (CableTrayProduct product in Config.ProductModel.Collection.Products)
                cableTrayTypeDic.Add(product.article, product);

            List<ElementId> idsToBeSelected = new List<ElementId>();

            using (Transaction t = new Transaction(doc))
            {
                foreach (Autodesk.Revit.DB.Electrical.CableTray ct in cableTrays)
                {
                    Autodesk.Revit.DB.Electrical.CableTrayType ctType = doc.GetElement(ct.GetTypeId()) as Autodesk.Revit.DB.Electrical.CableTrayType;

                    // Trays whose type name is not a known article are skipped before any
                    // transaction starts.
                    if (!cableTrayTypeDic.TryGetValue(ctType.Name, out CableTrayProduct productOfType))
                        continue;

                    // There is one transaction per tray, so a type used by several trays is
                    // written once per tray.
                    t.Start("Update product properties of " + ctType.Name + ".");

                    CableTrayTypeCreation.SetGARSATROProductDataToCableTrayElement(ctType, productOfType);
                    // Trays where this returns true are collected so they can be selected
                    // afterwards for the user to review.
                    bool invalidValueWasSet = RevitUtils.AdjustInvalidInstanceParameterValues(doc, ct, ctType);

                    if (invalidValueWasSet)
                        idsToBeSelected.Add(ct.Id);

                    t.Commit();
                }
            }

            // Select elements with invalid values
            SelectElementsByIds(uiDoc, idsToBeSelected);
        }

        /// <summary>
        /// A null UIDocument throws; a null or empty id list leaves the current selection
        /// untouched.
        /// </summary>
        static void SelectElementsByIds(UIDocument uidoc, ICollection<ElementId> elementIds)
        {
            if (uidoc == null)
                throw new ArgumentNullException(nameof(uidoc), "UIDocument cannot be null.");

            if(elementIds == null || elementIds.Count == 0)
                return;

            Autodesk.Revit.UI.Selection.Selection selection = uidoc.Selection;
            selection.SetElementIds(elementIds);
        }

        /// <summary>
        /// Collects instances, not types, of the Cable Trays category. A null document gives an
        /// empty list, and the loop keeps only elements that are CableTray objects with that
        /// category.
        /// </summary>
        private static ICollection<Autodesk.Revit.DB.Electrical.CableTray> GetAllCableTrays(Document doc)
        {
            ICollection<Autodesk.Revit.DB.Electrical.CableTray> elementCollection = new List<Autodesk.Revit.DB.Electrical.CableTray>();

            if (doc == null)
                return elementCollection;

            FilteredElementCollector els = new FilteredElementCollector(doc)
                                            .OfCategory(BuiltInCategory.OST_CableTray)
                                            .WhereElementIsNotElementType();

            foreach (Element el in els)
            {
                if (el.Category == null)
                    continue;

                if (el.Category.BuiltInCategory != BuiltInCategory.OST_CableTray)
                    continue;

                if (el is Autodesk.Revit.DB.Electrical.CableTray)
                    elementCollection.Add(el as Autodesk.Revit.DB.Electrical.CableTray);
            }

            return elementCollection;
        }

        public string GetName()
        {
            return "ExternalEventHandler_UpdateProducts";
        }
    }
}
