using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using CalviRen.internationalization;
using CalviRen.math;
using CalviRen.predicates;
using CalviRen.sharedParameter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static Autodesk.Revit.DB.SpecTypeId;


namespace CalviRen.utils
{
    /// <summary>
    /// Cable tray helpers. Point matches use XYZ.IsAlmostEqualTo with its default tolerance rather
    /// than exact equality.
    /// </summary>
    public static class RevitUtils
    {
        /// <summary>
        /// Retrieves a cable tray type from the document based on its shape type and WhereElementIsElementType.
        /// </summary>
        /// <param name="doc">The revit Project document</param>
        /// <param name="shapeType">The shape type of the cable tray.</param>
        /// <returns>The corresponding CableTrayType element, or null if not found.</returns>
        public static CableTrayType GetCableTrayType(Document doc, CableTrayShape shapeType, bool isWithFittings, string name = null)
        {
            IList<Element> existingTypes = GetElements(doc, BuiltInCategory.OST_CableTray, true).ToElements();
            foreach (CableTrayType type in existingTypes)
            {
                // With a name, a type must match the name exactly (case-sensitive) as well as
                // shape and fitting flag. Without a name, the first type in collector order with
                // matching shape and flag is returned.
                if (name != null)
                {
                    if (name.Equals(type.Name))
                        if (type.ShapeType == shapeType && type.IsWithFitting == isWithFittings)
                            return type;
                }
                else
                {
                    if (type.ShapeType == shapeType && type.IsWithFitting == isWithFittings)
                        return type;
                }
            }
            // CreateNewCableTrayTypes uses this null to choose between reusing a type and
            // duplicating one.
            return null;
        }

        /// <summary>
        /// Adjust the invalid width and height of the instance to the value of the type in order to avoid the error on creation.
        /// </summary>
        public static bool AdjustInvalidInstanceParameterValues(Document doc, CableTray cableTray, CableTrayType type)
        {
            // Both calls run before the OR, so height is adjusted even when width already changed;
            // an inline || would skip the height call.
            bool widthWasChanged = ChangeElementParameterValues(cableTray, type, "width");
            bool heightWasChanged = ChangeElementParameterValues(cableTray, type, "height");

            if (widthWasChanged || heightWasChanged) return true;

            return false;
        }

        /// <summary>
        /// Retrieves a matching XYZ key from a dictionary of cable trays based on a given point.
        /// </summary>
        /// <param name="kvp">The dictionary of cable trays with XYZ keys.</param>
        /// <param name="point">The point to match.</param>
        /// <returns>The matching XYZ key, or null if no match is found.</returns>
        public static XYZ GetMatchingXYZKey(Dictionary<XYZ, List<CableTray>> kvp, XYZ point)
        {
            // Keys are compared with tolerance, so a point off by rounding still finds its entry.
            // The first matching key in dictionary order is returned.
            foreach (XYZ xyz in kvp.Keys)
            {
                if (xyz.IsAlmostEqualTo(point))
                    return xyz;
            }
            return null;
        }

        /// <summary>
        /// Retrieves the cable tray connector of an endpoint.
        /// </summary>
        /// <param name="cableTray">The revit element instance</param>
        /// <param name="endpoint">The endpoint to match</param>
        /// <returns>The corresponding connector</returns>
        public static Connector GetConnectorOfEndPoint(this CableTray cableTray, XYZ endpoint)
        {
            // Returns the first connector whose origin lies within tolerance of endpoint, or null
            // if none does.
            foreach (Connector connector in cableTray.ConnectorManager.Connectors)
                if (connector.Origin.IsAlmostEqualTo(endpoint))
                    return connector;
            return null;
        }

        /// <summary>
        /// Retrieves the curve of a cable tray.
        /// </summary>
        /// <param name="cableTray">The selected cable tray element.</param>
        /// <returns>The curve of the cable tray.</returns>
        public static Curve GetCableTrayCurve(CableTray cableTray)
        {
            // Precondition: the tray's Location is a LocationCurve.
            LocationCurve lc = cableTray.Location as LocationCurve;
            return lc.Curve;
        }

        /// <summary>
        /// Retrieves a collection of elements based on the specified built-in category.
        /// </summary>
        /// <param name="doc">The Revit document.</param>
        /// <param name="builtInCategory">The built-in category to filter elements.</param>
        /// <param name="isType">if it is true, just element types are returned, otherwise only element instances are returned.</param>
        /// <returns>A filtered element collector containing elements of the specified category.</returns>
        public static FilteredElementCollector GetElements(Document doc, BuiltInCategory builtInCategory, bool isType = false, string name = null)
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc).OfCategory(builtInCategory);
            // The two filters are exclusive: either element types only or instances only.
            if (isType) return collector.WhereElementIsElementType();
            else return collector.WhereElementIsNotElementType();
        }

        /// <summary>
        /// Converts a point into an array.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>An array with the X, Y and Z coordinates of the point.</returns>
        public static double[] GetXYZCoordinates(XYZ point)
        {
            return new double[] { point.X, point.Y, point.Z };
        }

        /// <summary>
        /// Retrieves the matching endpoint that two cable trays have in common
        /// </summary>
        /// <param name="tray1">The first cable tray.</param>
        /// <param name="tray2">The second cable tray.</param>
        /// <returns>An endpoint of the curve</returns>
        public static XYZ GetCommonEndpoint(CableTray tray1, CableTray tray2)
        {
            Curve curveTray1 = GetCableTrayCurve(tray1);
            Curve curveTray2 = GetCableTrayCurve(tray2);

            // Tries all four endpoint pairs in the order start/start, start/end, end/start,
            // end/end, and returns the point as it lies on tray1.
            for (int i = 0; i <= 1; i++)
            {
                for (int j = 0; j <= 1; j++)
                    if (curveTray1.GetEndPoint(i).IsAlmostEqualTo(curveTray2.GetEndPoint(j)))
                        return curveTray1.GetEndPoint(i);
            }
            return null;
        }

        /// <summary>
        /// Sorts the given cable tray positions in the order the connectors will be automatically connected with a fitting.
        /// </summary>
        /// <param name="cableTrays">A list of cable trays to be sorted for fitting.</param>
        /// <returns>A sorted list of cable trays for fitting, where the first two trays are in order and the third is out of order.</returns>
        public static List<CableTray> SortCableTrayPositionsForFitting(List<CableTray> cableTrays)
        {
            // Precondition: at least three trays, where trays 0 and 1 share an endpoint and tray 2
            // is expected to meet at that same point.
            XYZ commonPoint = GetCommonEndpoint(cableTrays[0], cableTrays[1]);
            XYZ nonCommonEndpoint01 = GetNonCommonPoint(GetCableTrayEndPoints(cableTrays[0]), commonPoint);
            XYZ nonCommonEndpoint02 = GetNonCommonPoint(GetCableTrayEndPoints(cableTrays[1]), commonPoint);
            XYZ nonCommonEndpoint03 = GetNonCommonPoint(GetCableTrayEndPoints(cableTrays[2]), commonPoint);

            // GetNonCommonPoint returns null only when both endpoints of a tray lie at the common
            // point.
            if (nonCommonEndpoint01 == null || nonCommonEndpoint02 == null || nonCommonEndpoint03 == null) return null;

            // check whether the vectors form a line by checking the collinearity of the points
            Predicates3D.Collinearity position1 = Predicates3D.CheckCollinearity(nonCommonEndpoint01, commonPoint, nonCommonEndpoint02);
            // Each test asks whether two trays run straight through the common point. For example,
            // trays along X meeting at (5,0,0) with a third along Y give the two X trays first and
            // the Y branch last.
            Predicates3D.Collinearity position2 = Predicates3D.CheckCollinearity(nonCommonEndpoint01, commonPoint, nonCommonEndpoint03);
            Predicates3D.Collinearity position3 = Predicates3D.CheckCollinearity(nonCommonEndpoint02, commonPoint, nonCommonEndpoint03);

            // The tests run in order, so if several pairs are collinear (for example all three on
            // one line), the first pair wins.
            if (position1 == Predicates3D.Collinearity.COLLINEAR) return new List<CableTray>() { cableTrays[0], cableTrays[1], cableTrays[2] };
            else if (position2 == Predicates3D.Collinearity.COLLINEAR) return new List<CableTray>() { cableTrays[0], cableTrays[2], cableTrays[1] };
            else if (position3 == Predicates3D.Collinearity.COLLINEAR) return new List<CableTray>() { cableTrays[1], cableTrays[2], cableTrays[0] };
            else return null;
        }

        /// <summary>
        /// Retrieves the endpoint that does not match the common point among the given list of endpoints.
        /// </summary>
        /// <param name="endpoints">A list of XYZ points.</param>
        /// <param name="commonPoint">The common point to compare.</param>
        /// <returns>The endpoint that does not match the common point, or null if no matching endpoint is found.</returns>
        private static XYZ GetNonCommonPoint(List<XYZ> endpoints, XYZ commonPoint)
        {
            // For a tray that touches the common point, this is its far end.
            foreach (XYZ point in endpoints)
            {
                if (!point.IsAlmostEqualTo(commonPoint))
                    return point;
            }
            return null;
        }

        /// <summary>
        /// Retrieves all the cable trays in the document.
        /// </summary>
        /// <param name="doc">The revit Project document</param>
        /// <returns>A list with all the cable tray elements</returns>
        public static List<CableTray> GetCableTrays(Document doc)
        {
            List<CableTray> cableTrays = new List<CableTray>();
            List<Element> elements = new List<Element>(RevitUtils.GetElements(doc, BuiltInCategory.OST_CableTray));

            foreach (CableTray cableTray in elements)
            {
                cableTrays.Add(cableTray);
            }
            return cableTrays;
        }

        /// <summary>
        /// Retrieves all the cable trays in the document by its name.
        /// </summary>
        /// <param name="doc">The revit Project document</param>
        /// <param name="name">The cable tray name</param>
        /// <returns>A list with the elements found.</returns>
        public static List<CableTray> GetCableTraysByName(Document doc, string name)
        {
            List<CableTray> cableTrays = GetCableTrays(doc);
            // Exact, case-sensitive comparison of the element name.
            return cableTrays.FindAll(cableTray => cableTray.Name.Equals(name));
        }

        /// <summary>
        /// Retrieves all existing cable trays in the document except the given one.
        /// </summary>
        /// <param name="doc">The revit Project document</param>
        /// <returns>A list with the cable tray elements.</returns>
        public static List<CableTray> GetCableTrays(Document doc, CableTray exception)
        {
            // Compares by ElementId, so the excluded tray may be a different object for the same
            // element.
            return GetCableTrays(doc).Where(ct => ct.Id != exception.Id).ToList();
        }

        /// <summary>
        /// Retrieves a list of cable tray types manufactured by "GARSATRO" fromt the document.
        /// </summary>
        /// <param name="doc">The Revit document.</param>
        /// <returns>A list of CableTrayType objects manufactured by "GARSATRO".</returns>
        public static List<CableTrayType> GetExistingGARSATROCableTrayTypes(Document doc)
        {
            List<Element> existingTypes = new List<Element>(GetElements(doc, BuiltInCategory.OST_CableTray, true));
            List<CableTrayType> retval = new List<CableTrayType>();
            // Keeps only types whose productManufacturer text equals "GARSATRO" exactly; types
            // without that parameter are skipped.
            foreach (CableTrayType type in existingTypes)
            {
                Autodesk.Revit.DB.Parameter parameter = DataDictionary.GetTypeParameter(type, "productManufacturer");
                if (parameter != null)
                    if (GetParameterValue(parameter) == "GARSATRO")
                    {
                        retval.Add(type);
                    }
            }
            return retval;
        }

        /// <summary>
        /// Retrieves the value of a parameter as a string.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>The value of the parameter.</returns>
        public static string GetParameterValue(Autodesk.Revit.DB.Parameter parameter)
        {
            // Doubles and integers come back as AsValueString, the display text in the document's
            // units rather than the raw stored number.
            switch (parameter.StorageType)
            {
                case StorageType.Double:
                    //the internal database unit for all lengths is 'feet'.
                    return parameter.AsValueString();
                case StorageType.ElementId:
                    // Returns the numeric id; an unset id gives "-1".
                    return parameter.AsElementId().Value.ToString();
                case StorageType.Integer:
                    return parameter.AsValueString();
                case StorageType.String:
                    return parameter.AsString();
                case StorageType.None:
                    //unlikely..but could happen if some sort of invalid parameter
                    return parameter.AsValueString();
                default:
                    return "";
            }
        }

        /// <summary>
        /// Splits a cable tray into two separate cable trays at a specified point.
        /// </summary>
        /// <param name="doc">The Revit document.</param>
        /// <param name="cableTray">The cable tray to split.</param>
        /// <param name="point">The point at which to split the cable tray.</param>
        /// <returns>A list of two new cable trays created by splitting the original cable tray.</returns>
        public static List<CableTray> SplitCableTray(Document doc, CableTray cableTray, XYZ point)
        {
            // Creates and deletes elements without its own transaction, so the caller must have
            // one open.
            List<XYZ> cableTrayEndPoints = GetCableTrayEndPoints(cableTray);
            List<CableTray> splittedCableTrays = new List<CableTray>();
            // Throws for a point at either end of the tray, because XYZonCurve reports endpoints
            // as NOT_ON_LINE, so no zero-length tray is created.
            if (Predicates3D.XYZonCurve(point, cableTrayEndPoints[0], cableTrayEndPoints[1]) == Predicates3D.PointOnLineSegment.ON_LINE)
            {
                // Both new trays end at point: the first runs from the old start to point, the
                // second from the old end to point.
                splittedCableTrays.Add(CableTray.Create(doc, cableTray.GetTypeId(), cableTrayEndPoints[0], point, cableTray.LevelId));
                splittedCableTrays.Add(CableTray.Create(doc, cableTray.GetTypeId(), cableTrayEndPoints[1], point, cableTray.LevelId));
                // Deleted only after both copies exist, because they take their type and level
                // from the original.
                doc.Delete(cableTray.Id);
            }
            else
            {
                throw new Exception("Intersection point is not on the given cable tray!");
            }

            return splittedCableTrays;
        }

        /// <summary>
        /// Retrieves the endpoints of a cable tray.
        /// </summary>
        /// <param name="cableTray">The cable tray to retrieve endpoints from.</param>
        /// <returns>A list containing the start and end points of the cable tray.</returns>
        public static List<XYZ> GetCableTrayEndPoints(CableTray cableTray)
        {
            // Index 0 is the start and index 1 the end, matching Curve.GetEndPoint. Precondition:
            // the location is a LocationCurve.
            LocationCurve lc = cableTray.Location as LocationCurve;
            Curve c = lc.Curve;
            List<XYZ> endPts = new List<XYZ>();
            endPts.Add(c.GetEndPoint(0));
            endPts.Add(c.GetEndPoint(1));
            return endPts;
        }


        /// <summary>
        /// Copies elements from a source document to a target document.
        /// </summary>
        /// <param name="targetDocument">The document where the elements will be copied to.</param>
        /// <param name="sourceDocumentPath">The file path of the source document.</param>
        /// <param name="builtInCategory">The built-in category of the elements to be copied.</param>
        /// <returns>List of ids of elements in the destination document corresponding to the elements that are copied.</returns>
        public static ICollection<ElementId> CopyElementsFromSourceFile(Document targetDocument, string sourceDocumentPath, BuiltInCategory builtInCategory)
        {
            OpenOptions openOptions = new OpenOptions();
            ModelPath sourceModelPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(sourceDocumentPath);

            Document sourceDocument = targetDocument.Application.OpenDocumentFile(sourceModelPath, openOptions);
            // Collects instances only, not types, of the category in the source document.
            ICollection<ElementId> elementIdsToCopy = GetElements(sourceDocument, builtInCategory).ToElementIds();
            ICollection<ElementId> elementIds = new List<ElementId> { };
            try
            {
                using (Transaction transComponents = new Transaction(targetDocument))
                {
                    // CopyElements changes the target document, so it needs this transaction; the
                    // source document needs none.
                    transComponents.Start("copy elements from source document to target document");

                    elementIds = ElementTransformUtils.CopyElements(
                        sourceDocument,
                        elementIdsToCopy,
                        targetDocument,
                        Transform.Identity,
                        new CopyPasteOptions());

                    transComponents.Commit();
                }
            }
            finally
            {
                // Close source document without saving
                sourceDocument.Close(false);
            }
            return elementIds;
        }

        /// <summary>
        /// Deletes elements by their ids.
        /// </summary>
        /// <param name="doc">The Revit document.</param>
        /// <param name="ids">The collection of element IDs to be deleted.</param>
        public static void DeleteElements(Document doc, ICollection<ElementId> ids)
        {
            // Opens its own transaction, so it must not be called while another transaction is
            // open on doc.
            using (Transaction t = new Transaction(doc))
            {
                t.Start("delete elements");
                doc.Delete(ids);
                t.Commit();
            }
        }

        /// <summary>
        /// Changes the parameter values of an existing cable tray by assigning the values of a new cable tray type to them.
        /// </summary>
        /// <param name="cableTray">The element instance of a cable tray.</param>
        /// <param name="cableTrayType">The new cable tray type of the instance.</param>
        /// <param name="parameterName">The name of the parameter whose value should be modified.</param>
        /// <returns>True if the parameter's values were modified, otherwise false.</returns>
        public static bool ChangeElementParameterValues(CableTray cableTray, CableTrayType cableTrayType, string parameterName)
        {
            // Both parameters are read and set as doubles. Any difference, even a tiny one, copies
            // the type value onto the instance.
            Autodesk.Revit.DB.Parameter instanceParameter = DataDictionary.GetInstanceParameter(cableTray, parameterName);
            Autodesk.Revit.DB.Parameter typeParameter = DataDictionary.GetTypeParameter(cableTrayType, parameterName);

            // Returns false when either parameter is missing. Set needs an open transaction.
            if (instanceParameter != null && typeParameter != null)
                if (instanceParameter.AsDouble() != typeParameter.AsDouble())
                {
                    instanceParameter.Set(typeParameter.AsDouble());
                    return true;
                }
            return false;
        }
    }
}
