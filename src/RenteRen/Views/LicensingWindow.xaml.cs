using System.Windows;
using RenteRen.ViewModels;

namespace RenteRen.Views
{
    /// <summary>
    /// Interaction logic for LicensingWindow.xaml
    /// </summary>
    public partial class LicensingWindow : Window
    {
        /// <summary>
        /// Internal because LicensingViewModel is internal; the view model becomes the DataContext
        /// after the components load.
        /// </summary>
        internal LicensingWindow(LicensingViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
