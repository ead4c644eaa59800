using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using CalviRen.modeling.cableTrays.interfaces;
using CalviRen.garsatroProductModel;
using CalviRen.utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace CalviRen.modeling
{
    public class CableTrayTypeValidator : ICableTrayTypeValidation
    {
        private Document _doc;
        private CableTrayProduct _product;
        private CableTrayShape _shape;

        public CableTrayProduct Product { get => _product; set => _product = value; }

        /// <summary>
        /// This validator class is used to ensure that a cable tray type already exists or is created, so elements of the given type can be added to a cable tray run
        /// </summary>
        public CableTrayTypeValidator(Document doc, CableTrayProduct product)
        {
            _doc = doc;
            _product = product;
        }

        /// <summary>
        /// The cable tray type cannot be created directly from product information, but only by deriving one from another.
        /// </summary>
        public CableTrayType GetCableTrayType()
        {
            // Only the exact string "Ladder" gives the ladder shape; every other value, including
            // null, falls back to Trough.
            if (_product.revitType == "Ladder") _shape = CableTrayShape.Ladder;
            else _shape = CableTrayShape.Trough;

            CableTrayType cableTrayType;
            try
            {
                cableTrayType = FindCableTrayType(_doc);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return cableTrayType;
        }

        /// <summary>
        /// We search hierarchally for possible cable tray types. First, we search for cable tray types that are saved in the project with this products article number. 
        /// If we did not find a cable tray type with this article number, we search for any cable tray type saved in the project. 
        /// If even no cable tray types are available in this project, we load a cable tray type from the GarsatroBackUpFamilyFiles.
        /// </summary>
        private CableTrayType FindCableTrayType(Document doc)
        {
            //Search for cable tray types with this products article number
            CableTrayType cableTrayType = RevitUtils.GetCableTrayType(doc, _shape, true, _product.article);
            if (cableTrayType != null) return cableTrayType;
            else
            {
                //Search for any cable tray type
                cableTrayType = RevitUtils.GetCableTrayType(doc, _shape, true, null);
                // The type found here is not returned. It only shows that a type of this shape
                // exists to derive the product type from.
                if (cableTrayType != null)
                    return CreateCableTrayTypeFromProduct(doc);
                else
                {
                    // With no type of this shape in the project, a backup template is copied in
                    // first so there is a type to derive from.
                    CreateNewDefaultCableTrayType(doc);
                    return CreateCableTrayTypeFromProduct(doc);
                }
            }
        }

        /// <summary>
        /// We use the information from the product to create a new cable tray type that has the article number in its name.
        /// </summary>
        private CableTrayType CreateCableTrayTypeFromProduct(Document doc)
        {
            CableTrayProductCollection collection = new CableTrayProductCollection();
            collection.Products.Add(_product);

            CableTrayTypeCreation.CreateNewCableTrayTypes(doc, collection, _shape, true);
            // Returns null if the creation step produced no type carrying this article.
            return RevitUtils.GetCableTrayType(doc, _shape, true, _product.article);
        }

        /// <summary>
        /// A default cable tray type is loaded from the GarsatroBackUp cable trays file source. The type ids of the copied elements are saved for later deletion.
        /// </summary>
        private void CreateNewDefaultCableTrayType(Document doc)
        {
            // The backup file is resolved next to the executing assembly and is always the ladder
            // backup, whatever _shape is.
            string backUpLadderOrTrough = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), PathReferences.BACKUP_LADDER);
            try
            {
                ICollection<Autodesk.Revit.DB.ElementId> copiedElements = RevitUtils.CopyElementsFromSourceFile(doc, backUpLadderOrTrough, BuiltInCategory.OST_CableTray);
                // If nothing was copied, _backUpTypeIds stays null and DeleteBackUpTypeIDs does
                // nothing.
                if (copiedElements.Count == 0) return;
                // Type ids must be read before the trays are deleted, because GetElement needs the
                // instances to still exist.
                _backUpTypeIds = GetCopiedElements(doc, copiedElements);
                // Only the copied tray instances are removed here. Their types stay so a new type
                // can be derived, and DeleteBackUpTypeIDs removes them later.
                RevitUtils.DeleteElements(doc, copiedElements);
            }
            catch (Exception)
            {
                // Every failure ends up as this message, even when the file exists, and the
                // original exception is dropped.
                throw new Exception($"Could not load cable tray type template from source file.\n\nDoes following file exist?:\n\n{backUpLadderOrTrough}");
            }
        }

        private List<ElementId> _backUpTypeIds;

        /// <summary>
        /// This method gets the cable tray type ids of the copied elements for the later deletion.
        /// </summary>
        private List<ElementId> GetCopiedElements(Document doc, ICollection<ElementId> copiedElements)
        {
            List<ElementId> copiedTypeIds = new List<ElementId>();
            foreach (ElementId id in copiedElements)
            {
                // Null elements are skipped. An element that is not a CableTray makes the cast
                // throw, which the caller reports as the file message.
                CableTray tray = (CableTray)doc.GetElement(id);
                // Several trays can share one type, so the list may hold the same id more than
                // once.
                if (tray != null) copiedTypeIds.Add(tray.GetTypeId());
            }

            return copiedTypeIds;
        }

        /// <summary>
        /// Deletes the old tray types, that were loaded from the GarsatroBackUpProject, when we create a new tray type from an product object.
        /// </summary>
        public void DeleteBackUpTypeIDs()
        {
            // Deletes something only after this instance has copied in the backup template.
            if (_backUpTypeIds != null) RevitUtils.DeleteElements(_doc, _backUpTypeIds);
        }
    }
}
