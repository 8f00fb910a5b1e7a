/*
 * Merges a straight fabrication duct into a fitting it connects to. The user picks a fitting, then
 * a connected straight duct, and then chooses one of the fitting's modifiable Extension dimensions
 * in a modeless window. Because that window is modeless, the edit runs through a Revit
 * ExternalEvent whose handler calls TryExtend and then CloseWindow. TryExtend deletes the duct and
 * adds its Length to the chosen dimension in one transaction. Document, selections and
 * DimensionDefinition are static, so Execute, the handler and the view model share them, and a
 * later run overwrites them.
 */
using RenteRen.Libs;
using RenteRen.ViewModels;
using RenteRen.Views;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static RenteRen.Libs.Util;
using ISelectionFilter = Autodesk.Revit.UI.Selection.ISelectionFilter;

namespace RenteRen.IExternalCommands
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CombineStraightToFitting : IExternalCommand
    {
        /// <summary>
        /// Static so the external event handler, which has no instance, can reach the state
        /// captured by Execute.
        /// </summary>
        private static Document _document;
        private static FabricationPart _selectedFitting;
        private static FabricationPart _selectedDuct;
        // this is a variable for the Revit request handler.
        public static ExternalEvent ex_event;
        // this is a variable for the handler class.
        public static StraightToFittingExternalEvent ex_handler = new StraightToFittingExternalEvent();

        /// <summary>
        /// Kept so CloseWindow can hide the modeless window after the edit.
        /// </summary>
        private static StraightToFittingWindow _window;

        /// <summary>
        /// Read by TryExtend as the dimension to grow. It must be set before the event is raised.
        /// </summary>
        public static FabricationDimensionDefinition DimensionDefinition { get; set; }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (LicenseConfiguration.DisallowCommand("CombineStraightToFitting"))
            {
                message = LicenseConfiguration.DISALLOW_COMMAND_MESSGE;
                return Result.Cancelled;
            }

            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            _document = uidoc.Document;
            // The fitting must be picked first, because the duct filter tests connection to
            // _selectedFitting.
            _selectedFitting = GetFitting(uidoc.Selection);

            if (_selectedFitting == null)
            {
                message = "Invalid fitting selection";
                return Result.Cancelled;
            }


            _selectedDuct = GetDuctToReplace(uidoc.Selection);
            if (_selectedDuct == null)
            {
                message = "Invalid straight duct selection";
                return Result.Cancelled;
            }

            // GetLength returns 0 when the duct has no "Length" dimension, so such ducts are
            // rejected here.
            if (GetLength(_selectedDuct) <= 0)
            {
                message = "Invalid length retrieved from selected duct";
                return Result.Cancelled;
            }

            // Candidates are dimensions whose names contain "Extension" (a case-sensitive
            // substring match) and that can be modified. The list may be empty.
            IList<FabricationDimensionDefinition> modifiableFittingExtensions =
                _selectedFitting.GetDimensions().Where(d => d.Name.Contains("Extension") && d.IsModifiable).ToList();

            // A modeless window cannot change the document outside a Revit API context, so the
            // view model gets this event and raises it to run the handler.
            ex_event = ExternalEvent.Create(ex_handler);
            StraightToFittingViewModel vm = new StraightToFittingViewModel(
                modifiableFittingExtensions, ex_event);
            _window = new StraightToFittingWindow(vm);
            // Show is modeless, so Execute returns at once while the window stays open.
            _window.Show();

            return Result.Succeeded;
        }

        public static void CloseWindow()
        {
            if (_window != null && _window.IsVisible)
            {
                _window.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns Uninitialized without touching the document when the duct's length is not
        /// positive; otherwise returns the commit status. For example, a duct Length of 2.0 and an
        /// extension of 0.5 set the extension to 2.5.
        /// </summary>
        public static TransactionStatus TryExtend()
        {
            // The length is read again at event time, not reused from the check in Execute.
            double length = GetLength(_selectedDuct);
            TransactionStatus result = TransactionStatus.Uninitialized;
            if (length > 0)
            {
                using (Transaction trans = new Transaction(_document, "ExtendFitting"))
                {
                    trans.Start();
                    // Deleting the duct and extending the fitting happen in one transaction, so
                    // they commit or roll back together.
                    _document.Delete(_selectedDuct.Id);
                    double dimensionValue = _selectedFitting.GetDimensionValue(DimensionDefinition) + length;
                    _selectedFitting.SetDimensionValue(DimensionDefinition, dimensionValue);
                    // Regenerates so the fitting's geometry reflects the new dimension before
                    // commit.
                    _document.Regenerate();
                    result = trans.Commit();
                    trans.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the value of the first dimension named exactly "Length", or 0 if there is none.
        /// </summary>
        private static double GetLength(FabricationPart fp)
        {
            foreach (FabricationDimensionDefinition defn in fp.GetDimensions())
            {
                if (defn.Name == "Length")
                {
                    return fp.GetDimensionValue(defn);
                }
            }
            return 0;
        }

        /// <summary>
        /// For each dimension, writes its name, raw and calculated values, unit type, type and
        /// calculated options to the log.
        /// </summary>
        private static void LogDimensions(FabricationPart fp)
        {
            IList<FabricationDimensionDefinition> defns = fp.GetDimensions();
            foreach (FabricationDimensionDefinition defn in defns)
            {
                string dimension_val = fp.GetCalculatedDimensionValue(defn);
                double raw_val = fp.GetDimensionValue(defn);

                Log("(Name       " + defn.Name);
                Log("(Dim-Value  " + raw_val);
                Log("(Calc-Value " + dimension_val);
                Log("(UnitType   " + defn.UnitType);
                Log("(Type       " + defn.Type);

                IList<string> options = fp.GetDimensionCalculatedOptions(defn);
                foreach (string option in options)
                {
                    Log(" (Dim-Calc-Opt " + option);
                }
            }
        }

        /// <summary>
        /// Walks every connector of the candidate and every connector each one references. Returns
        /// true as soon as one belongs to the selected fitting.
        /// </summary>
        private bool IsConnectedToSelectedElement(FabricationPart testElement)
        {
            ConnectorSetIterator it1 = testElement.ConnectorManager.Connectors.ForwardIterator();
            while (it1.MoveNext())
            {
                Connector connector = it1.Current as Connector;
                ConnectorSetIterator it2 = connector.AllRefs.ForwardIterator();
                while (it2.MoveNext())
                {
                    Connector c = it2.Current as Connector;
                    if (c.Owner.Id == _selectedFitting.Id)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The filter admits only elements that are not straight MEP ducts. Cancelling the pick
        /// throws, and that is logged and turned into null, which Execute reports as an invalid
        /// selection.
        /// </summary>
        private FabricationPart GetFitting(Selection selection)
        {
            try
            {
                ISelectionFilter selFilter = new NumberingElementFilter(NumberingElementFilter.IsNotStraightMepDuct);
                Reference pickedElement = selection.PickObject(ObjectType.Element, selFilter, "Select fitting to extend");
                if (pickedElement != null)
                {
                    // An element that is not a FabricationPart also yields null here.
                    return _document.GetElement(pickedElement.ElementId) as FabricationPart;
                }
            }
            catch (Exception e)
            {
                Log($"Error selecting element -- {e} {GetType().ToString()}");
            }
            return null;
        }

        private FabricationPart GetDuctToReplace(Selection selection)
        {
            try
            {
                // Only straight ducts attached to the chosen fitting pass this filter, so the user
                // cannot pick an unrelated duct.
                Func<Element, bool> endConnectionFilter = (Element e) => { return NumberingElementFilter.IsStraightMepDuct(e) && IsConnectedToSelectedElement(e as FabricationPart); };
                ISelectionFilter selFilter = new NumberingElementFilter(endConnectionFilter);
                Reference pickedElement = selection.PickObject(ObjectType.Element, selFilter, "Select straight duct to replace");
                if (pickedElement != null)
                {
                    return _document.GetElement(pickedElement.ElementId) as FabricationPart;
                }
            }
            catch (Exception e)
            {
                Log($"Error selecting element -- {e} {GetType().ToString()}");
            }
            return null;
        }
    }

    // class to handle the "Combine Straight to Fitting" external event to edit the Fitting.
    public class StraightToFittingExternalEvent : IExternalEventHandler
    {
        /// <summary>
        /// Runs in Revit's API context when the event is raised. It ignores TryExtend's status and
        /// closes the window either way.
        /// </summary>
        public void Execute(UIApplication app)
        {
            CombineStraightToFitting.TryExtend();
            CombineStraightToFitting.CloseWindow();
        }

        /// <summary>
        /// Revit uses this name to identify the external event.
        /// </summary>
        public string GetName()
        {
            return "Combine Straight To Fitting External Event";
        }
    }
}
