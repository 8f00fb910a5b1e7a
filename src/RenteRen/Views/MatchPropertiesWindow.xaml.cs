using System.Windows;
using RenteRen.ViewModels;

namespace RenteRen.Views
{
    /// <summary>
    /// Interaction logic for MatchPropertiesWindow.xaml
    /// </summary>
    public partial class MatchPropertiesWindow : Window
    {
        /// <summary>
        /// The include flags and source values bind to the given view model, set as DataContext.
        /// </summary>
        public MatchPropertiesWindow(MatchPropertiesViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
