/*
 * Defines a WPF window that loads its XAML layout and can take a view model as its data-binding
 * source.
 */
using System.Windows;
using System.Windows.Controls;

namespace BB2StatsGrabber
{
    /// <summary>
    /// Interaction logic for CreateManualGameWindow.xaml
    /// </summary>
    public partial class CreateManualGameWindow : Window
    {
        public CreateManualGameWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() builds the layout before the model is assigned.
        /// </summary>
        public CreateManualGameWindow(CreateManualGameViewModel model)
            : this()
        {
            this.DataContext = model;
        }
    }
}
