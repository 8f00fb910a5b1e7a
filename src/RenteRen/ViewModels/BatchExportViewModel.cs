/*
 * Backs the batch export window: it holds the editable list of NwcExport rows and the 3D views
 * they can use, and turns each button's command into a call on a delegate that the host assigns
 * after construction. Adding and removing rows changes the collection here, while export, save,
 * CSV import and export, and the coordinate setting are handed to those public delegates, so each
 * delegate must be set before its command runs. Changing the coordinate mode also passes the
 * enum's name to SaveConfig.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using RenteRen.Libs;
using RenteRen.Models;
using NavisworksCoordinates = RenteRen.Libs.NavisworksCoordinates;

namespace RenteRen.ViewModels
{
    public class BatchExportViewModel : BaseViewModel
    {
        NavisworksExportOptions _nweOptions;
        ObservableCollection<NwcExport> _exports;
        ObservableCollection<View3D> _views;
        /// <summary>
        /// Starts at Default; this initial value never reaches SaveConfig, because only the
        /// property setter calls it.
        /// </summary>
        NavisworksCoordinates _navisworksCoordinates = NavisworksCoordinates.Default;
        public Action<object> ExportAction;
        public Action<IList<NwcExport>> SaveExportsToStorageAction;
        public Action<IList<NwcExport>> ExportSelectedAction;
        public Action ImportCsvAction;
        public Action ExportCsvAction;
        public Action<string> SaveConfig;

        /// <summary>
        /// Copies both lists into observable collections so later adds and removes reach bound
        /// controls; an empty export list gets one blank NwcExport, so the window opens with a row
        /// to fill in.
        /// </summary>
        public BatchExportViewModel(List<View3D> views, List<NwcExport> exports)
        {
            Views = new ObservableCollection<View3D>(views);
            Exports = new ObservableCollection<NwcExport>(exports);
            if (Exports.Count == 0) Exports.Add(new NwcExport());
        }

        public NavisworksExportOptions NweOptions
        {
            get => _nweOptions;
            set => SetProperty(ref _nweOptions, value);
        }

        public ObservableCollection<NwcExport> Exports
        {
            get => _exports;
            set => SetProperty(ref _exports, value);
        }

        public ObservableCollection<View3D> Views
        {
            get => _views;
            set => SetProperty(ref _views, value);
        }

        public NavisworksCoordinates NavisworksCoordinates
        {
            get => _navisworksCoordinates;
            set
            {
                SetProperty(ref _navisworksCoordinates, value);
                // Runs on every assignment, even when SetProperty finds the value unchanged; it
                // receives the member name as text, e.g. "Default" for
                // NavisworksCoordinates.Default.
                SaveConfig(Enum.GetName(typeof(NavisworksCoordinates), value));
            }
        }

        private void ExportItem(object obj)
        {
            ExportAction(obj);
        }

        /// <summary>
        /// Built on first read and then cached, so every binding gets the same command instance;
        /// each command below follows the same lazy pattern.
        /// </summary>
        ICommand _clickExportItem;
        public ICommand ClickExportItem
        {
            get
            {
                if (_clickExportItem == null)
                    _clickExportItem = new RelayCommand(ExportItem);

                return _clickExportItem;
            }
        }

        private void RemoveItem(object obj)
        {
            // The command parameter must be an NwcExport row, because any other type makes the
            // cast throw; Remove does nothing if the row is not in the list.
            NwcExport curExport = (NwcExport)obj;
            Exports.Remove(curExport);
        }

        ICommand _clickRemoveItem;
        public ICommand ClickRemoveItem
        {
            get
            {
                if (_clickRemoveItem == null)
                    _clickRemoveItem = new RelayCommand(RemoveItem);

                return _clickRemoveItem;
            }
        }

        private void AddItem(object param)
        {
            Exports.Add(new NwcExport());
        }

        ICommand _clickAddItem;
        public ICommand ClickAddItem
        {
            get
            {
                if (_clickAddItem == null)
                    _clickAddItem = new RelayCommand(AddItem);

                return _clickAddItem;
            }
        }

        private void SaveExports(object param)
        {
            // ToList hands the storage delegate a snapshot, so edits to Exports made afterwards do
            // not change the list it received.
            SaveExportsToStorageAction(Exports.ToList());
        }

        ICommand _clickSaveExports;
        public ICommand ClickSaveExports
        {
            get
            {
                if (_clickSaveExports == null)
                    _clickSaveExports = new RelayCommand(SaveExports);

                return _clickSaveExports;
            }
        }

        private void ExportSelectedViews(object param)
        {
            // Unlike SaveExports, this passes the live ObservableCollection itself, so the
            // delegate sees the current rows and any change it makes is observed by the
            // collection's bindings.
            ExportSelectedAction(Exports);
        }

        ICommand _clickExportSelectedViews;
        public ICommand ClickExportSelectedViews
        {
            get
            {
                if (_clickExportSelectedViews == null)
                    _clickExportSelectedViews = new RelayCommand(ExportSelectedViews);

                return _clickExportSelectedViews;
            }
        }

        private void ImportCsv(object param)
        {
            ImportCsvAction();
        }

        ICommand _clickImportCsv;
        public ICommand ClickImportCsv
        {
            get
            {
                if (_clickImportCsv == null)
                    _clickImportCsv = new RelayCommand(ImportCsv);

                return _clickImportCsv;
            }
        }

        private void ExportCsv(object param)
        {
            ExportCsvAction();
        }

        ICommand _clickExportCsv;
        public ICommand ClickExportCsv
        {
            get
            {
                if (_clickExportCsv == null)
                    _clickExportCsv = new RelayCommand(ExportCsv);

                return _clickExportCsv;
            }
        }

        private void OpenNavisConfigAction(object param)
        {
            // Do nothing.
        }

        ICommand _clickOpenNavisConfig;
        public ICommand ClickOpenNavisConfig
        {
            get
            {
                if (_clickOpenNavisConfig == null)
                    _clickOpenNavisConfig = new RelayCommand(OpenNavisConfigAction);

                return _clickOpenNavisConfig;
            }
        }
    }
}
