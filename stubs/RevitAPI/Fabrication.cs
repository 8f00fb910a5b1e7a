// Stand-in for the Revit API: fabrication parts, their dimensions, connectors and configuration, kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB.Fabrication;

namespace Autodesk.Revit.DB.Fabrication
{
    /// <summary>Values are persisted as ints by the add-in, so they are fixed.</summary>
    public enum FabricationPartCompareType
    {
        Alias = 0,
        Alternate = 1,
        BoxNumber = 2,
        ButtonName = 3,
        CID = 4,
        CustomData = 5,
        CutType = 6,
        Description = 7,
        DuctFacing = 8,
        FabricationNotes = 9,
        Gauge = 10,
        Filename = 11,
        InsultationMaterial = 12,
        InsulationSpecification = 13,
        Material = 14,
        MaterialGauge = 15,
        OrderNumber = 16,
        Pallet = 17,
        Service = 18,
        SkinMaterial = 19,
        Specification = 20,
        Spool = 21,
        Status = 22,
    }
}

namespace Autodesk.Revit.DB
{
    public enum ConnectorDomainType { Hvac, Piping }

    public class FabricationService { }

    public class FabricationDimensionDefinition
    {
        public string Name { get; set; }
        public bool IsModifiable { get; set; }
        public string UnitType { get; set; }
        public string Type { get; set; }
    }

    public class FabricationConnectorInfo
    {
        internal FabricationConnectorInfo(int bodyConnectorId) { BodyConnectorId = bodyConnectorId; }
        public int BodyConnectorId { get; }
    }

    public class Connector
    {
        public Element Owner { get; set; }
        /// <summary>The connectors this one is joined to.</summary>
        public ConnectorSet AllRefs { get; set; } = new ConnectorSet();
        /// <summary>Reported by GetFabricationConnectorInfo().</summary>
        public int BodyConnectorId { get; set; }
        public FabricationConnectorInfo GetFabricationConnectorInfo() => new FabricationConnectorInfo(BodyConnectorId);
    }

    public class ConnectorSet
    {
        readonly List<Connector> _items = new List<Connector>();

        public void Insert(Connector connector) => _items.Add(connector);

        public ConnectorSetIterator ForwardIterator() => new ConnectorSetIterator(_items);
    }

    public class ConnectorSetIterator
    {
        readonly List<Connector> _items;
        int _index = -1;
        internal ConnectorSetIterator(List<Connector> items) { _items = items; }

        public bool MoveNext() => ++_index < _items.Count;

        public object Current => _items[_index];
    }

    public class ConnectorManager
    {
        public ConnectorSet Connectors { get; set; } = new ConnectorSet();
    }

    public class FabricationPart : Element
    {
        public bool Hanger { get; set; }
        public bool Straight { get; set; }
        public bool IsAHanger() => Hanger;
        public bool IsAStraight() => Straight;

        public ConnectorDomainType DomainType { get; set; }
        public int ServiceId { get; set; }
        public int InsulationSpecification { get; set; }
        public int Material { get; set; }
        public int Specification { get; set; }
        public int ServiceType { get; set; }
        public int CutType { get; set; }
        public int ItemCustomId { get; set; }
        public string ItemNumber { get; set; }
        public string Notes { get; set; }
        public string SpoolName { get; set; }
        public double BottomOfPartElevation { get; set; }
        public double CenterlineLength { get; set; }
        public double LevelOffset { get; set; }
        public double Slope { get; set; }
        public double TopOfPartElevation { get; set; }
        public double Weight { get; set; }
        public string InsulationType { get; set; }
        public string LiningType { get; set; }
        public string ServiceAbbreviation { get; set; }
        public string ServiceName { get; set; }
        public string Size { get; set; }
        public ElementId LevelId { get; set; } = new ElementId(-1);
        public ConnectorManager ConnectorManager { get; set; } = new ConnectorManager();

        /// <summary>The part's dimensions and their values, in the order GetDimensions lists them.</summary>
        public Dictionary<FabricationDimensionDefinition, double> Dimensions { get; set; } = new Dictionary<FabricationDimensionDefinition, double>();

        /// <summary>What IsSameAs compares; a missing value counts as null.</summary>
        public Dictionary<FabricationPartCompareType, string> CompareValues { get; set; } = new Dictionary<FabricationPartCompareType, string>();

        public IList<FabricationDimensionDefinition> GetDimensions() => Dimensions.Keys.ToList();

        public double GetDimensionValue(FabricationDimensionDefinition definition) => Dimensions[definition];

        /// <summary>
        /// Stores the value with no open transaction and whether or not the dimension is
        /// modifiable; Revit needs an open transaction to change a part.
        /// </summary>
        public void SetDimensionValue(FabricationDimensionDefinition definition, double value) => Dimensions[definition] = value;

        public string GetCalculatedDimensionValue(FabricationDimensionDefinition definition) =>
            Dimensions[definition].ToString(CultureInfo.InvariantCulture);

        public IList<string> GetDimensionCalculatedOptions(FabricationDimensionDefinition definition) => new List<string>();

        /// <summary>Equal when every compare value whose type is not in <paramref name="ignored"/> is equal.</summary>
        public bool IsSameAs(FabricationPart other, List<FabricationPartCompareType> ignored)
        {
            foreach (FabricationPartCompareType type in Enum.GetValues(typeof(FabricationPartCompareType)))
            {
                if (ignored.Contains(type)) continue;
                CompareValues.TryGetValue(type, out var mine);
                other.CompareValues.TryGetValue(type, out var theirs);
                if (mine != theirs) return false;
            }
            return true;
        }
    }

    public class FabricationConfiguration
    {
        FabricationConfiguration() { }

        /// <summary>One configuration per document, created on the first call.</summary>
        public static FabricationConfiguration GetFabricationConfiguration(Document document)
        {
            // Never null here, unlike Revit, which returns null when the document has no
            // fabrication configuration loaded.
            return document.FabricationConfiguration ?? (document.FabricationConfiguration = new FabricationConfiguration());
        }

        public Dictionary<int, string> InsulationSpecificationNames { get; } = new Dictionary<int, string>();
        public Dictionary<int, string> MaterialNames { get; } = new Dictionary<int, string>();
        public Dictionary<int, string> SpecificationNames { get; } = new Dictionary<int, string>();
        public Dictionary<int, string> ServiceTypeNames { get; } = new Dictionary<int, string>();
        public Dictionary<int, string> FabricationConnectorNames { get; } = new Dictionary<int, string>();

        static string Name(Dictionary<int, string> names, int id) => names.TryGetValue(id, out var n) ? n : "";

        public string GetInsulationSpecificationName(int id) => Name(InsulationSpecificationNames, id);
        public string GetMaterialName(int id) => Name(MaterialNames, id);
        public string GetSpecificationName(int id) => Name(SpecificationNames, id);
        public string GetServiceTypeName(int id) => Name(ServiceTypeNames, id);
        public string GetFabricationConnectorName(int id) => Name(FabricationConnectorNames, id);
    }
}
