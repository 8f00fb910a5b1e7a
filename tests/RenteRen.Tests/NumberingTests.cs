/*
 * Covers four parts of numbering. Settings are saved to and read back from the document's data
 * storage, and defaults are used when nothing is stored. Pipes and ducts are compared for
 * equality, and fabrication parts are sorted by the numbering filters. Settings tests build two
 * separate configurations from MepDuctConfig, so a saved value can reach the loaded one only
 * through the document. xUnit creates a new test class instance, and so a new RevitTest document,
 * for each test, so nothing saved in one test is seen by another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Fabrication;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using RenteRen.Libs;
using RenteRen.Models;
using RenteRen.Schemas;
using Xunit;
using static RenteRen.IExternalCommands.ProcessNumberingExternalEvent;
using static RenteRen.Libs.NumberingElementFilter;

public class NumberingTests : RevitTest
{
    /// <summary>
    /// The fixed schema GUID lets save and load reach the same stored data. The order of the filter
    /// list matters, because index 1 is the fittings-only filter chosen below.
    /// </summary>
    static NumberConfig MepDuctConfig() => new NumberConfig(null, "MEP Duct", "Fabrication Part; Duct")
    {
        SchemaGuid = new Guid("1123ae96-1d3d-4634-961d-e10182d10805"),
        SelectionFilters = new List<SelectionFilter>
        {
            new SelectionFilter("None", IsMepDuct),
            new SelectionFilter("Duct Fittings Only", IsNotStraightMepDuct)
        },
        IsMep = true,
    };

    [Fact]
    public void SavedSettingsAreReadBack()
    {
        var saved = MepDuctConfig();
        saved.Prefix = "A";
        saved.Suffix = "-";
        saved.StartingNumber = 12;
        saved.SelectInOrder = true;
        saved.WriteToMark = true;
        // The loaded configuration has its own filter instances, so the check further down
        // compares the filter name, not the object.
        saved.SelectedSelectionFilter = saved.SelectionFilters[1];
        // Only Alias is ignored, so after loading, exactly one ignored comparer must exist, and it
        // must be Alias.
        saved.IgnoreProperties = new List<ElementComparer>
        {
            new ElementComparer(FabricationPartCompareType.Alias, "Alias") { Ignore = true },
            new ElementComparer(FabricationPartCompareType.Spool, "Spool")
        };
        NumberingMepSchema.SaveConfiguration(Document, saved);

        var loaded = MepDuctConfig();
        loaded.SetValuesFromDataStorage(Document);
        Assert.Equal("A", loaded.Prefix);
        Assert.Equal("-", loaded.Suffix);
        // The saved StartingNumber of 12 comes back as CurrentItemNumber.
        Assert.Equal(12, loaded.CurrentItemNumber);
        Assert.True(loaded.SelectInOrder && loaded.WriteToMark);
        // ReplaceMark was never set, so it must load as false even though the other mark flags
        // were saved true.
        Assert.False(loaded.ReplaceMark);
        Assert.Equal("Duct Fittings Only", loaded.SelectedSelectionFilter.Name);
        Assert.Equal(FabricationPartCompareType.Alias, loaded.IgnoreProperties.Single(i => i.Ignore).CompareType);
    }

    [Fact]
    public void NothingStoredGivesTheDefaults()
    {
        var loaded = MepDuctConfig();
        loaded.SetValuesFromDataStorage(Document);
        Assert.Equal("", loaded.Prefix);
        Assert.Equal(0, loaded.CurrentItemNumber);
        Assert.False(loaded.WriteToItemNumber);
        Assert.Equal("None", loaded.SelectedSelectionFilter.Name);
        // With no stored data there is one comparer for each entry in DISPLAYED_FAB_COMP_TYPES,
        // and none of them is ignored.
        Assert.Equal(NumberConfig.DISPLAYED_FAB_COMP_TYPES.Count, loaded.IgnoreProperties.Count);
        Assert.DoesNotContain(loaded.IgnoreProperties, i => i.Ignore);
    }

    /// <summary>
    /// Each optional argument lets one test vary a single property (diameter, length or elbow
    /// family) while everything else stays the same.
    /// </summary>
    static Pipe NewPipe(double diameter = 1, double length = 10, string elbow = "Elbow") => new Pipe
    {
        Name = "Pipe",
        Category = new Category { Name = "Pipes" },
        Diameter = diameter,
        Location = new LocationCurve { Curve = new Curve { Length = length } },
        PipeType = new PipeType { Shape = ConnectorProfileType.Round, Elbow = new FamilySymbol { FamilyName = elbow } }
    };

    /// <summary>
    /// Width is fixed at 2, so only shape and height can make two ducts differ.
    /// </summary>
    static Duct NewDuct(ConnectorProfileType shape, double height) => new Duct
    {
        Name = "Duct",
        Category = new Category { Name = "Ducts" },
        Width = 2,
        Height = height,
        Location = new LocationCurve { Curve = new Curve { Length = 10 } },
        DuctType = new DuctType { Shape = shape }
    };

    [Fact]
    public void PipesAndDuctsAreEqualOnlyWithTheSameTypeShapeSizeLengthAndFittings()
    {
        // Two pipes built separately compare equal, so EqualElements compares values and not
        // references.
        Assert.True(EqualElements(NewPipe(), NewPipe()));
        Assert.False(EqualElements(NewPipe(), NewPipe(diameter: 2)));
        Assert.False(EqualElements(NewPipe(), NewPipe(length: 11)));
        Assert.False(EqualElements(NewPipe(), NewPipe(elbow: "Bend")));
        // A pipe never equals a duct, even a round duct.
        Assert.False(EqualElements(NewPipe(), NewDuct(ConnectorProfileType.Round, 1)));
        Assert.True(EqualElements(NewDuct(ConnectorProfileType.Rectangular, 1), NewDuct(ConnectorProfileType.Rectangular, 1)));
        Assert.False(EqualElements(NewDuct(ConnectorProfileType.Rectangular, 1), NewDuct(ConnectorProfileType.Rectangular, 3)));
        Assert.False(EqualElements(NewDuct(ConnectorProfileType.Rectangular, 1), NewDuct(ConnectorProfileType.Oval, 1)));
    }

    [Fact]
    public void FiltersTellHangersDuctsPipesStraightsAndFittingsApart()
    {
        // These parts differ only in the Hanger flag, the Straight flag and the domain, which are
        // the properties the filters read.
        var hanger = new FabricationPart { Hanger = true, DomainType = ConnectorDomainType.Hvac };
        var ductStraight = new FabricationPart { Straight = true, DomainType = ConnectorDomainType.Hvac };
        var ductFitting = new FabricationPart { DomainType = ConnectorDomainType.Hvac };
        var pipeStraight = new FabricationPart { Straight = true, DomainType = ConnectorDomainType.Piping };

        Assert.True(IsAHanger(hanger));
        // A hanger in the HVAC domain is still not counted as a duct.
        Assert.False(IsMepDuct(hanger));
        Assert.True(IsStraightMepDuct(ductStraight) && !IsNotStraightMepDuct(ductStraight));
        Assert.True(IsNotStraightMepDuct(ductFitting) && !IsStraightMepDuct(ductFitting));
        Assert.True(IsStraightMepPipe(pipeStraight) && !IsMepDuct(pipeStraight) && !IsNotStraightMepPipe(pipeStraight));
        // A plain Pipe is not a FabricationPart, so the filter built on FabricationElementFilter
        // rejects it.
        Assert.False(new NumberingElementFilter(FabricationElementFilter).AllowElement(NewPipe()));
    }
}
