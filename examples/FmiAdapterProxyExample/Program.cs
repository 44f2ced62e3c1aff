/*
 * Runs one co-simulation sequence against the adapter service through FmiAdapterProxy and prints
 * the status of each call. Program is both the entry point and the callback receiver, so log
 * messages sent back by the service appear among the status lines. The using block disposes the
 * proxy after FreeInstance.
 */
using System;
using FmiFloMASTERAdapterClient;
using FmiFloMasterContract;

namespace FmiAdapterProxyExample
{
    internal sealed class Program : IFmiFloMasterCallbacks
    {
        /// <summary>
        /// Prints each log message indented, so it stands apart from the status lines.
        /// </summary>
        public void CallbackLogger(FmiStatus status, string category, string message)
        {
            Console.WriteLine($"  log {status} {category}: {message}");
        }

        private static void Main(string[] args)
        {
            var baseInstallationFolder = args.Length > 0 ? args[0] : AppDomain.CurrentDomain.BaseDirectory;
            using (var proxy = new FmiAdapterProxy(baseInstallationFolder, new Program()))
            {
                Console.WriteLine($"Instantiate: {proxy.Instantiate("example", FmiType.fmiCoSimulation, "{guid}", "", false, true)}");
                Console.WriteLine($"SetupExperiment: {proxy.SetupExperiment(false, 0, 0, true, 1)}");
                Console.WriteLine($"EnterInitializationMode: {proxy.EnterInitializationMode()}");
                Console.WriteLine($"SetReal: {proxy.SetReal(new uint[] { 1, 2 }, 2, new[] { 293.15, 101325.0 })}");
                Console.WriteLine($"ExitInitializationMode: {proxy.ExitInitializationMode()}");
                // Three steps of 0.1 each, starting at communication points 0, 0.1 and 0.2, so the
                // last step ends at 0.3.
                for (var step = 0; step < 3; step++)
                {
                    Console.WriteLine($"DoStep: {proxy.DoStep(step * 0.1, 0.1, true)}");
                }

                var (status, values) = proxy.GetReal(new uint[] { 1, 2 }, 2);
                Console.WriteLine($"GetReal: {status} [{string.Join(", ", values)}]");
                Console.WriteLine($"FreeInstance: {proxy.FreeInstance()}");
            }
        }
    }
}
