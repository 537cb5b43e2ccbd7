/*
 * Builds the tab strip pieces for open PDF documents in WPF. PdfTabItemControl shows a document's
 * file name, reveals its tooltip only when the name is wider than the header label, and on a left
 * click either raises CloseTab (close glyph) or asks its owning PdfTabControl to select it.
 * Selection is held in an IsSelected property shared with Selector; its static setter raises
 * Selected or Unselected afterwards. PdfTabPanel lays the tabs out in one row at an equal width
 * clamped between 40 and 150, each overlapping the previous one by one unit, and draws a bottom
 * rule. The two remaining controls only pick up their own default style.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using WeldaVio.Helpers;
using System.Windows.Input;

namespace WeldaVio.Xaml.Elements
{
    public class PdfTabItemControl : HeaderedContentControl
    {
        static PdfTabItemControl()
        {
            // Points the default style key at this type so the theme style keyed by
            // PdfTabItemControl applies instead of the HeaderedContentControl one.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PdfTabItemControl), 
                new FrameworkPropertyMetadata(typeof(PdfTabItemControl)));
        }

        /// <summary>
        /// The three template parts stay null until OnApplyTemplate runs; the mouse handlers
        /// dereference them without checks.
        /// </summary>
        private VectorImage _closeBtn;
        private System.Windows.Controls.ToolTip _toolTip;
        private Label _content;

        public static readonly DependencyProperty IsModifiedProperty =
            DependencyProperty.Register("IsModified", typeof(bool), typeof(PdfTabItemControl),
                new PropertyMetadata(false));

        /// <summary>
        /// Looked up on every access; yields null when this tab is not a generated container of a
        /// PdfTabControl.
        /// </summary>
        private PdfTabControl ParentTabControl => ItemsControl.ItemsControlFromItemContainer(this) as PdfTabControl;

        public bool IsModified { get=>(bool)GetValue(IsModifiedProperty); set => SetValue(IsModifiedProperty, value); }

        public static readonly DependencyProperty DocumentPathProperty =
            DependencyProperty.Register("DocumentPath", typeof(string), typeof(PdfTabItemControl), new PropertyMetadata(string.Empty));



        public event EventHandler<TabItemCloseEventArgs> CloseTab;

        /// <summary>
        /// Only this class or a subclass can assign the path; the header tooltip and CloseTab
        /// arguments both read it.
        /// </summary>
        public string DocumentPath { get => (string)GetValue(DocumentPathProperty); protected set => SetValue(DocumentPathProperty, value); }


        /// <summary>
        /// If the template lacks any of the three named parts, the helper throws and names the
        /// missing one.
        /// </summary>
        public override void OnApplyTemplate()
        {
            _closeBtn = GetTemplateChild<VectorImage>("CloseBtn");
            _content = GetTemplateChild<Label>("HeaderContent");
            _toolTip = GetTemplateChild<ToolTip>("ToolTip");
        }


        /// <summary>
        /// A part that exists but has a different type throws the same way as a missing one.
        /// </summary>
        private T GetTemplateChild<T>(string name) where T : DependencyObject
        {
            if (GetTemplateChild(name) is T element) return element;
            else throw new NullReferenceException(name);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // Measures the bare file name with the header label's font and the current DPI. For
            // example, a name 180 wide in a label 120 wide shows the tooltip; at 90 wide it stays
            // collapsed.
            FormattedText text = new FormattedText(Path.GetFileName(DocumentPath),
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(_content.FontFamily, _content.FontStyle, _content.FontWeight, _content.FontStretch),
                _content.FontSize, Brushes.Black, 
                new NumberSubstitution(), VisualTreeHelper.GetDpi(this).PixelsPerDip);
            _toolTip.Visibility = text.Width > _content.ActualWidth ? Visibility.Visible : Visibility.Collapsed;
            base.OnMouseEnter(e);
        }
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            _toolTip.Visibility = Visibility.Collapsed;
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// The base handler runs first; the click is then classified by the element that was
        /// actually hit.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // A hit on the close glyph or anything inside it counts as close; any other source, or
            // one that is not a FrameworkElement, selects the tab.
            if (e.OriginalSource is FrameworkElement source 
                && (source == _closeBtn || _closeBtn.IsAncestorOf(source)))
            {
                CloseTab?.Invoke(this, new TabItemCloseEventArgs(DocumentPath));
            }
            else
            {
                ParentTabControl.SetSelectedItem(this);
            }
        }

        /// <summary>
        /// AddOwner reuses Selector's IsSelected property rather than registering a new one; the
        /// metadata makes a change re-measure and re-arrange the parent panel and redraw the tab.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            Selector.IsSelectedProperty.AddOwner(typeof(PdfTabItemControl),new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsParentArrange | FrameworkPropertyMetadataOptions.AffectsRender));

        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }

        /// <summary>
        /// The value is stored before the event is raised, so handlers see the new state. Any
        /// exception, including a cast failure when the item is not a PdfTabItemControl, is logged
        /// and printed, not rethrown.
        /// </summary>
        public static void SetIsSelected(DependencyObject item, bool value)
        {
            try
            {
                item.SetValue(IsSelectedProperty, value);
                if (value) ((PdfTabItemControl)item)?.OnSelected();
                else ((PdfTabItemControl)item)?.OnUnselected();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, ex.Message);
                Console.WriteLine(ex);
            }
        }

        public static bool GetIsSelected(DependencyObject item)
        {
            return (bool)item.GetValue(IsSelectedProperty);
        }

        /// <summary>
        /// Bubbles, so an ancestor such as the tab control can handle selection of any tab through
        /// AddHandler.
        /// </summary>
        private static readonly RoutedEvent SelectedEvent =
            EventManager.RegisterRoutedEvent("Selected",
                RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PdfTabItemControl));

        /// <summary>
        /// Does nothing here; subclasses may override it.
        /// </summary>
        public virtual void Close()
        {
        }

        public event RoutedEventHandler Selected
        {
            add => AddHandler(SelectedEvent, value);
            remove => RemoveHandler(SelectedEvent, value);
        }

        protected virtual void OnSelected()
        {
            RaiseEvent(new RoutedEventArgs(SelectedEvent, this));
        }

        private static readonly RoutedEvent UnselectedEvent =
            EventManager.RegisterRoutedEvent("Unselected",
                RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PdfTabItemControl));

        public event RoutedEventHandler Unselected
        {
            add => AddHandler(UnselectedEvent, value);
            remove => RemoveHandler(UnselectedEvent, value);
        }

        protected virtual void OnUnselected()
        {
            RaiseEvent(new RoutedEventArgs(UnselectedEvent, this));
        }
    }

    public class ContextMenuButtonLabel : Label
    {
        static ContextMenuButtonLabel()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ContextMenuButtonLabel),
                new FrameworkPropertyMetadata(typeof(ContextMenuButtonLabel)));
        }
    }

    public class PdfTabPanel : Panel
    {
        static PdfTabPanel()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PdfTabPanel),
                new FrameworkPropertyMetadata(typeof(PdfTabPanel)));
        }

        private PdfTabControl _parent;
        /// <summary>
        /// Walks up the visual tree to the nearest PdfTabControl. A found parent is cached; a null
        /// result is not, so the walk repeats on the next access.
        /// </summary>
        private PdfTabControl ParentTabControl
        {
            get
            {
                if (_parent != null) return _parent;

                DependencyObject ancestor = this;
                while (ancestor != null && !(ancestor is PdfTabControl))
                    ancestor = VisualTreeHelper.GetParent(ancestor);

                _parent = ancestor as PdfTabControl;
                return _parent;
            }
        }


        #region Constants

        const double LeftMargin = 0;
        const double RightMargin = 5;

        const double MaxTabWidth = 150;
        const double MinTabWidth = 40;

        /// <summary>
        /// Height used for measuring when the available height is unbounded.
        /// </summary>
        const double DefaultMeasureHeight = 30;
        /// <summary>
        /// Neighbouring tabs overlap by this much, so n tabs of width w span n*w - (n-1).
        /// </summary>
        const double Overlap = 1;
        #endregion

        /// <summary>
        /// Recomputed in both measure and arrange; the final size is kept only so OnRender can
        /// place the bottom rule.
        /// </summary>
        private double _currentTabWidth;
        private Size _finalSize;

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // No rule is drawn while the tab control has no items; the parent must have been
            // found.
            if (!ParentTabControl.HasItems) return;

            // A one-unit rectangle along the bottom edge; the height is rounded so the line sits
            // on a whole unit, e.g. height 30.4 puts it at y = 29.
            Rect rect = new Rect(0, Math.Round(_finalSize.Height) - 1, 
                _finalSize.Width, 1);
            Brush br = FindResource("DarkGreyBrush") as Brush;

            dc.DrawRectangle(br, null, rect);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double targetWidth = finalSize.Width - LeftMargin - RightMargin;
            // Solves n*w - (n-1) = target for w, then clamps. With width 605 the target is 600: 4
            // tabs give 150.75, clamped to 150; 10 give 60.9; 20 give 30.95, raised to 40 so the
            // row overflows.
            _currentTabWidth = Math.Min(Math.Max((targetWidth + (Children.Count - 1) * Overlap) 
                / Children.Count, 
                MinTabWidth), 
                MaxTabWidth);

            _finalSize = finalSize;

            double locationX = LeftMargin;
            foreach (UIElement uiElement in Children)
            {
                double bottomMargin = 0;
                // A container's bottom margin shortens its arranged height so the panel's bottom
                // rule can show below it.
                if (ItemsControl.ContainerFromElement(ParentTabControl, uiElement)
                    is PdfTabItemControl tabItemControl)
                {
                    bottomMargin = tabItemControl.Margin.Bottom;
                }
                uiElement.Arrange(new Rect(locationX, 0, _currentTabWidth, finalSize.Height - bottomMargin));
                // Each tab starts one unit before the previous one ends.
                locationX += (_currentTabWidth - Overlap);
            }

            return finalSize;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double width = availableSize.Width;
            // An unbounded width, as inside a ScrollViewer, is treated as 500.
            double specifiedWidth = double.IsPositiveInfinity(width) 
                ? 500 : width - LeftMargin - RightMargin;
            _currentTabWidth = Math.Min(Math.Max((specifiedWidth + (Children.Count - 1) * Overlap) 
                / Children.Count, 
                MinTabWidth), MaxTabWidth);

            double height = double.IsPositiveInfinity(availableSize.Height) 
                ? DefaultMeasureHeight : availableSize.Height;

            Size desiredSize = new Size(LeftMargin, height);

            foreach (UIElement uiElement in Children)
            {
                double bottomMargin = 0;

                // Only children that resolve to a PdfTabItemControl container are measured; any
                // other child keeps its last DesiredSize.
                if (ItemsControl.ContainerFromElement(ParentTabControl, uiElement) is PdfTabItemControl tabItemControl)
                {
                    bottomMargin = tabItemControl.Margin.Bottom;
                    Size tabSize = new Size(_currentTabWidth, height - bottomMargin);
                    uiElement.Measure(tabSize);
                }
                desiredSize.Width += (uiElement.DesiredSize.Width - Overlap);

            }

            // The width can exceed the available width once tabs are held at the 40 minimum.
            return desiredSize;

        }
    }


    public class PlaceholderElement:Control
    {
        static PlaceholderElement()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PlaceholderElement), 
                new FrameworkPropertyMetadata(typeof(PlaceholderElement)));
        }
    }

}
