// Stand-in for the Revit API: the Autodesk.Revit.DB model (document, elements, views, parameters, transactions) kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual }
    public enum RegenerationOption { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { Option = option; }
        public RegenerationOption Option { get; }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    using Autodesk.Revit.DB;

    public class Application
    {
        // One DefinitionFile per full path for the whole process, so groups added by a test are seen later.
        static readonly Dictionary<string, DefinitionFile> Files = new Dictionary<string, DefinitionFile>(StringComparer.OrdinalIgnoreCase);

        public string SharedParametersFilename { get; set; }

        /// <summary>Null when no file is set or the file does not exist.</summary>
        public DefinitionFile OpenSharedParameterFile()
        {
            if (string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename)) return null;
            string key = Path.GetFullPath(SharedParametersFilename);
            if (!Files.TryGetValue(key, out var file))
                Files[key] = file = new DefinitionFile(SharedParametersFilename);
            return file;
        }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural, Beam, Brace, Column, Footing }
    public enum StructuralInstanceUsage { Undefined, Automatic, Girder, Joist, Purlin, Column, Wall }
    public enum StructuralMaterialType { Undefined, Steel, Concrete, Wood, Other }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class DuctType : MEPCurveType { }

    public class Duct : MEPCurve
    {
        public DuctType DuctType { get; set; }
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public class PipeType : MEPCurveType { }

    public class Pipe : MEPCurve
    {
        public PipeType PipeType { get; set; }
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public class CableTray : Element { }
    public class LightingDevice : Element { }
}

namespace Autodesk.Revit.DB
{
    /// <summary>Compares by value: two ids with the same number are equal.</summary>
    public class ElementId : IEquatable<ElementId>
    {
        readonly int _value;
        public ElementId(int value) { _value = value; }
        public bool Equals(ElementId other) => !(other is null) && other._value == _value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => _value;
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public class ElementSet { }

    public class Reference
    {
        public Reference(ElementId elementId) { ElementId = elementId; }
        public ElementId ElementId { get; }
    }

    public class XYZ { }

    public class Category
    {
        public string Name { get; set; }
    }

    public class Location { }

    public class Curve
    {
        public double Length { get; set; }
    }

    public class LocationCurve : Location
    {
        public Curve Curve { get; set; }
    }

    public class Element
    {
        internal Document Document;
        readonly Dictionary<Guid, ExtensibleStorage.Entity> _entities = new Dictionary<Guid, ExtensibleStorage.Entity>();

        /// <summary>Given by Document.Add; null until then.</summary>
        public ElementId Id { get; internal set; }
        public string Name { get; set; }
        public Category Category { get; set; }
        public Location Location { get; set; }
        public ElementId DemolishedPhaseId { get; set; } = new ElementId(-1);
        public ElementId CreatedPhaseId { get; set; } = new ElementId(-1);
        public WorksetId WorksetId { get; set; } = new WorksetId(0);
        public bool Pinned { get; set; }
        public Dictionary<BuiltInParameter, Parameter> Parameters { get; set; } = new Dictionary<BuiltInParameter, Parameter>();

        /// <summary>True while the element is in a document (after Document.Add, until Delete).</summary>
        public bool IsValidObject => Document != null;

        /// <summary>Null when the element has no such parameter.</summary>
        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            Parameters != null && Parameters.TryGetValue(parameterId, out var p) ? p : null;

        internal bool IsModelElement => !(this is View) && !(this is ExtensibleStorage.DataStorage);

        public bool CanBeHidden(View view) => IsModelElement && !view.HiddenIds.Contains(Id);

        public bool IsHidden(View view) => view.HiddenIds.Contains(Id);

        /// <summary>Never null: an invalid Entity when nothing is stored for the schema.</summary>
        public ExtensibleStorage.Entity GetEntity(ExtensibleStorage.Schema schema) =>
            _entities.TryGetValue(schema.Guid, out var e) ? e.Copy() : new ExtensibleStorage.Entity();

        /// <summary>Keeps a copy, in place of any entity of the same schema.</summary>
        public void SetEntity(ExtensibleStorage.Entity entity) => _entities[entity.Schema.Guid] = entity.Copy();

        public bool DeleteEntity(ExtensibleStorage.Schema schema) => _entities.Remove(schema.Guid);
    }

    public class View : Element
    {
        internal readonly HashSet<ElementId> HiddenIds = new HashSet<ElementId>();
        internal readonly HashSet<ElementId> TemporaryHiddenIds = new HashSet<ElementId>();
        internal bool RevealHidden;

        /// <summary>Whether the element is shown in this view, as the view-scoped collector and picks see it.</summary>
        internal bool Shows(Element e) =>
            e.IsModelElement && (RevealHidden || (!HiddenIds.Contains(e.Id) && !TemporaryHiddenIds.Contains(e.Id)));

        /// <summary>
        /// Needs no open transaction and checks no id, unlike Revit, which throws outside a
        /// transaction or for elements that cannot be hidden.
        /// </summary>
        public void HideElements(ICollection<ElementId> elementIds) => HiddenIds.UnionWith(elementIds);

        public void UnhideElements(ICollection<ElementId> elementIds) => HiddenIds.ExceptWith(elementIds);

        public void HideElementTemporary(ElementId elementId) => TemporaryHiddenIds.Add(elementId);

        public void EnableRevealHiddenMode() { RevealHidden = true; }

        public void DisableTemporaryViewMode(TemporaryViewMode mode)
        {
            if (mode == TemporaryViewMode.TemporaryHideIsolate) TemporaryHiddenIds.Clear();
            else if (mode == TemporaryViewMode.RevealHiddenElements) RevealHidden = false;
        }

        /// <summary>
        /// Always true here, unlike Revit, which gives false for views that cannot use temporary
        /// visibility modes, such as view templates.
        /// </summary>
        public bool CanUseTemporaryVisibilityModes() => true;
    }

    public class View3D : View { }

    public enum TemporaryViewMode { TemporaryHideIsolate, RevealHiddenElements }

    public class Parameter
    {
        /// <summary>
        /// One string serves every storage type, so all the As methods read it, unlike Revit, where
        /// a parameter has one StorageType, AsString gives null for a number parameter and
        /// AsValueString formats the number with units.
        /// </summary>
        string _value;
        public Parameter(string value) { _value = value; }

        public bool IsReadOnly { get; set; }
        /// <summary>True when the value is neither null nor empty.</summary>
        public bool HasValue => !string.IsNullOrEmpty(_value);
        public string AsString() => _value;
        public string AsValueString() => _value;
        /// <summary>The value parsed with the invariant culture; 0 when it is not a number.</summary>
        public double AsDouble() =>
            double.TryParse(_value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
        /// <summary>The value parsed as a whole number; 0 when it is not one.</summary>
        public int AsInteger() => int.TryParse(_value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : 0;

        /// <summary>Throws InvalidOperationException when the parameter is read-only.</summary>
        public bool Set(string value)
        {
            // Needs no open transaction here; Revit throws when a parameter is set outside one.
            if (IsReadOnly) throw new InvalidOperationException("The parameter is read-only.");
            _value = value;
            return true;
        }

        public bool Set(double value) => Set(value.ToString("R", CultureInfo.InvariantCulture));
        public bool Set(int value) => Set(value.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Named members have small positive values; the add-in also casts raw negative numbers
    /// (e.g. -1140968), which are kept as they are and never equal a named member.
    /// </summary>
    public enum BuiltInParameter
    {
        ALL_MODEL_DESCRIPTION = 1,
        ALL_MODEL_INSTANCE_COMMENTS = 2,
        ALL_MODEL_MARK = 3,
        DOOR_NUMBER = 4,
        ELEM_FAMILY_PARAM = 5,
        FABRICATION_ANGLE = 6,
        FABRICATION_PART_ALIAS = 7,
        FABRICATION_PART_ANGLE = 8,
        FABRICATION_PART_BOUGHT_OUT = 9,
        FABRICATION_PART_CATALOG_ENTRY_ALIAS = 10,
        FABRICATION_PART_ITEM_NUMBER = 11,
        FABRICATION_PART_MANUFACTURER = 12,
        FABRICATION_PART_MANUFACTURER_PARTNUMBER = 13,
        FABRICATION_PART_MATERIAL = 14,
        FABRICATION_PART_NOTES = 15,
        FABRICATION_PART_STATUS = 16,
        FABRICATION_SERVICE_ABBREVIATION = 17,
        FABRICATION_STATUS = 18,
    }

    public class Document
    {
        readonly List<Element> _elements = new List<Element>();
        int _nextId = 1;
        internal Transaction OpenTransaction;
        internal FabricationConfiguration FabricationConfiguration;
        WorksetTable _worksetTable;

        /// <summary>
        /// Settable here; in Revit Document.ActiveView is read-only and the active view changes
        /// through the UI document.
        /// </summary>
        public View ActiveView { get; set; }

        /// <summary>Adds the element to the document with the next ElementId and returns it.</summary>
        public T Add<T>(T element) where T : Element
        {
            element.Id = new ElementId(_nextId++);
            element.Document = this;
            _elements.Add(element);
            return element;
        }

        internal List<Element> Elements => _elements.ToList();

        public Element GetElement(ElementId id) => id == null ? null : _elements.FirstOrDefault(e => e.Id == id);

        public Element GetElement(Reference reference) => reference == null ? null : GetElement(reference.ElementId);

        /// <summary>
        /// Needs no open transaction and removes only this element, unlike Revit, which throws
        /// outside a transaction and also deletes dependent elements, returning all their ids.
        /// </summary>
        public ICollection<ElementId> Delete(ElementId elementId)
        {
            var element = GetElement(elementId);
            _elements.Remove(element);
            element.Document = null;
            return new List<ElementId> { elementId };
        }

        /// <summary>The in-memory model is always current, so there is nothing to recompute.</summary>
        public void Regenerate() { }

        public WorksetTable GetWorksetTable() => _worksetTable ?? (_worksetTable = new WorksetTable());

        /// <summary>
        /// The stand-in's Navisworks exporter: writes a small text file named <paramref name="name"/>
        /// in <paramref name="folder"/> naming the exported view.
        /// </summary>
        public bool Export(string folder, string name, NavisworksExportOptions options)
        {
            File.WriteAllText(Path.Combine(folder, name), $"Navisworks export placeholder (Revit API stand-in) of view {GetElement(options.ViewId).Name}\n");
            return true;
        }
    }

    public enum TransactionStatus { Uninitialized = 0, Started = 1, RolledBack = 2, Committed = 3, Proceed = 4 }

    /// <summary>Only one transaction may be open on a document at a time.</summary>
    public class Transaction : IDisposable
    {
        readonly Document _document;
        readonly string _name;
        TransactionStatus _status = TransactionStatus.Uninitialized;

        public Transaction(Document document, string name)
        {
            _document = document;
            _name = name;
        }

        public TransactionStatus Start()
        {
            if (_document.OpenTransaction != null) throw new InvalidOperationException($"Cannot start transaction '{_name}': another transaction is open on the document.");
            _document.OpenTransaction = this;
            return _status = TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            if (_status != TransactionStatus.Started) throw new InvalidOperationException($"Transaction '{_name}' has not been started.");
            _document.OpenTransaction = null;
            return _status = TransactionStatus.Committed;
        }

        /// <summary>May be called more than once; an open transaction ends as RolledBack.</summary>
        public void Dispose()
        {
            if (_status != TransactionStatus.Started) return;
            _document.OpenTransaction = null;
            _status = TransactionStatus.RolledBack;
        }
    }

    public class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        readonly Document _document;
        readonly View _view;
        readonly List<Type> _classes = new List<Type>();

        public FilteredElementCollector(Document document)
        {
            _document = document;
        }

        /// <summary>Only the model elements shown in the view (hidden ones too while it reveals hidden elements).</summary>
        public FilteredElementCollector(Document document, ElementId viewId) : this(document)
        {
            _view = (View)document.GetElement(viewId);
        }

        /// <summary>Keeps elements of exactly this class.</summary>
        public FilteredElementCollector OfClass(Type type)
        {
            _classes.Add(type);
            return this;
        }

        /// <summary>
        /// With no OfClass filter this yields every element, unlike Revit, which throws when an
        /// unfiltered collector is iterated.
        /// </summary>
        public IEnumerator<Element> GetEnumerator() =>
            _document.Elements
                .Where(e => _view == null || _view.Shows(e))
                .Where(e => _classes.All(c => e.GetType() == c))
                .GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose() { }
    }

    public class FamilySymbol
    {
        public string FamilyName { get; set; }
    }

    public enum ConnectorProfileType { Round, Rectangular, Oval }

    public class MEPCurveType
    {
        public ConnectorProfileType Shape { get; set; }
        public FamilySymbol MultiShapeTransition { get; set; }
        public FamilySymbol Elbow { get; set; }
        public FamilySymbol Union { get; set; }
        public FamilySymbol Cross { get; set; }
        public FamilySymbol Transition { get; set; }
        public FamilySymbol Tap { get; set; }
        public FamilySymbol Tee { get; set; }
    }

    public class MEPCurve : Element
    {
        public double Diameter { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class FamilyInstance : Element
    {
        public StructuralType StructuralType { get; set; }
        public StructuralInstanceUsage StructuralUsage { get; set; }
        public StructuralMaterialType StructuralMaterialType { get; set; }
        public ElementId StructuralMaterialId { get; set; } = new ElementId(-1);
    }

    /// <summary>Compares by value.</summary>
    public class WorksetId : IEquatable<WorksetId>
    {
        readonly int _value;
        public WorksetId(int value) { _value = value; }
        public bool Equals(WorksetId other) => !(other is null) && other._value == _value;
        public override bool Equals(object obj) => Equals(obj as WorksetId);
        public override int GetHashCode() => _value;
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
        public static bool operator ==(WorksetId a, WorksetId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(WorksetId a, WorksetId b) => !(a == b);
    }

    public class Workset
    {
        public string Name { get; set; }
    }

    public class WorksetTable
    {
        public Dictionary<WorksetId, Workset> Worksets { get; } = new Dictionary<WorksetId, Workset>();

        /// <summary>An unknown id gives a Workset with an empty name.</summary>
        public Workset GetWorkset(WorksetId id) =>
            id != null && Worksets.TryGetValue(id, out var w) ? w : new Workset { Name = "" };
    }

    public enum NavisworksExportScope { View }

    public enum NavisworksCoordinates { Internal = 0, Shared = 1 }

    public class NavisworksExportOptions
    {
        public NavisworksExportScope ExportScope { get; set; }
        public ElementId ViewId { get; set; }
        public NavisworksCoordinates Coordinates { get; set; }
    }

    public static class OptionalFunctionalityUtils
    {
        /// <summary>The stand-in's exporter is Document.Export, always present.</summary>
        public static bool IsNavisworksExporterAvailable() => true;
    }

    public class Definition
    {
        public string Name { get; internal set; }
    }

    public class ExternalDefinition : Definition
    {
        DefinitionGroup _ownerGroup;

        /// <summary>Setting it moves the definition into the new group's Definitions.</summary>
        public DefinitionGroup OwnerGroup
        {
            get => _ownerGroup;
            set
            {
                _ownerGroup?.Definitions.Items.Remove(this);
                value.Definitions.Items.Add(this);
                _ownerGroup = value;
            }
        }
    }

    public class Definitions : IEnumerable<Definition>
    {
        readonly DefinitionGroup _group;
        internal readonly List<Definition> Items = new List<Definition>();
        internal Definitions(DefinitionGroup group) { _group = group; }

        public Definition this[string name] => Items.FirstOrDefault(d => d.Name == name);

        /// <summary>
        /// Takes only a name, unlike Revit, where creating an external definition also needs the
        /// parameter's data type and writes the definition to the shared parameter file.
        /// </summary>
        public ExternalDefinition Create(string name)
        {
            var definition = new ExternalDefinition { Name = name };
            definition.OwnerGroup = _group;
            return definition;
        }

        public IEnumerator<Definition> GetEnumerator() => Items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(string name) { Name = name; Definitions = new Definitions(this); }
        public string Name { get; }
        public Definitions Definitions { get; }
    }

    public class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        readonly List<DefinitionGroup> _groups = new List<DefinitionGroup>();
        internal DefinitionGroups() { }

        public DefinitionGroup this[string name] => _groups.FirstOrDefault(g => g.Name == name);

        public DefinitionGroup Create(string name)
        {
            var group = new DefinitionGroup(name);
            _groups.Add(group);
            return group;
        }

        public IEnumerator<DefinitionGroup> GetEnumerator() => _groups.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DefinitionFile
    {
        internal DefinitionFile(string filename) { Filename = filename; }
        public string Filename { get; }
        public DefinitionGroups Groups { get; } = new DefinitionGroups();
    }
}
