namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    using System.Runtime.InteropServices;

    internal static class NativeMethods
    {
        /// <summary>
        /// Returns an HRESULT-style int from the Windows App Runtime loader. Callers should check
        /// it before using runtime types.
        /// </summary>
        [DllImport("Microsoft.WindowsAppRuntime.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling = true, EntryPoint = "WindowsAppRuntime_EnsureIsLoaded")]
        internal static extern int WindowsAppRuntime_EnsureIsLoaded();
    }
}

#pragma warning restore
