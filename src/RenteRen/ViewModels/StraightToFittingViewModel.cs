/*
 * Lists fabrication dimension definitions, each with an icon chosen from its name. Clicking Extend
 * stores the chosen definition in the shared
 * IExternalCommands.CombineStraightToFitting.DimensionDefinition slot and raises the supplied
 * ExternalEvent. The event's handler then reads that slot inside a Revit API context.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RenteRen.Libs;

namespace RenteRen.ViewModels
{
    public class StraightToFittingViewModel : BaseViewModel
    {

        /// <summary>
        /// Pack URIs point to icon resources compiled into the RenteRen assembly.
        /// </summary>
        const string BottomExtImage = "pack://application:,,,/RenteRen;component/Images/StraightToFittingBottomExtension32x32.ico";
        const string TopExtImage = "pack://application:,,,/RenteRen;component/Images/StraightToFittingTopExtension32x32.ico";
        const string DefaultImage = "pack://application:,,,/RenteRen;component/Images/StraightToFittingWhite32x32.ico";
        ObservableCollection<FabricationDimensionDefinitionDisplay> _dimensions;
        public ObservableCollection<FabricationDimensionDefinitionDisplay> DimensionDefinitionDisplays {
            get => _dimensions;
            set => SetProperty(ref _dimensions, value);
        }
        ExternalEvent _externalEvent;
        ICommand _clickExtend;

        /// <summary>
        /// Expects the clicked row as the command parameter. Any other object makes the "as" cast
        /// null and the property access throw. The definition is stored even when no event was
        /// supplied.
        /// </summary>
        void ExtendDimension(object obj)
        {
            IExternalCommands.CombineStraightToFitting.DimensionDefinition = (obj as FabricationDimensionDefinitionDisplay).FabricationDimensionDefinition;
            if (_externalEvent != null) _externalEvent.Raise();
        }

        public ICommand ClickExtend => _clickExtend ?? (_clickExtend = new RelayCommand(ExtendDimension));

        private ImageSource GetImage(string name)
        {
            // The name must match exactly. "Top Extension" and "Bottom Extension" get their own
            // icons, while any other name, including "top extension", gets the default icon.
            string s = name == "Top Extension" ? TopExtImage : name == "Bottom Extension" ? BottomExtImage : DefaultImage;
            return new BitmapImage(new Uri(s));
        }

        /// <summary>
        /// Builds one display item and loads one image for every definition up front. The event may
        /// be null, and then Extend only records the choice.
        /// </summary>
        public StraightToFittingViewModel(IList<FabricationDimensionDefinition> dims, ExternalEvent ev)
        {
            DimensionDefinitionDisplays = new ObservableCollection<FabricationDimensionDefinitionDisplay>(
                dims.Select(d => new FabricationDimensionDefinitionDisplay(d) { ImageSource = GetImage(d.Name) }).ToList());
            _externalEvent = ev;
        }
    }

    public class FabricationDimensionDefinitionDisplay
    {
        /// <summary>
        /// The setter is internal, so only this assembly can replace the wrapped definition.
        /// </summary>
        public FabricationDimensionDefinition FabricationDimensionDefinition { get; internal set; }

        public ImageSource ImageSource { get; set; }
        public FabricationDimensionDefinitionDisplay(FabricationDimensionDefinition f) { FabricationDimensionDefinition = f; }
    }
}
