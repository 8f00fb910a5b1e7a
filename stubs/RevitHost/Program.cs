// Stand-in for Revit, the host program, which can't run here. It reads an .addin manifest, loads
// the add-in's application class, starts it on the Revit API stand-in, prints the ribbon buttons,
// then pushes each button as Revit would, on an empty document. It sets no licence state.
using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

public static class RevitHost
{
    public static void Main(string[] args)
    {
        string manifest = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RenteRen.addin"));
        XElement addIn = XDocument.Load(manifest).Root.Element("AddIn");
        Assembly assembly = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(manifest), addIn.Element("Assembly").Value));
        var application = (IExternalApplication)Activator.CreateInstance(assembly.GetType(addIn.Element("FullClassName").Value, true));

        var uiApplication = new UIControlledApplication();
        Console.WriteLine($"OnStartup: {application.OnStartup(uiApplication)}");
        foreach (RibbonPanel panel in uiApplication.GetRibbonPanels())
        {
            foreach (PushButton button in panel.GetItems())
            {
                Console.WriteLine($"[{panel.Name}] {button.ItemText}: {(button.Enabled ? "enabled" : "disabled")}");
            }
        }

        foreach (RibbonPanel panel in uiApplication.GetRibbonPanels())
        {
            foreach (PushButton button in panel.GetItems())
            {
                Console.Write($"push {button.ItemText}: ");
                try
                {
                    var command = (IExternalCommand)Activator.CreateInstance(Assembly.LoadFrom(button.AssemblyName).GetType(button.ClassName, true));
                    string message = "";
                    Result result = command.Execute(new ExternalCommandData(new UIApplication(new Document())), ref message, new ElementSet());
                    Console.WriteLine($"{result} {message}");
                }
                catch (Exception e)
                {
                    // A command class with a WPF window field can't be loaded under Mono.
                    Console.WriteLine($"can't run here: {e.GetBaseException().GetType().Name}: {e.GetBaseException().Message}");
                }
            }
        }
        Console.WriteLine($"OnShutdown: {application.OnShutdown(uiApplication)}");
    }
}
