/*
 * Routes the layout designer canvas's events into frame updates, undo/redo grouping, selection
 * flags, context menus and tool switching for a LayoutControl. OnLayoutCanvasChanged receives each
 * canvas event, updates the affected frame, and then calls NotifyLayoutCanvasChanged only for the
 * event types it marks as handled. Interactive property edits are bracketed by
 * BeginFramePropertiesChangeGroup and EndFramePropertiesChangeGroup, and these must be called in
 * that order because the pair shares the pending group on UndoRedoStack and the text item held in
 * _designerItemInEditMode. A middle-button pan saves the current tool state into the _previous*
 * fields on mouse down and restores it on mouse up. The symbol, add-frame and map-activation
 * methods all act on CurrentPage, and most of them return early when it is null.
 */
namespace TeltaTro.MelsaNex.Controls.Layout
{
   using System;

   using System.Collections.Generic;
   using System.Collections.Specialized;
   using System.ComponentModel;

   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Controls.Primitives;
   using System.Windows.Input;
   using System.Windows.Media;


   using TeltaTro.MelsaNex.Base;
   using TeltaTro.MelsaNex.Controllers;
   using TeltaTro.MelsaNex.UndoRedo;
   using TeltaTro.MelsaNex.Layout;

   #region interfaces

   /// <summary>
   /// Interaction logic for LayoutControl.xaml
   /// </summary>
   public partial class LayoutControl : UserControl, ILayoutView, IFrameMovement, INotifyPropertyChanged,
      ILegendDesignerView, ILayoutCommand, IDisposable, IDesignerControl
   {
      #region LAYOUT CANVAS EVENT HANDLING

      /// <summary>
      /// Forwards the canvas's frame-angle notification to OnFrameAngleChanged without inspecting
      /// the event.
      /// </summary>
      private void OnLayoutCanvasFrameAngleChanged(object sender, DesignerItem item)
      {
         OnFrameAngleChanged(item);
      }

      private void OnLayoutCanvasChanged(object sender, DesignerCanvasEventArgs e)
      {
         // Starts out true; the cases below either keep it or clear it, and only a true value at
         // the end triggers NotifyLayoutCanvasChanged.
         bool handled = true;
         // Null when the event did not come from a DesignerItem, so every case that uses it checks
         // for null first or passes it on as is.
         var designerItem = e.OriginalSource as DesignerItem;

         switch (e.EventType)
         {
            // frame being moved
            case DesignerCanvasEventType.ItemMoved:
               // zoom control needs to be refreshed for some reason
               ZoomControl.GetBindingExpression(ZoomControl.ZoomLevelProperty)?.UpdateTarget();
               // Rebuilds the zoom controls after the zoom-level binding has been pushed back to
               // its target.
               ZoomControl.RefreshControls();
               break;

            // frame is being resized; also works for legend height changes
            case DesignerCanvasEventType.ItemResized:
            {
               // Only DesignerItemResizedEventArgs carries the new size; any other args type gives
               // a null item, and the case then does nothing except notify.
               var resizedArgs = e as DesignerItemResizedEventArgs;
               var item = resizedArgs?.Item;

               if (item != null)
               {
                  // Legends get the first chance at a resize; frame resizing and the controller
                  // notification happen only when the legend handler reports that it did not take
                  // it.
                  bool sizeHandled = HandleLegendResized(item);

                  if (sizeHandled == false)
                  {
                     if (item.Content is IFrame frame)
                     {
                        // NewSize is applied unchanged, so a 3 by 2 resize calls frame.Resize(3,
                        // 2) and then tells the controller which frame changed.
                        var newWidth = resizedArgs.NewSize.Width;
                        var newHeight = resizedArgs.NewSize.Height;
                        frame.Resize(newWidth, newHeight);
                        Controller.NotifyFrameResized(frame);
                     }
                  }
               }
            }
               break;

            // legend height change ended
            case DesignerCanvasEventType.LegendHeightChanging:
               HandleLegendHeightChanging(designerItem);
               break;

            // double click on a moveable & resizable frame (includes maps)
            case DesignerCanvasEventType.ItemDoubleClick:
               if (designerItem != null)
               {
                  if (designerItem.Content is IActivatableFrame af)
                  {
                     // double click on maps toggles map navigation
                     af.Active = !af.Active;
                     // While a map is active, dragging is turned off so that mouse gestures go to
                     // the map's navigation instead of moving the frame.
                     designerItem.IsDragDisabled = af.Active;

                     if (!af.Active)
                     {
                        // move selection rectangle back to item
                        // (this happens by default if we get to here through DesignerItem.OnMouseDoubleClick,
                        // but not if we came through here through its OnMouseDown override; we need this functionality so the
                        // user can click on a map twice quickly to open the legend wizard, and if they don't release the mouse
                        // it goes through OnMouseDown but not OnMouseDoubleClick.)
                        SetFocusToContent();
                     }
                     else
                     {
                        // Re-evaluates the menus, which for an active frame clears the layout's
                        // context menu.
                        SetDefaultLayoutContextMenu();
                     }
                  }
               }

               // Double clicks never count as a canvas change, whether or not a frame was toggled.
               handled = false;
               break;

            // The end of a legend height change, size change, move or position change marks the
            // layout as changed.
            case DesignerCanvasEventType.LegendHeightChangeEnded:
            case DesignerCanvasEventType.SizeChangeEnded:
            case DesignerCanvasEventType.MoveEnded:
            case DesignerCanvasEventType.PositionChangeEnded:
               handled = true;
               break;
            // begining of frame properties change group
            case DesignerCanvasEventType.PropertiesChanging:
               // Opens an undo group named after the kind of change; the change itself is recorded
               // later by PropertiesChanged.
               BeginFramePropertiesChangeGroup( e.PropertyChangingType);
               handled = false;
               break;
            // sent after a frame's properties have been changed but before the group is ready to be finalized
            case DesignerCanvasEventType.PropertiesChanged:
               AddFramePropertiesActionToUndoRedoStack( designerItem, e.PropertyChangingType);
               // The change is reported now only when no undo group is pending; otherwise the
               // report waits for PropertiesChangeEnded, which closes the group.
               if( UndoRedoStack != null && UndoRedoStack.IsActionGroupPending == true)
               {
                  handled = false;
               }
               break;

            // end of frame properties change group
            case DesignerCanvasEventType.PropertiesChangeEnded:
               // Commits the pending group, so the layout counts as changed.
               EndFramePropertiesChangeGroup( false);
               handled = true;
               break;

            // cancellation of non-create frame properties change
            case DesignerCanvasEventType.PropertiesChangeCancelled:
               // Cancels the pending group; nothing is reported because the change was abandoned.
               EndFramePropertiesChangeGroup( true);
               handled = false;
               break;

               // ReSharper disable once RedundantCaseLabel
            case DesignerCanvasEventType.None:
            // ReSharper disable once RedundantCaseLabel
            case DesignerCanvasEventType.SizeChanging:
            // ReSharper disable once RedundantCaseLabel
            case DesignerCanvasEventType.MoveStarted:
            // ReSharper disable once RedundantCaseLabel
            case DesignerCanvasEventType.PositionChangeStarted:
            // The labels listed above, and any other event type, are ignored and do not count as a
            // change.
            default:
               handled = false;
               break;
         }

         if (handled)
         {
            NotifyLayoutCanvasChanged();
         }
      }

      /// <summary>
      /// Builds a new, unpushed undo group whose name comes from the kind of property change, for
      /// callers that manage the group's lifetime themselves.
      /// </summary>
      public UndoRedoActionGroup CreateUndoGroup( DesignerCanvasPropertyChangingType propertyChangingType)
      {
         return new UndoRedoActionGroup( GetPropertyChangingName( propertyChangingType));
      }

      /// <summary>
      /// Finishes a group from CreateUndoGroup: it is pushed onto the stack when kept and emptied
      /// when cancelled, and then the controller refreshes the undo/redo buttons.
      /// </summary>
      public void DestroyUndoGroup( UndoRedoActionGroup undoGroup, bool cancel)
      {
         if( cancel == false)
         {
            UndoRedoStack?.Push( undoGroup);
         }
         else
         {
            undoGroup.Clear();
         }

         Controller?.UpdateUndoRedoEnabledState();
      }

      #endregion LAYOUT CANVAS EVENT HANDLING

      #region undo redo group handling

      // when we are drag/moving or otherwise working with interactive property changes
      // we need an undo redo action *group* so we need to begin and end groups appropriately
      public void BeginFramePropertiesChangeGroup( DesignerCanvasPropertyChangingType propertyChangingType)
      {
         // need to turn off text editing to get proper undo redo
         if( propertyChangingType != DesignerCanvasPropertyChangingType.ZIndex && HasTextFrameInEditMode())
         {
            // Keeps the item whose text editing was switched off, so that
            // EndFramePropertiesChangeGroup can restore it; a z-order change leaves editing
            // running.
            _designerItemInEditMode = DisableTextEditing();
         }
         UndoRedoStack?.BeginActionGroup( GetPropertyChangingName( propertyChangingType));
      }

      /// <summary>
      /// Must follow BeginFramePropertiesChangeGroup: it commits or cancels the pending group,
      /// refreshes undo/redo state, and restores any text editing that Begin suspended.
      /// </summary>
      public void EndFramePropertiesChangeGroup( bool cancel)
      {
         if( cancel)
         {
            UndoRedoStack?.CancelActionGroup();
         }
         else
         {
            UndoRedoStack?.EndActionGroup();
         }

         Controller?.UpdateUndoRedoEnabledState();

         // Editing is restored only after the group has closed, and the field is cleared so that a
         // later group does not restore the same item twice.
         if( _designerItemInEditMode != null)
         {
            RestoreTextEditing( _designerItemInEditMode);
            _designerItemInEditMode = null;
         }
      }

      #endregion undo redo group handling

      /// <summary>
      /// Called when a button IsEnabled property changes.  Adjusts the opacity to match the enabled state
      /// </summary>
      internal void button_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         // Only Button senders are handled; any other sender is ignored.
         var button = sender as Button;
         if (button != null)
         {
            // Enabled buttons are fully opaque and disabled ones drop to 0.4.
            button.Opacity = button.IsEnabled ? 1 : 0.4;
         }
      }

      #region selection change handling
      /// <summary>
      /// Recomputes every selection-dependent flag from the page's current selection, then
      /// refreshes the context menu and notifies the controller; it does nothing while no page is
      /// loaded.
      /// </summary>
      private void OnSelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         if (CurrentPage == null)
         {
            return;
         }

         // clear out all selection info
         var selectionState = LayoutPage.SelectionState.Empty;

         // now determine what the new state is
         if (!CurrentPage.HasSelection)
         {
            // With nothing selected, every activatable frame is deactivated (null excludes none)
            // and the flags below all come out false because the state stays Empty.
            MakeAllInactive(null);
            ContextMenuTarget = null;
            IsOnlyRotatableFramesSelected = false;
         }
         else 
         {
            // Combines the frame types present in the selection into one flag set and also reports
            // whether only rotatable frames are selected.
            selectionState = CurrentPage.GetSelectionState(out var hasRotatableFramesOnly);

            // Set only for a single selection here, but SetDefaultLayoutContextMenu below resets
            // it to the first selected item whenever there is a selection and no frame is active.
            ContextMenuTarget = CurrentPage.HasSingleSelection ? CurrentPage.FirstSelectedItem : null;
            IsOnlyRotatableFramesSelected = hasRotatableFramesOnly;
         }

         IsSymbolFrameSelected = selectionState.HasFlag(LayoutPage.SelectionState.HasSymbolFrames);
         IsTextFrameSelected = selectionState.HasFlag(LayoutPage.SelectionState.HasTextFrames);
         IsMapFrameSelected = selectionState.HasFlag(LayoutPage.SelectionState.HasMapFrames);
         IsShapeFrameSelected = selectionState.HasFlag(LayoutPage.SelectionState.HasShapeFrames);
         IsLineFrameSelected = selectionState.HasFlag(LayoutPage.SelectionState.HasLineFrames);
         // Both frame frames and empty frames count as frame selection.
         IsFrameFrameSelected = 
            selectionState.HasFlag(LayoutPage.SelectionState.HasFrameFrames) ||
            selectionState.HasFlag(LayoutPage.SelectionState.HasEmptyFrames);
         // Combines text, shape, line, frame and symbol selection; the map flag is not part of it.
         IsAnyFrameSelected = IsTextFrameSelected || IsShapeFrameSelected || IsLineFrameSelected || IsFrameFrameSelected || IsSymbolFrameSelected;
         CanSnapToVertGuideline = CurrentPage.CanSnapToVertGuideline();
         CanSnapToHorizGuideline = CurrentPage.CanSnapToHorizGuideline();
         UpdateTextLineSpacing();
         UpdateTextAlignment();

         SetDefaultLayoutContextMenu();

         Controller.NotifySelectionChanged();
      }

      public void EvaluateIsTextFrameSelected()
      {
         // Refreshes only the text-frame flag, by asking directly for selected text frames instead
         // of going through the selection state.
         IsTextFrameSelected = HasSelectedTextFrames();
      }

      #endregion selection changed handling

      /// <summary>
      /// Picks the layout's context menu in priority order: none while a frame is active, the frame
      /// menu for a selection, otherwise the canvas menu. When the GUI is disabled or a menu is
      /// missing, the current menu is left as it is.
      /// </summary>
      private void SetDefaultLayoutContextMenu()
      {
         if (CurrentPage == null)
         {
            return;
         }

         bool setCanvasContextMenu = true;

         // maps have their own context menu rules
         if (GetActiveFrame() != null)
         {
            // An active frame, such as a navigating map, shows no layout menu at all.
            Layout.ContextMenu = null;
            return;
         }

         // selected item gets context menu
         if (CurrentPage.HasSelection)
         {
            var item = CurrentPage.FirstSelectedItem;
            if (item != null)
            {
               ContextMenuTarget = item;
               // The frame menu is anchored to the first selected item and opens at the mouse
               // position.
               var contextMenu = LayoutContextMenus.FrameContextMenu;
               if (contextMenu != null && !_bDisableGui)
               {
                  contextMenu.PlacementTarget = item;
                  contextMenu.Placement = PlacementMode.Mouse;
                  ContextMenuService.SetPlacement(item, PlacementMode.Mouse);
                  Layout.ContextMenu = contextMenu;
                  // Set here, so the canvas menu below is used only when the frame menu could not
                  // be set.
                  setCanvasContextMenu = false;
               }
            }
         }

         if (setCanvasContextMenu)
         {
            var contextMenu = LayoutContextMenus.CanvasContextMenu;
            if (contextMenu != null && !_bDisableGui)
            {
               contextMenu.Placement = PlacementMode.Mouse;
               ContextMenuService.SetPlacement(CurrentPage.LayoutCanvas, PlacementMode.Mouse);
               Layout.ContextMenu = contextMenu;
            }
         }
      }

      /// <summary>
      /// Opens the thumbnail menu at the mouse point over the clicked element; when there is no
      /// element or the menu has no items, the click is marked handled so that nothing else acts on
      /// it.
      /// </summary>
      public void RightClickOnThumbnailList(object sender, MouseButtonEventArgs e)
      {
         var contextMenu = LayoutContextMenus.ThumbnailContextMenu;
         if (contextMenu != null && !_bDisableGui)
         {
            var item = e.OriginalSource as UIElement;
            if (item != null && contextMenu.Items.Count > 0)
            {
               contextMenu.PlacementTarget = item;
               contextMenu.Placement = PlacementMode.MousePoint;
               ContextMenuService.SetPlacement(item, PlacementMode.MousePoint);
               contextMenu.IsOpen = true;
            }
            else
            {
               // This runs only when a menu exists and the GUI is enabled; otherwise the event is
               // left untouched.
               e.Handled = true;
            }
         }
      }

      #region input event handling

      /// <summary>
      /// Calls the base handler first and then lets the current page handle the left press.
      /// </summary>
      protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
      {
         base.OnPreviewMouseLeftButtonDown(e);
         CurrentPage?.HandlePreviewMouseLeftButtonDown(e);
      }

      /// <summary>
      /// Returns true only for the four arrow keys, and only while the current page has an active
      /// map frame; any other key, or a missing page, gives false.
      /// </summary>
      private bool MapFrameWantsArrowKey( Key key)
      {
         bool wantsArrowKey = false;
         if( CurrentPage?.HasActiveMapFrame == true)
         {
            switch( key)
            {
               case Key.Left:
               case Key.Right:
               case Key.Up:
               case Key.Down:
                  wantsArrowKey = true;
                  break;

               default:
                  break;
            }
         }
         return wantsArrowKey;
      }

      protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
      {
         base.OnPreviewMouseDown(e);

         if( e.ChangedButton == MouseButton.Middle)
         {
            // The tool state is saved before switching to pan, because SetPanTool changes the
            // canvas tool that SaveCurrentToolState reads.
            SaveCurrentToolState();
            CurrentPage?.SetPanTool();
         }
      }

      /// <summary>
      /// Reports a mouse-up on a frame to the controller, ends a middle-button pan, and only then
      /// calls the base handler.
      /// </summary>
      protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
      {
         // send notification that frame has finished moving
         var originalSource = e.OriginalSource as Visual;
         // Walks up from the element that was hit to its DesignerItem, so a release over any child
         // of a frame is reported for that frame.
         var designerItem = MiVisualTreeHelper.FindParent<DesignerItem>( originalSource);
         if( designerItem != null)
         {
            if( designerItem.Content is IFrame frame)
            {
               Controller.NotifyFrameMouseUp(frame);
            }
         }

         if( e.ChangedButton == MouseButton.Middle)
         {
            EndMiddleButtonPan();
         }

         base.OnPreviewMouseUp(e);
      }

      /// <summary>
      /// Ends a pan that was started by the middle button: it restores the saved tool and clears
      /// the saved cursor, and it does nothing unless the canvas is still in pan mode.
      /// </summary>
      private void EndMiddleButtonPan()
      {
         if (CurrentPage?.LayoutCanvas == null)
         {
            return;
         }

         if (!CurrentPage.LayoutCanvas.IsPanMode)
         {
            return;
         }

         // Runs before _previousCursor is cleared below, because SetPreviousTool checks that
         // cursor to decide whether to restore the text tool.
         SetPreviousTool();

         // When the pointer has left the canvas, the canvas's override cursor is saved and the
         // global override is cleared so that the pan cursor does not stay in place.
         if (!CurrentPage.LayoutCanvas.IsMouseOver)
         {
            CurrentPage.LayoutCanvas.SaveOverrideCursor();
            Mouse.OverrideCursor = null;
         }

         _previousCursor = null;
      }

      /// <summary>
      /// Takes a snapshot of the override cursor and the canvas tool, draw mode, symbol mode,
      /// empty-frame mode and shape option for SetPreviousTool; the canvas fields keep their
      /// earlier values when no canvas exists.
      /// </summary>
      private void SaveCurrentToolState()
      {
         _previousCursor = Mouse.OverrideCursor;

         if (CurrentPage?.LayoutCanvas != null)
         {
            _previousTool = CurrentPage.LayoutCanvas.CurrentTool;
            _previousDrawModeOn = CurrentPage.LayoutCanvas.DrawModeOn;
            _previousSymbolMode = CurrentPage.LayoutCanvas.SymbolMode;
            _previousAddingNewEmptyFrame = CurrentPage.LayoutCanvas.AddingNewEmptyFrame;

            if (CurrentPage.LayoutCanvas.CanvasShape != null)
            {
               _previousShapeDrawOptions = CurrentPage.LayoutCanvas.CanvasShape.ShapeDrawOption;
            }
         }
      }

      /// <summary>
      /// Restores the tool saved by SaveCurrentToolState. A named tool restores only that tool, and
      /// a saved None restores the canvas settings and then picks draw mode, the empty-frame tool,
      /// the text tool or the defaults, in that order.
      /// </summary>
      private void SetPreviousTool()
      {
         if (CurrentPage != null)
         {
            if (_previousTool != DesignerCanvas.Tool.None)
            {
               switch (_previousTool)
               {
                  case DesignerCanvas.Tool.ZoomIn:
                     CurrentPage.SetZoomInTool();
                     break;

                  case DesignerCanvas.Tool.ZoomOut:
                     CurrentPage.SetZoomOutTool();
                     break;

                  case DesignerCanvas.Tool.Pan:
                     CurrentPage.SetPanTool();
                     break;

                  default:
                     // Only ZoomIn, ZoomOut and Pan are expected here; any other non-None tool
                     // throws.
                     throw new ArgumentOutOfRangeException();
               }
            }
            else
            {
               if (CurrentPage.LayoutCanvas != null)
               {
                  // Here _previousTool is None, so this resets the canvas tool to None before the
                  // mode-specific restores below.
                  CurrentPage.LayoutCanvas.CurrentTool = _previousTool;
                  CurrentPage.LayoutCanvas.SymbolMode = _previousSymbolMode;

                  if (CurrentPage.LayoutCanvas.CanvasShape != null)
                  {
                     CurrentPage.LayoutCanvas.CanvasShape.ShapeDrawOption = _previousShapeDrawOptions;
                  }
               }

               if (_previousDrawModeOn == true && CurrentPage.LayoutCanvas?.CanvasShape != null)
               {
                  // Draw mode is restored with a fresh shape instance created from the current
                  // shape, and not with the shape object that was active before the pan.
                  CurrentPage.LayoutCanvas.CanvasShape =
                     CurrentPage.LayoutCanvas.CanvasShape.CreateInstance(Controller);
                  CurrentPage.TurnDrawModeOn();
               }
               else if (_previousAddingNewEmptyFrame == true)
               {
                  CurrentPage.SetEmptyFrameTool();
               }
               // ReSharper disable once PossibleUnintendedReferenceComparison
               else if (_previousCursor == Cursors.IBeam)
               {
                  CurrentPage.SetInsertTextTool();
               }
               else
               {
                  CurrentPage?.ResetToolDefaults();
               }
            }
         }
      }

      #endregion input event handling

      /// <summary>
      /// In the thumbnail list, PageUp and PageDown are replayed as Up and Down key presses on the
      /// focused element. Home, End and the arrow keys fall through unhandled without reaching the
      /// controller, and every other key goes to the controller.
      /// </summary>
      protected void PageThumbnailPreviewKeyDown(object sender, KeyEventArgs e)
      {
         switch (e.Key)
         {
            case Key.PageUp:
               // The new event carries timestamp 0 and is raised as a KeyDown on the focused
               // element, so the list moves by one item.
               Keyboard.FocusedElement.RaiseEvent(new KeyEventArgs(e.KeyboardDevice, e.InputSource, 0,
                  Key.Up)
               { RoutedEvent = Keyboard.KeyDownEvent });
               // Marked handled so that the original page key goes no further.
               e.Handled = true;
               break;

            case Key.PageDown:
               Keyboard.FocusedElement.RaiseEvent(new KeyEventArgs(e.KeyboardDevice, e.InputSource, 0,
                  Key.Down)
               { RoutedEvent = Keyboard.KeyDownEvent });
               e.Handled = true;
               break;

            case Key.Home:
            case Key.End:
            case Key.Up:
            case Key.Down:
               // dummy handler to eat up and down arrow keys
               break;

            default:

               Controller.NotifyKeyDown(e);
               break;
         }
      }

      /// <summary>
      /// Forwards key presses to the controller only when the control, the canvas or an element
      /// containing a canvas has focus, or when an active map wants an arrow key. After that, a
      /// frame under the key event's source is reported as pressed in every case.
      /// </summary>
      protected override void OnPreviewKeyDown(KeyEventArgs e)
      {
         // only process keyboard presses that have occurred when a control is focused, or a map has focus
         // this keeps us from processing keyboard commands when we are editing map label text
         var focusedElement = Keyboard.FocusedElement;
         if (focusedElement is LayoutControl ||
            focusedElement is LayoutCanvas ||
            MiVisualTreeHelper.FindChild<LayoutCanvas>(focusedElement as DependencyObject) != null ||
            MapFrameWantsArrowKey(e.Key))
         {
            Controller.NotifyKeyDown(e);
         }

         // if the keydown occurred while a frame was selected, make that item the firs selected item in the layout
         var originalSource = e.OriginalSource as Visual;
         var designerItem = MiVisualTreeHelper.FindParent<DesignerItem>(originalSource);
         if (designerItem != null)
         {
            if (designerItem.Content is IFrame frame)
            {
               // Reported as a frame mouse-down, so a key press on a frame goes through the same
               // path as clicking it.
               Controller.NotifyFrameMouseDown(frame);
            }
         }

         base.OnPreviewKeyDown(e);
      }
      #region add/update symbol item execute logic

      /// <summary>
      /// Looks up the item by number and page index and passes it on; an item that is not found
      /// gives false through the null check in the overload below.
      /// </summary>
      public bool UpdateSymbolItem(int itemNum, int layoutPageIndex, SymbolProperties oldSymbolProperties,
         SymbolProperties newSymbolProperties, string name, double centerX, double centerY, bool addToUndoRedoStack)
      {
         var designerItem = GetDesignerItem(itemNum, layoutPageIndex);
         return UpdateSymbolItem(oldSymbolProperties, newSymbolProperties, designerItem, 
            name, centerX, centerY, addToUndoRedoStack);
      }

      /// <summary>
      /// Applies new symbol properties to a symbol frame, keeping it centred on (centerX, centerY),
      /// and records an undo action first when asked to. It returns false for a missing page, item
      /// or properties, for a non-symbol item, or when no drawing is produced.
      /// </summary>
      private bool UpdateSymbolItem(SymbolProperties oldSymbolProperties, SymbolProperties newSymbolProperties, 
         DesignerItem designerItem, string name, double centerX, double centerY, bool addToUndoRedoStack)
      {
         if (CurrentPage == null || designerItem == null || 
             oldSymbolProperties == null || newSymbolProperties == null)
         {
            return false;
         }

         if (!(designerItem.Content is ISymbolFrameControl symbol))
         {
            return false;
         }

         GetItemProperties(designerItem, out var layoutFrameProperties);

         if( addToUndoRedoStack)
         {
            // The undo action captures the old symbol properties and frame properties before
            // anything is changed, so an undo restores the state from before the update.
            AddFramePropertiesActionToUndoRedoStack( designerItem, 
               DesignerCanvasPropertyChangingType.None, layoutFrameProperties, oldSymbolProperties);
         }

         // Computed before symbol.Properties is overwritten below; later it decides whether the
         // canvas change is reported.
         var drawingChanged = !symbol.Properties.Equals(newSymbolProperties);

         SwatchDrawing swatchDrawing = null;
         int drawingWidth = 0;
         int drawingHeight = 0;
         if (Controller.GetSymbolDrawing(newSymbolProperties, ref swatchDrawing, ref drawingWidth, ref drawingHeight))
         {
            if (swatchDrawing != null)
            {
               // The drawing's pixel size is converted to inches because page positions and sizes
               // are in inches.
               var width = WpfHelper.WpfPixelsToInches(drawingWidth);
               var height = WpfHelper.WpfPixelsToInches(drawingHeight);

               // Converts the centre to the top-left corner: a 2-inch-wide drawing centred at x =
               // 5 is placed at x = 4.
               var layoutPageCoordX = centerX - (width / 2);
               var layoutPageCoordY = centerY - (height / 2);

               symbol.Properties = newSymbolProperties;
               symbol.SymbolWidth = drawingWidth;
               symbol.SymbolHeight = drawingHeight;
               symbol.SymbolDrawing = swatchDrawing;
               if (name != null)
               {
                  designerItem.ItemName = name;
               }

               // The && short-circuits, so the size is not applied when positioning fails, and the
               // method then returns false.
               var success = CurrentPage.SetItemPosition(designerItem, layoutPageCoordX, layoutPageCoordY) &&
                     SetDesignerItemSize(designerItem, width, height);
               if (drawingChanged)
               {
                  NotifyLayoutCanvasChanged();
               }

               return success;
            }
            return false;
         }
         return false;
      }

      /// <summary>
      /// Keeps a symbol frame centred on its current centre while it changes symbols; it returns
      /// false for non-symbol content or when the centre cannot be read.
      /// </summary>
      public bool UpdateSymbolItem(DesignerItem item,
         SymbolProperties oldSymbolProperties,
         SymbolProperties newSymbolProperties, bool addToUndoRedoStack)
      {
         var ret = false;

         if (item.Content is ISymbolFrameControl &&
             GetDesignerItemCenterPosition(item, out var layoutPageCoordX, out var layoutPageCoordY))
         {
            ret = UpdateSymbolItem(oldSymbolProperties, newSymbolProperties, item, 
               null, layoutPageCoordX, layoutPageCoordY, addToUndoRedoStack);
         }

         return ret;
      }

      /// <summary>
      /// Applies one set of symbol properties to every symbol frame in the list inside a single
      /// undo group, so the whole batch undoes in one step; items that are not symbols are skipped.
      /// </summary>
      private void UpdateSymbolItems(IReadOnlyCollection<DesignerItem> list, SymbolProperties newSymbolProperties)
      {
         if (list == null || list.Count < 1)
         {
            return;
         }

         BeginFramePropertiesChangeGroup( DesignerCanvasPropertyChangingType.None);

         foreach (var designerItem in list)
         {
            if (designerItem.Content is ISymbolFrameControl frameInfo)
            {
               var oldSymbolProperties = frameInfo.Properties;
               // Each item records its own undo action (true) into the group that is open around
               // this loop.
               UpdateSymbolItem(designerItem, oldSymbolProperties, newSymbolProperties, true);
            }
         }

         EndFramePropertiesChangeGroup( false);
      }
      #endregion add/update symbol item execute logic

      /// <summary>
      /// Opens the symbol dialog with the frame's current properties passed by ref; the dialog may
      /// replace the object, and a confirmed SymbolProperties result is applied and made the
      /// current symbol.
      /// </summary>
      private void ShowSymbolStyleDialog(DesignerItem designerItem)
      {
         if (designerItem?.Content is ISymbolFrameControl symbol)
         {
            var oldSymbolProperties = symbol.Properties;
            object oldSymbolPropertiesObj = oldSymbolProperties;
            if (Controller.ShowSymbolDialog(ref oldSymbolPropertiesObj, true))
            {
               if (oldSymbolPropertiesObj is SymbolProperties symbolProperties &&
                   symbolProperties != null)
               {
                  // The single item goes through UpdateSymbolItems so that the change is recorded
                  // as one undo group.
                  var list = new List<DesignerItem> { designerItem };
                  UpdateSymbolItems(list, symbolProperties);
                  Controller.SetCurrentSymbol(symbolProperties);
               }
            }
            }
      }

      #region labels

      protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
      {
         // With the GUI disabled, the double click is swallowed and no frame handler runs.
         if (_bDisableGui)
         {
            e.Handled = true;
            return;
         }
         var originalSource = e.OriginalSource as Visual;
         var designerItem = MiVisualTreeHelper.FindParent<DesignerItem>(originalSource);
         HandleMouseDoubleClick(designerItem);
      }

      /// <summary>
      /// Dispatches a double click by content type: text and shape frames go to the page, a symbol
      /// opens its dialog only when it is the single selected item, and legends and images have
      /// their own handlers. Any IFrame content is then also reported to the controller.
      /// </summary>
      private void HandleMouseDoubleClick(DesignerItem designerItem)
      {
         if (designerItem != null && CurrentPage != null)
         {
            if (designerItem.Content is ITextFrameControl)
            {
               CurrentPage.HandleTextFrameDoubleClick(designerItem);
            }
            else if (designerItem.Content is IShapeFrameControl)
            {
               CurrentPage.HandleShapeFrameDoubleClick(designerItem);
            }
            else if (designerItem.Content is ISymbolFrameControl)
            {
               if (CurrentPage.HasSingleSelection && designerItem.IsSelected)
               {
                  ShowSymbolStyleDialog(designerItem);
               }
            }
            else if (designerItem.Content is LegendControl)
            {
               OnLegendMouseDoubleClick(designerItem);
            }
            else if (designerItem.Content is ImageFrameControl)
            {
               OnImageMouseDoubleClick(designerItem);
            }

            if (designerItem.Content is IFrame frame)
            {
               Controller?.NotifyFrameMouseDoubleClicked(frame);
            }
         }
      }

      #endregion labels

      /// <summary>
      /// Builds page coordinates from the given box and names the frame with the resource's default
      /// empty-frame text; unlike the overloads below, it catches no exceptions, so it requires a
      /// current page.
      /// </summary>
      public IFrame AddEmptyFrame( double x, double y, double width, double height, int zIndex = DefaultZindex)
      {
         var layoutFrameProperties = new LayoutFrameProperties( CurrentPage.MinCoordInches)
         {
            X1 = x,
            Y1 = y,
            Width = width,
            Height = height,
            ZIndex = zIndex,
            Name = miui.Properties.Resources.Layout_EmptyFrame_DefaultText
         };
         return AddEmptyFrame( layoutFrameProperties);
         }

      /// <summary>
      /// Any exception while building or adding the map, including one from a missing page, is
      /// caught, and the method then returns null.
      /// </summary>
      public IActivatableFrame AddMapFrame(IntPtr srcWinId, double x, double y, double width, double height, int zIndex = DefaultZindex)
      {
         IActivatableFrame mapFrame = null;
         try
         {
            var layoutFrameProperties = new LayoutFrameProperties( CurrentPage.MinCoordInches)
            {
               X1 = x,
               Y1 = y,
               Width = width,
               Height = height,
               ZIndex = zIndex,
            };
            mapFrame = AddMapFrame(srcWinId, layoutFrameProperties);
         }
         catch(Exception)
         {
            // Eat any exceptions.  This is called externally.
         }

         return mapFrame;
      }

      /// <summary>
      /// Same pattern as AddMapFrame: any exception gives a null result instead of reaching the
      /// caller.
      /// </summary>
      public IActivatableFrame AddFrame(UserControl userControl, double x, double y, double width, double height, int zIndex = DefaultZindex)
      {
         IActivatableFrame frame = null;
         try
         {
            var layoutFrameProperties = new LayoutFrameProperties( CurrentPage.MinCoordInches)
            {
               X1 = x,
               Y1 = y,
               Width = width,
               Height = height,
               ZIndex = zIndex,
            };
            frame = AddFrame(userControl, layoutFrameProperties);
         }
         catch(Exception)
         {
         }

         return frame;
      }

      /// <summary>
      /// Passes false as the last argument of the inner AddTextFrame; any exception gives false.
      /// </summary>
      public bool AddTextFrame(ITextFrameControl textFrame, double x, double y, double width, double height, bool isUiCreated, int zIndex = DefaultZindex)
      {
         bool result = false;

         try
         {
            var layoutFrameProperties = new LayoutFrameProperties( CurrentPage.MinCoordInches)
            {
               X1 = x,
               Y1 = y,
               Width = width,
               Height = height,
               ZIndex = zIndex,
            };

            result = AddTextFrame(textFrame, layoutFrameProperties, isUiCreated, false);
         }
         catch(Exception)
         {
         }

         return result;
      }

      /// <summary>
      /// Any exception while adding the image frame gives false.
      /// </summary>
      public bool AddImageFrame(ImageFrameControl imageFrameControl, double x, double y, double width, double height, int zIndex = DefaultZindex)
      {
         bool result = false;

         try
         {
            var layoutFrameProperties = new LayoutFrameProperties( CurrentPage.MinCoordInches)
            {
               X1 = x,
               Y1 = y,
               Width = width,
               Height = height,
               ZIndex = zIndex,
            };

         result = AddImageFrame(imageFrameControl, layoutFrameProperties);
         }
         catch(Exception)
         {
         }

         return result;
      }

      #region Active Frame handling

      /// <summary>
      /// Handles a map's activation change before it takes effect. On activation it syncs the page
      /// number, saves the frame's z-index and raises it to the top; on deactivation it puts the
      /// saved z-index back.
      /// </summary>
      private void OnFrameActivating(object sender, FrameActivatingEventArgs e)
      {
         // only applies now to maps
         if (sender is IActivatableFrame af)
         {
            if (e.Activating)
            {
               // we need to restore the map's Z-index when it is *about to become* active,
               // because its Z-index is set to top when it becomes active
               if (af.Active == false)
               {
                  // sync the window's page number to ours here
                  var pageNumber = Controller?.GetPageNumberForWindow(af.FrameWin);
                  // Changes PageNumber only when the controller returns a page for the frame's
                  // window and that page differs from the current one.
                  if (pageNumber.HasValue && this.PageNumber != pageNumber.Value)
                  {
                     this.PageNumber = pageNumber.Value;
                  }

                  af.NormalZIndex = GetFrameZIndex(af);
                  MoveFrameToZTop( af);
               }
            }
            else
            {
               // restore the map Z-index before the map becomes inactive
               if (af.Active == true)
               {
                  MoveFrameToZIndex(af, af.NormalZIndex);
               }
            }
         }
      }

      /// <summary>
      /// Handles a map's change once it is done: an activated map resets the tools and deactivates
      /// every other frame; then dragging, the border, the front window and the context menu are
      /// updated to match.
      /// </summary>
      private void OnFrameActivated(object sender, EventArgs e)
      {
         // only applies now to maps
         if (sender is IActivatableFrame af)
         {
            if (af.Active)
            {
               ResetToolDefaults();
               MakeAllInactive(af);
            }

            var designerItem = MiVisualTreeHelper.FindParent<DesignerItem>(af as Visual);
            if (designerItem != null)
            {
               // Matches the double-click path: a frame cannot be dragged while active and its
               // border is hidden.
               designerItem.IsDragDisabled = af.Active;
               designerItem.ShowBorder(!af.Active);
            }

            Controller.SetFrontWindow( af, af.Active, true);
            SetDefaultLayoutContextMenu();
         }
      }

      #endregion Active Frame handling

      /// <summary>
      /// Swaps the content of an existing frame for a new map frame. It returns null when there is
      /// no controller, the frame id is not valid, the replacement fails, or construction throws a
      /// SystemException; in those failure cases the new control is disposed.
      /// </summary>
      public IActivatableFrame ReplaceWithMap(int frameId, int layoutPageIndex, IntPtr srcWinId, double width, double height)
      {
         if (Controller == null || !ValidFrameId(frameId, layoutPageIndex))
         {
            return null;
         }

         MapFrameControl mapFrame = null;
         try
         {
            mapFrame = new MapFrameControl(Controller, srcWinId, width, height);

            if (ReplaceFrameContent(frameId, layoutPageIndex, mapFrame))
            {
               // give the map frame time to size itself
               this.UpdateLayout();

               mapFrame.Active = false;
               mapFrame.Activating += OnFrameActivating;
               mapFrame.Activated += OnFrameActivated;
            }
            else
            {
               DisposeContent(mapFrame);
               mapFrame = null;
            }

            return mapFrame;
         }
         catch (SystemException)
         {
            // mapFrame is still null here when the constructor itself threw.
            DisposeContent(mapFrame);
            return null;
         }
      }
   }
   #endregion interfaces
}
