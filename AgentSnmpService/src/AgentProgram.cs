/*
 * This entry point configures log4net and builds the agent application through the bootstrapper,
 * with no feature profiles and a named-pipe control panel. It logs the process identity, then runs
 * the application either in the console or under the Windows service manager. In console mode,
 * Start and Stop are called directly around a wait for Ctrl+X; otherwise a ServiceWrapper around
 * the application is handed to ServiceBase.Run.
 */
using System;
using System.Reflection;
using System.Security.Principal;
using System.ServiceProcess;
using Agent.AutoUpdater;
using Agent.Data.CollectedData;
using Agent.SnmpService.FeatureFlagging;
using Agent.SnmpService.Manager;
using log4net;
using log4net.Config;


namespace Agent.SnmpService
{
    static class AgentProgram
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        static void Main(string[] args)
        {
            // This is set before XmlConfigurator.Configure so the log4net configuration read there
            // can refer to the DataDir property.
            GlobalContext.Properties["DataDir"] = SystemSettings.DataDirectory;
            XmlConfigurator.Configure();

            // The handler only logs the exception as fatal; it does not keep the runtime from
            // ending the process.
            AppDomain.CurrentDomain.UnhandledException += (sender, eventArgs) =>
            {
                Log.Fatal("Unhandled exception", (Exception) eventArgs.ExceptionObject);
            };

            Log.Info("Starting...");

            // An empty array is passed, so the composite holds no feature profiles.
            var featureProfile = new CompositeFeatureProfile(new IFeatureProfile[0]);
            var bootstrapper = new Bootstrapper(featureProfile);
            // The control panel factory ignores its environment settings argument and builds the
            // panel from the interface alone.
            var application = bootstrapper.BuildApplication(SystemSettings.DataDirectory, (environmentSettings, @interface) => new NamedPipeAgentControlPanel(@interface));

            try
            {
                // Only NotImplementedException is caught around this call.
                LogProcessInfo(Log);
            }
            catch (NotImplementedException)
            {
                // Mono has no Windows identity behind WindowsIdentity.User.
                Log.Info("Not windows identity");
            }

            // From a console the agent runs in-process until Ctrl+X. Otherwise ServiceBase.Run
            // hands control to the service manager and blocks until the service stops.
            // Mono reports no interactive session, so a terminal is told by its console there.
            if (Environment.UserInteractive || (Type.GetType("Mono.Runtime") != null && !Console.IsInputRedirected))
            {
                InteractiveRun(application);
            }
            else
            {
                ServiceBase.Run(new ServiceWrapper(application));
            }

            // This is reached after InteractiveRun returns, or after ServiceBase.Run returns when
            // the service stops.
            Log.Info("Exit");
        }

        private static void InteractiveRun(AgentApplication application)
        {
            application.Start();

            Console.WriteLine("Service started, to exit press Ctrl + X");
            // A default ConsoleKeyInfo has no key and no modifiers, so the loop reads at least one
            // key.
            ConsoleKeyInfo keyInfo = new ConsoleKeyInfo();
            // The loop ends only when Modifiers is exactly Control and the key is X; a plain X or
            // Ctrl+Shift+X keeps it waiting.
            while (keyInfo.Key != ConsoleKey.X || keyInfo.Modifiers != ConsoleModifiers.Control)
            {
                keyInfo = Console.ReadKey();
            }

            application.Stop();
        }

        private static void LogProcessInfo(ILog log)
        {
            var windowsIdentity = WindowsIdentity.GetCurrent();
            if (windowsIdentity != null)
            {
                // User is null when the identity has no user SID; then nothing is logged.
                var sid = windowsIdentity.User;
                if (sid != null)
                {
                    log.Info(string.Format("Windows identity SID: '{0}'", sid));
                    // Translate maps the SID to a readable account name for the log.
                    var ntAccount = (NTAccount) sid.Translate(typeof(NTAccount));
                    log.Info(string.Format("Windows account: '{0}'", ntAccount));
                }
            }
            else
            {
                log.Info("Not windows identity");
            }
        } 
    }
}
