/*
 * Tests two view models. ElementDataViewModel turns a fabrication part's index-valued properties
 * into names using the FabricationConfiguration tables and the workset table.
 * MatchPropertiesViewModel reads a part's parameters and gives a blank string for one that is
 * absent.
 */
using System.Linq;
using Autodesk.Revit.DB;
using RenteRen.ViewModels;
using Xunit;

public class PartDataTests : RevitTest
{
    [Fact]
    public void ElementDataListsThePartsPropertiesAndConnectors()
    {
        var config = FabricationConfiguration.GetFabricationConfiguration(Document);
        // Part properties hold indexes, so Material 4 and Specification 2 only show as names
        // through these tables.
        config.MaterialNames[4] = "Galvanised";
        config.SpecificationNames[2] = "Spec A";
        config.FabricationConnectorNames[7] = "Slip";
        config.FabricationConnectorNames[8] = "Flange";
        var worksets = Document.GetWorksetTable();
        worksets.Worksets[new WorksetId(3)] = new Workset { Name = "Ductwork" };
        var part = Document.Add(new FabricationPart { Material = 4, Specification = 2, Weight = 12.347, WorksetId = new WorksetId(3) });
        part.Parameters[BuiltInParameter.ALL_MODEL_MARK] = new Parameter("M1");
        // Body connector ids 7 and 8 resolve to connector names, and the view model labels them C1
        // and C2 in insertion order.
        part.ConnectorManager.Connectors.Insert(new Connector { Owner = part, BodyConnectorId = 7 });
        part.ConnectorManager.Connectors.Insert(new Connector { Owner = part, BodyConnectorId = 8 });

        var vm = new ElementDataViewModel(config, worksets) { FabricationPart = part };
        var properties = vm.FabricationPartProperties.ToDictionary(p => p.Key, p => p.Value);
        Assert.Equal("Galvanised", properties["Material"]);
        Assert.Equal("Spec A", properties["Specification"]);
        // A weight of 12.347 is expected to show rounded to one decimal place, in the current
        // culture's format.
        Assert.Equal(12.3.ToString(), properties["Weight"]);
        Assert.Equal("Ductwork", properties["Workset"]);
        Assert.Equal("M1", properties["Mark"]);
        // Alias is never set on this part, so it shows as an empty string.
        Assert.Equal("", properties["Alias"]);
        Assert.Equal(new[] { "C1 Slip", "C2 Flange" }, vm.Connectors.Select(c => $"{c.Num} {c.Value}"));
    }

    [Fact]
    public void MatchPropertiesShowsTheSourcePartsValuesAndBlankForAMissingParameter()
    {
        var config = FabricationConfiguration.GetFabricationConfiguration(Document);
        config.InsulationSpecificationNames[5] = "25mm";
        var part = Document.Add(new FabricationPart { ItemNumber = "7", InsulationSpecification = 5 });
        // The expected Mark of M2 comes from DOOR_NUMBER here, not from ALL_MODEL_MARK.
        part.Parameters[BuiltInParameter.DOOR_NUMBER] = new Parameter("M2");
        part.Parameters[BuiltInParameter.FABRICATION_PART_CATALOG_ENTRY_ALIAS] = new Parameter("AL");

        var vm = new MatchPropertiesViewModel(part, null, config);
        Assert.Equal("M2", vm.Mark);
        Assert.Equal("AL", vm.Alias);
        Assert.Equal("25mm", vm.InsulationSpecification);
        Assert.Equal("7", vm.ItemNumber);
        // No status parameter is set, so Status is blank.
        Assert.Equal("", vm.Status);
    }
}
