using System.Windows;
using RenteRen.ViewModels;

namespace RenteRen.Views
{
    /// <summary>
    /// Interaction logic for ElementDataWindow.xaml
    /// </summary>
    public partial class ElementDataWindow : Window
    {
        /// <summary>
        /// Shows the part and connector values of the given view model, set as DataContext.
        /// </summary>
        public ElementDataWindow(ElementDataViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
