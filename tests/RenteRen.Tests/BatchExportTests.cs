using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using RenteRen.Models;
using RenteRen.Schemas;
using RenteRen.ViewModels;
using Xunit;

public class BatchExportTests : RevitTest
{
    [Fact]
    public void SavedExportsAreReadBackPerViewAndAViewLeftOutLosesThem()
    {
        var other = Document.Add(new View3D { Name = "Other" });
        // SaveExports takes every export of the document at once; the second call below shows it
        // replaces what was stored instead of merging.
        BatchExportSchema.SaveExports(Document, new List<NwcExport>
        {
            new NwcExport { ViewItem = View, IsChecked = true, Directory = "/a", Filename = "one" },
            new NwcExport { ViewItem = View, Directory = "/b", Filename = "two" },
            new NwcExport { ViewItem = other, Directory = "/c", Filename = "three" }
        });

        // Only View's exports come back, in the order they were saved, with each flag, folder and
        // view restored.
        var exports = BatchExportSchema.GetExportsFromView(Document, View);
        Assert.Equal(new[] { "one", "two" }, exports.Select(e => e.Filename));
        Assert.True(exports[0].IsChecked);
        Assert.False(exports[1].IsChecked);
        Assert.Equal("/b", exports[1].Directory);
        Assert.Same(View, exports[1].ViewItem);

        // This list has no export for View, so View loses both of its exports.
        BatchExportSchema.SaveExports(Document, new List<NwcExport> { new NwcExport { ViewItem = other, Directory = "/c", Filename = "four" } });
        Assert.Empty(BatchExportSchema.GetExportsFromView(Document, View));
        Assert.Equal("four", BatchExportSchema.GetExportsFromView(Document, other).Single().Filename);
    }

    [Fact]
    public void ASecondDocumentsSingleRecordExportIsMigratedWhenReadBack()
    {
        // Schema.Lookup only finds a schema that has already been built, so GetSchema runs first.
        BatchExportSchema.GetSchema(Document);
        var old = new Entity(Schema.Lookup(new System.Guid("f15ed772-1021-4c05-9197-1e62571a7b7d")));
        old.Set(BatchExportSchema.FILENAME, "old");
        // The single-record entity sits on a view of a different document, and reading it back
        // still yields one export.
        var second = new Document();
        var view = second.Add(new View3D { Name = "3D" });
        view.SetEntity(old);

        Assert.Equal("old", BatchExportSchema.GetExportsFromView(second, view).Single().Filename);
    }

    [Fact]
    public void TheViewModelStartsWithOneBlankRowAndStoresAChangedCoordinateChoice()
    {
        var schema = NavisworksOptionsExportSchema.GetSchema(Document);
        Assert.Null(NavisworksOptionsExportSchema.GetStoredValue(Document, schema));
        // An empty saved list still gives the view model one row, with no view chosen.
        var vm = new BatchExportViewModel(new List<View3D> { View }, new List<NwcExport>())
        {
            // Setting NavisworksCoordinates stores the choice through SaveConfig, under the enum's
            // name.
            SaveConfig = coordinates => NavisworksOptionsExportSchema.SaveNavisworksCoordinates(coordinates, schema, Document)
        };
        Assert.Null(vm.Exports.Single().ViewItem);

        vm.NavisworksCoordinates = RenteRen.Libs.NavisworksCoordinates.Shared;
        Assert.Equal("Shared", NavisworksOptionsExportSchema.GetStoredValue(Document, schema));
    }

    [Fact]
    public void AnExportNeedsALiveViewAnExistingFolderAndAUsableName()
    {
        var export = new NwcExport { ViewItem = View, Directory = Path.GetTempPath(), Filename = "model" };
        Assert.True(export.IsValid());
        // ".nwc" is added only when missing, so "model.nwc" is not doubled.
        Assert.Equal("model.nwc", export.GetValidFilenameForExport());
        export.Filename = "model.nwc";
        Assert.Equal("model.nwc", export.GetValidFilenameForExport());

        // Each case below breaks one rule at a time; the earlier values are put back before the
        // next one.
        export.Filename = "a/b";
        Assert.False(export.IsValid());
        export.Filename = "";
        Assert.False(export.IsValid());
        export.Filename = "model";
        export.Directory = "/no/such/folder";
        Assert.False(export.IsValid());
        export.Directory = Path.GetTempPath();
        // A deleted view makes the export invalid even when its folder and name pass.
        Document.Delete(View.Id);
        Assert.False(export.IsValid());
    }
}
