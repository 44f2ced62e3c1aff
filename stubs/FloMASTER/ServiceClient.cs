// Stand-in for FloMASTER's own FloMASTER.ServiceClient library (not served): only the members this project calls.
// It starts the service's host program and opens a WCF net.tcp duplex channel to it.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using FloMASTER.Functional.Extensions;

namespace FloMASTER.ServiceClient
{
    public interface IServiceInstanceInfo
    {
        string ServiceName { get; }

        string ExecutableName { get; }

        string BaseInstallationFolder { get; }

        int SendTimeoutInSeconds { get; }
    }

    public class ServiceInstanceInfo : IServiceInstanceInfo
    {
        public ServiceInstanceInfo(string serviceName, string executableName, string baseInstallationFolder)
        {
            this.ServiceName            = serviceName;
            this.ExecutableName         = executableName;
            this.BaseInstallationFolder = baseInstallationFolder;
        }

        public string ServiceName { get; }

        public string ExecutableName { get; }

        public string BaseInstallationFolder { get; }

        public int SendTimeoutInSeconds { get; set; } = 60;
    }

    public interface IServiceFactoryProxy<T> : IDisposable
    {
        Result<T> CreateServiceContract();
    }

    public interface IServiceFactoryProxyFactory
    {
        IServiceFactoryProxy<TContract> CreateDuplexServiceFactoryProxy<TContract, TCallback>(
            IServiceInstanceInfo serviceInstanceInfo,
            TCallback            callbacks);
    }

    public sealed class ServiceFactoryProxyFactory : IServiceFactoryProxyFactory
    {
        public static IServiceFactoryProxyFactory Instance { get; } = new ServiceFactoryProxyFactory();

        public IServiceFactoryProxy<TContract> CreateDuplexServiceFactoryProxy<TContract, TCallback>(
            IServiceInstanceInfo serviceInstanceInfo,
            TCallback            callbacks)
        {
            return new DuplexServiceFactoryProxy<TContract>(serviceInstanceInfo, callbacks);
        }
    }

    internal sealed class DuplexServiceFactoryProxy<T> : IServiceFactoryProxy<T>
    {
        private readonly IServiceInstanceInfo serviceInstanceInfo;
        private readonly object               callbacks;
        private Process                       host;
        private DuplexChannelFactory<T>       channelFactory;
        private T                             contract;

        internal DuplexServiceFactoryProxy(IServiceInstanceInfo serviceInstanceInfo, object callbacks)
        {
            this.serviceInstanceInfo = serviceInstanceInfo;
            this.callbacks           = callbacks;
        }

        public Result<T> CreateServiceContract()
        {
            if (this.contract != null)
            {
                return Result.Ok(this.contract);
            }

            var executable = Path.Combine(this.serviceInstanceInfo.BaseInstallationFolder, this.serviceInstanceInfo.ExecutableName);
            if (!File.Exists(executable))
            {
                return Result.Fail<T>($"{executable} not found");
            }

            try
            {
                var address = $"net.tcp://localhost:{FreePort()}/{this.serviceInstanceInfo.ServiceName}";
                this.host = Process.Start(new ProcessStartInfo(executable, address)
                {
                    UseShellExecute        = false,
                    RedirectStandardInput  = true,
                    RedirectStandardOutput = true
                });
                if (this.host.StandardOutput.ReadLine() == null)
                {
                    this.host.WaitForExit();
                    throw new InvalidOperationException($"{this.serviceInstanceInfo.ExecutableName} exited with code {this.host.ExitCode}");
                }

                var binding = new NetTcpBinding(SecurityMode.None)
                {
                    SendTimeout = TimeSpan.FromSeconds(this.serviceInstanceInfo.SendTimeoutInSeconds)
                };
                this.channelFactory = new DuplexChannelFactory<T>(new InstanceContext(this.callbacks), binding, address);
                this.contract       = this.channelFactory.CreateChannel();
                ((ICommunicationObject)this.contract).Open();
                return Result.Ok(this.contract);
            }
            catch (Exception exception)
            {
                this.Dispose();
                return Result.Fail<T>(exception.Message);
            }
        }

        public void Dispose()
        {
            try
            {
                this.channelFactory?.Close();
            }
            catch (Exception)
            {
                this.channelFactory.Abort();
            }

            if (this.host != null)
            {
                this.host.StandardInput.Close();
                if (!this.host.WaitForExit(10000))
                {
                    this.host.Kill();
                }

                this.host.Dispose();
            }

            this.channelFactory = null;
            this.contract       = default(T);
            this.host           = null;
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
