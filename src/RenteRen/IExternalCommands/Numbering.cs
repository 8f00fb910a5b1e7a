/*
 * Revit command that sets up numbering configurations for groups of elements, gives them to a view
 * model and shows a modal configuration window. Each config pairs an element selection filter and
 * display names with its own schema GUID and a list of named sub-filters. Saved values are loaded
 * from the document before the window opens. The document, window and view model are kept in
 * static fields, so static helpers and the two external events created here can use them once
 * Execute has set them.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Linq;
using System.Windows;
using RenteRen.Libs;
using RenteRen.Models;
using RenteRen.Schemas;
using RenteRen.ViewModels;
using RenteRen.Views;

namespace RenteRen.IExternalCommands
{
    /// <summary>
    /// Manual transaction mode means Revit does not wrap Execute in a transaction, so any model
    /// change has to start its own.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Numbering : IExternalCommand
    {
        UIApplication _application;
        UIDocument _uidoc;
        /// <summary>
        /// These static fields hold whatever the latest Execute set; a later run overwrites them,
        /// and the static methods below fail if Execute has not run yet.
        /// </summary>
        static Document _document;
        static Window _window;
        static NumberingConfigurationViewModel _configVM;

        public static NumberConfig SelectedConfig { get; set; }
        public static readonly double DELTA = 0.0625;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // If the command is not allowed, it stops before touching the document and returns
            // Failed with the message for Revit to report.
            if (LicenseConfiguration.DisallowCommand("Numbering"))
            {
                message = LicenseConfiguration.DISALLOW_COMMAND_MESSGE;
                return Result.Failed;
            }

            _application = commandData.Application;
            _uidoc = _application.ActiveUIDocument;
            _document = _uidoc.Document;

            // This single filter instance is shared by the three fabrication configs, and their
            // sub-filters narrow its matches further.
            ISelectionFilter fabricationSelectionFilter = new NumberingElementFilter(NumberingElementFilter.FabricationElementFilter);

            // Each config has its own fixed GUID. Keep it unchanged, because it is what separates
            // this config's stored schema from the others.
            NumberConfig mepDuctConfig = new NumberConfig(fabricationSelectionFilter, "MEP Duct", "Fabrication Part; Duct")
            {
                SchemaGuid = new Guid("1123ae96-1d3d-4634-961d-e10182d10805"),
                SelectionFilters = new System.Collections.Generic.List<SelectionFilter>()
                {
                    new SelectionFilter("None", NumberingElementFilter.IsMepDuct),
                    new SelectionFilter("Duct Fittings Only", NumberingElementFilter.IsNotStraightMepDuct),
                    new SelectionFilter("Duct Straights Only", NumberingElementFilter.IsStraightMepDuct)
                },
                IsMep = true,
            };

            // The piping config follows the same pattern as the duct one: an unrestricted option
            // plus fittings-only and straights-only options.
            NumberConfig mepPipeConfig = new NumberConfig(fabricationSelectionFilter, "MEP Piping", "Pipework")
            {
                SchemaGuid = new Guid("c6b068e1-b960-4d48-b02c-815e3ce3caff"),
                SelectionFilters = new System.Collections.Generic.List<SelectionFilter>()
                {
                    new SelectionFilter("None", NumberingElementFilter.IsMepPipe),
                    new SelectionFilter("Pipe Fittings Only", NumberingElementFilter.IsNotStraightMepPipe),
                    new SelectionFilter("Pipe Straights Only", NumberingElementFilter.IsStraightMepPipe)
                },
                IsMep = true,
            };

            // Hangers get only the unrestricted option, with no fitting or straight split.
            NumberConfig mepHangerConfig = new NumberConfig(fabricationSelectionFilter, "MEP Hangers", "Hangers")
            {
                SchemaGuid = new Guid("59543fee-3c31-44f0-bedd-06af8c68611b"),
                SelectionFilters = new System.Collections.Generic.List<SelectionFilter>()
                {
                    new SelectionFilter("None", NumberingElementFilter.IsAHanger)
                },
                IsMep = true,
            };

            string[] ductCategories = new string[]
            {
                "Duct Accessories",
                "Duct Fittings",
                "Duct Insulations",
                "Duct Linings",
                "Duct Placeholders",
                "Ducts"
            };
            // `&&` binds tighter than `||`. A Duct passes whatever its category, while a
            // FamilyInstance passes only if it has a category whose name is in the list. The exact
            // GetType comparison also rejects subclasses.
            ISelectionFilter ductSelectionFilter = new NumberingElementFilter((e) => e.GetType() == typeof(Duct) || e.GetType() == typeof(FamilyInstance) && e.Category != null && ductCategories.Contains(e.Category.Name));
            NumberConfig ductConfig = new NumberConfig(ductSelectionFilter, "Duct", "Duct")
            {
                SchemaGuid = new Guid("74e82887-6f51-4c06-b4a1-8ce85473c80a"),
                SelectionFilters = new System.Collections.Generic.List<SelectionFilter>()
                {
                    new SelectionFilter("None", null)
                },
                IsMep = false,
            };


            string[] pipeCategories = new string[]
            {
                "Pipe Accessories",
                "Pipe Fittings",
                "Pipe Insulations",
                "Pipe Placeholders",
                "Pipes"
            };
            // This works like the duct filter: any Pipe passes, and a FamilyInstance passes only
            // when its category name is one of the pipe categories.
            ISelectionFilter pipeSelectionFilter = new NumberingElementFilter((e) => e.GetType() == typeof(Pipe) || e.GetType() == typeof(FamilyInstance) && e.Category != null && pipeCategories.Contains(e.Category.Name));
            NumberConfig pipeConfig = new NumberConfig(pipeSelectionFilter, "Pipe", "Pipe")
            {
                SchemaGuid = new Guid("02780343-927d-473a-bf82-64477e9a772d"),
                SelectionFilters = new System.Collections.Generic.List<SelectionFilter>()
                {
                    new SelectionFilter("None", null)
                },
                IsMep = false,
            };

            string[] structuralCategories = new string[]
            {
                "Pipe Accessories",
                "Duct Accessories",
                "Structural Beam Systems",
                "Structural Columns",
                "Structural Columns",
                "Structural Connections",
                "Structural Foundations",
                "Structural Framing",
                "Structural Rebar Couplers",
                "Structural Stiffeners",
                "Structural Trusses"
            };
            // Only family instances can pass here, matched by category name. The list also admits
            // pipe and duct accessories, and its repeated entry does not change the Contains
            // check.
            ISelectionFilter structuralSelectionFilter = new NumberingElementFilter((e) => e.GetType() == typeof(FamilyInstance) && e.Category != null && structuralCategories.Contains(e.Category.Name));
            NumberConfig structuralConfig = new NumberConfig(structuralSelectionFilter, "Structural", "Structural")
            {
                SchemaGuid = new Guid("7a1827e6-91af-41f4-9891-1ae0efb7cb65"),
                SelectionFilters = new System.Collections.Generic.List<SelectionFilter>()
                {
                    new SelectionFilter("None", null)
                },
                IsMep = false,
            };

            string[] electricalCategories = new string[] { };
            // The category array is empty, so the FamilyInstance branch never matches, and only
            // CableTray and LightingDevice objects pass.
            ISelectionFilter electricalSelectionFilter = new NumberingElementFilter((e) => e.GetType() == typeof(Autodesk.Revit.DB.Electrical.CableTray) || e.GetType() == typeof(Autodesk.Revit.DB.Electrical.LightingDevice) || e.GetType() == typeof(FamilyInstance) && e.Category != null && electricalCategories.Contains(e.Category.Name));

            NumberConfig electricalConfig = new NumberConfig(electricalSelectionFilter, "Electrical", "Electrical")
            {
                SchemaGuid = new Guid("484ad867-d28a-48f6-8c4d-6c2945c83cf8"),
                SelectionFilters = new System.Collections.Generic.List<SelectionFilter>()
                {
                    new SelectionFilter("None", null)
                },
                IsMep = false,
            };

            // The handlers run inside Revit's API context only after their ExternalEvent is
            // raised. The view model receives the events below so the window can trigger saving
            // and numbering.
            SaveSchemaHandler = new SaveNumberingSchemaExternalEvent();
            SaveSchemaEvent = ExternalEvent.Create(SaveSchemaHandler);

            ProcessNumberingHandler = new ProcessNumberingExternalEvent();
            ProcessNumberingEvent = ExternalEvent.Create(ProcessNumberingHandler);

            // The view model gets callbacks into this class along with the configs, so its save
            // and close actions reach SaveConfiguration and Close.
            _configVM = new NumberingConfigurationViewModel()
            {
                OnSaveConfig = SaveConfiguration,
                OnClose = Close,
                MepDuctConfig = mepDuctConfig,
                MepPipeConfig = mepPipeConfig,
                MepHangerConfig = mepHangerConfig,
                DuctConfig = ductConfig,
                PipeConfig = pipeConfig,
                StructuralConfig = structuralConfig,
                SaveEvent = SaveSchemaEvent,
                NumberItemsEvent = ProcessNumberingEvent,
            };
            // This must come after the view model is assigned, because LoadAllConfigsFromStorage
            // reads the configs through the static _configVM.
            LoadAllConfigsFromStorage();

            _window = new NumberingConfigurationWindow(_configVM);
            // The window is modal, so Execute does not return Succeeded until ShowDialog returns.
            _window.ShowDialog();

            return Result.Succeeded;
        }

        public static ProcessNumberingExternalEvent ProcessNumberingHandler;
        public static ExternalEvent ProcessNumberingEvent;
        public static SaveNumberingSchemaExternalEvent SaveSchemaHandler;
        public static ExternalEvent SaveSchemaEvent;

        /// <summary>
        /// Values are read from the current static document into the existing config objects, so
        /// the view model keeps the same instances.
        /// </summary>
        public static void LoadAllConfigsFromStorage()
        {
            _configVM.MepDuctConfig.SetValuesFromDataStorage(_document);
            _configVM.MepPipeConfig.SetValuesFromDataStorage(_document);
            _configVM.MepHangerConfig.SetValuesFromDataStorage(_document);
            _configVM.DuctConfig.SetValuesFromDataStorage(_document);
            _configVM.PipeConfig.SetValuesFromDataStorage(_document);
            _configVM.StructuralConfig.SetValuesFromDataStorage(_document);
        }

        /// <summary>
        /// The TaskDialog blocks until it is dismissed. Afterwards the configuration window is
        /// shown again if hidden, restored if minimized and activated. Setting Topmost to true and
        /// then false brings it to the front without leaving it pinned above other windows.
        /// </summary>
        public static void ShowDialog(string title, string message)
        {
            TaskDialog.Show(title, message);
            if (!_window.IsVisible)
                _window.Show();
            if (_window.WindowState == WindowState.Minimized)
                _window.WindowState = WindowState.Normal;
            _window.Activate();
            _window.Topmost = true;
            _window.Topmost = false;
        }

        /// <summary>
        /// The window is collapsed rather than closed, so the same instance remains for ShowDialog
        /// to show again.
        /// </summary>
        public static void Close() { _window.Visibility = Visibility.Collapsed; }

        /// <summary>
        /// This is passed to the view model as a delegate and saves the given config into the
        /// statically held document.
        /// </summary>
        private void SaveConfiguration(NumberConfig config) { NumberingMepSchema.SaveConfiguration(_document, config); }
    }
}
