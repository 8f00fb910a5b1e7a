/*
 * Command that first checks the license, then makes every fabrication part hidden in the active
 * view visible again in one transaction; other hidden elements stay hidden.
 */
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Fabrication;
using Autodesk.Revit.UI;
using RenteRen.Libs;

namespace RenteRen.IExternalCommands
{
    /// <summary>
    /// Manual mode lets Execute open its own transaction.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ShowAllServices : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // When the license disallows the command, it shows the message and returns Cancelled
            // without changing the model.
            if (LicenseConfiguration.DisallowCommand("ShowAllServices"))
            {
                message = LicenseConfiguration.DISALLOW_COMMAND_MESSGE;
                return Result.Cancelled;
            }
            var uiDoc = commandData.Application.ActiveUIDocument;
            var document = uiDoc.Document;
            var view = document.ActiveView;

            using (var trans = new Transaction(document, "ShowAllDuct"))
            {
                trans.Start();
                view.EnableRevealHiddenMode();
                // Keeps only FabricationPart elements hidden in this view, while reveal-hidden
                // mode is on; an empty result skips UnhideElements.
                var hiddenParts = from FabricationPart f in
                                      (from f in new FilteredElementCollector(document, view.Id).OfClass(typeof(FabricationPart))
                                       where f.IsHidden(view)
                                       select f)
                                  select f.Id;
                var elementIds = hiddenParts.ToList();
                if (elementIds.Count() > 0)
                {
                    view.UnhideElements(elementIds);
                }
                view.DisableTemporaryViewMode(TemporaryViewMode.RevealHiddenElements);
                trans.Commit();
            }

            return Result.Succeeded;
        }
    }
}
