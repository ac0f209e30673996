using DataStore.Constants;
using DataStore.GlobalSettingsRaws;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace DataStore.Utils;

/// <summary>
/// This wraps Serilog behind short level methods. Init must run first, because Serilog's default
/// static logger discards everything written before it.
/// </summary>
public static class Log
{
    /// <summary>
    /// The switch is shared with the logger, so changing MinimumLevel takes effect at once without
    /// rebuilding the logger. Debug applies until a stored level is read.
    /// </summary>
    private static readonly LoggingLevelSwitch levelSwitch = new(LogEventLevel.Debug);

    public static void Init(string logFilePath)
    {
        // The desktop app may start before the service has created the tables.
        try
        {
            using var db = new XSightDbContext();
            // A missing or unparsable stored level leaves Debug in place. The parse ignores case.
            if (Enum.TryParse(db.GlobalSettingsRaws.Get(GlobalSettingsKeys.LOG_LEVEL), true, out LogEventLevel level))
                levelSwitch.MinimumLevel = level;
        }
        catch (Microsoft.Data.Sqlite.SqliteException)
        {
        }

        Serilog.Log.Logger = new LoggerConfiguration()
            .MinimumLevel.ControlledBy(levelSwitch)
            .WriteTo.File(logFilePath, rollingInterval: RollingInterval.Day,
                outputTemplate: "{Timestamp:" + Constant.LOG_DATE_FORMAT + "} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
            .CreateLogger();
    }

    public static void SetLogLevel(string level)
    {
        // A name that isn't a level is ignored.
        if (!Enum.TryParse(level, true, out LogEventLevel logLevel)) return;
        levelSwitch.MinimumLevel = logLevel;

        using var db = new XSightDbContext();
        // The parsed level's canonical name is stored, so "warning" is saved as "Warning".
        db.GlobalSettingsRaws.Put(GlobalSettingsKeys.LOG_LEVEL, levelSwitch.MinimumLevel.ToString());
    }

    public static void CloseAndFlush() => Serilog.Log.CloseAndFlush();

    public static void V(string tag, string message) => Serilog.Log.Verbose(Constant.MISC_LOG_TEMPLATE, tag, message);

    public static void D(string tag, string message) => Serilog.Log.Debug(Constant.MISC_LOG_TEMPLATE, tag, message);

    public static void I(string tag, string message) => Serilog.Log.Information(Constant.MISC_LOG_TEMPLATE, tag, message);

    public static void W(string tag, string message) => Serilog.Log.Warning(Constant.MISC_LOG_TEMPLATE, tag, message);

    public static void E(string tag, string message) => Serilog.Log.Error(Constant.MISC_LOG_TEMPLATE, tag, message);

    public static void Fatal(string tag, Exception e, string message) => Serilog.Log.Fatal(e, Constant.MISC_LOG_TEMPLATE, tag, message);
}
