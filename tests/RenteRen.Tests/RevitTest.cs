using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenteRen.Libs;
using Xunit;

// The licence statics are shared by every test, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A document with an active 3D view on the Revit API stand-in, behind a licence that the test
/// itself sets valid.
/// </summary>
public abstract class RevitTest
{
    protected readonly Document Document = new Document();
    protected readonly View3D View;
    protected readonly UIApplication App;

    protected RevitTest()
    {
        View = Document.Add(new View3D { Name = "3D" });
        Document.ActiveView = View;
        App = new UIApplication(Document);
        LicenseConfiguration.CurrentLicenseState = LicenseConfiguration.LicenseState.Valid;
        LicenseConfiguration.SetCurrentLicenseConfig("FULL");
    }

    protected FabricationPart Part(int serviceId) => Document.Add(new FabricationPart { ServiceId = serviceId });

    protected Result Run(IExternalCommand command)
    {
        string message = "";
        return command.Execute(new ExternalCommandData(App), ref message, new ElementSet());
    }
}
