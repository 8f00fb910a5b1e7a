/*
 * Numbers elements the user picks in Revit, using the current NumberConfig. Execute stores the UI
 * document, document and active view in fields, and every later helper reads them, so it must run
 * first. NumberItemSelection takes a filtered multi-selection into IncludeElements. In in-order
 * mode the user then clicks each part in a view where everything else is hidden, and the clicks
 * fill SelectedElements in order. ProcessSelection puts matching elements in one group with one
 * number and writes that number into parameters inside one transaction. Afterwards temporary
 * hiding is turned off, and the config, with its advanced counter, is saved and reloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Fabrication;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using RenteRen.Libs;
using RenteRen.Models;
using RenteRen.Schemas;

namespace RenteRen.IExternalCommands
{
    /// <summary>
    /// Revit calls Execute on its API thread when the event is raised; the same instance and its
    /// lists are reused across runs.
    /// </summary>
    public class ProcessNumberingExternalEvent : IExternalEventHandler
    {
        /// <summary>
        /// Elements from the multi-selection still waiting to be clicked in order;
        /// SelectHideElements removes each one as it is picked.
        /// </summary>
        private List<Element> IncludeElements = new List<Element>();
        /// <summary>
        /// Holds the final numbering order; it is cleared at the start of each run, so only the
        /// parts picked in that run are numbered.
        /// </summary>
        private readonly List<Element> SelectedElements = new List<Element>();

        /// <summary>
        /// Set by Execute at the start of each run; the helpers below read these instead of taking
        /// parameters.
        /// </summary>
        private UIDocument _uidoc;
        private Document _document;
        private View _activeView;

        public void Execute(UIApplication app)
        {
            _uidoc = app.ActiveUIDocument;
            _document = _uidoc.Document;
            _activeView = _document.ActiveView;

            // The configuration comes from the static Numbering.SelectedConfig and is changed
            // during the run (CurrentItemNumber).
            NumberItemSelection(Numbering.SelectedConfig);
        }

        private void NumberItemSelection(NumberConfig config)
        {
            SelectedElements.Clear();
            IncludeElements = SelectMultipleElementsAtOnce(config);
            // In-order mode hides every hideable element in the view, shows only the selected set,
            // lets the user click those one by one, then unhides everything that was hidden; the
            // clicked parts stay hidden temporarily until the temporary mode is turned off below.
            if (config.SelectInOrder)
            {
                var hiddenElems = HideAllElementsInView();
                UnhideElements(IncludeElements);
                SelectHideElements();
                UnhideElements(hiddenElems);
            }
            else
            {
                // Without in-order mode, numbering follows the order PickObjects returned.
                SelectedElements.AddRange(IncludeElements);
            }

            var processingResult = ProcessSelection(config);
            // Only Committed counts as success; every other status, including Proceed, shows the
            // same error dialog.
            switch (processingResult)
            {
                case TransactionStatus.Uninitialized:
                case TransactionStatus.Started:
                case TransactionStatus.RolledBack:
                    Numbering.ShowDialog("Error", "Something went wrong.");
                    break;
                case TransactionStatus.Committed:
                    Numbering.ShowDialog("Success", "Items numbered successfully.");
                    break;
                case TransactionStatus.Proceed:
                default:
                    Numbering.ShowDialog("Error", "Something went wrong.");
                    break;
            }

            // Turning off temporary hide/isolate brings back the parts hidden with
            // HideElementTemporary while picking.
            if (_activeView.CanUseTemporaryVisibilityModes())
            {
                using (var hideOff = new Transaction(_document, "HideOff"))
                {
                    hideOff.Start();
                    _activeView.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
                    hideOff.Commit();
                }
            }

            // Saving after numbering keeps the advanced CurrentItemNumber, so the next run goes on
            // from there.
            NumberingMepSchema.SaveConfiguration(_document, config);
            Numbering.LoadAllConfigsFromStorage();
        }

        public string GetName()
        {
            return "Process Numbering External Event";
        }

        /// <summary>
        /// Shared base test: same demolished and created phase, name, category name and workset.
        /// </summary>
        private static bool EqualElement(Element e1, Element e2)
        {
            return e1.DemolishedPhaseId == e2.DemolishedPhaseId &&
                   e1.CreatedPhaseId == e2.CreatedPhaseId &&
                   e1.Name == e2.Name &&
                   e1.Category.Name == e2.Category.Name &&
                   e1.WorksetId == e2.WorksetId;
        }

        /// <summary>
        /// Both curves null counts as equal, as do both types null, and then nothing else is
        /// checked; otherwise shape, size, exact length, fitting family names and EqualElement must
        /// all match.
        /// </summary>
        private static bool EqualMepCurve(MEPCurve e1, MEPCurve e2, MEPCurveType t1, MEPCurveType t2)
        {
            if (e1 == null && e2 == null) return true;
            if (e1 == null || e2 == null) return false;

            if (t1 == null && t2 == null) return true;
            if (t1 == null || t2 == null) return false;
            if (t1.Shape != t2.Shape) return false;

            // Round profiles compare Diameter only, rectangular and oval compare Width and Height,
            // and other shapes skip the size check.
            if (t1.Shape == ConnectorProfileType.Round && e1.Diameter != e2.Diameter)
            {
                return false;
            }

            if (t1.Shape == ConnectorProfileType.Rectangular || t1.Shape == ConnectorProfileType.Oval)
            {
                if (e1.Width != e2.Width || e1.Height != e2.Height)
                {
                    return false;
                }
            }

            // Length uses exact ==, while fittings use ?. so a fitting missing on both types still
            // counts as equal.
            return (e1.Location as LocationCurve).Curve.Length ==
                   (e2.Location as LocationCurve).Curve.Length &&
                   t1.MultiShapeTransition?.FamilyName == t2.MultiShapeTransition?.FamilyName &&
                   t1.Elbow?.FamilyName == t2.Elbow?.FamilyName &&
                   t1.Union?.FamilyName == t2.Union?.FamilyName &&
                   t1.Cross?.FamilyName == t2.Cross?.FamilyName &&
                   t1.Transition?.FamilyName == t2.Transition?.FamilyName &&
                   t1.Tap?.FamilyName == t2.Tap?.FamilyName &&
                   t1.Tee?.FamilyName == t2.Tee?.FamilyName &&
                   EqualElement(e1, e2);
        }

        /// <summary>
        /// Compares display strings from AsValueString, so formatted values are compared; a
        /// parameter or string missing on both sides counts as equal, on one side as different.
        /// </summary>
        private static bool EqualParamStrings(Element e1, Element e2, BuiltInParameter param)
        {
            var p1 = e1.get_Parameter(param);
            var p2 = e2.get_Parameter(param);
            if (p1 == null && p2 == null) return true;
            if (p1 == null || p2 == null) return false;
            if (p1.AsValueString() == null && p2.AsValueString() == null) return true;
            if (p1.AsValueString() == null || p2.AsValueString() == null) return false;
            return p1.AsValueString().Equals(p2.AsValueString());
        }

        /// <summary>
        /// A delta of 0 means exact equality; with delta 0.001, values 1.0 and 1.0004 differ by
        /// 0.0004 and count as equal.
        /// </summary>
        private static bool EqualDoubleParam(Element e1, Element e2, BuiltInParameter param, double delta = 0)
        {
            var p1 = e1.get_Parameter(param);
            var p2 = e2.get_Parameter(param);
            if (p1 == null && p2 == null) return true;
            if (p1 == null || p2 == null) return false;
            return Math.Abs(p1.AsDouble() - p2.AsDouble()) <= delta;
        }

        /// <summary>
        /// Compares structural type, usage, material type and material id, one numeric parameter
        /// within Numbering.DELTA, three parameters by display string, then EqualElement.
        /// </summary>
        private static bool EqualStructural(FamilyInstance e1, FamilyInstance e2)
        {
            unchecked
            {
                return e1.StructuralType == e2.StructuralType &&
                       e1.StructuralUsage == e2.StructuralUsage &&
                       e1.StructuralMaterialType == e2.StructuralMaterialType &&
                       e1.StructuralMaterialId == e2.StructuralMaterialId &&
                       EqualDoubleParam(e1, e2, (BuiltInParameter)(-1001384), Numbering.DELTA) &&
                       EqualParamStrings(e1, e2, (BuiltInParameter)(-1002051)) &&
                       EqualParamStrings(e1, e2, (BuiltInParameter)(-1018802)) &&
                       EqualParamStrings(e1, e2, (BuiltInParameter)(-1002001)) &&
                       EqualElement(e1, e2);
            }
        }

        /// <summary>
        /// The runtime types must be exactly the same. Only FamilyInstance, Pipe and Duct can ever
        /// match, so any other element type always gets its own number.
        /// </summary>
        public static bool EqualElements(Element e1, Element e2)
        {
            var type = e1.GetType();
            if (!type.Equals(e2.GetType())) return false;

            return type == typeof(FamilyInstance) ? EqualStructural(e1 as FamilyInstance, e2 as FamilyInstance) :
                type == typeof(Pipe) ? EqualMepCurve(e1 as Pipe, e2 as Pipe, (e1 as Pipe).PipeType, (e2 as Pipe).PipeType) :
                type == typeof(Duct) ? EqualMepCurve(e1 as Duct, e2 as Duct, (e1 as Duct).DuctType, (e2 as Duct).DuctType) :
                false;
        }

        /// <summary>
        /// Hides, in one transaction, every element in the view that CanBeHidden, and returns them
        /// so the caller can unhide them later; with none, no transaction starts.
        /// </summary>
        private List<Element> HideAllElementsInView()
        {
            List<Element> elements;
            using (var coll = new FilteredElementCollector(_document, _activeView.Id))
            {
                elements = coll.Where(f => f.CanBeHidden(_activeView))
                    .ToList();
            }
            if (elements.Count() > 0)
            {
                using (var hideDuct = new Transaction(_document, "HideDuct"))
                {
                    hideDuct.Start();
                    _activeView.HideElements(elements.Select(f => f.Id).ToList());
                    hideDuct.Commit();
                }
            }
            return elements;
        }

        /// <summary>
        /// Unhides inside reveal-hidden mode and then turns that mode off; the transaction runs
        /// even for an empty list, and only the UnhideElements call is skipped.
        /// </summary>
        private void UnhideElements(List<Element> elements)
        {
            using (var trans = new Transaction(_document, "ShowAllDuct"))
            {
                trans.Start();
                _activeView.EnableRevealHiddenMode();
                var elementIds = elements.Select(f => f.Id).ToList();
                if (elementIds.Count() > 0)
                    _activeView.UnhideElements(elementIds);
                _activeView.DisableTemporaryViewMode(TemporaryViewMode.RevealHiddenElements);
                trans.Commit();
            }
        }

        /// <summary>
        /// Removes the first element with the same Id and returns at once, so the foreach never
        /// goes on over the changed list; an element not in the list leaves it unchanged.
        /// </summary>
        private void RemoveIncludedElement(Element re)
        {
            int i = 0;
            foreach (var e in IncludeElements)
            {
                if (e.Id.Equals(re.Id))
                {
                    IncludeElements.RemoveAt(i);
                    return;
                }
                i++;
            }
        }

        private void SelectHideElements()
        {
            try
            {
                while (IncludeElements.Count > 0)
                {
                    // PickObject has no filter here, so any element can be picked; an element
                    // outside IncludeElements is still added to SelectedElements but leaves the
                    // remaining count unchanged.
                    var reference = _uidoc.Selection.PickObject(ObjectType.Element, "Select next item");
                    var e = _document.GetElement(reference);
                    SelectedElements.Add(e);
                    RemoveIncludedElement(e);
                    using (var hideDuct = new Transaction(_document, "HidePart"))
                    {
                        hideDuct.Start();
                        // Hiding each picked part temporarily stops it being picked again and
                        // shows which parts are left.
                        _activeView.HideElementTemporary(e.Id);
                        hideDuct.Commit();
                    }
                }
            }
            catch (Exception exc)
            {
                // Pressing Escape makes PickObject throw, which ends the loop here; the parts
                // picked so far stay in SelectedElements.
                Util.LogException(exc);
            }
        }

        private List<Element> SelectMultipleElementsAtOnce(NumberConfig config)
        {
            try
            {
                // An element passes when the config's ElementFilter allows it and, if a selection
                // filter is chosen, its Condition is true.
                Func<Element, bool> selectionCondition =
                    e => config.ElementFilter.AllowElement(e)
                         && (config.SelectedSelectionFilter == null || config.SelectedSelectionFilter.Condition(e));

                ISelectionFilter elementTypeSelectionfilter = new NumberingElementFilter(selectionCondition);

                var el = _uidoc.Selection.PickObjects(ObjectType.Element, elementTypeSelectionfilter,
                    "Select elements to number");
                
                return el.Select(r => _document.GetElement(r.ElementId)).ToList();
            }
            catch (Exception exc)
            {
                Util.LogException(exc);
            }

            // Cancelling or any other exception gives an empty list, so the run numbers nothing.
            return new List<Element>();
        }



        private TransactionStatus ProcessSelection(NumberConfig config)
        {
            // Maps each assigned number to the elements that share it.
            var numberedItems = new Dictionary<int, IList<Element>>();
            // The CompareType values marked as ignored, passed to IsSameAs when comparing
            // fabrication parts.
            var ignoredCompareTypes = config
                .IgnoreProperties
                .Where(i => i.Ignore)
                .Select(i => i.CompareType)
                .ToList();

            foreach (var element in SelectedElements)
            {
                var itemFound = false;
                // Each element is compared only with the first element of each group, and the
                // first group that matches takes it.
                foreach (KeyValuePair<int, IList<Element>> valuePair in numberedItems)
                {
                    var firstValue = valuePair.Value.FirstOrDefault();
                    if (firstValue == null) continue;

                    // MEP mode compares fabrication parts with IsSameAs and the ignored compare
                    // types; otherwise EqualElements is used.
                    var areElementsEqual = config.IsMep
                        ? (element as FabricationPart).IsSameAs(firstValue as FabricationPart, ignoredCompareTypes)
                        : EqualElements(element, firstValue);

                    if (!areElementsEqual) continue;

                    IList<Element> elements = new List<Element>();
                    var number = valuePair.Key;

                    if (numberedItems.ContainsKey(number))
                    {
                        numberedItems.TryGetValue(number, out elements);
                    }

                    elements.Add(element);
                    numberedItems[number] = elements;

                    itemFound = true;
                    break;
                }

                if (itemFound) continue;

                // A new group takes the current number and then advances it: with
                // CurrentItemNumber 10 and IncrementBy 5, the first distinct element gets 10, the
                // next distinct one 15, and a match of the first joins 10.
                numberedItems.Add(config.CurrentItemNumber, new List<Element>() { element });
                config.CurrentItemNumber += config.IncrementBy;
            }

            TransactionStatus ts;

            using (var trans = new Transaction(_document, "Numbering"))
            {
                trans.Start();

                foreach (var pair in numberedItems)
                {
                    foreach (var element in pair.Value)
                    {
                        // Generate service abbreviation, if selected
                        var serviceAbbreviation = "";
                        if (config.AppendServiceAbbreviation)
                        {
                            // The abbreviation is added after the suffix; it stays empty when the
                            // parameter is missing.
                            var serviceAbbreviationParameter = element.get_Parameter(BuiltInParameter.FABRICATION_SERVICE_ABBREVIATION);
                            if (serviceAbbreviationParameter != null) serviceAbbreviation = serviceAbbreviationParameter.AsString();
                        }

                        // Group the number, prefix and suffix
                        var numberToWrite = $"{config.Prefix}{pair.Key.ToString()}{config.Suffix}{serviceAbbreviation}";

                        // Write the number to the item number
                        if (config.WriteToItemNumber)
                        {
                            // Outside MEP mode the item number goes to the DOOR_NUMBER parameter.
                            var itemNumberBuiltInParam = config.IsMep ? BuiltInParameter.FABRICATION_PART_ITEM_NUMBER : BuiltInParameter.DOOR_NUMBER;

                            var itemNumberParam = element.get_Parameter(itemNumberBuiltInParam);
                            // A missing or read-only parameter is skipped without any message.
                            if (itemNumberParam != null && !itemNumberParam.IsReadOnly)
                            {
                                itemNumberParam.Set(numberToWrite);
                            }
                        }

                        // Write the number to the fabrication note
                        if (config.WriteToFabricationNotes)
                        {
                            var fabricationNoteBuiltInParam = config.IsMep ? BuiltInParameter.FABRICATION_PART_NOTES : BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS;

                            var fabricationNotesParam = element.get_Parameter(fabricationNoteBuiltInParam);
                            if (fabricationNotesParam != null && !fabricationNotesParam.IsReadOnly)
                            {
                                // Append mode joins the text with no separator; a null current
                                // value adds nothing, so the result is just the number.
                                var newFabricationNotes = config.ReplaceFabricationNotes ? numberToWrite : fabricationNotesParam.AsString() + numberToWrite;
                                fabricationNotesParam.Set(newFabricationNotes);
                            }
                        }

                        // Write the number to the mark
                        if (config.WriteToMark)
                        {
                            var markParam = element.get_Parameter(BuiltInParameter.ALL_MODEL_MARK);
                            if (markParam != null && !markParam.IsReadOnly)
                            {
                                var newMarkValue = config.ReplaceMark ? numberToWrite : markParam.AsString() + numberToWrite;
                                markParam.Set(newMarkValue);
                            }
                        }
                    }
                }

                // All writes commit together, and the caller chooses the dialog from the status
                // returned here.
                ts = trans.Commit();
            }

            return ts;
        }
    }
}
