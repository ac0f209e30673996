using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using IPC;
using IPC.Models;
using XSightUI.IpcMessenger;
using XSightUI.Models;
using XSightUI.Utils;

namespace XSightUI.ViewModel
{
    /// <summary>
    /// Holds the agent's live-view sessions for MainPage and LiveViewPage.
    /// </summary>
    public class LiveViewModel
    {
        private static readonly object LOCK_OBJECT = new object();
        private static LiveViewModel? liveViewModel;

        public static LiveViewModel instance
        {
            get
            {
                lock (LOCK_OBJECT)
                {
                    if (liveViewModel == null)
                    {
                        liveViewModel = new LiveViewModel();
                    }
                    return liveViewModel;
                }
            }
        }

        public LiveViewProvider liveViewProvider { get; } = new LiveViewProvider();

        /// <summary>
        /// The reply arrives later through PipeMessenger, which calls Update.
        /// </summary>
        public static void RequestLiveViewData()
        {
            PipeMessenger.instance.Send(new AgentCommand(IpcStrings.LIVE_VIEW_MSG));
        }

        public void Update(LiveViewUiMsg liveViewUiMsg)
        {
            liveViewProvider.Update(liveViewUiMsg);
        }
    }

    public class LiveViewProvider : ILiveViewDataProvider
    {
        public LiveViewUiMsg liveViewUiMsg { get; private set; } = new LiveViewUiMsg();

        /// <summary>
        /// The same instance for the app's life, so bindings to it stay attached.
        /// </summary>
        public LiveViewData liveViewData { get; } = new LiveViewData();

        internal void Update(LiveViewUiMsg msg)
        {
            liveViewUiMsg = msg;
            liveViewData.Update(msg.sessionsDetails);
        }
    }

    public class LiveViewData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public bool isLiveViewActive => getSessionDetails.Count > 0;

        /// <summary>
        /// Empty until the agent has answered.
        /// </summary>
        public string liveViewSessions { get; private set; } = string.Empty;

        /// <summary>
        /// Filled in place, so a table bound to it follows each change.
        /// </summary>
        public ObservableCollection<SessionDetails> getSessionDetails { get; } = new ObservableCollection<SessionDetails>();

        internal void Update(List<SessionDetails> sessions)
        {
            getSessionDetails.Clear();
            foreach (var session in sessions)
            {
                getSessionDetails.Add(session);
            }

            liveViewSessions = sessions.Count == 0
                ? Util.GetResourceString("live_view_no_sessions")
                : string.Format(Util.GetResourceString("live_view_sessions"), sessions.Count);

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(isLiveViewActive)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(liveViewSessions)));
        }
    }
}
