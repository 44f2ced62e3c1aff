/*
 * Exposes the FMI co-simulation calls on top of an adapter client and turns every failure into an
 * fmiFatal status instead of an exception. Each call first gets a contract through
 * EnsureValidContract, then runs the remote call inside the exception policy, and falls back to
 * fmiFatal when either step fails. The policy uses this proxy's Dispose as both cleanup actions.
 * So an exception or an fmiFatal result disposes the client and nulls the field, and after that
 * every call fails with "has been closed" and returns fmiFatal.
 */
using FloMASTER.Functional.Extensions;
using FmiFloMasterContract;

namespace FmiFloMASTERAdapterClient
{
    public sealed class FmiAdapterProxy : IFmiAdapterProxy
    {
        /// <summary>
        /// Not readonly because Dispose sets it to null; null marks the proxy as closed.
        /// </summary>
        private       IFmiAdapterClient adapterClient;
        private readonly IExceptionPolicy      exceptionPolicy;

        public FmiAdapterProxy(
            string                             baseInstallationFolder,
            IFmiFloMasterCallbacks              callbacks)
            : this(new FmiAdapterClient(baseInstallationFolder, callbacks), callbacks, ExceptionPolicyFactory.Instance)
        {
        }

        internal FmiAdapterProxy(
            IFmiAdapterClient                  adapterClient,
            IFmiFloMasterCallbacks              callbacks,
            IExceptionPolicyFactory         exceptionPolicyFactory)
        {
            this.adapterClient   = adapterClient;
            // Passing this.Dispose for both cleanups ends the proxy's usable life at the first
            // fatal status or exception.
            this.exceptionPolicy = exceptionPolicyFactory.CreateExceptionPolicy(callbacks, this.Dispose, this.Dispose);
        }


        public FmiStatus Instantiate(string instanceName,
                                     FmiType fmuType,
                                     string   fmuGuid,
                                     string   fmuResourceLocation,
                                     bool     visible,
                                     bool     loggingOn)
        {
            // When EnsureValidContract fails, the remote call is never made and the fallback given
            // to UnwrapOrDefault supplies fmiFatal; a failed policy Result ends up at the same
            // fallback.
            return
                this.EnsureValidContract()
                    .OnSuccess(contract =>
                        this.exceptionPolicy.WithinExceptionPolicy(() =>
                            contract.Instantiate(instanceName, fmuType, fmuGuid, fmuResourceLocation, visible, loggingOn)))
                    .UnwrapOrDefault(FmiStatus.fmiFatal);
        }

        public FmiStatus FreeInstance()
        {
            return
                this.EnsureValidContract()
                    .OnSuccess(contract =>
                        this.exceptionPolicy.WithinExceptionPolicy(contract.FreeInstance))
                    .UnwrapOrDefault(FmiStatus.fmiFatal);
        }

        public FmiStatus SetDebugLogging(bool loggingOn, uint numberOfCategories, string[] categories)
        {
            return
                this.EnsureValidContract()
                    .OnSuccess(contract =>
                        this.exceptionPolicy.WithinExceptionPolicy(() =>
                            contract.SetDebugLogging(loggingOn, numberOfCategories, categories)))
                    .UnwrapOrDefault(FmiStatus.fmiFatal);
        }

        public FmiStatus SetupExperiment(bool toleranceDefined,
                                         double tolerance,
                                         double startTime,
                                         bool   stopTimeDefined,
                                         double stopTime)
        {
            return
                this.EnsureValidContract()
                    .OnSuccess(contract =>
                        this.exceptionPolicy.WithinExceptionPolicy(() =>
                            contract.SetupExperiment(toleranceDefined, tolerance, startTime, stopTimeDefined, stopTime)))
                    .UnwrapOrDefault(FmiStatus.fmiFatal);
        }

        public FmiStatus EnterInitializationMode()
        {
            return
                this.EnsureValidContract()
                    .OnSuccess(contract =>
                        this.exceptionPolicy.WithinExceptionPolicy(contract.EnterInitializationMode))
                                    .UnwrapOrDefault(FmiStatus.fmiFatal);
        }

        public FmiStatus ExitInitializationMode()
        {
            return
                this.EnsureValidContract()
                    .OnSuccess(contract =>
                        this.exceptionPolicy.WithinExceptionPolicy(contract.ExitInitializationMode))
                    .UnwrapOrDefault(FmiStatus.fmiFatal);
        }

        public (FmiStatus status, double[] valueByValueReferenceId) GetReal(uint[] valueReferenceIds, uint numberOfValueReferenceIds)
        {
            // Uses the tuple variant of the policy; on any failure the caller gets fmiFatal with
            // an empty array rather than null.
            return
                this.EnsureValidContract()
                    .OnSuccess(contract =>
                        this.exceptionPolicy.WithinExceptionHandler(() =>
                            contract.GetReal(valueReferenceIds, numberOfValueReferenceIds)))
                    .UnwrapOrDefault((FmiStatus.fmiFatal, new double[0]));
        }

        public FmiStatus SetReal(uint[] valueReferenceIds, uint numberOfValueReferenceIds, double[] valuesByValueReferenceId)
        {
            return
                this.EnsureValidContract()
                    .OnSuccess(contract =>
                        this.exceptionPolicy.WithinExceptionPolicy(() =>
                            contract.SetReal(valueReferenceIds, numberOfValueReferenceIds, valuesByValueReferenceId)))
                    .UnwrapOrDefault(FmiStatus.fmiFatal);
        }
        /// <summary>
        /// As with the other status calls, a step that returns fmiFatal disposes the client, so
        /// later calls return fmiFatal without reaching the service.
        /// </summary>
        public FmiStatus DoStep(double currentCommunicationPoint, double communicationStepSize, bool noSetFmuStatePriorToCurrentPoint)
        {
            return
                this.EnsureValidContract()
                    .OnSuccess(contract =>
                        this.exceptionPolicy.WithinExceptionPolicy(() =>
                            contract.DoStep(currentCommunicationPoint, communicationStepSize, noSetFmuStatePriorToCurrentPoint)))
                    .UnwrapOrDefault(FmiStatus.fmiFatal);
        }

        public void Dispose()
        {
            // Repeated calls do nothing after the first, since the field is nulled below.
            this.adapterClient?.Dispose();
            this.adapterClient = null;
        }

        private Result<IFmiFloMasterContract> EnsureValidContract()
        { 
            if (this.adapterClient == null)
            {
                return Result.Fail<IFmiFloMasterContract>("FmiBridgeAdapter has been closed");
            }

            // Each read goes through the client's Contract property; a null result, which
            // FmiAdapterClient yields after logging a failed start, is reported as "failed to
            // launch".
            var contract = this.adapterClient.Contract;
            return contract != null
                ? Result.Ok(contract)
                : Result.Fail<IFmiFloMasterContract>("FmiBridgeAdapter failed to launch");
       }
    }
}
