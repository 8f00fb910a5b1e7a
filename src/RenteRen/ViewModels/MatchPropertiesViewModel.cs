/*
 * Backs the match-properties dialog for one fabrication part. It exposes the part's current
 * parameter values as read-only strings, plus one Include flag per parameter that the user
 * toggles. RunCommand only raises the external event given to the constructor, so the work it
 * triggers runs in that event's handler when Revit calls it, not in this class. The Include flags
 * are plain bindable values, and nothing in this class reads them.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenteRen.Libs;

namespace RenteRen.ViewModels
{
    public class MatchPropertiesViewModel : BaseViewModel
    {
        ExternalEvent mp_ExEvent;
        /// <summary>
        /// Used only to turn the part's insulation specification id into its name for display.
        /// </summary>
        FabricationConfiguration _fabricationConfiguration;
        FabricationPart _fabricationPart;
        RelayCommand _runCommand;
        bool _includeAlias;
        bool _includeAngle;
        bool _includeBoughtOut;
        bool _includeComments;
        bool _includeDescription;
        bool _includeMark;
        bool _includePartMaterial;
        bool _includePartNumber;
        bool _includeOEM;
        bool _includeStatus;
        bool _includeInsulationSpecification;
        bool _includeItemNumber;
        bool _includeNotes;
        bool _includePinned;
        bool _includeSpoolName;

        /// <summary>
        /// All three arguments are needed: the parameter properties dereference FabricationPart and
        /// InsulationSpecification uses the configuration, so a null here fails when those
        /// properties are read.
        /// </summary>
        public MatchPropertiesViewModel(FabricationPart fp, ExternalEvent exEvent, FabricationConfiguration fc)
        {
            FabricationPart = fp;
            mp_ExEvent = exEvent;
            _fabricationConfiguration = fc;
        }

        public FabricationPart FabricationPart
        {
            get => _fabricationPart;
            set => SetProperty(ref _fabricationPart, value);
        }

        /// <summary>
        /// Raise only queues a request; Revit calls the event's handler later, so this command
        /// returns at once and the handler's work happens afterwards.
        /// </summary>
        private void RunAction(object param)
        {
            mp_ExEvent.Raise();
        }

        public RelayCommand RunCommand
        {
            get
            {
                if (_runCommand == null)
                    _runCommand = new RelayCommand(RunAction);

                return _runCommand;
            }
        }


        /// <summary>
        /// Each Include flag starts false and only records the user's choice, with change
        /// notification.
        /// </summary>
        public bool IncludeAlias
        {
            get => _includeAlias;
            set => SetProperty(ref _includeAlias, value);
        }

        public bool IncludeAngle
        {
            get => _includeAngle;
            set => SetProperty(ref _includeAngle, value);
        }

        public bool IncludeBoughtOut
        {
            get => _includeBoughtOut;
            set => SetProperty(ref _includeBoughtOut, value);
        }

        public bool IncludeComments
        {
            get => _includeComments;
            set => SetProperty(ref _includeComments, value);
        }

        public bool IncludeDescription
        {
            get => _includeDescription;
            set => SetProperty(ref _includeDescription, value);
        }

        public bool IncludeMark
        {
            get => _includeMark;
            set => SetProperty(ref _includeMark, value);
        }

        public bool IncludePartMaterial
        {
            get => _includePartMaterial;
            set => SetProperty(ref _includePartMaterial, value);
        }

        public bool IncludePartNumber
        {
            get => _includePartNumber;
            set => SetProperty(ref _includePartNumber, value);
        }

        public bool IncludeOEM
        {
            get => _includeOEM;
            set => SetProperty(ref _includeOEM, value);
        }

        public bool IncludeStatus
        {
            get => _includeStatus;
            set => SetProperty(ref _includeStatus, value);
        }

        public bool IncludeInsulationSpecification
        {
            get => _includeInsulationSpecification;
            set => SetProperty(ref _includeInsulationSpecification, value);
        }

        public bool IncludeItemNumber
        {
            get => _includeItemNumber;
            set => SetProperty(ref _includeItemNumber, value);
        }

        public bool IncludeNotes
        {
            get => _includeNotes;
            set => SetProperty(ref _includeNotes, value);
        }

        public bool IncludePinned
        {
            get => _includePinned;
            set => SetProperty(ref _includePinned, value);
        }

        public bool IncludeSpoolName
        {
            get => _includeSpoolName;
            set => SetProperty(ref _includeSpoolName, value);
        }

        // Parameters

        public string InsulationSpecification => _fabricationConfiguration.GetInsulationSpecificationName(FabricationPart.InsulationSpecification);

        /// <summary>
        /// These values are read from the part on each access and raise no change notification of
        /// their own, so after FabricationPart is replaced a binding shows the new values only when
        /// it reads them again.
        /// </summary>
        public string ItemNumber => FabricationPart.ItemNumber;

        public string Notes => FabricationPart.Notes;

        public bool Pinned => FabricationPart.Pinned;

        public string SpoolName => FabricationPart.SpoolName;

        /// <summary>
        /// get_Parameter gives null for a missing parameter, and AsValueString can also give null;
        /// in either case the property yields an empty string, so a part without an alias shows
        /// blank.
        /// </summary>
        public string Alias => FabricationPart.get_Parameter(BuiltInParameter.FABRICATION_PART_CATALOG_ENTRY_ALIAS)?.AsValueString() ?? "";

        public string Angle => FabricationPart.get_Parameter(BuiltInParameter.FABRICATION_PART_ANGLE)?.AsValueString() ?? "";

        public string BoughtOut => FabricationPart.get_Parameter(BuiltInParameter.FABRICATION_PART_BOUGHT_OUT)?.AsValueString() ?? "";

        public string Comments => FabricationPart.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS)?.AsValueString() ?? "";

        public string Description => FabricationPart.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION)?.AsValueString() ?? "";

        public string Mark => FabricationPart.get_Parameter(BuiltInParameter.DOOR_NUMBER)?.AsValueString() ?? "";

        public string PartMaterial => FabricationPart.get_Parameter(BuiltInParameter.FABRICATION_PART_MATERIAL)?.AsValueString() ?? "";

        public string PartNumber => FabricationPart.get_Parameter(BuiltInParameter.FABRICATION_PART_MANUFACTURER_PARTNUMBER)?.AsValueString() ?? "";

        public string OEM => FabricationPart.get_Parameter(BuiltInParameter.FABRICATION_PART_MANUFACTURER)?.AsValueString() ?? "";

        public string Status => FabricationPart.get_Parameter(BuiltInParameter.FABRICATION_PART_STATUS)?.AsValueString() ?? "";
    }
}
