// Stand-in for the Windows host API (WinRT Windows.Foundation): the event delegate of the
// device stand-ins.
namespace Windows.Foundation;

public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
