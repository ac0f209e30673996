using System.ComponentModel;
using IPC;
using XSightUI.IpcMessenger;
using XSightUI.Models;

namespace XSightUI.ViewModel
{
    /// <summary>
    /// Holds the batteries of the smart-battery socket for XtSocketPage.
    /// </summary>
    public class XtSocketViewModel : INotifyPropertyChanged, ISocketInfoProvider
    {
        private static readonly object LOCK_OBJECT = new object();
        private static XtSocketViewModel? xtSocketViewModel;

        public event PropertyChangedEventHandler? PropertyChanged;

        public static XtSocketViewModel instance
        {
            get
            {
                // The lock makes concurrent first reads share one instance.
                lock (LOCK_OBJECT)
                {
                    if (xtSocketViewModel == null)
                    {
                        xtSocketViewModel = new XtSocketViewModel();
                    }
                    return xtSocketViewModel;
                }
            }
        }

        /// <summary>
        /// Starts as an empty message, so bindings have a value before the first reply.
        /// </summary>
        public XtSocketMsg xtSocketMsg { get; private set; } = new XtSocketMsg();

        /// <summary>
        /// The reply arrives later through PipeMessenger, which calls Update.
        /// </summary>
        public static void RequestXtSocketData()
        {
            PipeMessenger.instance.Send(new AgentCommand(IpcStrings.XTSOCKET_MSG));
        }

        public void Update(XtSocketMsg msg)
        {
            xtSocketMsg = msg;
            // Raised on the caller's thread; bindings read xtSocketMsg again by this name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(xtSocketMsg)));
        }
    }
}
