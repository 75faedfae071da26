/*
 * Code-behind for the paging control: it builds the XAML content and dims any button whose enabled
 * state turns off, restoring full opacity when it is enabled again.
 */
using System.Windows;
using System.Windows.Controls;


namespace TeltaTro.MelsaNex.Controls.Layout
{
    /// <summary>
    /// Interaction logic for PagingControl.xaml
    /// </summary>
    public partial class PagingControl : UserControl
    {
        public PagingControl()
        {
            InitializeComponent();
        }

        internal void button_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is Button button)
            {
                button.Opacity = button.IsEnabled ? 1.0 : 0.4;
            }
        }
    }
}
