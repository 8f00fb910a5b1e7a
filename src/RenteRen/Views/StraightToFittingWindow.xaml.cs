/*
 * Initializes the window's XAML, then binds it to the given view model by setting it as
 * DataContext.
 */
using System.Windows;
using RenteRen.ViewModels;

namespace RenteRen.Views
{
    /// <summary>
    /// Interaction logic for StraightToFittingWindow.xaml
    /// </summary>
    public partial class StraightToFittingWindow : Window
    {
        public StraightToFittingWindow(BaseViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
