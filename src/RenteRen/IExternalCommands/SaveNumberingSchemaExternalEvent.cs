/*
 * Handles an external event that stores Numbering.SelectedConfig in the active document through
 * NumberingMepSchema, without numbering anything.
 */
using Autodesk.Revit.UI;
using RenteRen.Schemas;

namespace RenteRen.IExternalCommands
{
    public class SaveNumberingSchemaExternalEvent : IExternalEventHandler
    {
        public void Execute(UIApplication app)
        {
            NumberingMepSchema.SaveConfiguration(app.ActiveUIDocument.Document, Numbering.SelectedConfig);
        }

        public string GetName()
        {
            return "Save Numbering Config External Event";
        }
    }
}
