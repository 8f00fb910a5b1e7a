/*
 * Holds the settings for one numbering run over fabrication or other parts, and hands out the
 * numbers themselves. A counter starting at StartingNumber advances by one on each read of
 * NextItemNumber, and GetNextItemNumber wraps each value with the prefix, the suffix and an
 * optional service abbreviation. SetValuesFromDataStorage loads the last saved settings through
 * NumberingMepSchema, which also writes them back. IsMep and SelectionFilters must be assigned
 * before loading: the first decides which compare properties are built, and the second supplies
 * the filters matched by stored name.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Fabrication;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI.Selection;
using RenteRen.Schemas;

namespace RenteRen.Models
{
    public class NumberConfig
    {
        private int _startingNumber;
        /// <summary>
        /// Reading this property returns the current value and then increments it, so every read
        /// uses up a number. With CurrentItemNumber at 5, two reads give 5 and then 6, and leave
        /// the counter at 7.
        /// </summary>
        public int NextItemNumber { get => this.CurrentItemNumber++; }

        // NextItemNumber
        public int CurrentItemNumber { get; set; }

        // Step between the numbers of new groups; a setting, not stored in the schema.
        public int IncrementBy { get; set; } = 1;

        /// <summary>
        /// Setting the start also resets the counter. After StartingNumber = 10, the next read of
        /// NextItemNumber gives 10 and then 11; CurrentItemNumber moves on while StartingNumber
        /// stays at 10.
        /// </summary>
        public int StartingNumber
        {
            get { return this._startingNumber; }
            set { this._startingNumber = this.CurrentItemNumber = value; }
        }

        public ISelectionFilter ElementFilter { get; set; }
        public Guid SchemaGuid { get; set; }
        public string Description { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public string ServiceTypes { get; set; }
        public bool DuplicateItemNumberForIdenticalParts { get; set; }

        public bool SelectInOrder { get; set; }
        public bool TagItems { get; set; }
        public bool AppendServiceAbbreviation { get; set; }

        public bool WriteToItemNumber { get; set; }
        public bool WriteToFabricationNotes { get; set; }
        public bool ReplaceFabricationNotes { get; set; }
        public bool WriteToMark { get; set; }
        public bool ReplaceMark { get; set; }

        public bool RenumberElementsBySpool { get; set; }
        public string ItemNumberLabel { get; set; }
        public string WriteToNotesLabel { get; set; }
        public string ReplaceNotesLabel { get; set; }

        private bool _isMep;
        /// <summary>
        /// Every assignment rewrites the three labels, so labels set directly are overwritten by a
        /// later IsMep assignment.
        /// </summary>
        public bool IsMep
        {
            get { return this._isMep; }
            set
            {
                this._isMep = value;
                if (this._isMep)
                {
                    this.ItemNumberLabel = "Item Number";
                    this.WriteToNotesLabel = "Fabrication Notes";
                    this.ReplaceNotesLabel = "Replace Fabrication Notes*";
                }
                else
                {
                    this.ItemNumberLabel = "Part Number";
                    this.WriteToNotesLabel = "Comments";
                    this.ReplaceNotesLabel = "Replace Comments*";
                }
            }
        }
        /// <summary>
        /// Holds one entry per displayed fabrication compare type, each flagged whether it is
        /// ignored. For non-MEP configs, SetValuesFromDataStorage leaves this list empty.
        /// </summary>
        public List<ElementComparer> IgnoreProperties { get; set; }

        /// <summary>
        /// Fixes which fabrication compare types the ignore list offers and the label shown for
        /// each. SetValuesFromDataStorage builds one comparer per entry, and SaveConfiguration
        /// stores the ignored ones by their enum values.
        /// </summary>
        public static readonly Dictionary<FabricationPartCompareType, string> DISPLAYED_FAB_COMP_TYPES = new Dictionary<FabricationPartCompareType, string>
        {
                { FabricationPartCompareType.Alias, "Alias" },
                { FabricationPartCompareType.Alternate, "Alt" },
                { FabricationPartCompareType.BoxNumber, "Box Number" },
                { FabricationPartCompareType.ButtonName, "Button Alias" },
                { FabricationPartCompareType.CID, "CID" },
                { FabricationPartCompareType.CustomData, "Custom Data" },
                { FabricationPartCompareType.CutType, "Cut Type" },
                { FabricationPartCompareType.Description, "Description" },
                { FabricationPartCompareType.DuctFacing, "Duct Facing" },
                { FabricationPartCompareType.FabricationNotes, "Fabrication Notes" },
                { FabricationPartCompareType.Gauge, "Gauge" },
                { FabricationPartCompareType.Filename, "Filename" },
                { FabricationPartCompareType.InsultationMaterial, "Insulation Material" },
                { FabricationPartCompareType.InsulationSpecification, "Insulation Specification" },
                { FabricationPartCompareType.Material, "Material" },
                { FabricationPartCompareType.MaterialGauge, "Material Gauge" },
                { FabricationPartCompareType.OrderNumber, "Order Number" },
                { FabricationPartCompareType.Pallet, "Pallet" },
                { FabricationPartCompareType.Service, "Service" },
                { FabricationPartCompareType.SkinMaterial, "Skin Material" },
                { FabricationPartCompareType.Specification, "Specification" },
                { FabricationPartCompareType.Spool, "Spool" },
                { FabricationPartCompareType.Status, "Status" }
        };

        public SelectionFilter SelectedSelectionFilter { get; set; }

        private List<SelectionFilter> _selectionFilters;
        public List<SelectionFilter> SelectionFilters
        {
            get { return this._selectionFilters; }
            set
            {
                this._selectionFilters = value;
                // An empty list leaves no filter selected.
                this.SelectedSelectionFilter = (this._selectionFilters.Count > 0) ? this._selectionFilters[0] : null;
            }
        }

        public NumberConfig()
        {

        }

        public NumberConfig(ISelectionFilter filter, string description, string serviceTypes)
        {
            this.ElementFilter = filter;
            this.Description = description;
            this.ServiceTypes = serviceTypes;
        }

        // Gets next number followed by fab service abbreviation
        // No spaces, i.e. 12MTA
        public static string GetNextItemNumber(Element e, NumberConfig c)
        {
            // serv stays empty when the option is off or the element has no service abbreviation
            // parameter.
            string serv = "";
            if (c.AppendServiceAbbreviation)
            {
                Parameter p = e.get_Parameter(BuiltInParameter.FABRICATION_SERVICE_ABBREVIATION);
                if (p != null)
                    serv = p.AsString();
            }

            // Each call uses up one number. With Prefix "A", the counter at 12, an empty Suffix
            // and abbreviation "MTA", the result is "A12MTA" and the counter becomes 13. A null
            // prefix, suffix or abbreviation adds nothing to the string.
            return $"{c.Prefix}{c.NextItemNumber.ToString()}{c.Suffix}{serv}";
        }

        // Pulls from most recent settings
        public void SetValuesFromDataStorage(Document document)
        {
            // The schema is found by the config's SchemaGuid, or built under this name if none is
            // registered, so each config keeps its own stored record.
            Schema schema = NumberingMepSchema.GetSchema(document, SchemaGuid, $"{Description} Schema");
            using (DataStorage storage = BaseSchema.GetDataStorageFromSchema(document, schema))
            {
                Entity entity = storage.GetEntity(schema);
                // When no record has been saved yet, a fresh entity of the schema stands in, so
                // the reads below go against an entity of the right schema.
                if (!entity.IsValid())
                    entity = new Entity(schema);

                this.Prefix = entity.Get<string>("Prefix");
                // The stored value is the counter left after the last save, so numbering resumes
                // from there. Saving after handing out 10, 11 and 12 stores 13, and loading makes
                // 13 the new start.
                this.StartingNumber = entity.Get<int>("NextItemNumber");
                this.Suffix = entity.Get<string>("Suffix");

                this.SelectInOrder = entity.Get<bool>("SelectInOrder");
                this.TagItems = entity.Get<bool>("TagItems");
                this.AppendServiceAbbreviation = entity.Get<bool>("AppendServiceAbbreviation");
                this.RenumberElementsBySpool = entity.Get<bool>("RenumberElementsBySpool");

                this.WriteToItemNumber = entity.Get<bool>("WriteToItemNumber");
                this.WriteToFabricationNotes = entity.Get<bool>("WriteToFabricationNotes");
                this.ReplaceFabricationNotes = entity.Get<bool>("ReplaceFabricationNotes");
                this.WriteToMark = entity.Get<bool>("WriteToMark");
                this.ReplaceMark = entity.Get<bool>("ReplaceMark");

                this.DuplicateItemNumberForIdenticalParts = entity.Get<bool>("DuplicateItemNumberForIdenticalParts");

                var selFilter = entity.Get<string>("SelectedSelectionFilter");
                // An empty stored name is read as the filter named "None".
                if (selFilter == "") selFilter = "None";
                Func<SelectionFilter, bool> selFunc = delegate (SelectionFilter f) { return f.Name == selFilter; };
                // Requires SelectionFilters to be set before this call. When no filter has the
                // stored name, no filter is selected.
                this.SelectedSelectionFilter = this.SelectionFilters.FirstOrDefault(selFunc);

                // Ignore Props
                IList<int> pairs = new List<int>(entity.Get<IList<int>>("IgnoreProperties"));
                // The stored list holds the int values of the compare types marked as ignored.
                // Non-MEP configs get no comparers at all.
                IList<ElementComparer> comparers = new List<ElementComparer>();
                if (this.IsMep)
                {
                    // Every displayed type gets a comparer, flagged Ignore when its value is in
                    // the stored list. A stored [(int)Gauge] marks Gauge and leaves the other 22
                    // unflagged.
                    comparers = DISPLAYED_FAB_COMP_TYPES.Select(
                            delegate (KeyValuePair<FabricationPartCompareType, string> i)
                            {
                                return new ElementComparer(i.Key, i.Value) {
                                    Ignore = pairs.Contains((int)i.Key)
                                };
                            }).ToList();
                }
                this.IgnoreProperties = new List<ElementComparer>(comparers);

                // The entity is released before the storage element is disposed at the end of the
                // using block.
                entity.Dispose();
            }
        }
    }
}
