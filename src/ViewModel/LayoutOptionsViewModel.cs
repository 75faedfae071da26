/*
 * Backs the layout options dialog. It reads the layout's current edge mode and bitmap scaling mode
 * from the controller once, at construction. It exposes them, together with the lists of choices,
 * for binding. RunSetWindowCommand turns the chosen pair into one Set Window command string that
 * the controller runs. Edits stay in the view model until that call, so closing the dialog any
 * other way sends nothing from here. Help requests are passed on to the controller's dialog
 * controller.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;
using TeltaTro.MelsaNex.Controls.Layout.Properties;
using TeltaTro.MelsaNex.Controllers;
using TeltaTro.MelsaNex.Base;

namespace TeltaTro.MelsaNex.Controls.Layout.ViewModel
{
    public class LayoutOptionsViewModel : ViewModelBase
    {
        private readonly ILayoutController _layoutController;
        private EdgeMode? _layoutEdgeMode;
        private BitmapScalingMode? _layoutBitmapScalingMode;

        // The EdgeModes and the BitmapScalingModes match the enum order in the .Net Framework and the map basic command order
        public LayoutOptionsViewModel(ILayoutController layoutController)
        {
            _layoutController = layoutController;
            // With a null controller both modes stay null, and RunSetWindowCommand and ExecuteHelp
            // later do nothing.
            _layoutEdgeMode = _layoutController?.GetLayoutEdgeMode();
            _layoutBitmapScalingMode = _layoutController?.GetLayoutBitmapScalingMode();
        }

        public double ComboBoxColumnMinWidth
        {
            // The minimum width is a resource string parsed with the current culture, so a value
            // that is not numeric throws here.
            get { return Convert.ToDouble(Resource.LayoutOptionsDialog_Column2_MinWidth); }
        }

        public EdgeMode? LayoutEdgeMode
        {
            get { return _layoutEdgeMode; }
            set
            {
                // Change notification is raised only when the value really differs, so picking the
                // same mode again fires nothing.
                if (value != _layoutEdgeMode)
                {
                    _layoutEdgeMode = value;
                    OnPropertyChanged("LayoutEdgeMode");
                }
            }
        }

        /// <summary>
        /// Only these two edge modes are offered to the user.
        /// </summary>
        private ObservableCollection<EdgeMode> _edgeModes = new ObservableCollection<EdgeMode>() { EdgeMode.Unspecified, EdgeMode.Aliased };
        public ObservableCollection<EdgeMode> EdgeModes
        {
            get { return _edgeModes; }
            set
            {
                if (value != _edgeModes)
                {
                    _edgeModes = value;
                    OnPropertyChanged("EdgeModes");
                }
            }
        }

        public BitmapScalingMode? LayoutBitmapScalingMode
        {
            get { return _layoutBitmapScalingMode; }
            set
            {
                if (value != _layoutBitmapScalingMode)
                {
                    _layoutBitmapScalingMode = value;
                    OnPropertyChanged("LayoutBitmapScalingMode");
                }
            }
        }

        /// <summary>
        /// Three scaling modes are offered, in this order.
        /// </summary>
        private ObservableCollection<BitmapScalingMode> _bitmapScalingModes = new ObservableCollection<BitmapScalingMode>() { BitmapScalingMode.HighQuality, BitmapScalingMode.LowQuality, BitmapScalingMode.NearestNeighbor };

        public ObservableCollection<BitmapScalingMode> BitmapScalingModes
        {
            get { return _bitmapScalingModes; }
            set
            {
                if (value != _bitmapScalingModes)
                {
                    _bitmapScalingModes = value;
                    OnPropertyChanged("BitmapScalingModes");
                }
            }
        }

        public void RunSetWindowCommand()
        {
            // The layout window id and both chosen modes are formatted into one command. For
            // example, window 5 gives "Set Window 5 Smooth Vector {edge} Image {scaling}", where
            // each mode word comes from ToMapBasicString.
            _layoutController?.RunMapBasicCommand(string.Format("Set Window {0} Smooth Vector {1} Image {2}", _layoutController.LayoutWindow(), LayoutEdgeMode.ToMapBasicString(), LayoutBitmapScalingMode.ToMapBasicString()));
        }

        public void ExecuteHelp()
        {
            _layoutController?.LayoutOptionsDialogController?.ShowDialogHelp();
        }
    }
}
