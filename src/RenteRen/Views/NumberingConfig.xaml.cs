using System.Windows;
using System.Windows.Controls;

namespace RenteRen.Views
{
    /// <summary>
    /// Interaction logic for NumberingConfig.xaml
    /// </summary>
    public partial class NumberingConfig : UserControl
    {
        /// <summary>
        /// Hosts the numbering setup controls; it takes no view model of its own, so bindings use
        /// whatever DataContext the parent supplies.
        /// </summary>
        public NumberingConfig()
        {
            InitializeComponent();
        }
    }
}
