/*
 * Holds seven NumberConfig settings, one per category, each raising change notices through
 * SetProperty. Run and Save both put the chosen config in the shared
 * IExternalCommands.Numbering.SelectedConfig slot and then raise an ExternalEvent. The actual work
 * then runs later in a Revit API context. Close only calls a delegate that the owner supplies.
 */
using System;
using RenteRen.Libs;
using RenteRen.Models;

namespace RenteRen.ViewModels
{
    public class NumberingConfigurationViewModel : BaseViewModel
    {
        NumberConfig _mepDuctConfig;
        public NumberConfig MepDuctConfig
        {
            get => _mepDuctConfig;
            set => SetProperty(ref _mepDuctConfig, value);
        }

        NumberConfig _mepPipeConfig;
        public NumberConfig MepPipeConfig
        {
            get => _mepPipeConfig;
            set => SetProperty(ref _mepPipeConfig, value);
        }

        NumberConfig _mepHangerConfig;
        public NumberConfig MepHangerConfig
        {
            get => _mepHangerConfig;
            set => SetProperty(ref _mepHangerConfig, value);
        }

        NumberConfig _ductConfig;
        public NumberConfig DuctConfig
        {
            get => _ductConfig;
            set => SetProperty(ref _ductConfig, value);
        }

        NumberConfig _pipeConfig;
        public NumberConfig PipeConfig
        {
            get => _pipeConfig;
            set => SetProperty(ref _pipeConfig, value);
        }

        NumberConfig _structuralConfig;
        public NumberConfig StructuralConfig
        {
            get => _structuralConfig;
            set => SetProperty(ref _structuralConfig, value);
        }

        NumberConfig _electricalConfig;
        public NumberConfig ElectricalConfig
        {
            get => _electricalConfig;
            set => SetProperty(ref _electricalConfig, value);
        }

        RelayCommand _renumberElementsBySpoolCommand;
        void RenumberElementsAction(object param)
        {

        }
        public RelayCommand RenumberElementsBySpool => _renumberElementsBySpoolCommand ?? (_renumberElementsBySpoolCommand = new RelayCommand(RenumberElementsAction));

        public Autodesk.Revit.UI.ExternalEvent NumberItemsEvent { get; set; }

        RelayCommand _runCommand;
        /// <summary>
        /// The command parameter must be a NumberConfig, or "as" stores null. SelectedConfig is set
        /// before Raise because the event handler reads it when Revit runs the queued request. The
        /// numbering window is closed before the event is raised. NumberItemsEvent must be assigned
        /// first.
        /// </summary>
        public void RunAction(object param)
        {
            IExternalCommands.Numbering.SelectedConfig = param as NumberConfig;
            IExternalCommands.Numbering.Close();
            NumberItemsEvent.Raise();
        }
        public RelayCommand RunCommand => _runCommand ?? (_runCommand = new RelayCommand(RunAction));

        public Action<NumberConfig> OnSaveConfig;
        public Autodesk.Revit.UI.ExternalEvent SaveEvent { get; set; }
        RelayCommand _saveConfigCommand;
        /// <summary>
        /// Uses the same SelectedConfig slot as RunAction but leaves the window open. SaveEvent
        /// must be assigned before this runs.
        /// </summary>
        public void SaveConfig(object param)
        {
            IExternalCommands.Numbering.SelectedConfig = param as NumberConfig;
            SaveEvent.Raise();
        }
        public RelayCommand SaveConfigCommand => _saveConfigCommand ?? (_saveConfigCommand = new RelayCommand(SaveConfig));

        public Action OnClose;
        RelayCommand _closeCommand;
        /// <summary>
        /// OnClose must be assigned, because it is invoked without a null check.
        /// </summary>
        public void Close(object param)
        {
            OnClose();
        }
        public RelayCommand CloseCommand => _closeCommand ?? (_closeCommand = new RelayCommand(Close));
    }
}
