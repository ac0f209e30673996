/*
 * Runs as a hosted background service around a single IXSightController, which is shared with
 * McWatcher, DeviceSleepController and AgentUIAppController. StartAsync sets up McWatcher, then
 * starts the controller, the UI-app controller and the sleep controller, in that order.
 * ExecuteAsync only waits for cancellation, and Dispose stops the controllers once.
 */
using DataStore.Utils;
using Microsoft.Extensions.Hosting;
using System;
using System.Threading;
using System.Threading.Tasks;
using XSightService.Controllers;
using XSightService.Interfaces;

namespace XSightService
{
    public class XSightService : BackgroundService
    {
        private const string TAG = "XSightService";
        private readonly IXSightController xsightController;
        private readonly McWatcher mcWatcher;
        private DeviceSleepController deviceSleepController;
        private AgentUIAppController agentUIAppController;

        public XSightService(IXSightController xsightController)
        {
            this.xsightController = xsightController;
            mcWatcher = new McWatcher(xsightController);
            deviceSleepController = new DeviceSleepController(xsightController);
            agentUIAppController = new AgentUIAppController(xsightController);
        }

        public override Task StartAsync(CancellationToken cancellationToken)
        {
            Log.D(TAG, "Xsight service is starting.....");
            mcWatcher.SetupMcWatcher();
            InitXSight();
            agentUIAppController.Start();
            // The sleep controller is handed this service's StopAsync as a delegate, along with
            // the start token.
            deviceSleepController.Start(StopAsync, cancellationToken);
            
            // The base StartAsync is called last, so ExecuteAsync begins only after every start
            // call above has returned.
            return base.StartAsync(cancellationToken);
        }

  

        private void InitXSight()
        {
            xsightController.Start();
        }

        /// <summary>
        /// The infinite delay ends only when stoppingToken is cancelled.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
             // the code should wait forever until get terminate
             await Task.Delay(Timeout.Infinite, stoppingToken);
        }

        private bool disposed = false;
        /// <summary>
        /// The disposing flag is not checked, so the finalizer path also stops all three
        /// controllers unless Dispose already ran.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            deviceSleepController.Stop();
            xsightController.Stop();
            agentUIAppController.Stop();

            disposed = true; // Ensure dispose executes only once
        }

        public override void Dispose()
        {
            Log.D(TAG,"Dispose!");
            GC.SuppressFinalize(this);
            Dispose(true);
            base.Dispose();
        }

        ~XSightService()
        {
            Dispose(false);
        }
    }
}
