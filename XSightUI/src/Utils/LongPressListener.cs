using System;
using System.Threading;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Windows.Foundation;

namespace XSightUI.Utils
{
    /// <summary>
    /// Raises LongPressDetected when a pointer is held on the element for pressDurationMs without
    /// moving more than moveTolerance pixels. The event is raised on a timer thread.
    /// </summary>
    public class LongPressListener
    {
        private readonly int pressDurationMs;
        private readonly int moveTolerance;
        private readonly Timer timer;
        private UIElement? element;
        private Point pressPosition;

        public event EventHandler? LongPressDetected;

        public LongPressListener(int pressDurationMs, int moveTolerance)
        {
            this.pressDurationMs = pressDurationMs;
            this.moveTolerance = moveTolerance;
            // The callback runs on a thread-pool thread, so handlers must dispatch to the UI
            // thread before touching the element.
            timer = new Timer(_ => LongPressDetected?.Invoke(element, EventArgs.Empty));
        }

        public void Attach(UIElement element)
        {
            // Only the last attached element is used for positions and as the sender.
            this.element = element;
            element.PointerPressed += OnPointerPressed;
            element.PointerMoved += OnPointerMoved;
            element.PointerReleased += OnPointerEnded;
            element.PointerCanceled += OnPointerEnded;
            element.PointerCaptureLost += OnPointerEnded;
            element.PointerExited += OnPointerEnded;
        }

        private void OnPointerPressed(object sender, PointerRoutedEventArgs e)
        {
            pressPosition = e.GetCurrentPoint(element).Position;
            // Change restarts the one-shot countdown, so a new press replaces any pending one; an
            // infinite period makes it fire once.
            timer.Change(pressDurationMs, Timeout.Infinite);
        }

        private void OnPointerMoved(object sender, PointerRoutedEventArgs e)
        {
            var position = e.GetCurrentPoint(element).Position;
            // Each axis is checked alone, so the allowed area is a square: with tolerance 10, a
            // move of (8, 8) keeps the press.
            if (Math.Abs(position.X - pressPosition.X) > moveTolerance || Math.Abs(position.Y - pressPosition.Y) > moveTolerance)
            {
                timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        private void OnPointerEnded(object sender, PointerRoutedEventArgs e)
        {
            // Exit and capture loss cancel as well, so sliding off the element never triggers.
            timer.Change(Timeout.Infinite, Timeout.Infinite);
        }
    }
}
