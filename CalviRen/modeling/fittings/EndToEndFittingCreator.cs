/*
 * Joins pairs of cable trays that share an end point with one fitting. For every tray, and for
 * every end where exactly one other tray ends, the fitting is chosen by geometry and type. A
 * straight continuation with the same type gives a union, a straight continuation with a different
 * type gives a transition, and any angle gives an elbow. The two connectors are connected before
 * the fitting is created.
 */
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;

using CalviRen.modeling.fittings.interfaces;
using CalviRen.predicates;
using CalviRen.utils;

namespace CalviRen.modeling.fittings
{
    public class EndToEndFittingCreator : IFittingCreation
    {
        Document _doc;
        public EndToEndFittingCreator(Document doc)
        {
            _doc = doc;
        }
        public List<FamilyInstance> CreateFittings(List<CableTray> cableTrays)
        {
            List<FamilyInstance> fittingInstances = new List<FamilyInstance>();
            foreach (CableTray cableTray in cableTrays)
            {
                Dictionary<XYZ, List<CableTray>> endToEndCableTrays = FittingUtils.GetEndToEndCableTrays(_doc, cableTray);
                foreach (var item in endToEndCableTrays)
                {
                    // Only one-to-one contacts qualify; ends touched by no tray or by two or more
                    // trays are skipped.
                    if (item.Value.Count != 1) continue;

                    FamilyInstance unionFitting = CreateEndToEndFitting(cableTray, item.Value[0], item.Key);
                    if (unionFitting != null)
                        fittingInstances.Add(unionFitting);
                }
            }
            return fittingInstances;
        }

        private FamilyInstance CreateEndToEndFitting(CableTray current, CableTray touchingCableTray, XYZ commonPoint)
        {
            // Only the current tray's type decides which fitting slot must be filled; the touching
            // tray's type is used just for the same-type test.
            CableTrayType ctType = (CableTrayType)_doc.GetElement(current.GetTypeId());
            CableTrayType touchedCTType = (CableTrayType)_doc.GetElement(touchingCableTray.GetTypeId());

            // Both connectors are taken at the same shared point: conStart belongs to the touching
            // tray and conEnd to the current one.
            Connector conStart = touchingCableTray.GetConnectorOfEndPoint(commonPoint);
            Connector conEnd = current.GetConnectorOfEndPoint(commonPoint);

            if (ConnectorsAreCounterDirected(conStart, conEnd))
            {
                if (ctType.Id.Equals(touchedCTType.Id))
                {
                    return CreateUnion(ctType, conStart, conEnd);
                }
                else
                {
                    return CreateTransition(ctType, conStart, conEnd);
                }
            }
            else
            {
                return CreateElbow(ctType, conStart, conEnd);
            }
        }

        private bool ConnectorsAreCounterDirected(Connector conStart, Connector conEnd)
        {
            // Connector z axes point out of the tray ends, so opposite axes mean the trays
            // continue in a straight line. For example, (1,0,0) against (-1,0,0) gives true, while
            // (1,0,0) against (0,1,0) gives false and leads to an elbow.
            return (conStart.CoordinateSystem.BasisZ.Normalize().IsAlmostEqualTo(conEnd.CoordinateSystem.BasisZ.Normalize().Negate()));
        }

        private FamilyInstance CreateUnion(CableTrayType type, Connector connectorA, Connector connectorB)
        {
            // An empty Union slot on the type yields no fitting instead of an error.
            if (type.Union == null) return null;

            // The connectors are connected before the fitting call; if either is null the connect
            // step is skipped, but both are still passed to NewUnionFitting.
            if (connectorA != null && connectorB != null) connectorA.ConnectTo(connectorB);
            return _doc.Create.NewUnionFitting(connectorA, connectorB);
        }

        private FamilyInstance CreateTransition(CableTrayType type, Connector connectorA, Connector connectorB)
        {
            if (type.Transition == null) return null;
            if (connectorA != null && connectorB != null) connectorA.ConnectTo(connectorB);
            return _doc.Create.NewTransitionFitting(connectorA, connectorB);
        }
        private FamilyInstance CreateElbow(CableTrayType type, Connector connectorA, Connector connectorB)
        {
            if (type.Elbow == null) return null;
            if (connectorA != null && connectorB != null) connectorA.ConnectTo(connectorB);
            return _doc.Create.NewElbowFitting(connectorA, connectorB);
        }
    }
}
