/*
 * Builds the add-in's Revit ribbon at startup. OnStartup creates a "RenteRen" tab with a
 * "Fabrication" panel and adds nine push buttons through AddButton. Each button is kept in a
 * public static property so other classes can reach it later. The licence configuration is loaded
 * and the buttons refreshed only after every button has been created. OnShutdown does nothing.
 */
using Autodesk.Revit.UI;

namespace RenteRen.Libs
{
    /// <summary>
    /// The add-in's start, named in its .addin manifest: one ribbon button per command, enabled by
    /// the stored licence.
    /// </summary>
    public class RenteRen : IExternalApplication
    {
        /// <summary>
        /// Each property is assigned once in OnStartup and stays null until then; the private
        /// setter lets other classes read the buttons but not replace them.
        /// </summary>
        public static PushButton CombineStraightToFittingButton { get; private set; }
        public static PushButton NumberingButton { get; private set; }
        public static PushButton BatchExportButton { get; private set; }
        public static PushButton ShowAllServicesButton { get; private set; }
        public static PushButton HideServicesButton { get; private set; }
        public static PushButton IsolateServicesButton { get; private set; }
        public static PushButton ElementDataButton { get; private set; }
        public static PushButton MatchPropertiesButton { get; private set; }
        public static PushButton LicensingCommandButton { get; private set; }

        public Result OnStartup(UIControlledApplication application)
        {
            // CreateRibbonPanel on the next line is given the same tab name, which places the
            // panel in this tab.
            application.CreateRibbonTab("RenteRen");
            RibbonPanel panel = application.CreateRibbonPanel("RenteRen", "Fabrication");

            CombineStraightToFittingButton = AddButton(panel, "CombineStraightToFitting", "Combine Straight To Fitting");
            NumberingButton = AddButton(panel, "Numbering", "Numbering");
            BatchExportButton = AddButton(panel, "BatchExport", "Batch Export");
            ShowAllServicesButton = AddButton(panel, "ShowAllServices", "Show All Services");
            HideServicesButton = AddButton(panel, "HideServices", "Hide Services");
            IsolateServicesButton = AddButton(panel, "IsolateServices", "Isolate Services");
            ElementDataButton = AddButton(panel, "ElementData", "Element Data");
            MatchPropertiesButton = AddButton(panel, "MatchProperties", "Match Properties");
            LicensingCommandButton = AddButton(panel, "LicensingCommand", "Licensing");

            // Without a stored licence that the server validates, only Licensing stays enabled.
            LicenseConfiguration.LoadLicenseConfiguration();
            LicenseConfiguration.RefreshButtons();
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        /// <summary>
        /// The command string is both the button's internal name and the last part of the class
        /// Revit loads from this assembly, so "Numbering" needs a class
        /// RenteRen.IExternalCommands.Numbering in the same DLL. The cast holds because AddItem,
        /// given a PushButtonData, returns a PushButton.
        /// </summary>
        static PushButton AddButton(RibbonPanel panel, string command, string text)
        {
            var data = new PushButtonData(command, text, typeof(RenteRen).Assembly.Location, $"RenteRen.IExternalCommands.{command}");
            return (PushButton)panel.AddItem(data);
        }
    }
}
