/*
 * Shows the project and its transits in a tree, and lets the user reorder transits by drag and
 * drop and rename them inline. A left mouse-down records the position and commits any open edit. A
 * move of more than 2 pixels with the button held starts dragging the selected transit. The drop
 * handlers store the project or transit under the pointer in _targetEntity, which is read after
 * DoDragDrop returns to move the transit. A second click on a selected item enters edit mode;
 * Return, focus loss or a click in the tree commit the name, and Escape restores it.
 */
using CS.BusinessLayer.Model;
using CS.UILayer;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace CableSystem.View
{
  /// <summary>
  /// Interaction logic for StructureView.xaml
  /// </summary>
  public partial class StructureView : UserControl, INotifyPropertyChanged
  {
    private bool _isInEditMode;
    private Point _lastMouseDown;
    /// <summary>
    /// Written by onTreeViewDrop while the blocking DoDragDrop call runs and read in
    /// onTreeViewMouseMove right after it returns.
    /// </summary>
    private object _targetEntity;
    /// <summary>
    /// True when the mouse-down hit an item that was already selected, so the following mouse-up
    /// turns on edit mode.
    /// </summary>
    private bool _setEditMode;
    /// <summary>
    /// The edit box captured when it became visible; cleared whenever edit mode ends.
    /// </summary>
    private TextBox _currentEditTextBox;

    public event PropertyChangedEventHandler PropertyChanged;

    public bool IsInEditMode
    {
      get => _isInEditMode;
      // Notifies on every assignment, even when the value is unchanged; leaving edit mode drops
      // the tracked box so later mouse-downs do not commit it again.
      set
      {
        _isInEditMode = value;

        if (PropertyChanged != null)
        {
          PropertyChanged(this, new PropertyChangedEventArgs("IsInEditMode"));
        }

        if (!_isInEditMode)
        {
          _currentEditTextBox = null;
        }
      }
    }

    public StructureView()
    {
      InitializeComponent();
    }

    private void onSortTransitsAsc(object sender, RoutedEventArgs e)
    {
      // The wait cursor is shown while the SortTransits setter runs and restored when it is
      // disposed.
      using (new WaitCursor())
        MainContext.Instance.Project.SortTransits = true;
    }

    private void onSortTransitsDesc(object sender, RoutedEventArgs e)
    {
      using (new WaitCursor())
        MainContext.Instance.Project.SortTransits = false;
    }

    private void onTreeViewMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.ChangedButton != MouseButton.Left)
      {
        return;
      }

      _lastMouseDown = e.GetPosition(treeView);

      // A click anywhere in the tree commits a pending rename first.
      if (_currentEditTextBox != null)
      {
        applyEditChanges(_currentEditTextBox);
      }
    }

    private void onTreeViewMouseMove(object sender, MouseEventArgs e)
    {
      // No drag starts while renaming or while the project filter is non-blank.
      if (e.LeftButton != MouseButtonState.Pressed
        || IsInEditMode
        || !String.IsNullOrWhiteSpace(MainContext.Instance.Project.Filter))
      {
        return;
      }

      Point currentPosition = e.GetPosition(treeView);
      // Movement of 2 pixels or less on both axes counts as a click: a press at (10,10) then a
      // move to (12,11) does nothing, while a move to (13,10) starts a drag.
      if ((Math.Abs(currentPosition.X - _lastMouseDown.X) <= 2)
        && (Math.Abs(currentPosition.Y - _lastMouseDown.Y) <= 2))
      {
        return;
      }

      var transit = treeView.SelectedItem as Transit;
      if (transit == null)
      {
        return;
      }

      // The drag source is the project's container, not the transit's own item.
      TreeViewItem draggedControl = GetProjectContainer(transit);
      if (draggedControl == null)
      {
        return;
      }

      // Only a completed Move continues; a COMException is logged at trace level and the drag is
      // abandoned.
      try
      {
        if (DragDrop.DoDragDrop(draggedControl, transit, DragDropEffects.Move) != DragDropEffects.Move)
        {
          return;
        }
      }
      catch (System.Runtime.InteropServices.COMException exp)
      {
        NLog.LogManager.GetCurrentClassLogger().Trace("COM Exception when D&D: {0}", exp.Message);
        return;
      }

      Project project = transit.Project;

      // A transit target gives its index; a project header, or a non-transit target, gives index
      // 0. Dragging index 3 onto index 1 calls MoveTransit(3, 1); a drop onto the transit itself
      // does nothing.
      int targetIdx = (_targetEntity != null && _targetEntity is Transit)
         ? project.Transits.IndexOf(_targetEntity as Transit)
         : 0;

      int sourceIdx = project.Transits.IndexOf(transit);

      if (sourceIdx == targetIdx)
      {
        return;
      }

      project.MoveTransit(sourceIdx, targetIdx);
    }

    /// <summary>
    /// The tree's own generator only yields root-level containers, so this returns the project's
    /// item, or null if none is generated.
    /// </summary>
    private TreeViewItem GetProjectContainer(Transit transit)
    {
      DependencyObject dependencyObject = treeView.ItemContainerGenerator.ContainerFromItem(transit.Project);
      return dependencyObject as TreeViewItem;
    }

    private void onTreeViewDrop(object sender, DragEventArgs e)
    {
      // The effect starts as None and becomes Move only on a valid header; that effect is what
      // DoDragDrop reports to onTreeViewMouseMove.
      e.Effects = DragDropEffects.None;
      e.Handled = true;

      _targetEntity = getValidDropTarget(e.OriginalSource as DependencyObject);
      if (_targetEntity != null)
      {
        e.Effects = DragDropEffects.Move;
      }
    }

    /// <summary>
    /// Drag-over feedback: an invalid target shows no-drop, while a valid one keeps the offered
    /// effect.
    /// </summary>
    private void onTreeViewCheckDropTarget(object sender, DragEventArgs e)
    {
      var target = getValidDropTarget(e.OriginalSource as DependencyObject);
      if (target == null)
      {
        e.Effects = DragDropEffects.None;
      }
      e.Handled = true;
    }

    /// <summary>
    /// Walks up from the hit element to the nearest TreeViewItem and accepts it only when its
    /// Header is a Project or a Transit.
    /// </summary>
    private object getValidDropTarget(DependencyObject target)
    {
      if (target == null)
      {
        return null;
      }

      TreeViewItem treeItem = findTreeItem(target);
      if (treeItem == null)
      {
        return null;
      }

      if ((treeItem.Header is Project) || (treeItem.Header is Transit))
      {
        return treeItem.Header;
      }
      return null;
    }

    private void onItemLBDown(object sender, MouseButtonEventArgs e)
    {
      if (IsInEditMode)
      {
        return;
      }

      var treeItem = findTreeItem(e.OriginalSource as DependencyObject);
      // Records whether the item was already selected before this click: a first click only
      // selects it, and a second click starts editing on mouse-up.
      _setEditMode = treeItem.IsSelected;
    }

    private void onItemLBUp(object sender, MouseButtonEventArgs e)
    {
      if (_setEditMode)
      {
        this.IsInEditMode = true;
        // Marking the event handled keeps the mouse-up from reaching further handlers.
        e.Handled = true;
      }
    }

    private void onItemIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      var tb = sender as TextBox;
      if (tb == null) return;
      // Focusing and selecting all text when the box appears means typing replaces the whole name.
      if (tb.IsVisible)
      {
        tb.Focus();
        tb.SelectAll();
        _currentEditTextBox = tb;
      }
    }

    private void onItemKeyDown(object sender, KeyEventArgs e)
    {
      var tb = sender as TextBox;
      if (tb == null)
      {
        return;
      }

      if (e.Key == Key.Return)
      {
        applyEditChanges(tb);
      }
      else if (e.Key == Key.Escape)
      {
        // Escape puts the transit's current name back into the box, which discards the typed text,
        // before leaving edit mode.
        var t = tb.DataContext as Transit;
        if (t != null)
        {
          tb.Text = t.Name;
        }
        IsInEditMode = false;
      }
      else if (e.Key == Key.Subtract)
      {
        e.Handled = true;
        // The numpad minus is inserted by hand. A full selection becomes "-"; otherwise the dash
        // goes in at the selection start without removing any partial selection, so "AB" with the
        // caret at 1 becomes "A-B" with the caret at 2.
        if (tb.SelectedText.Length == tb.Text.Length)
        {
          tb.Text = "-";
        }
        else
        {
          int pos = tb.SelectionStart;
          tb.Text = tb.Text.Insert(pos, "-");
          tb.SelectionStart = pos + 1;
        }
      }
    }

    private void onItemLostFocus(object sender, RoutedEventArgs e)
    {
      var tb = sender as TextBox;
      if (tb == null)
      {
        return;
      }

      applyEditChanges(tb);
    }

    /// <summary>
    /// Applies the name to whichever of transit or project is the box's DataContext, then always
    /// leaves edit mode, even when the name was rejected.
    /// </summary>
    private void applyEditChanges(TextBox tb)
    {
      applyNameToTransit(tb);
      applyNameToProject(tb);
      IsInEditMode = false;
    }

    private static TreeViewItem findTreeItem(DependencyObject source)
    {
      while ((source != null) && !(source is TreeViewItem))
      {
        source = VisualTreeHelper.GetParent(source);
      }

      return source as TreeViewItem;
    }

    private void applyNameToTransit(TextBox tb)
    {
      var t = tb.DataContext as Transit;
      if (t == null) return;
      // A rejected name shows the uniqueness error and restores the old text; an accepted one is
      // pushed to the source explicitly through the binding.
      if (!t.IsNameValid(tb.Text))
      {
        MessageBox.Show(CableSystem.Properties.Resources.ERROR_TRANSIT_NAME_UNIQUE, CableSystem.Properties.Resources.APP_TITLE,
          MessageBoxButton.OK, MessageBoxImage.Error);
        tb.Text = t.Name;
        return;
      }

      BindingExpression binding = tb.GetBindingExpression(TextBox.TextProperty);
      binding.UpdateSource();
    }

    private void applyNameToProject(TextBox tb)
    {
      var p = tb.DataContext as Project;
      if (p == null) return;
      // The project's name is provided by the computer and is not updated from the editor.
    }

    private void onKeyDownHandler(object sender, KeyEventArgs e)
    {
      if (Keyboard.Modifiers == ModifierKeys.Control)
      {
      }
    }

    private void onTreeViewSelectedChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      var ctx = this.DataContext as MainContext;
      if (ctx == null)
      {
        return;
      }

      // Selecting the project or any non-transit item sets SelectedTransit to null.
      ctx.SelectedTransit = treeView.SelectedItem as Transit;
      e.Handled = true;
    }
  }
}
