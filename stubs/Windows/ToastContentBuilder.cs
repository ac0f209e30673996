// Stand-in for the Windows host API (toast notifications,
// Microsoft.Toolkit.Uwp.Notifications.ToastContentBuilder): shows nothing, logs the toast's text.
using DataStore.Utils;

namespace Microsoft.Toolkit.Uwp.Notifications;

public class ToastContentBuilder
{
    private const string TAG = nameof(ToastContentBuilder);
    private readonly List<string> texts = new List<string>();

    public ToastContentBuilder AddText(string text)
    {
        texts.Add(text);
        return this;
    }

    public void Show()
    {
        Log.I(TAG, "toast: " + string.Join(" | ", texts));
    }
}
