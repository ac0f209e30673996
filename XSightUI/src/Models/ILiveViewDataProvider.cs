/*
 * Lets consumers read a live-view UI message through a get-only property.
 */
using IPC;

namespace XSightUI.Models
{
    public interface ILiveViewDataProvider
    {
        public LiveViewUiMsg liveViewUiMsg { get; }

    }
}
