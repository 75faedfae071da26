using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using TeltaTro.MelsaNex.Controllers;
using static TeltaTro.MelsaNex.Controls.DesignerCanvas;
using TeltaTro.MelsaNex.Controls.Layout.UndoRedo;
using TeltaTro.MelsaNex.UndoRedo;
using Action = System.Action;

namespace TeltaTro.MelsaNex.Controls.Layout
{
	/// <summary>
	/// This is the main LayoutControl that contains the current <see cref="LayoutPage"/> in its <see cref="CurrentPage"/> property
	/// </summary>
	public partial class LayoutControl : UserControl, ILayoutView, IFrameMovement, INotifyPropertyChanged, ILegendDesignerView, ILayoutCommand, IDisposable, IDesignerControl
	{
		#region Declarations

		GridSizeHelper.GridUnit _gridUnit = GridSizeHelper.GridUnit.Inches;
		int _gridSizeIndex = 3;
		bool _echoGridSizeMapBasic = true;
		GridLength _thumbnailColumnWidth = new GridLength(0, GridUnitType.Pixel);

		/// <summary>
		/// The focus timer ticks every 250 ms.
		/// </summary>
		readonly DispatcherTimer _focusTimer = new DispatcherTimer
		{
			Interval = TimeSpan.FromSeconds(0.25),
		};

		#endregion Declarations

		#region Event Handlers

		bool CanAddLegends(object o)
		{
			if (CurrentPage == null || Controller == null || o == null)
				return false;

			if (o is DesignerItem designerItem)
			{
				if (GetAssociatedMapWindow(designerItem) != IntPtr.Zero)
					return true;

				// An empty frame can take legends only when the current page already holds at
				// least one map frame.
				if (designerItem.Content is EmptyFrameControl)
				{
					var maps = CurrentPage.GetItems(i => i.Content is MapFrameControl);
					if (maps.Count > 0)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Ask the user to add layer legends to the frame associated with the passed in <see cref="DesignerItem"></see>. If a frame
		/// does not have a LegendId then it does not have any legend dialogs in MapBasic.
		/// </summary>
		/// <param name="o"></param>
		public void AddLegendFrames(object o)
		{
			if (Controller == null || o == null)
				return;

			if (!(o is DesignerItem designerItem))
				return;

			var frame = GetAssociatedMapWindow(designerItem);
			if (frame != IntPtr.Zero)
			{
				ResetToolDefaults();
				Controller.ShowAddLegendsDialog(frame);
			}
			else if (designerItem.Content is EmptyFrameControl)
			{
				// The frame position passed to the MapBasic command is one-based. For example, the
				// first frame on the page (index 0) is passed as 1.
				Controller.EvalMapBasicCommand($"CreateLegendDlg({Controller.LayoutWindow()}, {CurrentPage.IndexOfItem(designerItem)+1})", false);
			}
		}
		/// <summary>
		/// determine if passed in framecontrol has a legend frame
		/// </summary>
		/// <param name="contentControl"></param>
		/// <returns></returns>
		static IntPtr GetAssociatedMapWindow(ContentControl contentControl)
		{
			// IntPtr.Zero is returned for null input, for other content types and for a legend
			// without a designer controller.
			var frame = IntPtr.Zero;
			if (contentControl != null)
			{
				if (contentControl.Content is MapFrameControl mapFrame)
					frame = mapFrame.FrameWin;
				else if (contentControl.Content is LegendControl legendControl)
				{
					var controller = legendControl.LegendDesignerController;
					if (controller != null)
						frame = controller.GetLegendMapWindow();
				}
			}
			return frame;
		}

		ICommand _refreshLegendsCommand;
		/// <summary>
		/// The command is created on first read. Dispose clears the field.
		/// </summary>
		public ICommand RefreshLegendsCommand =>
			_refreshLegendsCommand ?? (_refreshLegendsCommand = new RelayCommand(RefreshLegends, CanRefreshLegends));

		/// <summary>
		/// Refresh the layer legends in the frame associated with the passed in DesignerItem.  A MapFrame will refresh all legends,
		/// a legend frame will only refresh that frame.
		/// </summary>
		/// <param name="o"></param>
		public void RefreshLegends(object o)
		{
			if (Controller == null || o == null)
				return;

			if (!(o is DesignerItem designerItem))
				return;
			// A map frame refreshes all of its legends only when it is selected. A legend frame
			// refreshes its own styles whether or not it is selected.
			if (designerItem.IsSelected && designerItem.Content is MapFrameControl mapFrame)
			{
				// refresh all legends
				Controller.RefreshLegends(mapFrame.FrameWin);
			}
			else if (designerItem.Content is LegendControl legend)
			{
				legend.LegendDesignerController?.RefreshStyles();
			}
		}
		/// <summary>
		/// Only enabled layer legend frames with currently available legends
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		bool CanRefreshLegends(object o)
		{	//only enable legends if there is something to refresh..

			if (Controller == null || o == null)
				return false;

			if (!(o is DesignerItem designerItem))
				return false;
			var assoc = GetAssociatedMapWindow(designerItem);

			// Both map frames and legend frames qualify, because GetAssociatedMapWindow resolves a
			// legend frame to its map window. The command stays disabled when that map has no
			// legends.
			return assoc != IntPtr.Zero && Controller.HasMapLegends(assoc);
		}

		ICommand _legendFrameProperties;
		public ICommand LegendFramePropertiesCommand => _legendFrameProperties ?? (_legendFrameProperties = new RelayCommand(LegendFrameProperties, CanLegendFrameProperties));

		/// <param name="designerItem"></param>
		public void LegendFrameProperties(DesignerItem designerItem)
		{
			if (CurrentPage == null)
				return;

			// Execute goes through the command to the object overload below, and only when the
			// command allows it and the frame style controls are licensed. The undo and redo
			// enabled state is refreshed afterwards.
			if (LegendFramePropertiesCommand.CanExecute(designerItem) && Controller.IsUIControlLicensed("MUI_LayoutFrameStyleControls"))
			{
				LegendFramePropertiesCommand.Execute(designerItem);
				Controller?.UpdateUndoRedoEnabledState();
			}
		}

		static bool CanLegendFrameProperties(object o)
		{
			var enableLegendFrame = false;

			if (o is DesignerItem designerItem)
				enableLegendFrame = designerItem.Content is LegendControl;

			return enableLegendFrame;
		}
		/// <summary>
		/// Display the Legend Frame Properties Dialog for the legend frame caontained witin the passed in <see cref="designerItem"/> object.
		/// </summary>
		/// <param name="o"></param>
		public void LegendFrameProperties(object o)
		{
			// No dialog is shown while _bDisableGui is set.
			if (o is DesignerItem designerItem && !_bDisableGui)
			{
				var legendControl = designerItem.Content as LegendControl;
				var legendController = legendControl?.LegendDesignerController;
				if (legendController == null)
					return;
				legendController.OnFramePropertiesDialog(legendControl);
			}
		}

		ICommand _modifyThematicCommand;
		public ICommand ModifyThematicCommand => _modifyThematicCommand ?? (_modifyThematicCommand = new RelayCommand(ModifyThematic, CanModifyThematic));

		static bool CanModifyThematic(object o)
		{
			var canModifyThematic = false;

			var legendControl = (o as DesignerItem)?.Content as LegendControl;
			var legendDesignerController = legendControl?.LegendDesignerController;
			if (legendDesignerController != null)
				canModifyThematic = legendDesignerController.IsThemeFrame(legendControl.LegendFrameId);
			return canModifyThematic;
		}

		public void ModifyThematic(object o)
		{
			var legendControl = (o as DesignerItem)?.Content as LegendControl;
			var legendDesignerController = legendControl?.LegendDesignerController;
			legendDesignerController?.OnModifyThematics(legendControl.LegendFrameId);
		}

		ICommand _quickRefreshCommand;
		public ICommand QuickRefreshCommand => _quickRefreshCommand ?? (_quickRefreshCommand = new RelayCommand(OnQuickRefresh, CanQuickRefresh));

		bool CanQuickRefresh(object o)
		{
			var enable = false;
			if (CurrentPage != null && o is DesignerItem designerItem)
			{
				var legendControl = designerItem.Content as LegendControl;
				enable = legendControl?.LegendDesignerController != null;
			}
			return enable;
		}

		/// <summary>
		/// Passing in a designer item allows us to refresh the legend it encloses.
		/// </summary>
		/// <param name="o">DesignerItem that encloses a LegendControl
		/// </param>
		public void OnQuickRefresh(object o)
		{
			// CanQuickRefresh is checked again because this method can be called directly, not
			// only through the command.
			if (Controller == null || !CanQuickRefresh(o))
				return;
			var legendControl = (o as DesignerItem)?.Content as LegendControl;
			var legendDesignerController = legendControl?.LegendDesignerController;
			legendDesignerController?.QuickRefresh();
		}

		#endregion Event Handlers

		#region Properties and Variables
		/// <summary>
		/// The LayoutPages object that holds all of the pages distributed on this layout
		///  and the active controller
		/// </summary>
		public LayoutPages LayoutPages { get; private set; }

		/// <summary>
		/// ViewModel for the PageThumbnail UI object that allows for adding & deleting Layout pages
		/// </summary>
		public LayoutPagesViewModel LayoutPagesVM { get; private set; }

		/// <summary>
		/// The main <see cref="CollectionView"/> for <see cref="LayoutPages"/>, used for select and create events.
		/// </summary>
		public ICollectionView LayoutPagesView { get; private set; }

		bool HasLoaded { get; set; }

		/// <summary>
		/// This event is triggered if a Layout is about to be printed or exported and allows the hosting app to perform any
		/// necessary actions before the print/export is started.
		/// </summary>
		public event EventHandler LayoutPrintingOrExporting;

		/// <summary>
		/// Any custom application control/code that uses LayoutControl and would like to use <see cref="LayoutPrintingOrExporting"/>
		/// should call this method on the <see cref="LayoutControl"/> object;
		/// </summary>
		public void RaiseLayoutPrintingOrExporting()
		{
			// Subscribers receive null event args.
			LayoutPrintingOrExporting?.Invoke(this, null);
		}

		public LayoutPage CurrentPage
		{
			// Any index outside 0..Count-1, or a missing page collection, gives null rather than
			// throwing.
			get { return LayoutPages == null || this.PageIndex < 0 || this.PageIndex >= LayoutPages.Count ?
						null : LayoutPages[PageIndex]; }
		}

		/// <summary>
		/// Get the LayoutPage at the given index
		/// </summary>
		/// <param name="layoutPageIndex"></param>
		/// <returns></returns>
		LayoutPage GetPage(int layoutPageIndex)
		{
			if (!IsValidPageNum(layoutPageIndex))
			return null;

		return LayoutPages[layoutPageIndex];
		}

		public UndoStack UndoRedoStack { get; private set; }

		/// <summary>
		/// Determines if any undo operation is active.
		/// </summary>
		public bool IsUndoActive => UndoActivation.IsActive;

		/// <summary>
		/// Get a valid frame index for insertion into the undo stack
		/// </summary>
		/// <param name="frameIndex"></param>
		/// <returns></returns>
		int ValidFrameInsertionIndex(int frameIndex = -1)
		{
			// A negative index stands for the last frame on the current page. For example, -1 on a
			// page with 5 frames gives 4.
			return frameIndex < 0 ? CurrentPage.GetNumItemsOnPage() - 1 : frameIndex;
		}

		public bool ContextMenuShowFramePropertiesItem { get; private set; } = true;

		#endregion Properties and Variables

		#region Constructors
		public LayoutControl(bool bEnabledThumbnails = true)
		{
			InitializeComponent();

			//local undo redo stack
			UndoRedoStack = new UndoStack(null);

			LayoutPages = new LayoutPages(bEnabledThumbnails);

			LayoutPagesVM = new LayoutPagesViewModel(LayoutPages, this);
			LayoutPagesVM.PageChanged += LayoutPagesVmPageChanged;

			LayoutPages.CollectionChanged += OnCollectionChanged;

			LayoutPages.LayoutControl = this;
			_visCtrl = new PrioritizedVisibilityController();
			SizeChanged += LayoutControl_SizeChanged;

			Loaded += LayoutControl_Loaded;
			AddPageButton.DataContext = LayoutPagesVM;
			DeletePageButton.DataContext = LayoutPagesVM;
			PageControl.DataContext = LayoutPagesVM;
			PageThumbnails.DataContext = LayoutPagesVM;

			PageThumbnails.ItemsSource = LayoutPages;

			LayoutPagesView = CollectionViewSource.GetDefaultView(LayoutPages);
			LayoutPagesView.CurrentChanged += LayoutPagesViewCurrentChanged;

			//LayoutPage 0
			LayoutPagesVM.AddPageCommand.Execute(null);
			PageNumber = LayoutPages.Count;

			if (CurrentPage != null)
			{
				if (Resources["FrameContextMenuKey"] is ContextMenu frameMenu)
				{
					// A ContextMenu is shown outside the control's visual tree and does not
					// inherit its name scope. Sharing the scope lets names inside the menus
					// resolve against this control.
					NameScope.SetNameScope(frameMenu, NameScope.GetNameScope(this));
				}

				if (Resources["CanvasContextMenuKey"] is ContextMenu canvasMenu)
				{
					NameScope.SetNameScope(canvasMenu, NameScope.GetNameScope(this));
				}
			}
		}

		void LayoutControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (_visCtrl != null)
			{
				// Loaded can fire again each time the control re-enters the visual tree, so the
				// elements are registered only on the first pass. Apply still runs every time with
				// the current width.
				if (!HasLoaded)
				{
					_visCtrl.Add(new PrioritizedVisibilityItem.Element(ZoomControl));
					_visCtrl.Add(new PrioritizedVisibilityItem.Element(PageControl));
					var addPageElmt = new PrioritizedVisibilityItem.Element(AddPageButton);
					var deletePageElmt = new PrioritizedVisibilityItem.Element(DeletePageButton);
					// The add and delete buttons are registered as one group, so the visibility
					// controller handles them as a single entry.
					var addDeleteGroup = new PrioritizedVisibilityItem.Group(addPageElmt, deletePageElmt);
					_visCtrl.Add(addDeleteGroup);
					_visCtrl.Add(new PrioritizedVisibilityItem.Element(FitInWindowButton));
					HasLoaded = true;
				}
				// Apply runs against the control's width as it is laid out at this moment.
				_visCtrl.Apply(ActualWidth);
			}
		}

		void LayoutControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Every size change re-applies visibility against the new ActualWidth.
			_visCtrl?.Apply(ActualWidth);
		}


		#endregion Constructors

		#region Destructor
		~LayoutControl()
		{
			Dispose(false);
		}
		#endregion

		#region Dispose
		public void Dispose()
		{
			Dispose(true);
			// Dispose(true) has already released everything, so the finalizer is not needed.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		///  Free all resources we hold on to
		/// </summary>
		/// <param name="disposing"></param>
		void Dispose(bool disposing)
		{
			// The finalizer path only marks the object disposed. Managed members are released only
			// from Dispose(), and a second Dispose call does nothing.
			if (!_disposed)
			{
				if (disposing)
				{
					// This must run before LayoutPages is set to null further down, because
					// CurrentPage reads LayoutPages and would return null after that.
					ClearSubscriptions(CurrentPage);
					SetFocusToContent();

					//views
					LayoutPagesView.CurrentChanged -= LayoutPagesViewCurrentChanged;
					LayoutPagesView = null;

					//view dependencies
					AddPageButton.DataContext = null;
					AddPageButton = null;
					DeletePageButton.DataContext = null;
					DeletePageButton = null;
					PageControl.DataContext = null;
					PageControl = null;
					PageThumbnails.DataContext = null;
					PageThumbnails.ItemsSource = null;
					PageThumbnails = null;

					//events
					LayoutPagesVM.PageChanged -= LayoutPagesVmPageChanged;
					LayoutPages.CollectionChanged -= OnCollectionChanged;

					//viewmodel & pages
					LayoutPagesVM.Dispose();
					LayoutPagesVM = null;
					LayoutPages.Dispose();
					LayoutPages = null;

					//stacks
					UndoRedoStack.Dispose();
					UndoRedoStack = null;


					//references
					_controller = null;
					ZoomControl = null;
					PageControl = null;


					//Commands

					_toggleActiveStateCommand = null;
					_addShapeCommand = null;
					_addMapFrameCommand = null;
					_addBrowserFrameCommand = null;
					_legendFrameProperties = null;
					_modifyThematicCommand = null;
					_quickRefreshCommand = null;
					_saveWindowAsCommand = null;
					_printCommand = null;
					_printToPdfCommand = null;
					_pageSetupCommand = null;
					_insertTextCommand = null;
					_selectCommand = null;
					_zoomOutCommand = null;
					_zoomInCommand = null;
					_panCommand = null;
					_changeFrameStyleCommand = null;
					_changeShapeStyleCommand = null;
					_changeLineStyleCommand = null;
					_changeSymbolStyleCommand = null;
					_sendToBackCommand = null;
					_bringToFrontCommand = null;
					_textStyleCommand = null;
					_framePropertiesCommand = null;
					_addLegendsCommand = null;
					_refreshLegendsCommand = null;
					_lineSpacingCommand = null;
					_textJustifyCommand = null;
					_snapToTopCommand = null;
					_snapToBottomCommand = null;
					_layoutClipboardCommand = null;
					_fitLayoutInWindowCommand = null;
					_insertImageCommand = null;
					_removeSelectedItemsCommand = null;
					_newEmptyFrameCommand = null;
					_removeSelectedFramesContentCommand = null;
					_toggleGridLinesCommand = null;
					_addVerticalGuidelineCommand = null;
					_addHorizontalGuidelineCommand = null;
					_disableGuidelinesCommand = null;
					_removeGuidelinesCommand = null;
					_snapToGridCommand = null;
					_snapToLeftCommand = null;
					_snapToRightCommand = null;
					_alignHorizontalCenterCommand = null;
					_alignVerticalCenterCommand = null;
					_undoCommand = null;
					_redoCommand = null;
					_zoomLayoutToHundredPercentCommand = null;
					_toggleSmartGuidesCommand = null;
					_distHorizontallyCommand = null;
					_distVerticallyCommand = null;
				}

				_disposed = true;
			}
		}
		#endregion

		#region Page Management
		/// <summary>
		/// Ensure the pages in the collection reflect that we have changed pages
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void LayoutPagesVmPageChanged(object sender, LayoutPagesViewModel.PageChangedEventArgs e)
		{
			// When the old page was removed, its index may now point at another page, so its
			// subscriptions are not cleared through that index.
			if (IsValidPageNum(e.OldPageIndex) && !e.PageRemoved)
				ClearSubscriptions(LayoutPages[e.OldPageIndex]);

			// Order matters here: the old page is unsubscribed, then the current-page switch runs,
			// then the new page is subscribed.
			LayoutPagesViewCurrentChanged(sender, e);

			if (IsValidPageNum(e.NewPageIndex) && !e.PageRemoved)
				SetSubscriptions(LayoutPages[e.NewPageIndex]);

			// The thumbnail is scrolled only for an index inside the thumbnail items, so an index
			// of -1 or one past the end is ignored.
			if (PageThumbnails != null && LayoutPagesVM.PageIndex >= 0 && LayoutPagesVM.PageIndex < PageThumbnails.Items.Count)
				PageThumbnails.ScrollIntoView(PageThumbnails.Items[LayoutPagesVM.PageIndex]);
		}

		/// <summary>
		/// Adds a new page to Layout pages collection. After the page was added the new page is selected (i.e. becomes the current page).
		/// </summary>
		public void AddPage()
		{
			LayoutPagesVM.AddPageCommand.Execute(null);
		}

		/// <summary>
		/// Current page zoom scale
		/// </summary>
		public double Scale
		{
			get
			{
				// Without a current page the scale reads as 1.0, and assignments are ignored.
				return CurrentPage?.Scale ?? 1.0;
			}
			set
			{
				if (CurrentPage == null)
					return;
				CurrentPage.Scale = value;
			}
		}
		#endregion Page Management

		#region New Interface
		public LineSpacing? TextLineSpacing
		{
			get {return  _textLineSpacing; }
			set
			{
				_textLineSpacing = value;
				OnPropertyChanged("TextLineSpacing");
			}
		}

		public TextAlignment? TextFrameAlignment
		{
			get {return  _textAlignment; }
			set
			{
				_textAlignment = value;
				OnPropertyChanged("TextFrameAlignment");
			}
		}

		public Tool SelectedTool
		{
			get { return _selectedTool; }
			private set
			{
				_selectedTool = value;
				OnPropertyChanged("SelectedTool");
			}
		}

		/// <summary>
		/// Clean up
		///  Make sure you dispose LayoutControl when finished so everything gets cleaned up cleanly.
		/// </summary>
		public void Deinitialize()
		{
			Dispose();
		}

		public ILayoutController Controller
		{
			get { return _controller; }
			set
			{
				// Controller can be assigned once only. Setting the same value again does nothing,
				// and any other value afterwards, including null, throws.
				if (value == _controller) return;
				if (_controller != null)
					throw new ArgumentException("Can't change Controller");
				_controller = value;
				// The controller is pushed to the page collection and to the current page, so both
				// see it as soon as it is set.
				if (this.LayoutPages != null)
					this.LayoutPages.Controller = value;

				if (CurrentPage != null)
				{
					CurrentPage.Controller = value;
				}

			}
		}

		public LayoutCanvas CurrentPageCanvas => CurrentPage?.LayoutCanvas;

		/// <summary>Set the grid size units, update dom.</summary>
		/// <param name="gridUnit">unit of measurement</param>
		/// <param name="unitDisplayName">unit of measurement display string</param>
		/// <param name="unitMapBasicName">unit of measurement mapbasic string</param>
		public void SetGridUnit(GridSizeHelper.GridUnit gridUnit, string unitDisplayName, string unitMapBasicName)
		{
			if (unitDisplayName == null || CurrentPage == null)
				return;
			// The echo flag is saved and restored rather than forced back to true, so a caller
			// that had already cleared it keeps it cleared when this returns.
			var oldGridUnitValue = _echoGridSizeMapBasic;
			_echoGridSizeMapBasic = false;

			GridUnitDisplayName = unitDisplayName;
			GridUnitMapBasicName = unitMapBasicName;
			GridUnit = gridUnit;

			//close to possible grid index values based on current canvas size
			int newGridIndex = GridSizeHelper.GetClosestGridSizeIndex(CurrentPage.CanvasGridSize, gridUnit);
			// The temporary index is always different from newGridIndex (0 when it is positive,
			// otherwise 1), so the final assignment below is always a real change of value. For
			// example, newGridIndex 0 sets 1 here and then 0.
			GridSizeIndex = newGridIndex > 0 ? 0 : 1;
			_hasCustomGridSize = false;

			//if we need to redo menu
			if (PaperGridSizes.Count != GridSizeHelper.GetGridSizeCount(GridUnit) ||
					PaperGridSizes.Count == 0 ||
					PaperGridSizes[0] != GridSizeHelper.GetGridSizeString(gridUnit, 0, unitDisplayName))
			{ //update dropdown string content
				PaperGridSizes.Clear();
				for (int i = 0; i < GridSizeHelper.GetGridSizeCount(GridUnit); i++)
				{
					PaperGridSizes.Add(GridSizeHelper.GetGridSizeString(gridUnit, i, unitDisplayName));
				}
			}

			//set index to closest size
			GridSizeIndex = newGridIndex;
			_echoGridSizeMapBasic = oldGridUnitValue;
		}
		#endregion

		#region Symbol Handling
		void UpdateSelectedSymbols(Func<ISymbolFrameControl, bool> updateSymbolPropertiesFunc, bool createGroup, DesignerCanvasPropertyChangingType changeType = DesignerCanvasPropertyChangingType.Style)
		{
			var selectedSymbols = GetSelectedSymbols();
			// This holds the properties of the first symbol that actually changed. That one
			// becomes the controller's current symbol.
			SymbolProperties lastSymbol = null;

			// An empty selection returns before any change group is opened, so no empty undo group
			// is recorded.
			if (selectedSymbols == null || selectedSymbols.Count < 1)
				return;
			if (createGroup)
				BeginFramePropertiesChangeGroup(changeType);

			foreach (var designerItem in selectedSymbols)
			{
				if (designerItem.Content is ISymbolFrameControl frame)
				{
					// The properties are cloned before the update delegate runs, so the undo entry
					// gets the state before the change and frame.Properties holds the state after
					// it.
					var currentSymbolProperties = frame.Properties.Clone() as SymbolProperties;

					// Frames whose update delegate returns false get no undo entry and do not
					// affect the current symbol.
					if(updateSymbolPropertiesFunc(frame))
					{
						UpdateSymbolItem(designerItem, currentSymbolProperties, frame.Properties, true);

						if (lastSymbol == null)
							lastSymbol = frame.Properties;
					}
				}
			}
			if (createGroup)
				EndFramePropertiesChangeGroup(false);

			if (lastSymbol != null)
				Controller?.SetCurrentSymbol(lastSymbol);
		}
		/// <summary>
		/// Update the selected symbol's properties with the passed in angle
		/// </summary>
		/// <param name="angle"></param>
		/// <param name="createGroup"></param>
		public void UpdateSelectedSymbols(double angle, bool createGroup)
		{
			// Angle changes are grouped as StartRotate, while pattern changes use the default
			// Style type.
			UpdateSelectedSymbols((ISymbolFrameControl frame) =>
			{
				return LayoutSymbols.UpdateSymbolPropertiesAngle(frame, angle);

			 }, 	createGroup, DesignerCanvasPropertyChangingType.StartRotate);
		}

		/// <summary>
		/// Update the selected symbol's properties with the passed in SymbolPatternInfo.
		/// </summary>
		/// <param name="symbolPatternInfo"></param>
		/// <param name="createGroup"></param>
		public void UpdateSelectedSymbols(SymbolPatternInfo symbolPatternInfo, bool createGroup)
		{
			UpdateSelectedSymbols(((ISymbolFrameControl frame) =>
			{
				return LayoutSymbols.UpdateSymbolPatternInfo(frame, symbolPatternInfo);
			}), createGroup);
		}

		/// <summary>
		/// Get the selected symbols
		/// </summary>
		/// <returns></returns>
		public List<DesignerItem> GetSelectedSymbols()
		{
			if (CurrentPage==null)
				return new List<DesignerItem>();
			return CurrentPage.SelectedSymbols;
		}
		#endregion Symbol Handling

		#region Text Handling
		/// <summary>
		/// Get the selected items
		/// </summary>
		/// <returns></returns>
		public List<DesignerItem> GetSelectedItems()
		{
			if (CurrentPage == null)
				return new List<DesignerItem>();
			return CurrentPage.GetSelectedItems(null);
		}

		/// <summary>
		/// Return a list of the selected text frames
		/// </summary>
		/// <returns></returns>
		public List<ITextFrameControl> GetSelectedTextFrames()
		{
			var list = new List<ITextFrameControl>();
			// The list stays empty when there is no current page or no text frame is selected.
			if (HasSelectedTextFrames())
				CurrentPage.GetSelectedTextFrames(list);
			return list;
		}

		/// <summary>
		///  Does the current page have any text frames selected
		/// </summary>
		/// <returns></returns>
		public bool HasSelectedTextFrames()
		{
			return CurrentPage != null && CurrentPage.HasSelectedTextFrames();
		}
		#endregion Text Handling

		#region Interface Support

		/// <summary>
		/// Re-draw the content (contents) of all inactive <see cref="DesignerItem"/> designer items on the current page.
		/// </summary>
		public void UpdateInactiveContent()
		{
			CurrentPage?.UpdateInactiveContent();
		}

		public void EnhancedRenderingChanged()
		{
			LayoutPages.EnhancedRenderingChanged();
		}
		#endregion Interface Support

		#region Undo Redo
		/// <summary>
		/// Add the action of adding a frame to the undo redo stack
		/// </summary>
		/// <param name="actionName">Name of the action</param>
		/// <param name="frameIndex">Item Index</param>
		public void AddFrameToUndoRedoStack(string actionName, int frameIndex)
		{
			// Nothing is recorded while the undo stack is missing or disabled.
			if (UndoRedoStack != null && UndoRedoStack.IsEnabled)
				AddActionToUndoStack(new DesignerItemUndoRedoAction(this, ValidFrameInsertionIndex(frameIndex), PageIndex, DesignerItemUndoRedoAction.UndoAction.Add, actionName));
		}

		/// <summary>
		/// Add an undo redo command from the changes contained in the passed in frame properties
		/// 
		/// CAREFUL! The LayoutFrameProperties is returned by reference from the Designerwindow so DON'T MODIFY! Clone it first.
		/// </summary>
		/// <param name="itemNum"></param>
		/// <param name="layoutPageIndex"></param>
		/// <param name="propertyChangingType"></param>
		/// <param name="currentLayoutFrameProperties"></param>
		/// <param name="currentSymbolProperties"></param>
		public void AddFramePropertiesActionToUndoRedoStack(int itemNum, int layoutPageIndex, DesignerCanvasPropertyChangingType propertyChangingType, LayoutFrameProperties currentLayoutFrameProperties, SymbolProperties currentSymbolProperties)
		{
			var item = GetDesignerItem(itemNum, layoutPageIndex);
			AddFramePropertiesActionToUndoRedoStack(item, propertyChangingType, currentLayoutFrameProperties, currentSymbolProperties);
		}

		/// <summary>
		/// Add an undo redo command from the changes contained in the passed in frame properties
		/// 
		/// CAREFUL! The LayoutFrameProperties is returned by reference from the Designerwindow so DON'T MODIFY! Clone it first.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="propertyChangingType"></param>
		/// <param name="currentLayoutFrameProperties"></param>
		/// <param name="currentSymbolProperties"></param>
		public void AddFramePropertiesActionToUndoRedoStack(DesignerItem item, DesignerCanvasPropertyChangingType propertyChangingType, LayoutFrameProperties currentLayoutFrameProperties = null, SymbolProperties currentSymbolProperties = null)
		{
			if (UndoRedoStack == null || item == null)
				return;

			// When no properties are supplied, the current values are read from the item itself.
			if (currentLayoutFrameProperties==null)
				GetItemProperties(item, out currentLayoutFrameProperties);

			if(currentSymbolProperties == null)
				GetItemSymbolProperties(item, out currentSymbolProperties);

			// The item number and page index are taken from the frame content rather than from the
			// caller, so they always match where the item currently sits.
			var itemNum = GetItemNumAndPageIndex(item.Content as IFrame, out var layoutPageIndex);

			string undoActionName = GetPropertyChangingName(propertyChangingType);

			var action = new DesignerItemUndoRedoFrameProperties(this, itemNum, layoutPageIndex, currentLayoutFrameProperties, currentSymbolProperties, undoActionName);

			AddActionToUndoStack(action);
		}

		/// <summary>
		/// Create and add a DesignerItemUndoRedoAction to the undo stack.
		/// </summary>
		/// <param name="frame"></param>
		/// <param name="propertyChangingType"></param>
		public void AddFrameChangeActionToUndoRedoStack(IFrame frame, DesignerCanvasPropertyChangingType propertyChangingType)
		{
			if (UndoRedoStack == null || frame == null)
				return;

			var action = CreateFrameChangeUndoAction(frame, propertyChangingType);

			if(action != null)
				AddActionToUndoStack(action);
		}

		/// <summary>
		/// Create and return a DesignerItemUndoRedoAction.
		/// </summary>
		/// <param name="frame"></param>
		/// <param name="propertyChangingType"></param>
		/// <returns>DesignerItemUndoRedoAction</returns>
		public DesignerItemUndoRedoAction CreateFrameChangeUndoAction(IFrame frame, DesignerCanvasPropertyChangingType propertyChangingType)
		{
			// A null frame yields a null action, which AddFrameChangeActionToUndoRedoStack checks
			// before pushing.
			DesignerItemUndoRedoAction action = null;

			if (frame != null)
			{
				var itemNum = GetItemNumAndPageIndex(frame, out var layoutPageIndex);

				string undoActionName = GetPropertyChangingName(propertyChangingType);

				action = new DesignerItemUndoRedoAction(this, itemNum, layoutPageIndex, DesignerItemUndoRedoAction.UndoAction.Change, undoActionName);
			}

			return action;
		}
		#endregion Undo Redo
	}
}
