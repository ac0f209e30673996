// Stand-in for the Windows host API (performance counters, System.Diagnostics.PerformanceCounter):
// counter values read from the "performanceCounters" member of the device file, which maps
// category → counter → instance → value.
using Newtonsoft.Json.Linq;
using Stubs;

namespace System.Diagnostics;

/// <summary>
/// Like a rate counter, the first NextValue returns 0; later ones read the device file. A
/// category, counter or instance the file lacks throws InvalidOperationException, as Windows does.
/// </summary>
public class PerformanceCounter : IDisposable
{
    private const string SECTION = "performanceCounters";
    private readonly string categoryName;
    private readonly string counterName;
    private readonly string instanceName;
    private bool sampled;

    public PerformanceCounter(string categoryName, string counterName, string instanceName)
    {
        this.categoryName = categoryName;
        this.counterName = counterName;
        this.instanceName = instanceName;
        ReadValue();
    }

    public float NextValue()
    {
        var value = ReadValue();
        if (!sampled)
        {
            sampled = true;
            return 0;
        }
        return value;
    }

    // The counter reads the device file at each sample; nothing is held open.
    public void Dispose()
    {
    }

    private float ReadValue()
    {
        var category = DeviceFile.Section(SECTION)?[categoryName]
            ?? throw new InvalidOperationException($"Category does not exist: {categoryName}");
        var counter = category[counterName]
            ?? throw new InvalidOperationException($"Counter {counterName} does not exist in category {categoryName}");
        return (float?)counter[instanceName]
            ?? throw new InvalidOperationException($"Instance '{instanceName}' does not exist in the specified Category.");
    }
}
