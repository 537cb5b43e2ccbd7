using System;
using System.Windows;
using System.Windows.Controls;

namespace WeldaVio.Xaml.Elements
{
    /// <summary>
    /// The tabs of the PDF reader: PdfTabItemControls laid out by a PdfTabPanel above the content
    /// of the selected one.
    /// </summary>
    public class PdfTabControl : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(PdfTabControl), new PropertyMetadata(null));

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            private set { SetValue(SelectedItemProperty, value); }
        }

        static PdfTabControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PdfTabControl), new FrameworkPropertyMetadata(typeof(PdfTabControl)));
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is PdfTabItemControl;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new PdfTabItemControl();
        }

        /// <summary>
        /// Makes the item the selected tab; the one selected before is unselected first. Null
        /// leaves no tab selected. The items are their own containers.
        /// </summary>
        public void SetSelectedItem(object item)
        {
            if (SelectedItem == item)
                return;
            if (SelectedItem is PdfTabItemControl previous)
                PdfTabItemControl.SetIsSelected(previous, false);
            SelectedItem = item;
            if (item is PdfTabItemControl next)
                PdfTabItemControl.SetIsSelected(next, true);
        }
    }

    public class TabItemCloseEventArgs : EventArgs
    {
        public string DocumentPath { get; private set; }

        public TabItemCloseEventArgs(string documentPath)
        {
            DocumentPath = documentPath;
        }
    }
}
