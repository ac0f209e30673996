/*
 * Lets consumers read a socket message through a get-only property.
 */
using IPC;

namespace XSightUI.Models
{
    public interface ISocketInfoProvider
    {
        public XtSocketMsg xtSocketMsg { get; }

    }
}
