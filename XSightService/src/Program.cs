/*
 * Runs the program as a Windows service: it migrates the XSight database, starts the event log
 * manager and the logger, then builds the generic host and blocks in Run until the host stops. Any
 * exception thrown while building or running the host is logged as fatal. The finally block closes
 * the event log and flushes the logger however Run ends, but migration runs before the try block,
 * so its exceptions reach neither.
 */
using DataStore.Constants;
using DataStore.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using XSightService.Controllers;
using XSightService.Interfaces;
using XSightService.Utils;
using Log = DataStore.Utils.Log;

namespace XSightService;

public static class Program
{
    public static void Main(string[] args)
    {
        DatabaseUtils.MigrateXSightDatabase();
        EventLogManager eventLogManager = new();
        Log.Init(Constant.PATH_LOG_SERVICE);

        try
        {
            Log.D("Program", "starting up the xsight service");
            IHost host = CreateHostBuilder(args).Build();
            host.Run();
        }
        catch (Exception e)
        {
            Log.Fatal("Program", e, $"There was some problem starting the service: {e}");
        }
        finally
        {
            eventLogManager.Close();
            Log.CloseAndFlush();
        }
    }

    private static IHostBuilder CreateHostBuilder(string[] args)
    {
        return Host.CreateDefaultBuilder(args)
            .UseWindowsService()
            .ConfigureServices((hostContext, services) =>
            {
                // Registers the hosted worker, plus one controller instance shared by the whole
                // process.
                services.AddHostedService<XSightService>();
                services.AddSingleton<IXSightController, XSightController>();
            })
            .UseSerilog();
    }
}
