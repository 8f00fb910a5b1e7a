/*
 * Builds the window from its XAML and assigns the supplied view model as DataContext, the source
 * for all its bindings.
 */
using System.Windows;
using RenteRen.ViewModels;

namespace RenteRen.Views
{
    /// <summary>
    /// Interaction logic for NumberingSelectionOptions.xaml
    /// </summary>
    public partial class NumberingSelectionOptions : Window
    {
        public NumberingSelectionOptions(BaseViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
