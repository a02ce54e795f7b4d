using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Primitives = System.Windows.Controls.Primitives;

namespace Ixdalin.Dralevo.Wpf.Controls
{
  /// <summary>
  ///   Represents a DRALEVO-like side menu item and its sub items.
  /// </summary>
  public partial class SideMenuItem : UserControl
  {
    public static readonly DependencyProperty EntryTemplateProperty =
      DependencyProperty.Register(
        nameof(EntryTemplate),
        typeof(DataTemplate),
        typeof(SideMenuItem));

    public static readonly DependencyProperty IconProperty =
      DependencyProperty.Register(
        nameof(Icon),
        typeof(Geometry),
        typeof(SideMenuItem));

    public static readonly DependencyProperty TextProperty =
      DependencyProperty.Register(
        nameof(Text),
        typeof(string),
        typeof(SideMenuItem),
        new FrameworkPropertyMetadata(string.Empty));

    /// <summary>
    /// Defaults to true. The left-button-up handler executes Command only while this is false, so a
    /// new item ignores clicks until it is made inactive.
    /// </summary>
    public static readonly DependencyProperty IsActiveProperty =
      DependencyProperty.Register(
        nameof(IsActive),
        typeof(bool),
        typeof(SideMenuItem),
        new FrameworkPropertyMetadata(true));

    /// <summary>
    /// Defaults to true, so a new item starts extended.
    /// </summary>
    public static readonly DependencyProperty IsExtendedProperty =
      DependencyProperty.Register(
        nameof(IsExtended),
        typeof(bool),
        typeof(SideMenuItem),
        new FrameworkPropertyMetadata(true));

    /// <summary>
    /// This class never changes CanEdit itself; only the consumer sets it.
    /// </summary>
    public static readonly DependencyProperty CanEditProperty =
      DependencyProperty.Register(
        nameof(CanEdit),
        typeof(bool),
        typeof(SideMenuItem),
        new FrameworkPropertyMetadata(false));

    /// <summary>
    /// Only the enable and done edit buttons change this from inside the control.
    /// </summary>
    public static readonly DependencyProperty IsEditEnabledProperty =
      DependencyProperty.Register(
        nameof(IsEditEnabled),
        typeof(bool),
        typeof(SideMenuItem),
        new FrameworkPropertyMetadata(false));

    /// <summary>
    /// Executed with a null parameter whenever an inactive item receives a left-button release.
    /// </summary>
    public static readonly DependencyProperty CommandProperty =
      DependencyProperty.Register(
        nameof(Command),
        typeof(ICommand),
        typeof(SideMenuItem));

    public static readonly DependencyProperty EntriesProperty =
      DependencyProperty.Register(
        nameof(Entries),
        typeof(IEnumerable),
        typeof(SideMenuItem));

    public static readonly DependencyProperty EntriesPanelProperty =
      DependencyProperty.Register(
        nameof(EntriesPanel),
        typeof(ItemsPanelTemplate),
        typeof(SideMenuItem));

    public SideMenuItem()
    {
      this.InitializeComponent();

      // values previously set directly in the xaml leading to warnings
      FrameworkElementFactory uniformPanel = new FrameworkElementFactory(typeof(Primitives.UniformGrid));
      // Two columns, so sub-entries fill row by row. Five entries take three rows, and the last
      // row is half filled.
      uniformPanel.SetValue(Primitives.UniformGrid.ColumnsProperty, 2);
      // Set as a local value in the constructor. A value that a consumer sets in XAML or through a
      // binding is applied afterwards and replaces this panel.
      EntriesPanel = new ItemsPanelTemplate(uniformPanel);
    }

    /// <summary>
    ///   Gets or sets the data template for the entries.
    /// </summary>
    public DataTemplate EntryTemplate
    {
      get => (DataTemplate)this.GetValue(EntryTemplateProperty);
      set => this.SetValue(EntryTemplateProperty, value);
    }

    /// <summary>
    ///   Gets or sets the geometry to be used for the icon.
    /// </summary>
    public Geometry Icon
    {
      get => (Geometry)this.GetValue(IconProperty);
      set => this.SetValue(IconProperty, value);
    }

    /// <summary>
    ///   Gets or sets the text to be displayed.
    /// </summary>
    public string Text
    {
      get => (string)this.GetValue(TextProperty);
      set => this.SetValue(TextProperty, value);
    }

    /// <summary>
    ///   Gets or sets whether or not the item is active.
    /// </summary>
    /// <remarks>
    ///   Inactive items use a different color for the icon and the text.
    /// </remarks>
    public bool IsActive
    {
      get => (bool)this.GetValue(IsActiveProperty);
      set => this.SetValue(IsActiveProperty, value);
    }

    /// <summary>
    ///   Gets or sets whether or not the item is extended.
    /// </summary>
    public bool IsExtended
    {
      get => (bool)this.GetValue(IsExtendedProperty);
      set => this.SetValue(IsExtendedProperty, value);
    }

    /// <summary>
    ///   Gets or sets whether the item can edit or not.
    /// </summary>
    /// <remarks>
    ///   Is ignored when the item in not the selected item
    /// </remarks>
    public bool CanEdit
    {
      get => (bool)this.GetValue(CanEditProperty);
      set => this.SetValue(CanEditProperty, value);
    }

    /// <summary>
    ///   Gets or sets whether the item is in edit mode or not.
    /// </summary>
    /// <remarks>
    ///   Is ignored when the item in not the selected item
    /// </remarks>
    public bool IsEditEnabled
    {
      get => (bool)this.GetValue(IsEditEnabledProperty);
      set => this.SetValue(IsEditEnabledProperty, value);
    }

    /// <summary>
    ///   Gets or sets the <see cref="ICommand" /> to be executed if the user clicks on this item.
    /// </summary>
    public ICommand Command
    {
      get => (ICommand)this.GetValue(CommandProperty);
      set => this.SetValue(CommandProperty, value);
    }

    /// <summary>
    ///   Gets or sets an <see cref="IEnumerable" /> of sub-entries for this items.
    /// </summary>
    public IEnumerable Entries
    {
      get => (IEnumerable)this.GetValue(EntriesProperty);
      set => this.SetValue(EntriesProperty, value);
    }

    /// <summary>
    ///   Gets or sets an <see cref="ItemsPanelTemplate">items panel template</see> for the sub-entries for this items.
    /// </summary>
    public ItemsPanelTemplate EntriesPanel
    {
      get => (ItemsPanelTemplate)this.GetValue(EntriesPanelProperty);
      set => this.SetValue(EntriesPanelProperty, value);
    }

    /// <summary>
    ///   Is called whenever the user releases the left mouse button over this item.
    /// </summary>
    /// <param name="sender">The object, this message is relayed from.</param>
    /// <param name="e">The original arguments.</param>
    private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      // Nothing to do, if the user releases the mouse over the selected item.
      if (!IsActive)
      {
        // Check whether or not there is a command to be executed.
        Command?.Execute(null);
      }
    }

    /// <summary>
    ///   Is called whenever the user clicks on the edit button to enable edit mode.
    /// </summary>
    /// <param name="sender">The object, this message is relayed from.</param>
    /// <param name="e">The original arguments.</param>
    private void OnEnableEditClicked(object sender, RoutedEventArgs e)
    {
      // SetCurrentValue keeps any binding on IsEditEnabled attached.
      this.SetCurrentValue(IsEditEnabledProperty, true);
    }

    /// <summary>
    ///   Is called whenever the user clicks on the edit done button to disable edit mode
    /// </summary>
    /// <param name="sender">The object, this message is relayed from.</param>
    /// <param name="e">The original arguments.</param>
    private void OnDisableEditClicked(object sender, RoutedEventArgs e)
    {
      // SetCurrentValue keeps any binding on IsEditEnabled attached.
      this.SetCurrentValue(IsEditEnabledProperty, false);
    }
  }
}
