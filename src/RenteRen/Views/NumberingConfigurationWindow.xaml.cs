/*
 * Loads this window's markup, then sets the passed view model as DataContext so its bindings read
 * and update that object.
 */
using System.Windows;
using RenteRen.ViewModels;

namespace RenteRen.Views
{
    /// <summary>
    /// Interaction logic for NumberingConfigurationWindow.xaml
    /// </summary>
    public partial class NumberingConfigurationWindow : Window
    {
        public NumberingConfigurationWindow(BaseViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
