/*
 * Connects the outer designer interface to the layout pages. Most calls are forwarded to the
 * current LayoutPage, or to the page at a given index, and return null, false, -1 or zeros when no
 * page is there. Frame-adding methods create the frame through CurrentPage, hook activatable
 * frames to the activation handlers, and push a labelled entry through AddFrameToUndoRedoStack.
 * For map and browser frames the Controller may veto that entry. Setting ContextMenuTarget derives
 * the context-menu flags, raises change notifications and then asks the Controller to refresh its
 * menu state. One _bSubscribed flag guards the canvas event hookup, so ClearSubscriptions on the
 * old page must run before SetSubscriptions on the new one.
 */
using TeltaTro.MelsaNex.Base;
using TeltaTro.MelsaNex.Controllers;
using TeltaTro.MelsaNex.Controls.Layout.Properties;
using TeltaTro.MelsaNex.Interop;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Xaml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Drawing = System.Drawing;

namespace TeltaTro.MelsaNex.Controls.Layout
{
	public partial class LayoutControl
	{
		/// <summary>
		/// Get property name based on the combobox selected item index
		/// </summary>
		/// <param name="propertyChangingType"></param>
		/// <returns></returns>
		private static string GetPropertyChangingName(DesignerCanvasPropertyChangingType propertyChangingType)
		{
			// Default label, used for any change type that has no case of its own below.
			string name = Resource.Layout_Action_ModifyFrame;

			switch (propertyChangingType)
			{
				case DesignerCanvasPropertyChangingType.Position:
					name = Resource.Layout_Action_MoveFrame;
					break;

				case DesignerCanvasPropertyChangingType.Size:
					name = Resource.Layout_Action_ResizeFrame;
					break;

				case DesignerCanvasPropertyChangingType.Rotation:
					name = Resource.Layout_Action_Rotate;
					break;
				case DesignerCanvasPropertyChangingType.ZIndexBringToFront:
					name = Resource.Layout_Action_BringToFront;
					break;
				case DesignerCanvasPropertyChangingType.ZIndexSendToBack:
					name = Resource.Layout_Action_SendToBack;
					break;
				case DesignerCanvasPropertyChangingType.TextStyle:
					name = Resource.Layout_Action_TextStyle;
					break;
				case DesignerCanvasPropertyChangingType.Typing:
					name = Resource.Layout_Action_Typing;
					break;
				case DesignerCanvasPropertyChangingType.AddTextFrame:
					name = Resource.Layout_Action_AddTextFrame;
					break;
				case DesignerCanvasPropertyChangingType.RemoveContent:
					name = Resource.Layout_Action_RemoveContent;
					break;
				case DesignerCanvasPropertyChangingType.FillEmptyFrame:
					name = Resource.Layout_Action_FillEmptyFrame;
					break;
			}

			return name;
		}

		#region ILayoutDesignerControl implementation

		public IFrame AddEmptyFrame(LayoutFrameProperties layoutFrameProperties, int frameIndex = -1)
		{
			// With no current page this returns null and records nothing.
			if (CurrentPage != null)
			{
				IFrame control = CurrentPage.AddEmptyFrame(layoutFrameProperties, frameIndex);
				if (null != control)
				{
					// The undo entry is only pushed when the page actually created a frame.
					AddFrameToUndoRedoStack(Resource.Layout_Action_AddEmptyFrame, frameIndex);
				}
				return control;
			}
			return null;
		}

		public IActivatableFrame AddMapFrame(IntPtr srcWinId, LayoutFrameProperties layoutFrameProperties, int frameIndex = -1)
		{
			IActivatableFrame activatableFrame = CurrentPage?.AddMapFrame(srcWinId, layoutFrameProperties, frameIndex);
			if (null != activatableFrame)
			{
				// Forces WPF to measure and arrange the new element now rather than on the next
				// layout pass.
				UpdateLayout();
				activatableFrame.Active = false;
				activatableFrame.Activating += OnFrameActivating;
				activatableFrame.Activated += OnFrameActivated;

				// Undo is recorded by default; when a Controller exists it decides instead, given
				// the index normalized by ValidFrameInsertionIndex and the current page index.
				bool bAddUndoEntry = true;
				if (null != Controller)
				{
					bAddUndoEntry = Controller.CanUndoMapOrBrowserFrame(ValidFrameInsertionIndex(frameIndex), PageIndex);
				}

				if (bAddUndoEntry)
				{
					AddFrameToUndoRedoStack(Resource.Layout_Action_AddMapFrame, frameIndex);
				}
			}
			return activatableFrame;
		}

		/// <summary>
		/// Same flow as AddMapFrame, but hosts any UserControl and labels the undo entry as a
		/// browser frame. It has no layout pass, and here the handlers are attached before the
		/// frame is set inactive.
		/// </summary>
		public IActivatableFrame AddFrame(UserControl userControl, LayoutFrameProperties layoutFrameProperties,
			int frameIndex = -1)
		{
			IActivatableFrame activatableFrame = CurrentPage?.AddFrame(userControl, layoutFrameProperties, frameIndex);
			if (null != activatableFrame)
			{
				activatableFrame.Activating += OnFrameActivating;
				activatableFrame.Activated += OnFrameActivated;
				activatableFrame.Active = false;

				bool bAddUndoEntry = true;
				if (null != Controller)
				{
					bAddUndoEntry = Controller.CanUndoMapOrBrowserFrame(ValidFrameInsertionIndex(frameIndex), PageIndex);
				}
				
				if (bAddUndoEntry)
				{
					AddFrameToUndoRedoStack(Resource.Layout_Action_AddBrowserFrame, frameIndex);
				}
			}
			return activatableFrame;
		}

		public bool AddTextFrame(ITextFrameControl textFrame, LayoutFrameProperties layoutFrameProperties,
			bool isUiCreated, bool bDoingWorkspaceOpen, int frameIndex = -1)
		{
			if (CurrentPage == null)
			{
				return false;
			}

			// Alignment and line-spacing defaults are only applied to frames created from the UI,
			// and each only when a value is set.
			if (isUiCreated)
			{
				if (TextFrameAlignment != null)
				{
					textFrame.TextAlignment = (TextAlignment)TextFrameAlignment;
				}

				if (null != TextLineSpacing)
				{
					textFrame.LineSpacing = (LineSpacing)TextLineSpacing;
				}
			}

			// if no text specified and a value provided for the next text, set up the binding
			if (!string.IsNullOrEmpty(_nextText) && string.IsNullOrWhiteSpace(textFrame.Text))
			{
				// For example, _nextText "Name" with a blank frame gives the text "${Name}". Text
				// that is already non-blank is kept as it is.
				textFrame.Text = "${" + _nextText + "}";
			}

			// Success gates the undo entry, so a failed add leaves the undo stack unchanged.
			bool bSuccess = CurrentPage.AddTextFrame(textFrame, layoutFrameProperties, isUiCreated,
				bDoingWorkspaceOpen,frameIndex);
			if (bSuccess)
			{
				AddFrameToUndoRedoStack(Resource.Layout_Action_AddTextFrame, frameIndex);
			}

			return bSuccess;
		}

		/// <summary>
		/// Silently does nothing when no page exists at layoutPageIndex.
		/// </summary>
		public void PadTextFrameDesignerItem(int itemNum, int layoutPageIndex)
		{
			LayoutPage page = GetPage(layoutPageIndex);
			page?.PadTextFrameDesignerItem(itemNum);
		}

		public bool ReplaceWithImage(int frameId, int layoutPageIndex, LayoutFrameProperties properties,
			ImageFrameControl imageFrameControl)
		{
			// Returns false without touching anything when there is no page, control or
			// properties. It also returns false when the Controller is missing, the frame id is
			// invalid, or any of the four sizes fails ValidDimension.
			if ((CurrentPage == null) || (null == imageFrameControl) || (null == properties))
			{
				return false;
			}

			bool bSuccess = false;

			if ((Controller != null) && ValidFrameId(frameId, layoutPageIndex))
			{
				DesignerItem designerItem = GetDesignerItem(frameId, layoutPageIndex);
				if ((null != designerItem) &&
					ImageFrameControl.ValidDimension(properties.Width) &&
					ImageFrameControl.ValidDimension(properties.Height) &&
					ImageFrameControl.ValidDimension(designerItem.Width) &&
					ImageFrameControl.ValidDimension(designerItem.Height))
				{
					// the new bitmap's size
					double newWidthPixels = WpfHelper.InchesToWpfPixels(properties.Width);
					double newHeightPixels = WpfHelper.InchesToWpfPixels(properties.Height);

					// the size of the original text frame content
					double designItemWidthPixels = designerItem.Width;
					double designItemHeightPixels = designerItem.Height;

					// ratio of original text frame content to new bitmap's size
					double dImageToNewWidthRatio = designItemWidthPixels / newWidthPixels;
					double dImageToNewHeightRatio = designItemHeightPixels / newHeightPixels;

					// The control either has to be grown or shrunk so that the bitmap does not get distorted.
					// The LEAST MOST dRatio is selected to determine the resize ratio.
					// Width or Height resize will be based on the AspectRatio of the DesignerItem.
					double dRatio = (dImageToNewWidthRatio < dImageToNewHeightRatio) ? 
						dImageToNewWidthRatio : dImageToNewHeightRatio;

					// Content is replaced before resizing; if that fails, the item and properties
					// keep their old size. Example: a 200x100 px item and a 400x400 px image give
					// ratios 0.5 and 0.25, so dRatio is 0.25 and the item becomes 100x100, fitting
					// inside the old box without distortion.
					bSuccess = ReplaceFrameContent(frameId, layoutPageIndex, imageFrameControl);

					if (bSuccess)
					{
						// modify the properties
						designerItem.Height = newHeightPixels * dRatio;
						designerItem.Width = newWidthPixels * dRatio;

						// update the properties object with the new size
						properties.Height = WpfHelper.WpfPixelsToInches(designerItem.Height);
						properties.Width = WpfHelper.WpfPixelsToInches(designerItem.Width);
						// Aspect ratio is stored as height over width.
						designerItem.AspectRatio = designerItem.Height / designerItem.Width;

						imageFrameControl.Resize(designerItem.Width, designerItem.Height);
					}
				}
			}
			return bSuccess;
		}

		public bool AddImageFrame(ImageFrameControl imageFrameControl, LayoutFrameProperties layoutFrameProperties,
			int frameIndex = -1)
		{
			if (CurrentPage == null)
			{
				return false;
			}
			// Like the other adds, an undo entry is only pushed on success.
			bool bSuccess = CurrentPage.AddImageFrame(imageFrameControl, layoutFrameProperties, frameIndex);

			if (bSuccess)
			{
				AddFrameToUndoRedoStack(Resource.Layout_Action_AddImageFrame, frameIndex);
			}
			return bSuccess;
		}

		public void SetFrameFocus(IFrame frame)
		{
			// Walks up the visual tree to the hosting DesignerItem. Nothing happens when the frame
			// is not a Visual, is not hosted, or its content is not a UserControl.
			DesignerItem designerItem = MiVisualTreeHelper.FindParent<DesignerItem>(frame as Visual);
			if (designerItem?.Content is UserControl)
			{
				Keyboard.Focus((UserControl)designerItem.Content);
			}
		}

		public bool MoveSelectedFrames()
		{
			bool bSuccess = false;
			// False when there is no current page.
			if (null != CurrentPage)
			{
				bSuccess = CurrentPage.MoveSelectedFrames();
			}

			return bSuccess;
		}

		public bool SelectCommandFromKeyInput()
		{
			bool bReturn = false;

			ICommand command = null;
			object parameter = null;
			// Polyline keys only count while a polyline is being drawn on the current page.
			bool bDrawInProgress = (null != CurrentPage) && CurrentPage.IsPolyLineDrawInProgress;

			// The checks read live keyboard state and each later match overwrites the command.
			// Priority is therefore bottom-up: Shift+F, Shift+P, plus, minus, Shift+S, then the
			// polyline keys.
			if (Keyboard.IsKeyDown(Key.Back) && bDrawInProgress)
			{
				parameter = Key.Back;
				command = PolylineKeyOperationsCommand;
			}
			if (Keyboard.IsKeyDown(Key.RightShift) && bDrawInProgress)
			{
				parameter = Key.RightShift;
				command = PolylineKeyOperationsCommand;
			}
			if (Keyboard.IsKeyDown(Key.LeftShift) && bDrawInProgress)
			{
				parameter = Key.LeftShift;
				command = PolylineKeyOperationsCommand;
			}
			if (Keyboard.IsKeyDown(Key.LeftCtrl) && bDrawInProgress)
			{
				parameter = Key.LeftCtrl;
				command = PolylineKeyOperationsCommand;
			}
			if (Keyboard.IsKeyDown(Key.RightCtrl) && bDrawInProgress)
			{
				parameter = Key.RightCtrl;
				command = PolylineKeyOperationsCommand;
			}
			// The parameter is only set by the polyline branches and is never reset. So while
			// drawing, LeftShift+F runs FitLayoutInWindowCommand with parameter Key.LeftShift.
			if (Keyboard.IsKeyDown(Key.S))
			{
				if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
				{
					command = SelectCommand;
				}
			}
			if (Keyboard.IsKeyDown(Key.Subtract) || Keyboard.IsKeyDown(Key.OemMinus))
			{
				command = ZoomOutCommand;
			}
			if (Keyboard.IsKeyDown(Key.Add) || Keyboard.IsKeyDown(Key.OemPlus))
			{
				command = ZoomInCommand;
			}
			if (Keyboard.IsKeyDown(Key.P))
			{
				if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
				{
					command = PanCommand;
				}
			}
			if (Keyboard.IsKeyDown(Key.F))
			{
				if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
				{
					command = FitLayoutInWindowCommand;
				}
			}

			// CanExecute is asked with null, not with the parameter. True is returned only when a
			// command actually ran.
			if ((null != command) && command.CanExecute(null))
			{
				command.Execute(parameter);
				bReturn = true;
			}

			return bReturn;
		}

		public void SetFocusToContent()
		{
			Keyboard.Focus(this);
		}

		public IActivatableFrame GetActiveFrame()
		{
			IActivatableFrame activeFrame = null;

			// Null when there is no current page.
			if (null != CurrentPage)
			{
				activeFrame = CurrentPage.GetActiveFrame();
			}

			return activeFrame;
		}

		private bool MoveFrameToZIndex(IFrame iFrame, int index)
		{
			bool bSuccess = false;
			// The page is looked up from the frame itself; the returned item number is not needed
			// here.
			GetItemNumAndPageIndex(iFrame, out int layoutPageIndex);
			LayoutPage page = GetPage(layoutPageIndex);
			if (null != page)
			{
				bSuccess = page.MoveFrameToZIndex(iFrame, index);
			}

			return bSuccess;
		}

		public bool MoveFrameToZTop(IFrame iFrame)
		{
			bool bSuccess = false;
			if (null != CurrentPage)
			{
				// Acts on CurrentPage only, unlike MoveFrameToZIndex, which resolves the frame's
				// own page.
				bSuccess = CurrentPage.MoveFrameToZTop(iFrame);
			}

			return bSuccess;
		}

		public bool MoveFrameToZBottom(IFrame iFrame)
		{
			bool bSuccess = false;
			if (null != CurrentPage)
			{
				bSuccess = CurrentPage.MoveFrameToZBottom(iFrame);
			}

			return bSuccess;
		}

		public int GetFrameZPriority(IFrame iFrame)
		{
			// Returns -1 when the frame's page is missing or any exception is thrown during the
			// lookup.
			try
			{
				GetItemNumAndPageIndex(iFrame, out int layoutPageIndex);
				LayoutPage page = GetPage(layoutPageIndex);
				if (null != page)
				{
					return page.GetFrameZPriority(iFrame);
				}
			}
			catch (Exception)
			{
				// If the call fails, do not crash the app.
			}
			return -1;
		}

		public int GetFrameZPriority(int itemNum, int layoutPageIndex)
		{
			IFrame content = GetDesignerItem(itemNum, layoutPageIndex)?.Content as IFrame;
			// -1 when the item is missing or its content is not an IFrame.
			if (null == content)
			{
				return -1;
			}
			return GetFrameZPriority(content);
		}

		public void DisposeContent(IFrame frameContent)
		{
			if (null != frameContent)
			{
				// Handlers are detached before disposal so the disposed frame no longer calls back
				// into this control; only IDisposable content is disposed.
				UnSubscribeFromActivatableEvents(frameContent);
				(frameContent as IDisposable)?.Dispose();
			}
		}

		public void UnSubscribeFromActivatableEvents(IFrame frameContent)
		{
			// Non-activatable frames have no handlers to remove, so this is a no-op for them.
			if (frameContent is IActivatableFrame activatableFrame)
			{
				activatableFrame.Activating -= OnFrameActivating;
				activatableFrame.Activated -= OnFrameActivated;
			}
		}

		public void CleanupFrames()
		{
			LayoutPagesVM?.CleanupFrames();
		}

		public void RemovePage(int layoutPageIndex)
		{
			// The flag is cleared even when no page ends up being removed.
			IsPageRemovalInteractive = false;
			// The last remaining page is never removed, and out-of-range indices are ignored.
			if ((LayoutPagesVM.PageCount > 1) &&
			    (layoutPageIndex >= 0) &&
			    (layoutPageIndex < LayoutPagesVM.PageCount))
			{
				LayoutPagesVM.RemovePageCommand.Execute(layoutPageIndex);
				// Lets the navigation and remove buttons re-evaluate their enabled state after the
				// page count changed.
				RequeryPageNavigationControls();
			}
		}

		public void PageRemoved()
		{
			OnPropertyChanged(nameof(LayoutPages));
			// Collapses the thumbnail column to zero width once one page is left, unless the user
			// has sized it.
			if (LayoutPages.Count == 1 && !UserSizedThumbnailColumn)
			{
				ThumbnailColumnWidth = new GridLength(0,GridUnitType.Pixel);
			}
		}

		private void RequeryPageNavigationControls()
		{
			List<RelayCommand> relayCommands = new List<RelayCommand>
			{
				LayoutPagesVM.FirstPageCommand as RelayCommand,
				LayoutPagesVM.PreviousPageCommand as RelayCommand,
				LayoutPagesVM.NextPageCommand as RelayCommand,
				LayoutPagesVM.LastPageCommand as RelayCommand,
				LayoutPagesVM.RemovePageCommand as RelayCommand
			};

			// Entries that are not RelayCommands became null through the as casts and are skipped
			// here.
			foreach (RelayCommand relayCommand in relayCommands.Where((command) => command != null))
			{
				relayCommand.RaiseCanExecuteChanged();
			}
		}

		public void GetFrameProperties(int itemNum, int layoutPageIndex, LabelFontDefinition fontDefinition)
		{
			try
			{
				DesignerItem designerItem = GetDesignerItem(itemNum, layoutPageIndex);
				ITextFrameControl textFrame = designerItem?.Content as ITextFrameControl;
				// fontDefinition is left untouched when the item is not a text frame or its
				// properties cannot be read.
				if ((null != textFrame) && GetItemProperties(designerItem, out var properties) &&
				    (properties != null))
				{
					TextFrameAttributes attributes = textFrame.GetTextStyle();
					// Size is truncated to an int, so 10.5 becomes 10.
					fontDefinition.FontSize = (int)attributes.Size;
					fontDefinition.FontFamily = new FontFamily(attributes.FontFamily);
					fontDefinition.FontColor = attributes.ForegroundColor;
					fontDefinition.IsBold = attributes.Bold;
					fontDefinition.IsItalics = attributes.Italic;
				}
			}
			catch (Exception)
			{
				// If the call fails, do not crash the app.
			}
		}

		public TextFrameAttributes GetFrameProperties(int itemNum, int layoutPageIndex)
		{
			// Returns default TextFrameAttributes when no page exists at the index.
			return GetPage(layoutPageIndex)?.GetFrameProperties(itemNum) ?? default(TextFrameAttributes);
		}

		public void UpdateFontSize(int itemNum, int layoutPageIndex, int fontSize)
		{
			// This and the following Update methods forward to the page at the index and do
			// nothing when it is absent.
			GetPage(layoutPageIndex)?.UpdateFontSize(itemNum, fontSize);
		}

		public void UpdateFontFamily(int itemNum, int layoutPageIndex, string fontFamily)
		{
			GetPage(layoutPageIndex)?.UpdateFontFamily(itemNum, fontFamily);
		}

		public void UpdateTextFrameBoldState(int itemNum, int layoutPageIndex, bool isBold)
		{
			GetPage(layoutPageIndex)?.UpdateTextFrameBoldState(itemNum, isBold);
		}

		public void UpdateTextFrameItalicState(int itemNum, int layoutPageIndex, bool isItalic)
		{
			GetPage(layoutPageIndex)?.UpdateTextFrameItalicState(itemNum, isItalic);
		}

		public void UpdateTextFrameFontColor(int itemNum, int layoutPageIndex, Color color)
		{
			GetPage(layoutPageIndex)?.UpdateTextFrameFontColor(itemNum, color);
		}

		public void UpdateTextFrameBackColor(int itemNum, int layoutPageIndex, Color color)
		{
			GetPage(layoutPageIndex)?.UpdateTextFrameBackColor(itemNum, color);
		}

		public void UpdateTextFrameAlignment(int itemNum, int layoutPageIndex, TextAlignment alignment)
		{
			GetPage(layoutPageIndex)?.UpdateTextFrameAlignment(itemNum, alignment);
		}

		public void UpdateTextStyle(int itemNum, int layoutPageIndex, TextFrameAttributes textStyle)
		{
			GetPage(layoutPageIndex)?.UpdateTextStyle(itemNum, textStyle);
		}

		public void GetCenter(out double x, out double y)
		{
			// Outputs 0,0 when there is no current page.
			x = 0.0;
			y = 0.0;

			if (null != CurrentPage)
			{
				CurrentPage.GetCenter(out x, out y);
			}
		}

		public void GetCenterUnmaximized(out double x, out double y, double windowWidth, double windowHeight)
		{
			x = 0.0;
			y = 0.0;

			if (null != CurrentPage)
			{
				// Passes 0.0 and the status bar's rendered height as the last two arguments to the
				// page's calculation.
				double statusBarHeight = StatusBarBorder.ActualHeight;
				CurrentPage.GetCenterUnmaximized(out x, out y, windowWidth, windowHeight, 0.0, statusBarHeight);
			}
		}

		public void SetCenter(double x, double y)
		{
			CurrentPage?.SetCenter(x, y);
		}

		public void GetZoom(out double zoom)
		{
			// Zoom is 0.0 when there is no current page.
			zoom = 0.0;

			if (null != CurrentPage)
			{
				CurrentPage.GetZoom(out zoom);
			}
		}

		public void SetZoom(double zoom)
		{
			// Takes a percentage, so 150 sets Scale to 1.5.
			Scale = zoom / 100.0;
		}

		public bool OnLayoutCommand(RoutedCommand command)
		{
			bool bResult = false;

			// Only acts when a TextBox holds keyboard focus and a command is given.
			if ((Keyboard.FocusedElement is TextBox element) && (null != command))
			{
				if (command.CanExecute(null, element))
				{
					try
					{
						// An InvalidOperationException here leaves the result false.
						command.Execute(element, null);
						bResult = true;
					}
					catch (InvalidOperationException)
					{
						// no handler
					}
				}
				else if (ApplicationCommands.Delete == command)
				{
					// When Delete cannot execute, a Delete KeyDown is raised on the focused
					// TextBox instead. This needs the TextBox to be connected to a
					// PresentationSource.
					PresentationSource presentationSource = PresentationSource.FromVisual(element);

					if (null != presentationSource)
					{
						element.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, presentationSource, 0, Key.Delete)
						{
							RoutedEvent = Keyboard.KeyDownEvent
						});
						bResult = true;
					}
				}
			}
			return bResult;
		}
		public void CancelDrawing()
		{
			ResetToolDefaults();
		}
		public void MakeAllInactive(IActivatableFrame except)
		{
			// The frame passed as except keeps its state.
			CurrentPage?.MakeAllInactive(except);
		}

		public void DeselectAll()
		{
			CurrentPage?.DeselectAll();
		}

		public void SelectAll()
		{
			CurrentPage?.SelectAll();
		}
		public void EnableWpfMouseEvents(IActivatableFrame frame)
		{
			// The item number is evaluated first, and that call fills layoutPageIndex before it is
			// read as the second argument.
			DesignerItem designerItem = GetDesignerItem(GetItemNumAndPageIndex(frame, out int layoutPageIndex), layoutPageIndex);

			if (null != designerItem)
			{
				designerItem.IsDragDisabled = false;
			}
		}

		public void GetPageSize(out double width, out double height)
		{
			// Both values are zero when there are no layout pages.
			if (null == LayoutPages)
			{
				width = 0.0;
				height = 0.0;
				return;
			}

			LayoutPages.GetPageSize(out width, out height);
		}

		public void GetPageMargins(out double left, out double top, out double right, out double bottom)
		{
			// All margins are zero when there are no layout pages.
			if (null == LayoutPages)
			{
				left = 0.0;
				top = 0.0;
				right = 0.0;
				bottom = 0.0;
				return;
			}

			LayoutPages.GetPageMargins(out left, out top, out right, out bottom);
		}

		public void SetPageSize(double width, double height, double leftMargin, double topMargin, double rightMargin, double bottomMargin)
		{
			LayoutPages.SetLayoutPageSize(width, height, leftMargin, topMargin, rightMargin, bottomMargin);
			// Redraws after the page size and margins change.
			Invalidate();
		}
		#endregion

		#region LayoutDesignerControl

		/// <summary>
		/// Has no notification of its own; bindings see changes through ActivateMenuItemHeader.
		/// </summary>
		public bool ContextMenuTargetIsActive { get; private set; }

		/// <summary>
		/// Created on first access and reused afterwards, like the other commands below.
		/// </summary>
		public ICommand ToggleActiveStateCommand => _toggleActiveStateCommand ?? (_toggleActiveStateCommand = new RelayCommand(ToggleActiveState, CanToggleActiveState));

		public bool ContextMenuTargetIsMap { get; private set; }

		public DesignerItem ContextMenuTarget
		{
			get => _contextMenuTarget;
			set
			{
				// Every flag is recomputed on each set and all are notified before the Controller
				// refreshes its menu state.
				_contextMenuTarget = value;

				if (null != value)
				{
					IActivatableFrame activatableFrame = _contextMenuTarget.Content as IActivatableFrame;
					ContextMenuTargetIsActive = (null != activatableFrame) && activatableFrame.Active;
					ContextMenuTargetIsText = _contextMenuTarget.Content is ITextFrameControl;
					// A frame counts as a map only when it has a non-zero associated map window
					// handle.
					IntPtr hwnd = GetAssociatedMapWindow(_contextMenuTarget);
					ContextMenuTargetIsMap = hwnd != IntPtr.Zero;
					// Bring-to-front and send-to-back are offered for every non-null target.
					ContextMenuTargetIsSupportBringToFront = true;
					ContextMenuTargetIsSupportSendToBack = true;
					ContextMenuShowFramePropertiesItem = CurrentPage.HasSingleSelection;

                }
				else
				{
					ContextMenuTargetIsSupportSendToBack = false;
					ContextMenuTargetIsSupportBringToFront = false;
					ContextMenuTargetIsActive = false;
					ContextMenuTargetIsText = false;
					ContextMenuTargetIsMap = false;
					ContextMenuShowFramePropertiesItem = false;
				}
				OnPropertyChanged(nameof(ActivateMenuItemHeader));
				OnPropertyChanged(nameof(ContextMenuTargetIsText));
				OnPropertyChanged(nameof(ContextMenuTargetIsMap));
				OnPropertyChanged(nameof(ContextMenuTarget));
				OnPropertyChanged(nameof(ContextMenuTargetIsSupportBringToFront));
				OnPropertyChanged(nameof(ContextMenuTargetIsSupportSendToBack));
				OnPropertyChanged(nameof(ContextMenuShowFramePropertiesItem));

				Controller?.UpdateContextMenuItemState();
			}
		}

		/// <summary>
		/// For example, an active target shows the deactivate header.
		/// </summary>
		public string ActivateMenuItemHeader => !ContextMenuTargetIsActive ? Resource.Layout_Menus_Frame_Activate : Resource.Layout_Menus_Frame_Deactivate;

		private bool CanToggleActiveState(object o)
		{
			// False when the page, the Controller or the argument is missing. It is true only for
			// a DesignerItem whose content is activatable.
			if ((null == CurrentPage) || (null == Controller) || (null == o))
			{
				return false;
			}
			IActivatableFrame activatableFrame = null;
			try
			{
				if (o is DesignerItem item)
				{
					activatableFrame = item.Content as IActivatableFrame;
				}

			}
			catch (ObjectDisposedException)
			{
				// Right-clicked item was disposed.  Nothing is selected
			}
			
			return (activatableFrame != null);
		}

		public void ToggleActiveState(object o)
		{
			CurrentPage?.ToggleActiveState(o);
		}

		public ICommand AddShapeCommand => _addShapeCommand ?? (_addShapeCommand = new RelayCommand(AddShape, CanAddShape));

		private bool CanAddShape(object o)
		{
			if (null == CurrentPage)
			{
				return false;
			}
			return Controller != null;
		}

		public void AddShape(object o)
		{
			if (Controller == null)
			{
				return;
			}
			if (!CanAddShape(o))
			{
				return;
			}

			// Runs the toolbar's mouse-down handling first, with null arguments.
			ToolBarTrayOnPreviewMouseDown(null, null);
			// The argument must be non-null. Its text names a public method on this control's
			// runtime type, which is invoked with two null arguments. An unknown name does
			// nothing.
			MethodInfo mi = GetType().GetMethod(o.ToString());
			if (mi != null)
			{
				mi.Invoke(this, new object[] { null, null });
			}
		}

		public ICommand AddMapFrameCommand => _addMapFrameCommand ?? (_addMapFrameCommand = new RelayCommand(AddMapFrame, CanExecuteAddMapFrame));

		public void AddMapFrame(object o)
		{
			if (null == CurrentPage || null == Controller)
			{
				return;
			}
			// Resets tool defaults before asking the Controller to run its new-map menu command.
			ResetToolDefaults();
			Controller.RunMenuCommand(LayoutDesignerNewMapMenuId, true);
		}

		public bool CanExecuteAddMapFrame(object o)
		{
			if (null == CurrentPage || null == Controller)
			{
				return false;
			}
			// Enabled only when at least one mappable table exists.
			return Controller.GetMappableTableCount() > 0;
		}

		public ICommand AddBrowserFrameCommand => _addBrowserFrameCommand ?? (_addBrowserFrameCommand = new RelayCommand(AddBrowserFrame, CanExecuteAddBrowserFrame));

		public void AddBrowserFrame(object o)
		{
			// Only the Controller is checked here; the CanExecute method also requires a current
			// page.
			if (null == Controller)
			{
				return;
			}
			ResetToolDefaults();
			Controller.RunMenuCommand(LayoutDesignerNewBrowserMenuId, true);
		}

		public bool CanExecuteAddBrowserFrame(object o)
		{
			if (null == CurrentPage || null == Controller)
			{
				return false;
			}
			// Enabled only when at least one browseable table exists.
			return Controller.GetBrowseableTableCount() > 0;
		}

		#endregion

		#region Selected items event handling
		/// <summary>
		/// Clears doing subscription of selected items and clearing when canvas options are changed
		/// </summary>
		/// <param name="layoutPage"></param>
		private void ClearSubscriptions(LayoutPage layoutPage)
		{
			LayoutCanvas layoutCanvas = layoutPage?.LayoutCanvas;
			if (null == layoutCanvas)
			{
				return;
			}
			// Only detaches when the shared flag records an earlier subscription.
			if (!_bSubscribed)
			{ 
				return;
			}
			layoutCanvas.SelectedItems.CollectionChanged -= OnSelectedItemsChanged;
			layoutCanvas.DesignerCanvasChanged -= OnLayoutCanvasChanged;
			layoutCanvas.FrameAngleChanged -= OnLayoutCanvasFrameAngleChanged;
			_bSubscribed = false;
		}

		/// <summary>
		/// Sets doing subscription of selected items and clearing when canvas options are changed
		/// </summary>
		/// <param name="layoutPage"></param>
		private void SetSubscriptions(LayoutPage layoutPage)
		{
			LayoutCanvas layoutCanvas = layoutPage?.LayoutCanvas;
			if (null == layoutCanvas)
			{
				return;
			}
			// The guard stops the handlers from being attached twice, which would make each one
			// run twice per event.
			if (_bSubscribed)
			{
				return;
			}
			layoutCanvas.SelectedItems.CollectionChanged += OnSelectedItemsChanged;
			layoutCanvas.DesignerCanvasChanged += OnLayoutCanvasChanged;
			layoutCanvas.FrameAngleChanged += OnLayoutCanvasFrameAngleChanged;
			_bSubscribed = true;
		}
		#endregion
	}
}
