/*
 * Leaves only the fabrication parts of the selected services visible in the active view, by hiding
 * every other fabrication part there. Service ids come from the preselection or from a fresh pick.
 * The view's fabrication parts on any other service are then collected and hidden in one
 * transaction. Elements that are not fabrication parts stay as they are.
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
    public class IsolateServices : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var disallowCommand = LicenseConfiguration.DisallowCommand("IsolateServices");
            if (disallowCommand)
            {
                message = LicenseConfiguration.DISALLOW_COMMAND_MESSGE;
                return Result.Cancelled;
            }

            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document document = uidoc.Document;
            View activeView = document.ActiveView;
            // As in the hide command, a preselection without fabrication parts yields no services,
            // and then nothing is hidden.
            var elementIds = commandData.Application.ActiveUIDocument.Selection.GetElementIds();
            var serviceIds = new HashSet<int>();
            if (elementIds.Count == 0)
            {
                // nothing was preselected, ask user to select something
                ISelectionFilter filter = new NumberingElementFilter(NumberingElementFilter.FabricationElementFilter);
                // Pressing Esc here throws out of Execute before any change.
                var references = uidoc.Selection.PickObjects(ObjectType.Element, filter, "Select fabrication parts of the services you want to isolate...");
                elementIds = references.Select(r => document.GetElement(r).Id).ToList();
            }
            foreach (var id in elementIds)
            {
                var fitting = document.GetElement(id) as FabricationPart;
                if (fitting != null)
                {
                    serviceIds.Add(fitting.ServiceId);
                }
            }

            if (serviceIds.Count > 0)
            {
                List<ElementId> elementsToHide;

                using (var collector = new FilteredElementCollector(document, activeView.Id))
                {
                    // The test is negated. With parts of services 3 and 7 selected, a part on
                    // service 5 lands in this list and is hidden, while parts on 3 or 7 stay
                    // shown.
                    elementsToHide = collector.OfClass(typeof(FabricationPart)).Cast<FabricationPart>().Where(f => !serviceIds.Contains(f.ServiceId)).Select(f => f.Id).ToList();
                }
                // When every fabrication part in the view is already on a selected service, no
                // transaction is opened and the undo list gets no entry.
                if (elementsToHide.Count() > 0)
                {
                    using (Transaction tx = new Transaction(document, "IsolateServices"))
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
