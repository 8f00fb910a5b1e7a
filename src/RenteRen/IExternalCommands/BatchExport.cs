/*
 * Lets the user manage and run Navisworks exports of 3D views from the active Revit document
 * through a modal window. Execute collects every View3D sorted by name and reads the export
 * entries stored on each view. It hands views and entries to the view model, together with
 * callbacks for exporting, saving, CSV import and export, and setting coordinates. The window then
 * works only through those callbacks, which use the document, schema and export options that
 * Execute puts in fields, so Execute must run before any of them. A stored coordinate choice is
 * loaded into the view model before the window opens.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using RenteRen.Libs;
using RenteRen.Models;
using RenteRen.Schemas;
using RenteRen.ViewModels;
using RenteRen.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using static RenteRen.Libs.Util;
using DialogResult = System.Windows.Forms.DialogResult;
using NavisworksCoordinates = RenteRen.Libs.NavisworksCoordinates;

namespace RenteRen.IExternalCommands
{
    /// <summary>
    /// Manual transaction mode means Revit does not wrap Execute in a transaction, so any change to
    /// the model must open its own.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class BatchExport : IExternalCommand
    {
        private Document _document;
        /// <summary>
        /// The static fields outlive a single run of the command, and each Execute overwrites them.
        /// </summary>
        private static BatchExportViewModel _batchExportVM;
        private static BatchExportWindow _window;
        private Schema _nw_schema;
        /// <summary>
        /// Created fresh with View scope in each Execute; ExportView sets ViewId and, when a
        /// non-Default choice is made, Coordinates on this shared instance before each export.
        /// </summary>
        private static NavisworksExportOptions _nweOptions;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The license gate is checked by command name; a disallowed command returns Cancelled
            // with the license message and opens no window.
            if (LicenseConfiguration.DisallowCommand("BatchExport"))
            {
                message = LicenseConfiguration.DISALLOW_COMMAND_MESSGE;
                return Result.Cancelled;
            }

            _document = commandData.Application.ActiveUIDocument.Document;
            // This schema holds the coordinate choice; it is read below and written by
            // SaveNavisworksCoordinates.
            _nw_schema = NavisworksOptionsExportSchema.GetSchema(_document);
            _nweOptions = new NavisworksExportOptions
            {
                ExportScope = NavisworksExportScope.View
            };

            using (FilteredElementCollector collector = new FilteredElementCollector(_document))
            {
                List<View3D> views = collector.OfClass(typeof(View3D)).Cast<View3D>().OrderBy(v => v.Name).ToList();
                // Each view may carry zero or more stored entries, so the per-view lists are
                // flattened into one list in view-name order.
                List<NwcExport> exports = views.Select(v => BatchExportSchema.GetExportsFromView(_document, v)).SelectMany(i => i).ToList();
                // The window gets all behaviour through these delegates, so every action runs
                // against the _document captured above.
                _batchExportVM = new BatchExportViewModel(views, exports)
                {

                    ExportAction = ExportView,
                    SaveExportsToStorageAction = SaveExports,
                    ExportSelectedAction = ExportSelected,
                    SaveConfig = SaveNavisworksCoordinates,
                    ImportCsvAction = ImportCsv,
                    ExportCsvAction = ExportCsv
                };
            }

            // Null means no choice has been stored, so the view model keeps its own default
            // coordinates.
            String coords_string = NavisworksOptionsExportSchema.GetStoredValue(_document, _nw_schema);
            if (coords_string != null)
            {
                NavisworksCoordinates coords;
                // If parsing fails, TryParse leaves coords at the enum's default (zero) value, and
                // that value is still assigned below.
                Enum.TryParse(coords_string, out coords);
                _batchExportVM.NavisworksCoordinates = coords;
            }

            _window = new BatchExportWindow(_batchExportVM);
            // ShowDialog blocks until the window closes; the command reports Succeeded whatever
            // happened inside it.
            _window.ShowDialog();

            return Result.Succeeded;
        }

        private void SaveNavisworksCoordinates(string coord)
        {
            NavisworksOptionsExportSchema.SaveNavisworksCoordinates(coord, _nw_schema, _document);
        }
        /// <summary>
        /// Shows the message first and then brings the window back; setting Topmost to true and
        /// then false forces it to the front without leaving it always on top.
        /// </summary>
        private void ShowDialog(string title, string message)
        {
            TaskDialog.Show(title, message);
            if (!_window.IsVisible)
                _window.Show();

            if (_window.WindowState == WindowState.Minimized)
                _window.WindowState = WindowState.Normal;

            _window.Activate();
            _window.Topmost = true;
            _window.Topmost = false;
        }

        private void SaveExports(IList<NwcExport> Exports)
        {
            BatchExportSchema.SaveExports(_document, Exports);
        }

        /// <summary>
        /// Reads the layout that ExportCsv writes: a header row that is skipped, then
        /// Include,ViewName,Directory,Filename per line. For example, the line "TRUE,Level
        /// 1,out,site" gives a checked entry for the view named Level 1.
        /// </summary>
        private void ImportCsv()
        {
            var ofd = new System.Windows.Forms.OpenFileDialog
            {
                Title = @"Select A File",
                Filter = @"csv Files (*.csv)|*.csv"
            };

            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var fileContent = File.ReadAllText(ofd.FileName);
                // Splitting on '\n' and trimming a trailing '\r' below accepts files with both LF
                // and CRLF line endings.
                var values = fileContent.Split('\n');
                var valuesWithoutHeader = values.Skip(1).ToArray();
                List<NwcExport> updateExports = new List<NwcExport>();
                foreach (var v in valuesWithoutHeader)
                {
                    if (string.IsNullOrWhiteSpace(v))
                        continue;

                    var expStr = v.TrimEnd('\r').Split(',');
                    using (FilteredElementCollector collector = new FilteredElementCollector(_document))
                    {
                        // The view is found by name, not by id. With duplicate names the first
                        // match wins, and First throws InvalidOperationException when no view has
                        // that name.
                        View3D view = collector.OfClass(typeof(View3D)).Cast<View3D>().Where(vw => vw.Name == expStr[1]).First();

                        updateExports.Add(new NwcExport()
                        {
                            IsChecked = expStr[0].Equals("TRUE", StringComparison.OrdinalIgnoreCase),
                            ViewItem = view,
                            Directory = expStr[2],
                            Filename = expStr[3]
                        });
                    }
                }

                // The imported list replaces the whole collection, so entries not in the file
                // disappear from the window.
                _batchExportVM.Exports = new System.Collections.ObjectModel.ObservableCollection<NwcExport>(updateExports);
            }
        }

        /// <summary>
        /// Writes the header and then one row per export entry. IsChecked comes out as "True" or
        /// "False" from bool.ToString, which ImportCsv reads back case-insensitively.
        /// </summary>
        private void ExportCsv()
        {
            Stream myStream;
            var saveFileDialog1 = new System.Windows.Forms.SaveFileDialog
            {
                Filter = @"csv files (*.csv)|*.csv",
                FilterIndex = 2,
                RestoreDirectory = true
            };

            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if ((myStream = saveFileDialog1.OpenFile()) != null)
                {
                    string header = "Include,ViewId,Directory,Filename";
                    string[] rows = _batchExportVM.Exports.Select(e => $"{e.IsChecked.ToString()},{e.ViewItem.Name},{e.Directory},{e.Filename}").ToArray();
                    string allRows = $"{header}\n{string.Join("\n", rows)}";

                    // Disposing the StreamWriter also closes myStream. A write failure is reported
                    // in a dialog instead of being thrown.
                    using (StreamWriter sw = new StreamWriter(myStream))
                    {
                        try
                        {
                            sw.Write(allRows);
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Error", $"There was an error exporting the file: {e.Message}");
                        }
                    }

                    myStream.Close();
                }
            }
        }

        /// <summary>
        /// Checks once whether an exporter is available, then quietly skips entries that are
        /// unchecked or fail IsValid, so only valid entries reach ExportView.
        /// </summary>
        private void ExportSelected(IList<NwcExport> exports)
        {
            if (OptionalFunctionalityUtils.IsNavisworksExporterAvailable())
            {
                // This can only be used with valid configurations
                foreach (var e in exports)
                {
                    if (e.IsChecked && e.IsValid())
                        ExportView(e);
                }
            }
            else
            {
                ShowDialog("No NavisWorks Exporter Found", "No NavisWorks exporter found. You must install correct version of Navisworks to export views.");
            }
        }

        /// <summary>
        /// Takes object so it can serve as the view model's ExportAction; passing anything other
        /// than an NwcExport throws InvalidCastException.
        /// </summary>
        public void ExportView(object obj)
        {
            NwcExport export = (NwcExport)obj;
            if (OptionalFunctionalityUtils.IsNavisworksExporterAvailable())
            {
                if (export.IsValid())
                {
                    _nweOptions.ViewId = export.ViewItem.Id;
                    // Default leaves the options' coordinate setting unchanged. Any other value is
                    // cast by number to Revit's enum, so the two enums' numeric values must match.
                    if (_batchExportVM.NavisworksCoordinates != NavisworksCoordinates.Default)
                    {
                        _nweOptions.Coordinates = (Autodesk.Revit.DB.NavisworksCoordinates)_batchExportVM.NavisworksCoordinates;
                    }

                    // The file name comes from GetValidFilenameForExport, not straight from the
                    // raw Filename.
                    _document.Export(export.Directory, export.GetValidFilenameForExport(), _nweOptions);
                }
                else
                {
                    ShowDialog("Invalid NWC Export Data", $"Attempting to export view {export.ViewItem.Name} failed because of invalid data supplied.");
                }
            }
            else
            {
                ShowDialog("No NavisWorks Exporter Found", "No NavisWorks exporter found. You must install correct version of Navisworks to export views.");
            }
        }
    }
}
