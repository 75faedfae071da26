/*
 * Code-behind for the modal layout options dialog, whose data context is a LayoutOptionsViewModel
 * built from the given layout controller. OK runs the view model's Set Window command and then
 * closes the dialog. Help and the F1 key show the dialog's help without closing it.
 */
using TeltaTro.MelsaNex.Controls.Layout.ViewModel;
using System.Windows;
using System.Windows.Input;
using TeltaTro.MelsaNex.Base;
using TeltaTro.MelsaNex.Controllers;

namespace TeltaTro.MelsaNex.Controls.Layout.View
{
    /// <summary>
    /// Interaction logic for LayoutOptionsDialog.xaml
    /// </summary>
    public partial class LayoutOptionsDialog : WpfModalDialog
    {
        public LayoutOptionsDialog(ILayoutController layoutController)
            : base(layoutController?.LayoutOptionsDialogController)
        {
            // The data context is set before InitializeComponent so that bindings created from the
            // XAML resolve against the view model right away.
            DataContext = new LayoutOptionsViewModel(layoutController);
            InitializeComponent();
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            (DataContext as LayoutOptionsViewModel)?.RunSetWindowCommand();

            e.Handled = true;

            Close();
        }

        private void BtnHelp_OnClick(object sender, RoutedEventArgs e)
        {
            (DataContext as LayoutOptionsViewModel)?.ExecuteHelp();

            e.Handled = true;
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                (DataContext as LayoutOptionsViewModel)?.ExecuteHelp();

                e.Handled = true;
            }
        }
    }
}
