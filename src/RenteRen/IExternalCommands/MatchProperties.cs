/*
 * Copies a chosen set of properties from one fabrication part onto other fabrication parts. The
 * command has the user pick a source part and then the target parts, and stores both in static
 * properties. It then opens a modeless window whose view model is given an external event wrapping
 * MatchPropertiesExternalEvent. When that event runs, the handler copies each property enabled on
 * the view model onto every target inside one transaction, reports failures in a dialog and closes
 * the window through the static Close. The handler holds no state of its own and reads everything
 * from these statics, so each run of the command replaces what the previous one stored.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using RenteRen.ViewModels;
using RenteRen.Views;
using RenteRen.Libs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenteRen.IExternalCommands
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class MatchProperties : IExternalCommand
    {
        /// <summary>
        /// Static so the handler, which is created without a reference to the command, can read the
        /// source part chosen in the latest run.
        /// </summary>
        public static FabricationPart FabricationPart { get; set; }
        public static MatchPropertiesViewModel MatchPropertiesVM { get; internal set; }
        /// <summary>
        /// Filled from the second pick. The filter used there keeps the source part out of this
        /// list.
        /// </summary>
        public static IList<FabricationPart> FabricationPartsToMatch { get; set; }
        private Document _document;
        /// <summary>
        /// Static so the static Close, called from the handler, can reach the window opened by the
        /// latest run.
        /// </summary>
        private static MatchPropertiesWindow _matchPropertiesWindow;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // A disallowed command returns Cancelled with the license message before any pick.
            var disallowCommand = LicenseConfiguration.DisallowCommand("MatchProperties");
            if (disallowCommand)
            {
                message = LicenseConfiguration.DISALLOW_COMMAND_MESSGE;
                return Result.Cancelled;
            }

            // The statics below serve one window at a time, so a window left open from an earlier
            // run is closed first.
            _matchPropertiesWindow?.Close();
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            _document = uidoc.Document;
            ISelectionFilter fabricationFilter = new NumberingElementFilter(NumberingElementFilter.IsFabricationPart);

            try
            {
                // Any exception in this block is caught below and turned into a Failed result
                // carrying its message. That includes the one thrown when the user presses Esc
                // during either pick.
                var reference = uidoc.Selection.PickObject(ObjectType.Element, fabricationFilter, "Select fitting to extend");
                FabricationPart = _document.GetElement(reference.ElementId) as FabricationPart;

                // Accepts fabrication parts other than the source, so the source cannot also
                // become a target. The lambda reads the static FabricationPart, which is set just
                // before.
                Func<Element, bool> func = (Element f) => { return NumberingElementFilter.IsFabricationPart(f) && f.Id != FabricationPart.Id; };
                ISelectionFilter filter = new NumberingElementFilter(func);

                var references = uidoc.Selection.PickObjects(ObjectType.Element, filter, "Select Fittings");
                // The filter only admits fabrication parts, so each cast here yields a part.
                FabricationPartsToMatch = references.Select(r => _document.GetElement(r.ElementId) as FabricationPart).ToList();
                // The handler is wrapped in an external event so that the copy can run later from
                // the modeless window, in a context where Revit allows API calls.
                var properties = new MatchPropertiesExternalEvent();
                var eventHandler = ExternalEvent.Create(properties);
                var fabConfig = FabricationConfiguration.GetFabricationConfiguration(_document);

                // The view model gets the source part, the external event and the fabrication
                // configuration. The Include flags that the handler reads later also live on this
                // view model.
                MatchPropertiesVM = new MatchPropertiesViewModel(MatchProperties.FabricationPart, eventHandler, fabConfig);
                _matchPropertiesWindow = new MatchPropertiesWindow(MatchPropertiesVM);
                // Show is modeless, so Execute returns Succeeded right away while the window stays
                // open. The copying happens only when the event runs.
                _matchPropertiesWindow.Show();
            }
            catch(Exception e)
            {
                message = e.Message;
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Closes the window opened by the latest run. The handler calls it once the copying and
        /// the result dialog are done.
        /// </summary>
        public static void Close()
        {
            _matchPropertiesWindow.Close();
        }

    }

    /// <summary>
    /// One instance is created for each run of the command and wrapped in that run's external
    /// event.
    /// </summary>
    public class MatchPropertiesExternalEvent : IExternalEventHandler
    {
        public void Execute(UIApplication app)
        {
            var sourceFitting = MatchProperties.FabricationPart;
            var vm = MatchProperties.MatchPropertiesVM;
            // Each failed property appends one block built by LogError, so an empty string at the
            // end means every enabled property was set.
            string errors = "";

            Util.ListElementProperties(sourceFitting);

            // One transaction covers all targets and properties, so the whole match commits as a
            // single step, and a failure on one property does not roll back the others.
            using (Transaction t = new Transaction(app.ActiveUIDocument.Document, "MatchPropertiesTx"))
            {
                t.Start();
                // Each property below sits in its own try, so a failure on one property of one
                // part is recorded and the loop moves on to the next property. With no targets the
                // loop does nothing, the transaction commits empty, and the success dialog still
                // appears.
                foreach (var destinationFitting in MatchProperties.FabricationPartsToMatch)
                {
                    // Aliases
                    try
                    {
                        if (vm.IncludeAlias)
                        {
                            var parameter = sourceFitting.get_Parameter(BuiltInParameter.FABRICATION_PART_ALIAS);
                            // A property is copied only when the source parameter exists, has a
                            // value and is not read-only. Otherwise it is skipped without any
                            // error.
                            if (null != parameter && parameter.HasValue && !parameter.IsReadOnly)
                            {
                                // If the target lacks this parameter, p is null and Set throws.
                                // The catch then records it as an Alias error for that part.
                                var p = destinationFitting.get_Parameter(BuiltInParameter.FABRICATION_PART_ALIAS);
                                // Text parameters are copied through AsString; Angle, Bought
                                // Out and Status hold numbers and are copied as numbers.
                                p.Set(parameter.AsString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        errors += LogError(ex, destinationFitting, "Alias");
                    }

                    // Angle
                    try
                    {
                        if (vm.IncludeAngle)
                        {
                            var parameter = sourceFitting.get_Parameter(BuiltInParameter.FABRICATION_ANGLE);
                            if (null != parameter && parameter.HasValue && !parameter.IsReadOnly)
                            {
                                var p = destinationFitting.get_Parameter(BuiltInParameter.FABRICATION_ANGLE);
                                // AsDouble returns the value in Revit's internal units and Set
                                // writes it back in the same units, so no unit conversion takes
                                // place.
                                p.Set(parameter.AsDouble());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        errors += LogError(ex, destinationFitting, "Angle");
                    }

                    // Bought Out
                    try
                    {
                        if (vm.IncludeBoughtOut)
                        {
                            var parameter = sourceFitting.get_Parameter(BuiltInParameter.FABRICATION_PART_BOUGHT_OUT);
                            if (null != parameter && parameter.HasValue && !parameter.IsReadOnly)
                            {
                                var p = destinationFitting.get_Parameter(BuiltInParameter.FABRICATION_PART_BOUGHT_OUT);
                                // AsInteger is used, so the integer stored on the source is
                                // written to the target unchanged.
                                p.Set(parameter.AsInteger());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        errors += LogError(ex, destinationFitting, "Bought Out");
                    }

                    // Comments
                    try
                    {
                        if (vm.IncludeComments)
                        {
                            var parameter = sourceFitting.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
                            if (null != parameter && parameter.HasValue && !parameter.IsReadOnly)
                            {
                                var p = destinationFitting.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
                                p.Set(parameter.AsString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        errors += LogError(ex, destinationFitting, "Comments");
                    }

                    // Description
                    try
                    {
                        if (vm.IncludeDescription)
                        {
                            var parameter = sourceFitting.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION);
                            if (null != parameter && parameter.HasValue && !parameter.IsReadOnly)
                            {
                                var p = destinationFitting.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION);
                                p.Set(parameter.AsString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        errors += LogError(ex, destinationFitting, "Description");
                    }

                    // Mark
                    try
                    {
                        if (vm.IncludeMark)
                        {
                            var parameter = sourceFitting.get_Parameter(BuiltInParameter.ALL_MODEL_MARK);
                            if (null != parameter && parameter.HasValue && !parameter.IsReadOnly)
                            {
                                var p = destinationFitting.get_Parameter(BuiltInParameter.ALL_MODEL_MARK);
                                p.Set(parameter.AsString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        errors += LogError(ex, destinationFitting, "Mark");
                    }

                    // Part Material
                    try
                    {
                        if (vm.IncludePartMaterial)
                        {
                            var parameter = sourceFitting.get_Parameter(BuiltInParameter.FABRICATION_PART_MATERIAL);
                            if (null != parameter && parameter.HasValue && !parameter.IsReadOnly)
                            {
                                var p = destinationFitting.get_Parameter(BuiltInParameter.FABRICATION_PART_MATERIAL);
                                p.Set(parameter.AsString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        errors += LogError(ex, destinationFitting, "Part Material");
                    }

                    // Part Number
                    try
                    {
                        if (vm.IncludePartNumber)
                        {
                            var parameter = sourceFitting.get_Parameter(BuiltInParameter.FABRICATION_PART_ITEM_NUMBER);
                            if (null != parameter && parameter.HasValue && !parameter.IsReadOnly)
                            {
                                var p = destinationFitting.get_Parameter(BuiltInParameter.FABRICATION_PART_ITEM_NUMBER);
                                p.Set(parameter.AsString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        errors += LogError(ex, destinationFitting, "Part Number");
                    }

                    // OEM
                    try
                    {
                        if (vm.IncludeOEM)
                        {
                            var parameter = sourceFitting.get_Parameter(BuiltInParameter.FABRICATION_PART_MANUFACTURER);
                            if (null != parameter && parameter.HasValue && !parameter.IsReadOnly)
                            {
                                var p = destinationFitting.get_Parameter(BuiltInParameter.FABRICATION_PART_MANUFACTURER);
                                p.Set(parameter.AsString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        errors += LogError(ex, destinationFitting, "OEM");
                    }

                    // Status
                    try
                    {
                        if (vm.IncludeStatus)
                        {
                            var parameter = sourceFitting.get_Parameter(BuiltInParameter.FABRICATION_STATUS);
                            if (null != parameter && parameter.HasValue && !parameter.IsReadOnly)
                            {
                                var p = destinationFitting.get_Parameter(BuiltInParameter.FABRICATION_STATUS);
                                p.Set(parameter.AsInteger());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        errors += LogError(ex, destinationFitting, "Status");
                    }
                    //Insulation Specification
                    try
                    {
                        if (vm.IncludeInsulationSpecification)
                        {
                            // The properties from here on are set directly on the part, with no
                            // check for a missing value or read-only state. Anything Revit rejects
                            // lands in the catch.
                            destinationFitting.InsulationSpecification = sourceFitting.InsulationSpecification;
                        }
                    }
                    catch (Exception ex)
                    {
                        errors += LogError(ex, destinationFitting, "Insulation Specification");
                    }
                    // Item Number
                    try
                    {
                        if (vm.IncludeItemNumber)
                        {
                            destinationFitting.ItemNumber = sourceFitting.ItemNumber;
                        }
                    }
                    catch (Exception ex)
                    {
                        errors += LogError(ex, destinationFitting, "Item Number");
                    }
                    // Notes
                    try
                    {
                        if (vm.IncludeNotes)
                        {
                            destinationFitting.Notes = sourceFitting.Notes;
                        }
                    }
                    catch (Exception ex)
                    {
                        errors += LogError(ex, destinationFitting, "Fabrication Notes");
                    }
                    // Pinned
                    try
                    {
                        if (vm.IncludePinned)
                        {
                            // With this option set, targets become pinned or unpinned to match the
                            // source.
                            destinationFitting.Pinned = sourceFitting.Pinned;
                        }
                    }
                    catch (Exception ex)
                    {
                        errors += LogError(ex, destinationFitting, "Pinned");
                    }
                    // Spool Name
                    try
                    {
                        if (vm.IncludeSpoolName)
                        {
                            destinationFitting.SpoolName = sourceFitting.SpoolName;
                        }
                    }
                    catch (Exception ex)
                    {
                        errors += LogError(ex, destinationFitting, "Spool Name");
                    }
                }

                // Commit runs even when errors were logged, so every property that was set
                // successfully stays set.
                var result = t.Commit();

                // Example: if Mark failed on two parts, the dialog lists two blocks, each naming
                // Mark, that part's id and the exception message.
                if (errors.Length > 0)
                {
                    var message = "The following error messages were received when changing the properties of their given parts:\n\n";
                    TaskDialog.Show("Some properties could not be changed.", message + errors);
                }
                else
                {
                    // Reached only when no property failed on any part, which includes the case
                    // where no option was enabled.
                    TaskDialog.Show("Done.", "All properties changed successfully.");
                }
            }

            // TaskDialog.Show waits for the user, so the window closes only after the dialog has
            // been dismissed.
            RenteRen.IExternalCommands.MatchProperties.Close();
        }

        /// <summary>
        /// Only builds the error text and writes nothing anywhere. For a failed Status on part
        /// 123456 it gives "Could not change property Status on element with Id 123456", followed
        /// by a line with the exception message.
        /// </summary>
        private string LogError(Exception ex, Element element, string property)
        {
            return string.Format("Could not change property {0} on element with Id {1}\n Error Message: {2}\n",
                property, element.Id.ToString(), ex.Message);
        }

        /// <summary>
        /// The name Revit uses for this external event.
        /// </summary>
        public string GetName()
        {
            return "Match Properties External Event";
        }

    }
}
