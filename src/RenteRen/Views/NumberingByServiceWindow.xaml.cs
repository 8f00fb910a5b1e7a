/*
 * Loads the window's XAML and makes the given view model its DataContext, so every binding
 * resolves against that object.
 */
using System.Windows;
using RenteRen.ViewModels;

namespace RenteRen.Views
{
    /// <summary>
    /// Interaction logic for NumberingByServiceWindow.xaml
    /// </summary>
    public partial class NumberingByServiceWindow : Window
    {
        public NumberingByServiceWindow(BaseViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
