using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using RenteRen.Libs;
using RenteRen.ViewModels;
using RenteRen.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace RenteRen.IExternalCommands
{
    /// <summary>
    /// The window stays open after Execute returns, so the instance fields keep the document,
    /// window and view model alive for its callbacks; a reselect from the window runs as this
    /// command's external event.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ElementData : IExternalCommand, IExternalEventHandler
    {
        private UIDocument _uidoc;
        private Document _document;
        private Window _window;
        private ElementDataViewModel _viewModel;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var disallowCommand = LicenseConfiguration.DisallowCommand("ElementData");
            if (disallowCommand)
            {
                message = LicenseConfiguration.DISALLOW_COMMAND_MESSGE;
                return Result.Cancelled;
            }

            _uidoc = commandData.Application.ActiveUIDocument;
            _document = _uidoc.Document;
            var fabricationConfiguration = FabricationConfiguration.GetFabricationConfiguration(_document);
            WorksetTable worksetTable = _document.GetWorksetTable();

            _viewModel = new ElementDataViewModel(fabricationConfiguration, worksetTable);
            // The view model calls back into this command to close the window or to pick another
            // part; the pick is raised as an external event, since it needs a valid API context.
            _viewModel.Close = Close;
            var reselectEvent = ExternalEvent.Create(this);
            _viewModel.Reselect = () => reselectEvent.Raise();
            _window = new ElementDataWindow(_viewModel);

            ICollection<ElementId> selectedIds = _uidoc.Selection.GetElementIds();
            // The exact type check accepts only a single preselected FabricationPart; any other
            // preselection starts a new pick instead.
            if (selectedIds.Count == 1 && _document.GetElement(selectedIds.First()).GetType() == typeof(FabricationPart))
            {
                // something was preselected, use it
                ElementId id = selectedIds.First();
                _viewModel.FabricationPart = _document.GetElement(id) as FabricationPart;
                ShowWindow();
            }
            else
            {
                // nothing was preselected, ask user to select something
                SelectElement();
            }
            
            return Result.Succeeded;
        }

        private void ShowWindow()
        {
            _window.Show();
            _window.Activate();
        }

        /// <summary>
        /// Also run by the view model's reselect through the external event, so it can run again
        /// while the window is open.
        /// </summary>
        private void SelectElement()
        {
            try
            {
                ISelectionFilter filter = new NumberingElementFilter(NumberingElementFilter.FabricationElementFilter);
                // PickObject throws OperationCanceledException on Escape; the exception is logged
                // and the window is not shown.
                var reference = _uidoc.Selection.PickObject(ObjectType.Element, filter, "Select Fabrication Part");

                if (reference != null)
                {
                    _viewModel.FabricationPart = _document.GetElement(reference.ElementId) as FabricationPart;
                }
                // When the reference is null the window is shown anyway, still holding the
                // previously selected part.
                ShowWindow();
            }
            catch (Exception ex)
            {
                Util.LogException(ex);
            }

        }

        private void Close()
        {
            _window.Close();
        }

        public void Execute(UIApplication app)
        {
            SelectElement();
        }

        public string GetName()
        {
            return "Element Data Reselect External Event";
        }

    }
}
