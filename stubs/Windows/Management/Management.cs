// Stand-in for the Windows host API (WMI, System.Management): WQL queries answered from the "wmi"
// member of the device file, which maps each namespace to its classes and each class to its rows.
using System.Collections;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Stubs;

namespace System.Management;

public class ManagementException : SystemException
{
    public ManagementException(string message) : base(message)
    {
    }
}

public class ObjectQuery
{
    public ObjectQuery(string queryString)
    {
        QueryString = queryString;
    }

    public string QueryString { get; }
}

/// <summary>
/// Answers the queries the service makes, SELECT * FROM class, from the device file. Names are
/// matched without regard to case, as WMI does. Errors surface in Get, as WMI's do.
/// </summary>
public class ManagementObjectSearcher : IDisposable
{
    private const string SECTION = "wmi";
    private const string DEFAULT_SCOPE = "root\\cimv2";
    private static readonly Regex QUERY = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+(?<from>\w+)\s*$", RegexOptions.IgnoreCase);
    private readonly string scope;
    private readonly ObjectQuery query;

    public ManagementObjectSearcher(string scope, string queryString)
    {
        this.scope = scope;
        query = new ObjectQuery(queryString);
    }

    public ManagementObjectSearcher(ObjectQuery query)
    {
        scope = DEFAULT_SCOPE;
        this.query = query;
    }

    public ManagementObjectCollection Get()
    {
        var match = QUERY.Match(query.QueryString);
        if (!match.Success)
        {
            throw new ManagementException("Invalid query");
        }
        var wmiNamespace = Find(DeviceFile.Section(SECTION) as JObject, scope.TrimStart('\\', '.'))
            ?? throw new ManagementException("Invalid namespace");
        var rows = Find(wmiNamespace as JObject, match.Groups["from"].Value) as JArray
            ?? throw new ManagementException("Invalid class");
        return new ManagementObjectCollection(rows.OfType<JObject>().Select(row => new ManagementObject(row)));
    }

    // Nothing is held open here: Get reads the device file and returns.
    public void Dispose()
    {
    }

    internal static JToken? Find(JObject? container, string name) =>
        container?.Properties().FirstOrDefault(it => string.Equals(it.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;
}

public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>, IDisposable
{
    private readonly List<ManagementBaseObject> objects;

    internal ManagementObjectCollection(IEnumerable<ManagementBaseObject> objects)
    {
        this.objects = objects.ToList();
    }

    public IEnumerator<ManagementBaseObject> GetEnumerator() => objects.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    // The rows are read into memory; nothing is held open.
    public void Dispose()
    {
    }
}

/// <summary>
/// A property the row lacks throws ManagementException ("Not found"); JSON numbers read back as
/// long or double, strings as string, booleans as bool, null as null (unannotated, as WMI's).
/// </summary>
public class ManagementBaseObject : IDisposable
{
    private readonly JObject properties;

    internal ManagementBaseObject(JObject properties)
    {
        this.properties = properties;
    }

    public object this[string propertyName]
    {
        get
        {
            var value = ManagementObjectSearcher.Find(properties, propertyName) ?? throw new ManagementException("Not found");
            return value is JValue jValue ? jValue.Value! : value.ToString();
        }
    }

    // The row is read from memory; nothing is held open.
    public void Dispose()
    {
    }
}

public class ManagementObject : ManagementBaseObject
{
    internal ManagementObject(JObject properties) : base(properties)
    {
    }
}
