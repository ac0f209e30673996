/*
 * Lets consumers read an agent status message through a get-only property.
 */
using IPC;

namespace XSightUI.Models
{
    public interface IAgentStatusProvider
    {
        public AgentStatusMsg statusMsg { get; }

    }
}
