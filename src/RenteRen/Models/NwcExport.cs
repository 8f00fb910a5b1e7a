/*
 * Describes one saved Navisworks export of a 3D view: whether it is checked, the target folder and
 * the file name. It checks that the view is still valid, that the folder exists and that the name
 * is usable. BatchExportSchema stores these objects per view and rebuilds them on load.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Fabrication;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI.Selection;
using System;
using System.Linq;

namespace RenteRen.Models
{
    public class NwcExport
    {
        public bool IsChecked { get; set; }
        public View3D ViewItem { get; set; }
        public string Directory { get; set; }
        public string Filename { get; set; }

        public bool IsValidViewItem()
        {
            return this.ViewItem != null && this.ViewItem.IsValidObject;
        }

        public bool IsValidDirectory()
        {
            return System.IO.Directory.Exists(this.Directory);
        }

        public bool IsValidFilename()
        {
            // An empty name fails, as does one holding a character the file system rejects in
            // names, such as '/'.
            return this.Filename.Length > 0 && this.Filename.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) == -1;
        }

        // Purpose: add nwc extension if missing from export filename
        public string GetValidFilenameForExport()
        {
            // The check ignores case, so "model.NWC" stays as it is; "model" becomes "model.nwc".
            return this.Filename.EndsWith(".nwc", StringComparison.OrdinalIgnoreCase) ? this.Filename : string.Format("{0}.{1}", this.Filename, "nwc");
        }

        public bool IsValid()
        {
            return this.IsValidViewItem() && this.IsValidDirectory() && this.IsValidFilename();
        }
        public override string ToString()
        {
            // The view name is read only while the view is still valid; otherwise "null" is
            // printed.
            return $"(NwcExport (Checked {this.IsChecked}) (Dir {this.Directory}) (Filename {this.Filename}) (View {(this.IsValidViewItem() ? this.ViewItem.Name : "null")}))";
        }
    }
}
