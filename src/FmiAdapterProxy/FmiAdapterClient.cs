/*
 * Wraps a duplex service factory proxy for the adapter service, with the callbacks registered as
 * the duplex callback target. The public constructor fixes the service name, host executable and
 * install folder, and sets a send timeout of 10 * 60 = 600 seconds. Each read of Contract calls
 * CreateServiceContract. On failure it logs the error as fmiFatal under the "FmiAll" category and
 * yields the default value instead of throwing.
 */
using FloMASTER.Functional.Extensions;
using FloMASTER.ServiceClient;
using FmiFloMasterContract;

namespace FmiFloMASTERAdapterClient
{
    public sealed class FmiAdapterClient : IFmiAdapterClient
    {
        private readonly IFmiFloMasterCallbacks      callbacks;
        private readonly IServiceFactoryProxy<IFmiFloMasterContract> serviceFactoryProxy;

        public FmiAdapterClient(
            string                  baseInstallationFolder,
            IFmiFloMasterCallbacks callbacks)
            : this(
                callbacks,
                new ServiceInstanceInfo("FmiFloMASTERAdapterService", "FmiFloMASTERAdapterHost.exe", baseInstallationFolder)
                {
                    SendTimeoutInSeconds = 10 * 60
                },
                ServiceFactoryProxyFactory.Instance)
        {
        }

        public FmiAdapterClient(
            IFmiFloMasterCallbacks             callbacks,
            IServiceInstanceInfo              serviceInstanceInfo,
            IServiceFactoryProxyFactory factory)
        {
            this.serviceFactoryProxy = factory.CreateDuplexServiceFactoryProxy<IFmiFloMasterContract, IFmiFloMasterCallbacks>
                (
                    serviceInstanceInfo,
                    callbacks);

            this.callbacks = callbacks;
        }

        public IFmiFloMasterContract Contract => this.serviceFactoryProxy.CreateServiceContract()
            .OnFailure(result =>
            {
                this.LogFatalError($"Failed to start FmiFloMASTER Adapter Service: {result.Error}");
            })
            .UnwrapOrDefault();

        public void Dispose()
        {
            this.serviceFactoryProxy.Dispose();
        }

        private void LogFatalError(string message)
        {
            // callbacks may be null, in which case nothing is logged.
            this.callbacks?.CallbackLogger(FmiStatus.fmiFatal, "FmiAll", message);
        }
    }
}
