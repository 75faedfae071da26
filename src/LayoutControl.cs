using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using TeltaTro.MelsaNex.Base;
using TeltaTro.MelsaNex.Controllers;
using TeltaTro.MelsaNex.Controls.Layout.Properties;
using TeltaTro.MelsaNex.Controls.Layout.UndoRedo;
using TeltaTro.MelsaNex.UndoRedo;

namespace TeltaTro.MelsaNex.Controls.Layout
{
	public partial class LayoutControl : UserControl, ILayoutView, IFrameMovement, INotifyPropertyChanged, ILegendDesignerView, ILayoutCommand, IDisposable, IDesignerControl
	{
		private RelayCommand _addLegendsCommand;

		/// <summary>
		/// -1 marks an id that does not exist, and AddItem uses it to mean appending at the end.
		/// </summary>
		public const int ItemIdNotExist = -1;

		/// <summary>
		/// Int32.MaxValue as the default z-index puts an item above all others.
		/// </summary>
		public const int DefaultZindex = Int32.MaxValue;
		/// <summary>
		/// Zoom is kept between 5% and 400%.
		/// </summary>
		public const double MinimumScale = 0.05;
		public const double MaximumScale = 4.0;

		private bool _bDisableGui;
		private bool _bSubscribed;
		private DesignerCanvas.Tool _previousTool;
		private Cursor _previousCursor = null;
		private bool _previousDrawModeOn = false;
		private bool _previousSymbolMode = false;
		private ShapeDrawOptions _previousShapeDrawOptions = null;
		private bool _previousAddingNewEmptyFrame = false;

		private readonly PrioritizedVisibilityController _visCtrl;
		private bool _disposed;
		private LineSpacing? _textLineSpacing;
		private TextAlignment? _textAlignment;

		private DesignerCanvas.Tool _selectedTool = DesignerCanvas.Tool.Select;
		private ILayoutController _controller;
		private DesignerItem _contextMenuTarget;
		private RelayCommand _toggleActiveStateCommand;
		private RelayCommand _addShapeCommand;

		private const int LayoutDesignerNewMapMenuId = 2901;
		private RelayCommand _addMapFrameCommand;
		private const int LayoutDesignerNewBrowserMenuId = 2902;
		private RelayCommand _addBrowserFrameCommand;
		private DesignerItem _designerItemInEditMode;

		private const string MiWindowWorkspace = "TeltaTro Window Workspace"; //Do not localize

		private const string MiWindowWorkspaceU = "TeltaTro Window Workspace Unicode"; //Do not localize
		private const int FileSaveWindowAsMenuId = 609;
		private RelayCommand _saveWindowAsCommand;
		private RelayCommand _printCommand;
		private const int FilePrintToPdfMenuId = 127;
		private RelayCommand _printToPdfCommand;
		private RelayCommand _pageSetupCommand;
		private RelayCommand _insertTextCommand;

		private string _nextText;

		private RelayCommand _selectCommand;

		private RelayCommand _zoomOutCommand;

		private RelayCommand _zoomInCommand;

		private RelayCommand _panCommand;

		private RelayCommand _changeFrameStyleCommand;

		private RelayCommand _changeShapeStyleCommand;
		private RelayCommand _changeLineStyleCommand;

		private RelayCommand _changeSymbolStyleCommand;

		private RelayCommand _sendToBackCommand;

		private RelayCommand _bringToFrontCommand;

		private RelayCommand _textStyleCommand;

		private RelayCommand _framePropertiesCommand;
		private RelayCommand _lineSpacingCommand;
		private RelayCommand _textJustifyCommand;

		private RelayCommand _snapToTopCommand;

		private RelayCommand _snapToBottomCommand;

		private RelayCommand _layoutClipboardCommand;

		private bool _enableCopy;

		private bool _enableCut;

		private bool _enablePaste;

		private bool _isAnyFrameSelected;

		private bool _isFrameFrameSelected;

		private bool _isLineFrameSelected;

		private bool _isShapeFrameSelected;

		private bool _isTextFrameSelected;

		private bool _isMapFrameSelected;

		private bool _isOnlyRotatableFramesSelected;

		private bool _isSymbolFrameSelected;

		private bool _hasCustomGridSize;

		private double _customGridSize;

		private string _customGridMenuItem;

		private GridSizeHelper.GridUnit _customGridUnit;

		private string _customGridUnitDisplayName;

		private string _customGridUnitMapBasicName;

		private double _customGridUnitSize;

		private string _gridUnitDisplayName;
		private string _gridUnitMapBasicName;

		//Because the this._layoutCanvas.GridSize change is NOT handled in time for this event handler, we need to cache the grid size.
		//Also to keep code efficient we don't want to keep getting the size out of the canvas grid anyway. This is the initial starting size.
		private const int _initialGridSize = 25;

		private bool _canSnapToHorizGuideline;

		private bool _canSnapToVertGuideline;

		private RelayCommand _toggleSmartGuidesCommand;

		private RelayCommand _fitLayoutInWindowCommand;

		private ICommand _polylineKeyOperationsCommand;

		private RelayCommand _zoomLayoutToHundredPercentCommand;

		private RelayCommand _insertImageCommand;

		private RelayCommand _removeSelectedItemsCommand;

		private RelayCommand _newEmptyFrameCommand;

		private RelayCommand _removeSelectedFramesContentCommand;

		private RelayCommand _toggleGridLinesCommand;

		private RelayCommand _addVerticalGuidelineCommand;

		private RelayCommand _addHorizontalGuidelineCommand;

		private RelayCommand _disableGuidelinesCommand;

		private RelayCommand _removeGuidelinesCommand;

		private RelayCommand _snapToGridCommand;

		private RelayCommand _snapToLeftCommand;

		private RelayCommand _snapToRightCommand;

		private RelayCommand _alignHorizontalCenterCommand;

		private RelayCommand _alignVerticalCenterCommand;

		private RelayCommand _distHorizontallyCommand;

		private const string strPage = "Page";
		private RelayCommand _distVerticallyCommand;

		private RelayCommand _layoutOptionsCommand;

		private ICommand _rotateFrameCommand;

		private RelayCommand _undoCommand;

		private RelayCommand _redoCommand;

		private bool _focusPending;

		//Retrieves the designerItem from the item index on that page layout
		public DesignerItem GetDesignerItem(int itemNum, int layoutPageIndex)
		{
			// Invalid ids or page indexes return null rather than throwing.
			if(!ValidFrameId(itemNum, layoutPageIndex))
			{
				return null;
			}

			var layout = GetLayoutCanvasForPage(layoutPageIndex);
			// The index is range-checked against the canvas children, and non-DesignerItem
			// children give null.
			return (layout != null && itemNum >= 0 && itemNum < layout.Children.Count) ? layout.Children[itemNum] as DesignerItem : null;
		}

		public List<DesignerItem> GetSelectedFrameItems()
		{
			// With no current page this returns an empty list, never null, so callers can
			// enumerate it directly.
			return CurrentPage == null ? new List<DesignerItem>() : CurrentPage.SelectedFrameItems;
		}

		public List<DesignerItem> GetAllSelectedItems()
		{
			return CurrentPage == null ? new List<DesignerItem>() : CurrentPage.GetAllSelectedItems();
		}

		public List<DesignerItem> GetSelectedShapeNoLineItems()
		{
			// Unlike the methods above, this returns null when there is no current page.
			return CurrentPage?.SelectedShapeItemsNoLines;
		}

		public List<DesignerItem> GetSelectedLineItems()
		{
			return CurrentPage?.SelectedLineItems;
		}

		//Returns the selected items sorted by zorder. Highest goes first (item0)
		public List<DesignerItem> GetZOrderSortedSelectedItems()
		{
			// Stays null when there is no current page, so callers must check for null.
			List<DesignerItem> items = null;
			if(CurrentPage != null)
			{
				items = CurrentPage.GetZOrderSortedSelectedItems();
			}
			return items;
		}

		//Selects or deselects an item ie adds/removes it to the active selection.
		public bool SetItemIsSelected(int itemNum, int layoutPageIndex, bool bSelected)
		{
			var pageLayout = GetPage(layoutPageIndex);

			return pageLayout != null && pageLayout.SetItemIsSelected(itemNum, bSelected);
		}

		public void SelectLastNItems(int numItemsToSelect, int layoutPageIndex)
		{
			SelectLastNItems(numItemsToSelect, layoutPageIndex, false);
		}

		public void SelectLastNItems(int numItemsToSelect, int layoutPageIndex, bool bAddToSelection)
		{
			if(!bAddToSelection)
			{
				// Without bAddToSelection the earlier selection is cleared first, so only the last
				// N items end up selected.
				DeselectAll();
			}

			for(int counter = 0; counter < numItemsToSelect; ++counter)
			{
				// The item count is re-read on each pass, and selecting does not change it. With 5
				// items and numItemsToSelect 2, indices 4 and 3 are selected.
				SetItemIsSelected(GetNumItemsOnPage(layoutPageIndex) - 1 - counter, layoutPageIndex, true);
			}
		}

		//Adds item to the layoutpage and position it after itemNum in the layoutpage.
		//Use itemNum 0 to add at the back and use itemNum -1 (default) add it at the end.
		public bool AddItem(DesignerItem item, int layoutPageIndex, int itemIndex = ItemIdNotExist)
		{
			bool bAdded = false;
			// A null item or an invalid insertion index returns false with nothing added.
			if(ValidInsertionIndex(itemIndex, layoutPageIndex) == true && item != null)
			{
				var layoutCanvas = GetLayoutCanvasForPage(layoutPageIndex);
				if(layoutCanvas != null)
				{
					double itemX, itemY;
					// The item's existing position is read first, so it is added back at the same
					// place on the canvas.
					layoutCanvas.GetItemPosition(item, out itemX, out itemY);
					Point point = new Point(itemX, itemY);
					layoutCanvas.AddDesignerItem(item, point, itemIndex);
					bAdded = true;
				}
			}

			return bAdded;
		}

		//This can remove all kinds of items. Some are LO framelink, aka normal, Some are LO legend frames. Some are LO interactive maps.
		public void RemoveItem(int id, int layoutPageIndex, bool dispose)
		{
			var pageLayout = GetPage(layoutPageIndex);

			if(pageLayout != null)
			{
				var item = GetDesignerItem(id, layoutPageIndex)?.Content as IFrame;
				if(item != null)
				{
					// Only IFrame content is unsubscribed and reported. Other content is removed
					// without notifying the controller.
					UnSubscribeFromActivatableEvents(item);
					// The controller is told while the item is still at index id. After
					// pageLayout.RemoveItem the index may refer to a different item.
					Controller?.NotifyFrameRemoved(id, layoutPageIndex, item.UniqueFrameId);
				}
				pageLayout.RemoveItem(id, dispose);
			}
		}

		/***********************************************************************/
		///<summary>
		///RemoveItems - Takes a list of indices to remove from the LayoutPage.
		///Code uses passed in index to find the LayoutCanvas.Children object
		///corresponding to that index. Then this new list is passed
		///to RemoveItems(List<LayoutCanvas.Children> list)
		///Used for deleting one or many items at one time.
		/// </summary>
		public void RemoveItems(List<int> indices, int layoutPageIndex)
		{
			if(indices == null || indices.Count < 1)
			{
				return;
			}
			var page = GetPage(layoutPageIndex);

			if(page != null)
			{
				//Dedupe supplied indices.
				List<Tuple<int, DesignerItem>> tupleList = IndicesToItemsIndices(indices.Distinct().ToList(), layoutPageIndex);
				RemoveItems(tupleList, layoutPageIndex);
			}
		}

		private List<Tuple<int, DesignerItem>> IndicesToItemsIndices(IEnumerable<int> indices, int layoutPageIndex)
		{
			var resultList = new List<Tuple<int, DesignerItem>>();
			if(indices != null)
			{
				// Indices with no designer item on the page are silently dropped rather than
				// failing the batch.
				resultList.AddRange(indices.Select(index => new {index, item = GetDesignerItem(index, layoutPageIndex)})
					.Where(d => d.item != null)
					.Select(d => new Tuple<int, DesignerItem>(d.index, d.item)));
			}

			return resultList;
		} 

		private List<Tuple<int, DesignerItem>> ItemsToItemsIndices(IEnumerable<DesignerItem> items, int layoutPageIndex)
		{
			var resultList = new List<Tuple<int, DesignerItem>>();
			if(items != null)
			{
				resultList.AddRange(items.Where(item => item != null)
					.Select(item => new {item, index = GetItemNum(item.Content as IFrame, layoutPageIndex)})
					.Select(d => new Tuple<int, DesignerItem>(d.index, d.item)));
			}

			return resultList;
		}

		//Returns true if the frame displays contents that can be undone.
		private bool CanUndoFrameReplaceContent(IFrame frame)
		{
			if(frame == null)
			{
				return false;
			}
			int pageIndex;
			int frameId = GetItemNumAndPageIndex(frame, out pageIndex);
			// Reports false when no controller is attached, which makes every frame non-undoable.
			return Controller?.CanUndoFrameRemoval(frameId, pageIndex) ?? false;
		}

		/***********************************************************************/
		///<summary>
		///RemoveItems - Takes a list of LayoutPageItems to remove. So called from
		///RemoveItems(List<int> indices) and RemoveSelectedItems
		/// </summary>
		private void RemoveItems(List<Tuple<int, DesignerItem>> items, int layoutPageIndex)
		{
			// An empty list returns at once, so no empty undo group is ever created.
			if(!items.Any())
			{
				return;
			}

			var page = GetPage(layoutPageIndex);
			if(page != null)
			{
				bool bAddAction = false;
				bool bUndoRedoStackEnabled = UndoRedoStack != null && UndoRedoStack.IsEnabled;
				// The group is always built but is added to the undo stack only when the stack is
				// enabled and some action went into it.
				var actionGroup = new UndoRedoActionGroup(Resource.Layout_Action_RemoveFrames);

				//We need to sort this list into properly increasing V Alphabetical order,
				//because index numbers (ItemsCanvas index no._) decrease
				//i.e. Z_order reduces V Alphabetically.
				//This step is important if there are to be greater than 3 selections
				//being deleted.
				//Therefore e.g. Delete Index 6 before 10 to avoid this index having being
				//already unintentionally removed by the previous deletion of an item V Alphabetically
				//which should not have been deleted.
				items = items.OrderByDescending(x => x.Item1).ToList();

				//When Legends are in the list, you need to remove directly from the
				//itemscanvas otherwise the item stays on the layout with no control
				//for the user to interact with it.
				//Also the IFrameProviderLegend have NOT been initialised yet
				//(That only happens on reconciling - done only by TeltaTro
				//LO not yet supporting this feature.
				foreach(var item in items.Where(item => item?.Item2 != null))
				{
					var frame = item.Item2.Content as IFrame;

					// Only frames the controller reports as undoable get a delete action. Other
					// frames are removed with no undo record.
					bool bAddToUndoStack = CanUndoFrameReplaceContent(frame);
					// This is set if at least one frame in the batch was undoable, so the group is
					// pushed only when it holds actions.
					bAddAction |= bAddToUndoStack;

					// Events are unsubscribed before the item leaves the page, so a removed frame
					// no longer raises activation events into this control.
					UnSubscribeFromActivatableEvents(frame);
					if(bUndoRedoStackEnabled && bAddToUndoStack)
					{
						actionGroup.Add(new DesignerItemUndoRedoAction(this,
							item.Item1,
							layoutPageIndex,
							DesignerItemUndoRedoAction.UndoAction.Delete,
							Resource.Layout_Action_RemoveFrames));
					}

					// Legend frames are removed through the controller rather than straight from
					// the page. Its removal path is different from the one used for other frames.
					if(frame is LegendControl)
					{
						Controller?.RemoveLegendFrame(item.Item1, layoutPageIndex);
					}
					else
					{
						page.RemoveItem(item.Item1, true);
					}
				}

				// All removals are grouped into one undo step, so a single undo restores the whole
				// batch.
				if(bUndoRedoStackEnabled && bAddAction)
				{
					AddActionToUndoStack(actionGroup);
				}
			}
		}
		/***********************************************************************/
		///<summary>
		///RemoveSelectedItems - Called from our Remove selected toolbar button.
		/// </summary>
		public void RemoveSelectedItems()
		{
			if(CurrentPage != null)
			{
				List<DesignerItem> items = GetAllSelectedItems();
				// Removal always targets the current page. The indices are worked out against
				// PageIndex so they match the page being edited.
				RemoveItems(ItemsToItemsIndices(items, PageIndex), PageIndex);
			}
		}

		//Force a new bitmap on the image frame. Getting a new image to stop pixel memory being heldat image load time'
		//thus preventing the ability to save an overwritten layout file (bug 91495)
		public bool RefreshItem(int id, int layoutPageIndex)
		{
			bool bRefreshed = false;

			var page = GetPage(layoutPageIndex);
			if(page != null)
			{
				bRefreshed = page.RefreshItem(id);
			}

			return bRefreshed;
		}

		/// <summary>
		/// If a designer item content has changed size we need to update the layout.
		/// Redefining the widths of a Map frame will not get picked up by wpfs binding
		/// at this stage unless we do this. 
		/// Also note that we don't layoutUpdate directly after Insert of a new layoutFrame.
		/// This is an a similar issue to the above. Things like Textframes need updating their sizes
		/// there is no need to do a full validation for both of these cases, just a size request does it.
		/// </summary>
		public bool ItemUpdateLayout(int itemNum, int layoutPageIndex)
		{
			var designerItem = GetDesignerItem(itemNum, layoutPageIndex);
			if(designerItem != null)
			{
				// A size request on the item alone is enough here, with no full validation of the
				// page.
				designerItem.UpdateLayout();
				return true;
			}
			return false;
		}

		public bool GetBorderPen(int itemNum, int layoutPageIndex, out WpfPen wpfPen)
		{
			var designerItem = GetDesignerItem(itemNum, layoutPageIndex);
			return GetBorderPen(designerItem, out wpfPen);
		}

		public bool GetBorderPen(DesignerItem designerItem, out WpfPen wpfPen)
		{
			wpfPen = null;

			if(designerItem != null)
			{
				// True is returned whenever the item exists, whatever pen comes back.
				designerItem.GetBorderPen(out wpfPen);
				return true;
			}

			return false;
		}

		public bool GetBackgroundBrush(int itemNum, int layoutPageIndex, out WpfBrush brush)
		{
			var designerItem = GetDesignerItem(itemNum, layoutPageIndex);
			return GetBackgroundBrush(designerItem, out brush);
		}

		public bool GetBackgroundBrush(DesignerItem designerItem, out WpfBrush brush)
		{
			brush = null;

			if(designerItem != null)
			{
				brush = designerItem.BackgroundBrush;
				return true;
			}

			return false;
		}

		//Get item pen   Shape Frames hold their brush and pen values seperately from the parent designeritem
		//to make them swap frame safe across frame types.This is called by the FieldEditor in the LayoutEditingHelper to display line widths and types.

		//Return true (succeed) if have a valid designerItem
		//WpfPen will be null if item is not a shapeFrameControl
		public bool GetItemPen(DesignerItem designerItem, out WpfPen wpfPen)
		{
			if(designerItem != null)
			{
				var shapeFrame = designerItem.Content as IShapeFrameControl;
				if(shapeFrame != null)
				{
					// Shape frames keep their own line style apart from the item's border pen, so
					// the shape's pen is returned here.
					wpfPen = shapeFrame.GetShapeLineStyle();
				}
				else
				{
					wpfPen = designerItem.BorderPen;
				}
				// True means only that the item exists. The pen may still be null.
				return true;
			}

			wpfPen = null;
			return false;
		}

		//Inlines to above 
		public bool GetItemPen(int itemNum, int layoutPageIndex, out WpfPen wpfPen)
		{
			return GetItemPen(GetDesignerItem(itemNum, layoutPageIndex), out wpfPen);
		}

		//Get item fill brush  Shape Frames hold their brush and pen values seperately from the parent designeritem
		//to make them swap frame safe across frame types. 
		//Return true (succeed) if have a valid designerItem
		//fillBrush will be null if item is not a shapeFrameControl
		public bool GetItemFillBrush(DesignerItem designerItem, out WpfBrush fillBrush)
		{
			if(designerItem != null)
			{
				var shapeFrame = designerItem.Content as IShapeFrameControl;
				if(shapeFrame != null)
				{
					fillBrush = shapeFrame.GetShapeBackgroundBrush();
				}
				else
				{
					fillBrush = designerItem.BackgroundBrush;
				}
				// Unlike GetItemPen, a null brush makes this return false even when the item
				// exists.
				return (fillBrush != null);
			}

			fillBrush = null;
			return false;
		}

		//Inlines to above
		public bool GetItemFillBrush(int itemNum, int layoutPageIndex, out WpfBrush fillBrush)
		{
			return GetItemFillBrush(GetDesignerItem(itemNum, layoutPageIndex), out fillBrush);
		}

		/// <summary>
		/// Originally get Position returns the top left (X, Y) of item
		/// GetDesignerItemCenterPosition will get the middle position hence XY
		/// pos will = (topLeftPosX + width/2, topLeftPosY + height/2)
		/// </summary>
		private bool GetDesignerItemCenterPosition(DesignerItem designerItem, out double centerX, out double centerY)
		{
			double posX = 0;
			double posY = 0;
			centerX = 0;
			centerY = 0;
			double width, height;
			bool bRetVal = GetDesignerItemSize(designerItem, out width, out height);
			// The position is read only if the size was read, and both outputs stay 0 if either
			// read fails.
			if(bRetVal)
			{
				bRetVal = GetDesignerItemPosition(designerItem, out posX, out posY);
			}
			if(bRetVal)
			{
				// The center is the top-left corner plus half the size. For example, at (1, 2)
				// with size 4 x 6 the center is (3, 5).
				centerX = posX + (width/2.0);
				centerY = posY + (height/2.0);
			}
			return bRetVal;
		}

		//returns the x,y position of the item. Note: The item X, Y both start from 0.
		public bool GetDesignerItemPosition(DesignerItem designerItem, out double x, out double y)
		{
			x = 0;
			y = 0;
			bool bRetVal = false;

			if (CurrentPage != null)
			{
				bRetVal = CurrentPage.GetDesignerItemPosition(designerItem, out x, out y);
			}
			
			return bRetVal;
		}

		//Inlines to above
		public bool GetItemPosition(int itemNum, int layoutPageIndex, out double x, out double y)
		{
			var designerItem = GetDesignerItem(itemNum, layoutPageIndex);
			return GetDesignerItemPosition(designerItem, out x, out y);
		}

		public bool SetItemPosition(int itemNum, int layoutPageIndex, double x, double y)
		{
			var pageLayout = GetPage(layoutPageIndex);
			var designerItem = GetDesignerItem(itemNum, layoutPageIndex);

			// When the item id is not found, a null designer item is passed on to the page, which
			// decides the result.
			return pageLayout != null && pageLayout.SetItemPosition(designerItem, x, y);
		}

		public bool SetItemPosition(DesignerItem designerItem, int layoutPageIndex, double x, double y)
		{
			var page = GetPage(layoutPageIndex);

			return page != null && page.SetItemPosition(designerItem, x, y);
		}

		public void OffsetItem(int itemId, int layoutPageIndex, double xoffset, double yoffset)
		{
			double x, y;

			// The item is moved only if its current position could be read, so an unknown id is
			// ignored.
			if(GetItemPosition(itemId, layoutPageIndex, out x, out y))
			{
				SetItemPosition(itemId, layoutPageIndex, x + xoffset, y + yoffset);
			}
		}

		public void OffsetLastNItems(int lastNItems, int layoutPageIndex, double xoffset, double yoffset)
		{
			for(int counter = 0; counter < lastNItems; counter++)
			{
				// This walks back from the last item in the same way as SelectLastNItems. With 5
				// items and lastNItems 2, items 4 and 3 are moved.
				OffsetItem(GetNumItemsOnPage(layoutPageIndex) - 1 - counter, layoutPageIndex, xoffset, yoffset);
			}
		}

		//This gets the minimum and maximum item sizes. Values in inches.
		public bool GetItemSizeMinMax(int itemNum, int layoutPageIndex, out double minWidth, out double minHeight, out double maxWidth, out double maxHeight)
		{
			var designerItem = GetDesignerItem(itemNum, layoutPageIndex);
			return GetItemSizeMinMax(designerItem, out minWidth, out minHeight, out maxWidth, out maxHeight);
		}

		//This gets the minimum and maximum item sizes. Values in inches.
		public bool GetItemSizeMinMax(DesignerItem designerItem, out double minWidth, out double minHeight, out double maxWidth, out double maxHeight)
		{
			bool bRetVal = false;
			// All outputs are zeroed first, so a null item gives 0 for every bound.
			minWidth = maxWidth = minHeight = maxHeight = 0.0;

			if(designerItem != null)
			{
				bool bUsingRealMinimumDims = false;
				var shapeFrame = designerItem.Content as ShapeFrameControl;
				if(shapeFrame != null)
				{
					// Shape frames may supply their own minimums. If they do not, the generic item
					// minimums are used instead.
					bUsingRealMinimumDims = shapeFrame.GetMinDimensions(out minWidth, out minHeight);
				}

				//For all non-ShapeFrameControl items and also for shapeFrames that don't implement shapeMinDims.
				if(!bUsingRealMinimumDims)
				{
					//For all non-shape items at the very least item.MinWidth >0.0; item.MinHeight >0.0
					minWidth = designerItem.MinWidth < 0.0 ? 0.0 : designerItem.MinWidth;
					minHeight = designerItem.MinHeight < 0.0 ? 0.0 : designerItem.MinHeight;
				}

				//Convert from pixels to Inches
				minWidth = WpfHelper.WpfPixelsToInches(minWidth).ToDoubleN3();
				minHeight = WpfHelper.WpfPixelsToInches(minHeight).ToDoubleN3();

				// Width and height share the same maximum, taken from the controller's
				// embedded-window limit.
				maxWidth = ((double) Controller.GetMaxSizeOfEmbeddedWindow()).ToDoubleN3();
				maxHeight = ((double) Controller.GetMaxSizeOfEmbeddedWindow()).ToDoubleN3();
				bRetVal = true;
			}

			return bRetVal;
		}

		//Gets the size in inches
		public bool GetDesignerItemSize(DesignerItem designerItem, out double width, out double height)
		{
			width = 0;
			height = 0;
			return (designerItem != null && designerItem.GetDesignerItemSize(out width, out height));
		}

		//Inlines to above
		public bool GetItemSize(int itemNum, int layoutPageIndex, out double width, out double height)
		{
			var designerItem = GetDesignerItem(itemNum, layoutPageIndex);
			return GetDesignerItemSize(designerItem, out width, out height);
		}

		public bool SetItemSize(int itemNum, int layoutPageIndex, double width, double height)
		{
			var designerItem = GetDesignerItem(itemNum, layoutPageIndex);

			return SetDesignerItemSize(designerItem, width, height);
		}

		//Inlined
		public bool SetItemWidth(int itemNum, int layoutPageIndex, double width)
		{
			var designerItem = GetDesignerItem(itemNum, layoutPageIndex);

			return SetDesignerItemWidth(designerItem, width);
		}

		//inlined
		public bool SetItemHeight(int itemNum, int layoutPageIndex, double height)
		{
			var designerItem = GetDesignerItem(itemNum, layoutPageIndex);

			return SetDesignerItemHeight(designerItem, height);
		}

		//Takes width and height in inches.
		private bool SetDesignerItemSize(DesignerItem designerItem, double width, double height)
		{
			// This rejects the call only when both dimensions are zero or less. Values out of
			// range are then caught by the min/max test.
			if(WpfHelper.DoublesLtEq(width, 0.0) && WpfHelper.DoublesLtEq(height, 0.0))
			{
				return false;
			}

			if(designerItem != null)
			{
				double minW, maxW;
				double minH, maxH;

				//Test that the width and height passed in are within the min & max that the layout frame will accept
				GetItemSizeMinMax(designerItem, out minW, out minH, out maxW, out maxH);

				if(WpfHelper.DoublesGtEq(width, minW) && WpfHelper.DoublesLtEq(width, maxW) &&
					WpfHelper.DoublesGtEq(height, minH) && WpfHelper.DoublesLtEq(height, maxH))
				{
					// The current size is saved before it changes, so the earlier size is kept.
					designerItem.SaveCurrentSize();

					//Convert from inches to pixels
					double w = WpfHelper.InchesToWpfPixels(width);
					double h = WpfHelper.InchesToWpfPixels(height);

					// Width and Height are set in pixels, and the layout is updated before the
					// content resizes. The content is then resized with the same pixel values.
					designerItem.Width = w;
					designerItem.Height = h;
					designerItem.UpdateLayout();
					(designerItem.Content as IFrame)?.Resize(w, h);
					// The canvas is notified only after a resize actually happened. Rejected sizes
					// return false without notifying.
					NotifyLayoutCanvasChanged();
					return true;
				}
			}

			return false;
		}
	}
}
