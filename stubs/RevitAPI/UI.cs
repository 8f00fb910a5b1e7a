// Stand-in for the Revit API: Autodesk.Revit.UI (commands, external events, dialogs, ribbon) and user selection.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs { }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Element }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference refer, XYZ pos);
    }

    /// <summary>
    /// The user's picks are queued in advance with AddPick, one answer per PickObject/PickObjects call.
    /// Of an answer, only ids the user could click are taken: elements of the document shown in the
    /// active view (if any) that the filter allows. An answer with nothing to take, or no answer at all,
    /// throws OperationCanceledException, as when the user presses Escape.
    /// </summary>
    public class Selection
    {
        readonly Document _document;
        readonly Queue<ElementId[]> _picks = new Queue<ElementId[]>();

        internal Selection(Document document) { _document = document; }

        /// <summary>The preselection that GetElementIds reports; empty by default.</summary>
        public List<ElementId> Preselection { get; set; } = new List<ElementId>();

        /// <summary>Queues one answer for the next pick call.</summary>
        public void AddPick(params ElementId[] ids) => _picks.Enqueue(ids ?? new ElementId[0]);

        public ICollection<ElementId> GetElementIds() => new List<ElementId>(Preselection ?? new List<ElementId>());

        public Reference PickObject(ObjectType objectType, string statusPrompt) => PickObject(objectType, null, statusPrompt);

        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt) =>
            Take(selectionFilter).First();

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt) =>
            Take(selectionFilter);

        List<Reference> Take(ISelectionFilter filter)
        {
            if (_picks.Count == 0) throw new OperationCanceledException("The user cancelled the selection.");
            var view = _document.ActiveView;
            var taken = _picks.Dequeue()
                .Select(id => _document.GetElement(id))
                .Where(e => e != null && e.IsModelElement && (view == null || view.Shows(e)) && (filter == null || filter.AllowElement(e)))
                .Select(e => new Reference(e.Id))
                .ToList();
            if (taken.Count == 0) throw new OperationCanceledException("The user cancelled the selection.");
            return taken;
        }
    }
}

namespace Autodesk.Revit.UI
{
    using Application = Autodesk.Revit.ApplicationServices.Application;

    public enum Result { Succeeded, Cancelled, Failed }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
            Selection = new global::Autodesk.Revit.UI.Selection.Selection(document);
        }

        public Document Document { get; }
        public global::Autodesk.Revit.UI.Selection.Selection Selection { get; }
    }

    /// <summary>The most recently constructed UIApplication is the running one (used by ExternalEvent.Raise).</summary>
    public class UIApplication
    {
        internal static UIApplication Running;

        public UIApplication(Document document)
        {
            ActiveUIDocument = new UIDocument(document);
            Running = this;
        }

        public UIDocument ActiveUIDocument { get; }
        public Application Application { get; } = new Application();
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; set; }
    }

    public static class TaskDialog
    {
        /// <summary>Writes the title and message to the console.</summary>
        public static void Show(string title, string message)
        {
            Console.WriteLine(title);
            Console.WriteLine(message);
        }
    }

    /// <summary>Raise runs the handler at once with the running UIApplication.</summary>
    public class ExternalEvent
    {
        readonly IExternalEventHandler _handler;
        ExternalEvent(IExternalEventHandler handler) { _handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        public void Raise() => _handler.Execute(UIApplication.Running);
    }

    public class PushButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            Name = name;
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string Name { get; }
        public string Text { get; set; }
        public string AssemblyName { get; }
        public string ClassName { get; set; }
    }

    public class RibbonItem
    {
        public string Name { get; internal set; }
        public string ItemText { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class PushButton : RibbonItem
    {
        public string AssemblyName { get; internal set; }
        public string ClassName { get; set; }
    }

    public class RibbonPanel
    {
        readonly List<RibbonItem> _items = new List<RibbonItem>();
        internal RibbonPanel(string name) { Name = name; }

        public string Name { get; }

        public RibbonItem AddItem(PushButtonData itemData)
        {
            var button = new PushButton { Name = itemData.Name, ItemText = itemData.Text, AssemblyName = itemData.AssemblyName, ClassName = itemData.ClassName };
            _items.Add(button);
            return button;
        }

        /// <summary>The items in the order they were added.</summary>
        public IList<RibbonItem> GetItems() => _items.ToList();
    }

    public class UIControlledApplication
    {
        readonly Dictionary<string, List<RibbonPanel>> _tabs = new Dictionary<string, List<RibbonPanel>>();

        public void CreateRibbonTab(string tabName)
        {
            _tabs.Add(tabName, new List<RibbonPanel>());
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            var panel = new RibbonPanel(panelName);
            _tabs[tabName].Add(panel);
            return panel;
        }

        /// <summary>Every panel, tab by tab, in creation order.</summary>
        public List<RibbonPanel> GetRibbonPanels() => _tabs.Values.SelectMany(p => p).ToList();
    }
}
