/*
 * Shows a short Windows toast with a one-line title and a one-line message, optionally attaching a
 * click handler first. An UnauthorizedAccessException while showing is logged and swallowed; other
 * exceptions propagate.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using DataStore.Utils;
using System;
using Windows.Foundation;
using Windows.UI.Notifications;

namespace XSightUI.Utils
{
    internal static class ToastUtil
    {
        public static void SendNotification(string title, string message, TypedEventHandler<ToastNotification, object> onClick = null)
        {
            try
            {
                new ToastContentBuilder()
                    .SetToastDuration(ToastDuration.Short)
                    .AddText(title, hintMaxLines: 1)
                    .AddText(message, hintMaxLines: 1)
                    .Show((toast) =>
                    {
                        if (onClick != null)
                        {
                            toast.Activated += onClick;
                        }
                    });
            }
            catch (UnauthorizedAccessException e)
            {
                Log.E("ToastUtil", $"SendNotification: {e}");
            }
        }

    }
}
