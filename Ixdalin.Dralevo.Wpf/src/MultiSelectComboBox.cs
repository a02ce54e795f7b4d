using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Primitives = System.Windows.Controls.Primitives;

namespace Ixdalin.Dralevo.Wpf.Controls
{
  /// <summary>
  ///   A two way control representing a drop-down button that lists all selectable items.
  ///   The drop-down list includes a container to display all selected items.
  ///   The drop-down list can be closed either by clicking in the list or by clicking on the button itself. Alternatively, the button shows a close button (own design).
  /// </summary>
  public partial class MultiSelectComboBox : UserControl
  {
    /// <summary>
    /// Re-entrancy guard shared by every selection path. While one path copies the selection
    /// between the ListBox and SelectedItems, the SelectionChanged, CollectionChanged and property
    /// callbacks it triggers return early instead of looping. Each path resets it in a finally
    /// block.
    /// </summary>
    private bool isHandlingSelectionChanged;

    // Unsubscribed and resubscribed on every DP change (Survives SelectedItems being replaced with a new observable collection).
    private INotifyCollectionChanged previousSelectedItemsCollection;

    public static readonly DependencyProperty ItemsSourceProperty =
      DependencyProperty.Register(
        "ItemsSource",
        typeof(IEnumerable),
        typeof(MultiSelectComboBox),
        new PropertyMetadata(null, OnItemsSourceChanged));

    public static readonly DependencyProperty ThemeBackgroundProperty =
      DependencyProperty.Register(
        nameof(ThemeBackground),
        typeof(ThemeBackground),
        typeof(MultiSelectComboBox),
        new PropertyMetadata(ThemeBackground.Primary, Theming.OnThemeBackgroundChanged));

    public static readonly DependencyProperty ItemTemplateProperty =
      DependencyProperty.Register(
        nameof(ItemTemplate),
        typeof(DataTemplate),
        typeof(MultiSelectComboBox),
        new PropertyMetadata(null, OnItemTemplateChanged));

    /// <summary>
    /// Binds two-way by default, so a new List&lt;object&gt; set through SetCurrentValue in the
    /// handlers flows back to the consumer's source property.
    /// </summary>
    public static readonly DependencyProperty SelectedItemsProperty =
      DependencyProperty.Register(
        nameof(SelectedItems),
        typeof(IEnumerable),
        typeof(MultiSelectComboBox),
        new FrameworkPropertyMetadata(
          defaultValue: null,
          flags: FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
          propertyChangedCallback: OnSelectedItemsChanged));

    /// <summary>
    /// The summary reads this property by reflection from each selected item. An item without it
    /// adds an empty string to the summary.
    /// </summary>
    public static readonly DependencyProperty DisplayMemberPathProperty =
      DependencyProperty.Register(
        nameof(DisplayMemberPath),
        typeof(string),
        typeof(MultiSelectComboBox),
        new PropertyMetadata("Name"));

    public MultiSelectComboBox()
    {
      this.InitializeComponent();

      // ListBox.SelectionChanged is wired manually (the ListBox selection handler updates SelectedItems binding).
      this.ListBox.SelectionChanged += ListBox_SelectionChanged;
      // The select-all state is recomputed on Loaded because items may already be present by then.
      this.Loaded += MultiSelectComboBox_Loaded;
      this.Unloaded += MultiSelectComboBox_Unloaded;

      // Clicks anywhere in the main window and deactivation of that window close the popup.
      // Application.Current.MainWindow is dereferenced here, so it must exist before this control
      // is constructed.
      System.Windows.Application.Current.MainWindow.PreviewMouseDown += OnMainWindowPreviewMouseDown;
      System.Windows.Application.Current.MainWindow.Deactivated += OnMainWindowDeactivated;
    }

    public IEnumerable ItemsSource
    {
      get => (IEnumerable)this.GetValue(ItemsSourceProperty);
      set => this.SetValue(ItemsSourceProperty, value);
    }

    public ThemeBackground ThemeBackground
    {
      get => (ThemeBackground)this.GetValue(ThemeBackgroundProperty);
      set => this.SetValue(ThemeBackgroundProperty, value);
    }

    public DataTemplate ItemTemplate
    {
      get => (DataTemplate)this.GetValue(ItemTemplateProperty);
      set => this.SetValue(ItemTemplateProperty, value);
    }

    public IEnumerable SelectedItems
    {
      get => (IEnumerable)this.GetValue(SelectedItemsProperty);
      set => this.SetValue(SelectedItemsProperty, value);
    }

    public string DisplayMemberPath
    {
      get => (string)this.GetValue(DisplayMemberPathProperty);
      set => this.SetValue(DisplayMemberPathProperty, value);
    }

    public event EventHandler SelectionChanged;

    private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is MultiSelectComboBox comboBox && comboBox.ListBox != null)
      {
        // SetCurrentValue leaves any binding on the inner ListBox's ItemsSource attached.
        comboBox.ListBox.SetCurrentValue(ItemsControl.ItemsSourceProperty, e.NewValue as IEnumerable);
        // The item count may have changed, so the select-all state is recomputed.
        comboBox.UpdateSelectAllCheckBox();
      }
    }

    private static void OnItemTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is MultiSelectComboBox comboBox && comboBox.ListBox != null)
      {
        comboBox.ListBox.SetCurrentValue(ItemsControl.ItemTemplateProperty, e.NewValue as DataTemplate);
      }
    }

    private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      MultiSelectComboBox comboBox = (MultiSelectComboBox)d;

      // Unsubscribe from the previous observable collection.
      if (comboBox.previousSelectedItemsCollection != null)
      {
        comboBox.previousSelectedItemsCollection.CollectionChanged -= comboBox.OnSelectedItemsCollectionChanged;
        comboBox.previousSelectedItemsCollection = null;
      }

      // Subscribe to the new collection if observable. Non-observable enumerables (e.g. List<object>) are silently skipped.
      if (e.NewValue is INotifyCollectionChanged newCollection)
      {
        newCollection.CollectionChanged += comboBox.OnSelectedItemsCollectionChanged;
        comboBox.previousSelectedItemsCollection = newCollection;
      }

      // The collection subscription above happens even before the inner ListBox exists, so a
      // collection assigned early is still tracked.
      if (comboBox.ListBox != null)
      {
        // Skip if the change originates from this control's own selection handling.
        if (comboBox.isHandlingSelectionChanged)
        {
          return;
        }

        comboBox.isHandlingSelectionChanged = true;

        try
        {
          // A null value clears the ListBox selection.
          IEnumerable selectedItems = e.NewValue as IEnumerable ?? Array.Empty<object>();

          // ListBox.SelectedItems has no setter, so its collection is mutated in place.
          comboBox.ListBox.SelectedItems.Clear();
          foreach (object item in selectedItems)
          {
            comboBox.ListBox.SelectedItems.Add(item);
          }

          comboBox.SummaryText.SetCurrentValue(TextBlock.TextProperty, string.Join(", ", selectedItems.Cast<object>().Select(comboBox.GetDisplayValue)));
          comboBox.UpdateSelectAllCheckBox();
        }
        finally
        {
          comboBox.isHandlingSelectionChanged = false;
        }
      }
    }

    /// <summary>
    ///   Fires when the source observable collection (the instance the consumer bound SelectedItems to) signals a CollectionChanged event.
    /// </summary>
    private void OnSelectedItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (isHandlingSelectionChanged)
      {
        return;
      }

      isHandlingSelectionChanged = true;

      try
      {
        // The whole ListBox selection is rebuilt for any action (add, remove, reset). Adding one
        // item to three selected clears the list and re-adds all four. The Clear and Add calls
        // below re-enter ListBox_SelectionChanged, which the guard stops.
        List<object> selectedItems = SelectedItems?.Cast<object>().ToList() ?? new List<object>();
        this.ListBox.SelectedItems.Clear();
        foreach (object item in selectedItems)
        {
          this.ListBox.SelectedItems.Add(item);
        }

        this.SummaryText.SetCurrentValue(TextBlock.TextProperty, string.Join(", ", selectedItems.Select(GetDisplayValue)));
        UpdateSelectAllCheckBox();
      }
      finally
      {
        isHandlingSelectionChanged = false;
      }
    }

    private void MultiSelectComboBox_Loaded(object sender, RoutedEventArgs e)
    {
      Window mainWindow = System.Windows.Application.Current?.MainWindow;
      if (mainWindow != null)
      {
        mainWindow.PreviewMouseDown -= OnMainWindowPreviewMouseDown;
        mainWindow.Deactivated -= OnMainWindowDeactivated;
        mainWindow.PreviewMouseDown += OnMainWindowPreviewMouseDown;
        mainWindow.Deactivated += OnMainWindowDeactivated;
      }

      UpdateSelectAllCheckBox();
    }

    private void MultiSelectComboBox_Unloaded(object sender, RoutedEventArgs e)
    {
      Window mainWindow = System.Windows.Application.Current?.MainWindow;
      if (mainWindow != null)
      {
        mainWindow.PreviewMouseDown -= OnMainWindowPreviewMouseDown;
        mainWindow.Deactivated -= OnMainWindowDeactivated;
      }
    }

    private void SelectAllCheckBox_Click(object sender, RoutedEventArgs e)
    {
      if (isHandlingSelectionChanged)
      {
        return;
      }

      isHandlingSelectionChanged = true;

      try
      {
        // If any item is unselected, including the indeterminate state, everything is selected;
        // otherwise everything is cleared. With 2 of 5 selected the result is 5; with 5 of 5 it is
        // 0.
        if (this.ListBox.SelectedItems.Count < this.ListBox.Items.Count)
        {
          this.ListBox.SelectAll();
        }
        else
        {
          this.ListBox.UnselectAll();
        }

        List<object> selectedItemsList = this.ListBox.SelectedItems.Cast<object>().ToList();

        // Two-way: IList mutation preserves the source collection (parity with ListBox_SelectionChanged).
        if (SelectedItems is IList collection && SelectedItems is System.Collections.Specialized.INotifyCollectionChanged)
        {
          collection.Clear();
          foreach (object item in selectedItemsList)
          {
            collection.Add(item);
          }
        }
        else
        {
          this.SetCurrentValue(SelectedItemsProperty, selectedItemsList);
        }

        this.SummaryText.SetCurrentValue(TextBlock.TextProperty, string.Join(", ", selectedItemsList.Select(GetDisplayValue)));
        UpdateSelectAllCheckBox();
      }
      finally
      {
        isHandlingSelectionChanged = false;
      }
    }

    private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (isHandlingSelectionChanged)
      {
        return;
      }

      isHandlingSelectionChanged = true;

      try
      {
        List<object> selectedItemsList = ListBox.SelectedItems.Cast<object>().ToList();

        // An observable source collection is mutated in place, preserving the bound instance.
        if (SelectedItems is IList collection && SelectedItems is System.Collections.Specialized.INotifyCollectionChanged)
        {
          // Removal runs backwards so RemoveAt does not shift indices not yet visited; missing
          // items are then appended. Items that stay keep their position. For example, [A,B,C]
          // with the list selection [C,D] becomes [C], then [C,D]. Contains compares with Equals.
          for (int i = collection.Count - 1; i >= 0; i--)
          {
            if (!selectedItemsList.Contains(collection[i]))
            {
              collection.RemoveAt(i);
            }
          }

          foreach (object newItem in selectedItemsList)
          {
            if (!collection.Contains(newItem))
            {
              collection.Add(newItem);
            }
          }
        }
        else
        {
          this.SetCurrentValue(SelectedItemsProperty, selectedItemsList);
        }

        // The public SelectionChanged event is raised only from this handler, so only user
        // selection in the list raises it.
        SelectionChanged?.Invoke(this, EventArgs.Empty);
        SummaryText.SetCurrentValue(TextBlock.TextProperty, string.Join(", ", selectedItemsList.Select(GetDisplayValue)));
        UpdateSelectAllCheckBox();
      }
      finally
      {
        isHandlingSelectionChanged = false;
      }
    }

    /// <summary>
    /// No items gives unchecked, all selected gives checked, none selected gives unchecked, and a
    /// partial selection gives null, which shows as indeterminate. The empty check must come first,
    /// because 0 selected of 0 items would otherwise match "all" and show checked.
    /// </summary>
    private void UpdateSelectAllCheckBox()
    {
      // Dynamically adjust checkbox state based on selection
      if (ListBox.Items.Count == 0)
      {
        SelectAllCheckBox.SetCurrentValue(Primitives.ToggleButton.IsCheckedProperty, false);
      }
      else if (ListBox.SelectedItems.Count == ListBox.Items.Count)
      {
        SelectAllCheckBox.SetCurrentValue(Primitives.ToggleButton.IsCheckedProperty, true);
      }
      else if (ListBox.SelectedItems.Count == 0)
      {
        SelectAllCheckBox.SetCurrentValue(Primitives.ToggleButton.IsCheckedProperty, false);
      }
      else
      {
        SelectAllCheckBox.SetCurrentValue(Primitives.ToggleButton.IsCheckedProperty, (bool?)null);
      }
    }

    private void TogglePopup()
    {
      DropDownPopup.SetCurrentValue(Primitives.Popup.IsOpenProperty, !DropDownPopup.IsOpen);
    }

    private void DropDownButton_Click(object sender, RoutedEventArgs e)
    {
      TogglePopup();
      e.Handled = true; // Prevent the click from propagating to the border
    }

    private void OnBorderClick(object sender, MouseButtonEventArgs e)
    {
      if (e.OriginalSource is not Button) // only open, if not the drop-down button was clicked, because the button click on its own already opens the popup
      {
        TogglePopup();
        e.Handled = true;
      }
    }

    // we need the close buttons in the popup, because if we have a horizontal stackpanel with both the ToggleButton and the selected items,

    // there is not enough space to also have the close button in the toggle button (without text cropping)
    private void ClosePopupButton_Click(object sender, RoutedEventArgs e)
    {
      DropDownPopup.SetCurrentValue(Primitives.Popup.IsOpenProperty, false);
      e.Handled = true;
    }

    /// <summary>
    ///   Close the popup if it loses focus.
    /// </summary>
    private void DropDownPopup_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      DropDownPopup.SetCurrentValue(Primitives.Popup.IsOpenProperty, false);
    }

    // Close the popup if the global mouse click occurs outside of it
    private void OnMainWindowPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (DropDownPopup.IsOpen && !IsClickInsidePopup(e))
      {
        DropDownPopup.SetCurrentValue(Primitives.Popup.IsOpenProperty, false);
      }
    }

    private bool IsClickInsidePopup(MouseButtonEventArgs e)
    {
      // Walks up the visual parents from the clicked element. A click on the control's own border
      // also counts as inside. Without that, this handler would close the popup and OnBorderClick
      // would then reopen it.
      for (DependencyObject element = e.OriginalSource as DependencyObject; element != null; element = VisualTreeHelper.GetParent(element))
      {
        if (element == DropDownPopup.Child || element == MainBorder)
        {
          return true;
        }
      }

      return false;
    }

    private void OnMainWindowDeactivated(object sender, EventArgs e)
    {
      if (DropDownPopup.IsOpen)
      {
        DropDownPopup.SetCurrentValue(Primitives.Popup.IsOpenProperty, false);
      }
    }

    /// <summary>
    /// A null item gives an empty string. DisplayMemberPath is looked up as a single public
    /// property name, so a dotted path finds nothing. A missing property, a null value or an empty
    /// path all give an empty string rather than ToString().
    /// </summary>
    private string GetDisplayValue(object item)
    {
      if (item == null)
      {
        return string.Empty;
      }

      string displayMemberPath = DisplayMemberPath;
      if (!string.IsNullOrEmpty(displayMemberPath))
      {
        System.Reflection.PropertyInfo prop = item.GetType().GetProperty(displayMemberPath);
        if (prop != null)
        {
          return prop.GetValue(item)?.ToString() ?? string.Empty;
        }
      }

      return string.Empty;
    }
  }
}
