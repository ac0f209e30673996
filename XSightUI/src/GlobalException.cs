/*
 * Writes unhandled UI exceptions to the fatal log; App subscribes this handler during startup.
 */
using DataStore.Utils;
using Microsoft.UI.Xaml;

namespace XSightUI;

public static class GlobalException
{
  private const string TAG = "UICrashReport";
  internal static void UnhandledExceptionHandler(object sender, Microsoft.UI.Xaml.UnhandledExceptionEventArgs e)
  {
    // Write to file
    Log.Fatal(TAG, e.Exception, "An unhandled crash occurred in UI");
  }
}
