/*
 * Runs one adapter call inside a guard that turns its outcome into a Result and triggers cleanup.
 * A returned fmiFatal status still counts as success, but the fatal-error cleanup runs first. A
 * thrown exception is logged as fatal, runs the exception cleanup and becomes a failed Result
 * carrying the message. The two public methods differ only in whether the call yields a status
 * alone or a status with a real-value array.
 */
using System;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using FloMASTER.Functional.Extensions;
using FmiFloMasterContract;

namespace FmiFloMASTERAdapterClient
{
    internal class ExceptionPolicy : IExceptionPolicy
    {
        /// <summary>
        /// Category string handed to the logger for every exception caught here.
        /// </summary>
        private const string LogStatusFatal = "logStatusFatal";

        private readonly Action<FmiStatus, string, string> logger;
        /// <summary>
        /// Either cleanup may be null; both are invoked with ?. so a missing one is skipped.
        /// </summary>
        private readonly Action onExceptionCleanup;
        private readonly Action onFatalErrorCleanup;

        internal ExceptionPolicy(
            Action<FmiStatus, string, string> logger,
            Action onExceptionCleanup,
            Action onFatalErrorCleanup)
        {
            this.logger = logger;
            this.onExceptionCleanup = onExceptionCleanup;
            this.onFatalErrorCleanup = onFatalErrorCleanup;
        }

        public Result<FmiStatus> WithinExceptionPolicy(
            Func<FmiStatus> toExecute,
            [CallerMemberName] string functionName = null)
        {
            try
            {
                var status = toExecute();
                // Cleanup runs inside the try, so if it throws, the catch below logs that
                // exception and also runs the exception cleanup.
                if (status == FmiStatus.fmiFatal)
                {
                    this.onFatalErrorCleanup?.Invoke();
                }

                return Result.Ok(status);
            }
            catch (Exception exception)
            {
                // functionName comes from CallerMemberName at the call site, so a failure inside a
                // lambda in DoStep reads "Unexpected exception during DoStep method: ..."; a
                // CommunicationException gets the "communication issue" wording instead.
                var errorMessage = exception is CommunicationException
                    ? $"Unexpected communication issue during {functionName} method: {exception.Message}"
                    : $"Unexpected exception during {functionName} method: {exception.Message}";

                this.logger(FmiStatus.fmiFatal, LogStatusFatal, errorMessage);
                this.onExceptionCleanup?.Invoke();
                return Result.Fail<FmiStatus>(errorMessage);
            }
        }


        public Result<(FmiStatus, double[])> WithinExceptionHandler(
            Func<(FmiStatus, double[])> toExecute,
            [CallerMemberName] string functionName = null)
        {
            try
            {
                var result = toExecute();
                if (result.Item1 == FmiStatus.fmiFatal)
                {
                    this.onFatalErrorCleanup?.Invoke();
                }

                return Result.Ok(result);
            }
            catch (Exception exception)
            {
                var errorMessage = exception is CommunicationException
                    ? $"Unexpected communication issue during {functionName} method: {exception.Message}"
                    : $"Unexpected exception during {functionName} method: {exception.Message}";

                this.logger(FmiStatus.fmiFatal, LogStatusFatal, errorMessage);
                this.onExceptionCleanup?.Invoke();
                return Result.Fail<(FmiStatus, double[])>(errorMessage);
            }
        }
    }
}
