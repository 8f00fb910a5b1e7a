using System.Windows;
using RenteRen.ViewModels;

namespace RenteRen.Views
{
    /// <summary>
    /// Interaction logic for BatchExportWindow.xaml
    /// </summary>
    public partial class BatchExportWindow : Window
    {
        /// <summary>
        /// The export list and its commands come from the view model, which becomes the DataContext.
        /// </summary>
        public BatchExportWindow(BatchExportViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
