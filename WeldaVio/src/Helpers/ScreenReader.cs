using System;
using System.Windows;
using System.Windows.Automation;

namespace WeldaVio.Helpers
{
    /// <summary>The element under the mouse that the screen reader reads.</summary>
    public class ScreenReaderElement
    {
        public string Text { get; private set; }
        public Rect BoundingRectangle { get; private set; }

        public ScreenReaderElement(string text, Rect boundingRectangle)
        {
            Text = text;
            BoundingRectangle = boundingRectangle;
        }
    }

    public class ElementChangedEventArgs : EventArgs
    {
    }

    public class ReadingEventArgs : EventArgs
    {
        public ScreenReaderElement ScreenReaderElement { get; private set; }

        public ReadingEventArgs(ScreenReaderElement screenReaderElement)
        {
            ScreenReaderElement = screenReaderElement;
        }
    }

    /// <summary>
    /// Follows the element under the mouse (and each tooltip that opens) through AutomationHelper:
    /// each change raises ElementChanged, and an element with readable text raises Reading with
    /// its text and place.
    /// </summary>
    public class ScreenReader
    {
        public event EventHandler<ElementChangedEventArgs> ElementChanged;
        public event EventHandler<ReadingEventArgs> Reading;

        public bool IsEnabled { get; private set; }

        public void Enable()
        {
            if (IsEnabled)
                return;
            IsEnabled = true;
            AutomationHelper.AutomationElementChanged += AutomationHelper_AutomationElementChanged;
            AutomationHelper.ToolTipOpened += AutomationHelper_AutomationElementChanged;
            AutomationHelper.EnableEvents();
        }

        public void Disable()
        {
            if (!IsEnabled)
                return;
            IsEnabled = false;
            // Disabled first, so that its last change (nothing under the mouse) is still heard.
            AutomationHelper.DisableEvents();
            AutomationHelper.AutomationElementChanged -= AutomationHelper_AutomationElementChanged;
            AutomationHelper.ToolTipOpened -= AutomationHelper_AutomationElementChanged;
        }

        private void AutomationHelper_AutomationElementChanged(object sender, EventArgs e)
        {
            ElementChanged?.Invoke(this, new ElementChangedEventArgs());
            var element = sender as AutomationElement;
            if (element == null)
                return;
            string text = AutomationHelper.GetText(element);
            if (!string.IsNullOrWhiteSpace(text))
                Reading?.Invoke(this, new ReadingEventArgs(new ScreenReaderElement(text, AutomationHelper.GetBoundingRectangle(element))));
        }
    }
}
