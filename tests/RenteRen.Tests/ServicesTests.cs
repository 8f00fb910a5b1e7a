/*
 * Tests the show, hide and isolate service commands. Fabrication parts are grouped by ServiceId,
 * and a plain Pipe is included as an element the commands must leave alone. The service is chosen
 * either by a pick added to the selection or by a preselection.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using RenteRen.IExternalCommands;
using Xunit;

public class ServicesTests : RevitTest
{
    [Fact]
    public void ShowAllServicesShowsTheHiddenPartsOnly()
    {
        var part = Part(1);
        var pipe = Document.Add(new Pipe());
        // The pipe is hidden too, so the test can check that only fabrication parts are shown
        // again.
        View.HideElements(new List<ElementId> { part.Id, pipe.Id });

        Assert.Equal(Result.Succeeded, Run(new ShowAllServices()));
        Assert.False(part.IsHidden(View));
        Assert.True(pipe.IsHidden(View));
    }

    [Fact]
    public void HideServicesHidesEveryPartOfThePickedService()
    {
        var picked = Part(1);
        var sameService = Part(1);
        var otherService = Part(2);
        var pipe = Document.Add(new Pipe());
        // The picked part's ServiceId, here 1, decides which parts the command acts on.
        App.ActiveUIDocument.Selection.AddPick(picked.Id);

        Assert.Equal(Result.Succeeded, Run(new HideServices()));
        Assert.True(picked.IsHidden(View));
        Assert.True(sameService.IsHidden(View));
        Assert.False(otherService.IsHidden(View));
        Assert.False(pipe.IsHidden(View));
    }

    [Fact]
    public void HideServicesUsesThePreselectionAndHidesNothingWithoutAPartInIt()
    {
        var first = Part(1);
        var second = Part(2);
        var pipe = Document.Add(new Pipe());
        // The preselection holds only a non-fabrication element, so there is no service to hide
        // and nothing changes.
        App.ActiveUIDocument.Selection.Preselection = new List<ElementId> { pipe.Id };
        Run(new HideServices());
        Assert.False(first.IsHidden(View) || second.IsHidden(View) || pipe.IsHidden(View));

        // The second run preselects a part of service 2, so only that service is hidden and
        // service 1 stays visible.
        App.ActiveUIDocument.Selection.Preselection = new List<ElementId> { second.Id };
        Run(new HideServices());
        Assert.False(first.IsHidden(View));
        Assert.True(second.IsHidden(View));
    }

    [Fact]
    public void IsolateServicesHidesThePartsOfEveryOtherService()
    {
        var picked = Part(1);
        var sameService = Part(1);
        var otherService = Part(2);
        var pipe = Document.Add(new Pipe());
        App.ActiveUIDocument.Selection.AddPick(picked.Id);

        Assert.Equal(Result.Succeeded, Run(new IsolateServices()));
        Assert.False(picked.IsHidden(View));
        Assert.False(sameService.IsHidden(View));
        // Isolating hides the other service's parts but leaves the non-fabrication pipe visible.
        Assert.True(otherService.IsHidden(View));
        Assert.False(pipe.IsHidden(View));
    }
}
