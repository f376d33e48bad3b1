/*
 * Configures basic log4net logging, starts its DataExportEngine, then sleeps forever.
 */
using System.Reflection;
using System.Threading;
using log4net;
using log4net.Config;
using XDAPQVDL;

BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()));
new DataExportEngine().Start();
Thread.Sleep(Timeout.Infinite);
