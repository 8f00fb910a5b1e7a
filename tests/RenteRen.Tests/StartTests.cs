/*
 * Reads the add-in manifest to find the application class and starts it with the licence set
 * invalid. It then checks that the only ribbon button left enabled is the licensing one. It also
 * runs the Hide Services command class directly and expects a refusal.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenteRen.Libs;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartsWithOnlyLicensingEnabledAndRefusesHideServices()
    {
        // This class does not derive from RevitTest, so it sets the licence state itself, to
        // invalid.
        LicenseConfiguration.CurrentLicenseState = LicenseConfiguration.LicenseState.Invalid;
        XElement addIn = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RenteRen.addin")).Root.Element("AddIn");
        // The class named in the manifest is loaded from the RenteRen assembly, and throwOnError
        // makes a missing class fail the test.
        var application = (IExternalApplication)Activator.CreateInstance(Type.GetType($"{addIn.Element("FullClassName").Value}, RenteRen", true));
        var ribbon = new UIControlledApplication();

        Assert.Equal(Result.Succeeded, application.OnStartup(ribbon));
        var buttons = ribbon.GetRibbonPanels().SelectMany(p => p.GetItems()).Cast<PushButton>().ToList();
        Assert.Equal(9, buttons.Count);
        // A button must be enabled exactly when its name is LicensingCommand.
        Assert.All(buttons, b => Assert.Equal(b.Name == "LicensingCommand", b.Enabled));

        var hideServices = buttons.Single(b => b.ItemText == "Hide Services");
        var command = (IExternalCommand)Activator.CreateInstance(Type.GetType($"{hideServices.ClassName}, RenteRen", true));
        string message = "";
        // Calling Execute directly bypasses the disabled button, so the Cancelled result and the
        // message must come from the command's own licence check.
        Assert.Equal(Result.Cancelled, command.Execute(new ExternalCommandData(new UIApplication(new Document())), ref message, new ElementSet()));
        Assert.Equal(LicenseConfiguration.DISALLOW_COMMAND_MESSGE, message);
    }
}
