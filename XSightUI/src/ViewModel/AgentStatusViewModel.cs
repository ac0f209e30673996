using System.ComponentModel;
using IPC;
using XSightUI.IpcMessenger;
using XSightUI.Models;

namespace XSightUI.ViewModel
{
    /// <summary>
    /// Holds the agent's latest status. PropertyChanged is raised on the UI thread each time a new
    /// status arrives.
    /// </summary>
    public class AgentStatusViewModel : INotifyPropertyChanged, IAgentStatusProvider
    {
        private static readonly object LOCK_OBJECT = new object();
        private static AgentStatusViewModel? agentStatusViewModel;

        public event PropertyChangedEventHandler? PropertyChanged;

        public static AgentStatusViewModel instance
        {
            get
            {
                lock (LOCK_OBJECT)
                {
                    if (agentStatusViewModel == null)
                    {
                        agentStatusViewModel = new AgentStatusViewModel();
                    }
                    return agentStatusViewModel;
                }
            }
        }

        public IAgentStatusProvider agentProvider => this;

        public AgentStatusMsg statusMsg { get; private set; } = new AgentStatusMsg();

        /// <summary>
        /// The reply arrives later through PipeMessenger, which calls Update.
        /// </summary>
        public static void RequestAgentStatus()
        {
            PipeMessenger.instance.Send(new AgentCommand(IpcStrings.AGENT_STATUS_REQUEST_MSG));
        }

        public void Update(AgentStatusMsg agentStatusMsg)
        {
            statusMsg = agentStatusMsg;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(statusMsg)));
        }
    }
}
