/*
 * Hides, in the active view, every fabrication part that shares a service with the parts the user
 * selected. Service ids come from the preselected parts, or from parts picked now when nothing is
 * preselected. A collector on the active view then finds the parts on those services, and one
 * transaction hides them.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using RenteRen.Libs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenteRen.IExternalCommands
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class HideServices : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var disallowCommand = LicenseConfiguration.DisallowCommand("HideServices");
            if (disallowCommand)
            {
                message = LicenseConfiguration.DISALLOW_COMMAND_MESSGE;
                return Result.Cancelled;
            }

            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document document = uidoc.Document;
            View activeView = document.ActiveView;
            // The preselection may hold any kind of element, but only fabrication parts add a
            // service below, so a preselection without one changes nothing.
            var elementIds = commandData.Application.ActiveUIDocument.Selection.GetElementIds();
            var serviceIds = new HashSet<int>();
            if (elementIds.Count == 0)
            {
                // nothing was preselected, ask user to select something
                ISelectionFilter filter = new NumberingElementFilter(NumberingElementFilter.FabricationElementFilter);
                // Pressing Esc here throws out of Execute before anything is hidden.
                var references = uidoc.Selection.PickObjects(ObjectType.Element, filter, "Select fabrication parts of the services you want to hide...");
                elementIds = references.Select(r => document.GetElement(r).Id).ToList();
            }
            foreach (var id in elementIds)
            {
                var fitting = document.GetElement(id) as FabricationPart;
                if (fitting != null)
                {
                    // The set drops duplicates: three selected parts on two services give two ids.
                    serviceIds.Add(fitting.ServiceId);
                }
            }

            if (serviceIds.Count > 0)
            {
                List<ElementId> elementsToHide;

                // A collector given the view id returns only elements visible in that view, so
                // parts of these services in other views are not touched.
                using (var collector = new FilteredElementCollector(document, activeView.Id))
                {
                    elementsToHide = collector.OfClass(typeof(FabricationPart)).Cast<FabricationPart>().Where(f => serviceIds.Contains(f.ServiceId)).Select(f => f.Id).ToList();
                }

                if (elementsToHide.Count() > 0)
                {
                    // In manual transaction mode the hide only takes effect inside a transaction
                    // that this command starts and commits.
                    using (Transaction tx = new Transaction(document, "HideServices"))
                    {
                        tx.Start();
                        activeView.HideElements(elementsToHide);
                        tx.Commit();
                    }
                }
            }

            return Result.Succeeded;
        }
    }
}
