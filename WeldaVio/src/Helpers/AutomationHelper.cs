/*
 * Tracks which UI Automation element is under the mouse, reports tooltip openings and closings,
 * and turns elements into readable text and screen rectangles. EnableEvents registers tooltip
 * handlers on the desktop root and starts a task that polls the cursor every 250 ms. DisableEvents
 * cancels that task and removes the handlers on a separate task. The tooltip callbacks only record
 * state, and the polling task raises ToolTipOpened on its next tick, so both threads share the
 * static element fields and the triggered flag. Subscribers receive the element as sender and null
 * event args, while GetText picks text by control type and the private Log methods dump patterns,
 * properties and the element tree to Logger.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using Point = System.Windows.Point;

namespace WeldaVio.Helpers
{
    /// <summary>
    /// All state is static, so the process has one polling loop and one set of subscribers; a
    /// repeated EnableEvents or DisableEvents in the same state returns at once.
    /// </summary>
    public static class AutomationHelper
    {
        /// <summary>
        /// Holds the subscribers of the three public events, each under its own sentinel key object
        /// below, so adding or removing a handler for one event leaves the others untouched.
        /// </summary>
        private static EventHandlerList Events = new EventHandlerList();
        private static readonly object EventAutomationElementChanged = new object();
        private static readonly object EventToolTipOpened = new object();
        private static readonly object EventToolTipClosed = new object();
        private static bool _eventsEnabled = false;

        private static AutomationElement _automationElement; // To detect changes of automation elements
        private static AutomationElement _toolTipAutomationElement; // Detect showing of tooltip
        private static object _automationElementLocker = new object();
        private static object _toolTipAutomationElementLocker = new object();
        /// <summary>
        /// The polling loop started by EnableEvents, kept so a later EnableEvents can wait for a
        /// cancelled loop to end before starting another.
        /// </summary>
        private static Task _mouseOverTask;
        private static Task _removeEventHandlersTask;
        /// <summary>
        /// Polling interval in milliseconds; it also bounds how long a cancelled loop may still
        /// run, since cancellation is checked only between sleeps.
        /// </summary>
        private static int _mouseOverTimeout = 250;
        /// <summary>
        /// Replaced by each EnableEvents; DisableEvents cancels it to end the current loop.
        /// </summary>
        private static CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// True when no tooltip opening is waiting to be reported: the opened callback sets it
        /// false, the polling loop sets it true when it raises ToolTipOpened, and the closed
        /// callback raises ToolTipClosed only if it was true.
        /// </summary>
        private static bool _toolTipOpenedTriggered = true;

        #region Events

        public static void EnableEvents()
        {
            if (_eventsEnabled)
                return;

            _eventsEnabled = true;

            // A removal still running from DisableEvents finishes first, so it cannot take away
            // the handlers added here.
            if (_removeEventHandlersTask != null)
                _removeEventHandlersTask.Wait();

            // Both handlers watch every descendant of the desktop root, so tooltips from any
            // application are seen; they run on UI Automation's own threads and only record state.
            Automation.AddAutomationEventHandler(
                AutomationElement.ToolTipOpenedEvent,
                AutomationElement.RootElement,
                TreeScope.Descendants,
                _automationElement_onToolTipOpened
            );

            Automation.AddAutomationEventHandler(
                AutomationElement.ToolTipClosedEvent,
                AutomationElement.RootElement,
                TreeScope.Descendants,
                _automationElement_onToolTipClosed
            );

            // A loop from an earlier enable may still be sleeping after its cancellation; waiting
            // here, for up to one interval, keeps two loops from updating the shared fields at
            // once.
            if (_mouseOverTask != null)
                _mouseOverTask.Wait();

            _cancellationTokenSource = new CancellationTokenSource();
            var ct = _cancellationTokenSource.Token;

            _mouseOverTask = Task.Factory.StartNew(() =>
                                                   {
                                                       while (!ct.IsCancellationRequested)
                                                       {
                                                           try
                                                           {
                                                               // Remembered so that the change event fires only
                                                               // when the element under the cursor differs from the
                                                               // previous tick's.
                                                               var oldAutomationElement = _automationElement;

                                                               // Query and cache current element under mouse
                                                               POINT pPoint;
                                                               GetCursorPos(out pPoint);

                                                               // The POINT filled by GetCursorPos converts
                                                               // implicitly to a System.Windows.Point in screen
                                                               // coordinates.
                                                               _automationElement = AutomationElement.FromPoint(pPoint);

                                                               // Update caller if element changed
                                                               if (oldAutomationElement != _automationElement)
                                                               {
                                                                   OnAutomationElementChanged(_automationElement);
                                                               }

                                                               // Reporting the tooltip from the polling thread
                                                               // means ToolTipOpened comes at most one interval
                                                               // after the tooltip appears, and once per opening
                                                               // because the flag is set before the event is
                                                               // raised.
                                                               if (_toolTipAutomationElement != null && !_toolTipOpenedTriggered)
                                                               {
                                                                   _toolTipOpenedTriggered = true;
                                                                   OnToolTipOpened(_toolTipAutomationElement);
                                                               }
                                                           }
                                                           catch (Exception ex)
                                                           {
                                                               // A failure in one tick is printed and the loop goes
                                                               // on with the next tick.
                                                               Console.WriteLine(ex.ToString());
                                                           }

                                                           Thread.Sleep(_mouseOverTimeout);
                                                       }
                                                   });
        }

        public static void DisableEvents()
        {
            if (!_eventsEnabled)
                return;

            // Handler removal runs on its own task and is not awaited, so a tooltip callback may
            // still arrive just after this returns; EnableEvents waits for it.
            _removeEventHandlersTask = Task.Factory.StartNew(() =>
                                  {
                                      // This removes every UI Automation event handler registered
                                      // by the process, not only the two tooltip handlers added in
                                      // EnableEvents.
                                      Automation.RemoveAllEventHandlers();
                                  });

            // The loop stops at its next check, after its current sleep.
            _cancellationTokenSource.Cancel();
            _eventsEnabled = false;
            _automationElement = null;
            _toolTipAutomationElement = null;
            // Subscribers get a null sender, telling them that no element is tracked any more.
            OnAutomationElementChanged(null);
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT lpPoint);

        /// <summary>
        /// Sequential layout matches the Win32 POINT of two 32-bit integers that GetCursorPos
        /// fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;

            public static implicit operator Point(POINT point)
            {
                return new Point(point.X, point.Y);
            }
        }

        /// <summary>
        /// Only records the tooltip and leaves raising ToolTipOpened to the polling loop, so a
        /// tooltip that opens and closes within one interval is never reported.
        /// </summary>
        private static void _automationElement_onToolTipOpened(object sender, AutomationEventArgs args)
        {
            _toolTipOpenedTriggered = false;
            _toolTipAutomationElement = (AutomationElement)sender;
        }

        /// <summary>
        /// Clearing the element and the flag before raising keeps the polling loop from reporting
        /// this tooltip as opened afterwards.
        /// </summary>
        private static void _automationElement_onToolTipClosed(object sender, AutomationEventArgs args)
        {
            var previousToolTipOpenedTriggered = _toolTipOpenedTriggered;
            _toolTipOpenedTriggered = false;
            _toolTipAutomationElement = null;

            // Raised only when the flag was still true, which after an opening means ToolTipOpened
            // was already raised for it.
            if (previousToolTipOpenedTriggered)
                OnToolTipClosed((AutomationElement)sender);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the element's bounding rectangle scaled by 96 divided by the horizontal DPI of
        /// the screen; at 144 DPI the factor is 0.666..., so (300, 150)-(600, 300) becomes (200,
        /// 100)-(400, 200). A failure, or a property value that is not a Rect, yields a Rect of
        /// zero position and size.
        /// </summary>
        public static Rect GetBoundingRectangle(AutomationElement element)
        {
            var rect = new Rect();
            try
            {
                var boundingRectangleProperty = element.GetCurrentPropertyValue(AutomationElement.BoundingRectangleProperty);
                if (boundingRectangleProperty != null && boundingRectangleProperty is Rect)
                {
                    rect = (Rect)boundingRectangleProperty;

                    // Get DPI
                    var dpi = 1.0;
                    // A Graphics for the null window handle gives the desktop's DPI; only the
                    // horizontal value is read, and it scales both axes.
                    using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
                        dpi = 96d / graphics.DpiX;

                    // Adapt to DPI
                    if (dpi != 1)
                        rect = new Rect(new Point(rect.Left * dpi, rect.Top * dpi), new Point(rect.Right * dpi, rect.Bottom * dpi));
                }
            }
            catch (Exception e) { Console.WriteLine(e.GetType() + e.StackTrace + ": " + e.Message); }
            return rect;
        }

        /// <summary>
        /// Returns the text that represents a control, chosen by control type, or null when the
        /// type gives no text, the element is not a control element, or reading throws; exceptions
        /// are printed.
        /// </summary>
        public static string GetText(AutomationElement element)
        {
            object pattern;
            try
            {
                if (!element.Current.IsControlElement)
                    return null;

                // An element that supports VirtualizedItemPattern yields null rather than any
                // text.
                if (element.TryGetCurrentPattern(VirtualizedItemPattern.Pattern, out pattern))
                    return null;

                // Matching is on the programmatic name string, so a type absent from every case
                // lands in the default branch.
                switch (element.Current.ControlType.ProgrammaticName)
                {
                    case "ControlType.CheckBox":
                    case "ControlType.Group":
                    case "ControlType.HeaderItem":
                    case "ControlType.Hyperlink":
                    case "ControlType.MenuItem":
                    case "ControlType.RadioButton":
                    case "ControlType.SplitButton":
                    case "ControlType.TabItem":
                    case "ControlType.Text":
                    case "ControlType.TreeItem":
                    case "ControlType.ToolTip":
                        return element.Current.Name;

                    // Buttons give their name only when they are content elements.
                    case "ControlType.Button":
                        if (!element.Current.IsContentElement)
                            return null;

                        return element.Current.Name;

                    // The value wins over the name when the pattern is supported.
                    case "ControlType.Spinner":
                    case "ControlType.TitleBar":
                        if (element.TryGetCurrentPattern(ValuePattern.Pattern, out pattern))
                            return ((ValuePattern)pattern).Current.Value;

                        return element.Current.Name;

                    // Only a single-selection combo box gives text, taken recursively from its
                    // first selected item so that item's own type picks the rule; with nothing
                    // selected, multiple selection or no SelectionPattern the result is null.
                    case "ControlType.ComboBox":
                        if (element.TryGetCurrentPattern(SelectionPattern.Pattern, out pattern))
                            if (!((SelectionPattern)pattern).Current.CanSelectMultiple)
                            {
                                var selection = ((SelectionPattern)pattern).Current.GetSelection();
                                if (selection.Length >= 1)
                                    return GetText(selection[0]);
                            }
                        return null;

                    // All descendant Text elements are joined with a period and a space, so texts
                    // Alpha and Beta give Alpha. Beta; without any, a non-empty Name is used.
                    case "ControlType.ListItem":
                        var texts = new System.Collections.Generic.List<string>();
                        var textElements = element.FindAll(TreeScope.Descendants, new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Text));
                        foreach (AutomationElement textElement in textElements)
                            texts.Add(textElement.Current.Name);
                        if (texts.Count > 0)
                            return string.Join(". ", texts.ToArray());

                        if (!string.IsNullOrEmpty(element.Current.Name))
                            return element.Current.Name;
                        return null;

                    // Only fields that cannot take keyboard focus give text here; focusable ones
                    // return null.
                    case "ControlType.Document":
                    case "ControlType.Edit":
                        if (!element.Current.IsKeyboardFocusable)
                        {
                            if (element.TryGetCurrentPattern(ValuePattern.Pattern, out pattern))
                                return ((ValuePattern)pattern).Current.Value;
                            // With TextPattern, a range whose IsReadOnly attribute is false
                            // throughout yields null, while read-only or mixed content returns the
                            // whole text, since GetText(-1) sets no length limit.
                            if (element.TryGetCurrentPattern(TextPattern.Pattern, out pattern))
                            {
                                var textPattern = (TextPattern)pattern;
                                var value = textPattern.DocumentRange.GetAttributeValue(TextPattern.IsReadOnlyAttribute);
                                // An attribute value that is neither the mixed marker nor a bool
                                // makes the cast throw, which the outer catch turns into null.
                                if (value != TextPattern.MixedAttributeValue && (bool)value == false) return null;
                                return ((TextPattern)pattern).DocumentRange.GetText(-1);
                            }
                        }
                        return null;

                    // These container, layout and decorative types give null.
                    case "ControlType.Calendar": // we are not interested in the whole calender, but only in e.g. the individual dates of a calender
                    case "ControlType.Custom":
                    case "ControlType.DataGrid":
                    case "ControlType.DataItem":
                    case "ControlType.Header": // we are not interested in table headers, only in individual table cells
                    case "ControlType.Image":
                    case "ControlType.List":
                    case "ControlType.Menu":
                    case "ControlType.MenuBar":
                    case "ControlType.Pane":
                    case "ControlType.ProgressBar":
                    case "ControlType.ScrollBar":
                    case "ControlType.Separator":
                    case "ControlType.Slider":
                    case "ControlType.StatusBar":
                    case "ControlType.Tab":
                    case "ControlType.Table": // we are not interested in the whole table, only in individual table cells
                    case "ControlType.Thumb":
                    case "ControlType.ToolBar":
                    case "ControlType.Tree":
                    case "ControlType.Window":
                        return null;

                    // Unlisted types are printed with the current stack trace and fall through to
                    // null.
                    default:
                        Console.WriteLine("Unsupported ControlType: " + element.Current.ControlType.ProgrammaticName + "\r\n" + Environment.StackTrace);
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.GetType().ToString() + e.StackTrace + ": " + e.Message);
            }

            return null;
        }

        /// <summary>
        /// Diagnostic dump of the control patterns the element supports, one Logger line each, or a
        /// single line when there are none.
        /// </summary>
        private static void LogPatterns(AutomationElement element)
        {
            Logger.Log(element.Current.Name + " patterns:");
            var patterns = element.GetSupportedPatterns();
            foreach (var pattern in patterns)
            {
                Logger.Log("Pattern: " + Automation.PatternName(pattern) + " (" + pattern.ProgrammaticName + ")");
            }
            if (patterns.Length == 0)
                Logger.Log("No patterns");
        }

        /// <summary>
        /// Diagnostic dump of the element's supported properties with each value and its type; when
        /// logProperties is given, only properties whose names appear in it are written.
        /// </summary>
        private static void LogProperties(AutomationElement element, System.Collections.Generic.List<string> logProperties = null)
        {
            Logger.Log(element.Current.Name + " properties:");
            var properties = element.GetSupportedProperties();
            var knownProperties = new System.Collections.Generic.List<string> { "AcceleratorKey", "AccessKey", "AutomationId", "BoundingRectangle", "CanSelectMultiple", "ClassName", "ControlType", "FrameworkId", "HasKeyboardFocus", "HelpText", "HorizontallyScrollable", "HorizontalScrollPercent", "HorizontalViewSize", "IsContentElement", "IsControlElement", "IsEnabled", "IsKeyboardFocusable", "IsOffscreen", "IsPassword", "IsReadOnly", "IsRequiredForForm", "IsSelected", "ItemStatus", "ItemType", "LabeledBy", "LocalizedControlType", "Orientation", "ProcessId", "RuntimeId", "SelectionContainer", "ToggleState", "VerticallyScrollable", "VerticalScrollPercent", "VerticalViewSize" };
            foreach (var property in properties)
            {
                string name = null;
                try
                {
                    name = Automation.PropertyName(property);
                    bool isKnownProperty = knownProperties.Contains(name);
                }
                catch (Exception)
                {
                    // When PropertyName throws, name is still null, so it becomes just the marker
                    // text and is then matched against the filter like any other name.
                    name += "*NameException*";
                }

                if (logProperties == null || logProperties.Contains(name))
                {
                    object value = null;
                    // A failing read is logged as the marker string instead of stopping the dump.
                    try { value = element.GetCurrentPropertyValue(property); }
                    catch (Exception) { value = "*ValueException*"; }
                    Logger.Log(name + " (" + property.ProgrammaticName + ", " + (value != null ? value.GetType().ToString() : "null") + "): " + value);
                }
            }
            if (properties.Length == 0)
                Logger.Log("No properties");
        }

        /// <summary>
        /// Logs an element and its subtree in the raw view, indenting four spaces per level. At
        /// level 0 only the given element and its descendants are written, since the loop breaks
        /// before moving to siblings; deeper levels walk each sibling in turn and recurse into its
        /// first child.
        /// </summary>
        private static void LogDescendants(AutomationElement element, int level = 0)
        {
            int descendantNum = 0;
            while (element != null)
            {
                Logger.Log("- " + new string(' ', level * 4) + element.Current.ControlType.ProgrammaticName + ": " + element.Current.Name);
                var firstChild = TreeWalker.RawViewWalker.GetFirstChild(element);
                if (firstChild != null)
                {
                    // Counts only whether the element had a first child, which is all the level-0
                    // No descendants line needs.
                    ++descendantNum;
                    LogDescendants(firstChild, level + 1);
                }
                if (level == 0)
                {
                    if (descendantNum == 0)
                        Logger.Log(element.Current.Name + ": No descendants");
                    break;
                }
                element = TreeWalker.RawViewWalker.GetNextSibling(element);
            }
        }
        #endregion

        /// <summary>
        /// Raised on the polling task's thread, and on the thread calling DisableEvents, with the
        /// new element or null as sender and null event args.
        /// </summary>
        public static event EventHandler<EventArgs> AutomationElementChanged
        {
            add { Events.AddHandler(EventAutomationElementChanged, value); }
            remove { Events.RemoveHandler(EventAutomationElementChanged, value); }
        }

        private static void OnAutomationElementChanged(AutomationElement newAutomationElement)
        {
            // The list returns the combined delegate stored under the key, or null when nobody
            // subscribed.
            var handler = (EventHandler<EventArgs>)Events[EventAutomationElementChanged];
            if (handler != null)
                handler(newAutomationElement, null);
        }

        /// <summary>
        /// Raised on the polling task's thread with the tooltip element as sender.
        /// </summary>
        public static event EventHandler<EventArgs> ToolTipOpened
        {
            add { Events.AddHandler(EventToolTipOpened, value); }
            remove { Events.RemoveHandler(EventToolTipOpened, value); }
        }

        private static void OnToolTipOpened(AutomationElement toolTipAutomationElement)
        {
            var handler = (EventHandler<EventArgs>)Events[EventToolTipOpened];
            if (handler != null)
                handler(toolTipAutomationElement, null);
        }

        /// <summary>
        /// Raised on the UI Automation callback thread with the closing tooltip element as sender.
        /// </summary>
        public static event EventHandler<EventArgs> ToolTipClosed
        {
            add { Events.AddHandler(EventToolTipClosed, value); }
            remove { Events.RemoveHandler(EventToolTipClosed, value); }
        }

        private static void OnToolTipClosed(AutomationElement toolTipAutomationElement)
        {
            var handler = (EventHandler<EventArgs>)Events[EventToolTipClosed];
            if (handler != null)
                handler(toolTipAutomationElement, null);
        }

        /// <summary>
        /// Win32 conversion of a point in a window's client area to screen coordinates, changing
        /// the point in place.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool ClientToScreen(IntPtr hWnd, ref System.Drawing.Point lpPoint);
    }
}
