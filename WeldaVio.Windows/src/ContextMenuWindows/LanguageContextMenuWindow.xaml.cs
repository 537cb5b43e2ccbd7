/*
 * Shows a popup list of language items, sorts and filters them against the logged-in user's
 * licensed languages, and switches the service's profile when one is clicked. The constructor
 * copies the items declared in XAML into _items and subscribes to connectivity changes. Whenever
 * the window becomes visible or connectivity changes, UpdateWindow rebuilds the panel in sorted
 * order and sets each item's visibility and enabled state. A click raises LanguageClicked, runs
 * ChangeProfile on a background task and hides the window. A DownloadWindow is created up front,
 * shown from the download item and closed together with this window.
 */
using WeldaVio.Xaml.Elements;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace WeldaVio.Windows.ContextMenuWindows
{
    /// <summary>
    /// Interaction logic for LanguageContextMenuWindow.xaml
    /// </summary>
    public partial class LanguageContextMenuWindow : Window
    {
        private WeldaVioService _service;
        public Thickness BorderMargin { get { return Border.Margin; } set { Border.Margin = value; } }

        /// <summary>
        /// Static, so handlers added through LanguageClicked on any instance go into one list
        /// shared by every instance, and OnLanguageClicked on any instance raises all of them.
        /// </summary>
        private static EventHandlerList Events = new EventHandlerList();
        /// <summary>
        /// Key object under which the LanguageClicked delegate is stored in Events.
        /// </summary>
        private static readonly Object EventLanguageClicked = new Object();

        private DownloadWindow _downloadWindow;
        
        private List<ContextMenuItem> _items;

        public LanguageContextMenuWindow(WeldaVioService service)
        {
            // Set before InitializeComponent so localized resources in the XAML resolve in the
            // service's application culture.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(service.ApplicationCulture);
            InitializeComponent();
            _service = service;
            _downloadWindow = new DownloadWindow(_service);

            _items = new List<ContextMenuItem>();
            // Each child of LanguageList is cast to ContextMenuItem, and ApplyTemplate builds its
            // visual tree before UpdateWindow changes its state.
            foreach (ContextMenuItem item in LanguageList.Children)
            {
                item.ApplyTemplate();
                _items.Add(item);
            }

            _service.InternetConnectionStatusChanged += _service_InternetConnectionStatusChanged;
        }

        private void UpdateWindow()
        {
            if (!_service.IsLoggedIn) return;

            // Sorting by MenuItemContent and reinserting the same instances puts the items in
            // alphabetical order of their labels.
            _items = _items.OrderBy(x => x.MenuItemContent).ToList();

            LanguageList.Children.RemoveRange(0, LanguageList.Children.Count);
            for (int i = 0; i < _items.Count; i++)
            {
                LanguageList.Children.Insert(i, _items[i]);
            }

            foreach (ContextMenuItem item in LanguageList.Children)
            {
                // Tag holds the language key checked against the license's Languages list;
                // unlicensed items are hidden and disabled, and licensed ones are enabled only
                // when IsProfileAvailable confirms a profile for that key.
                if (!_service.UserInfo.AWLicenseInfo.Settings.Languages.Contains(item.Tag.ToString()))
                {
                    item.Visibility = Visibility.Collapsed;
                    item.IsEnabled = false;
                }
                else
                {
                    item.Visibility = Visibility.Visible;
                    item.IsEnabled = _service.IsProfileAvailable(item.Tag.ToString());
                }
            }

            DownloadLanguages.IsEnabled = _service.HasInternetConnection;
        }

        private void _service_InternetConnectionStatusChanged(object sender, EventArgs e)
        {
            // BeginInvoke queues UpdateWindow on this window's dispatcher without blocking the
            // thread that raised the event.
            Dispatcher.BeginInvoke(new Action(UpdateWindow));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _downloadWindow.Owner = Owner;
            // The native handle is read in Loaded because it exists only once the window has been
            // created.
            WeldaVioService.AddWindowToIgnoreList(new System.Windows.Interop.WindowInteropHelper(this).Handle);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _downloadWindow.Close();
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                Dispatcher.Invoke(new Action(UpdateWindow));
            }
        }

        private void OnLanguageClicked()
        {
            EventHandler<EventArgs> handler = (EventHandler<EventArgs>)Events[EventLanguageClicked];
            // Subscribers receive this window as sender and null in place of EventArgs.
            if (handler != null) handler(this, null);
        }
        
        public event EventHandler<EventArgs> LanguageClicked
        {
            add { Events.AddHandler(EventLanguageClicked, value); }
            remove { Events.RemoveHandler(EventLanguageClicked, value); }
        }

        private void DownloadLanguages_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _downloadWindow.Show();
        }

        private void ContextMenuItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Raised before the profile switch starts; the language key is read on the UI thread,
            // and ChangeProfile runs on a pool thread so the window can hide immediately.
            OnLanguageClicked();
            var language = ((ContextMenuItem)sender).Tag.ToString();
            Task.Factory.StartNew(() =>
            {
                _service.ChangeProfile(language);
            });
            Hide();
        }
    }
}
