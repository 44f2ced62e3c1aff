/*
 * Singleton factory that builds an ExceptionPolicy from the callbacks' logger and the two given
 * cleanup actions; the private constructor leaves Instance as the only way to obtain it.
 */
using System;
using FmiFloMasterContract;

namespace FmiFloMASTERAdapterClient
{
    internal class ExceptionPolicyFactory : IExceptionPolicyFactory
    {
        private ExceptionPolicyFactory()
        {
        }

        public IExceptionPolicy CreateExceptionPolicy(
            IFmiFloMasterCallbacks callbacks,
            Action onExceptionCleanup,
            Action onFatalErrorCleanup)
        {
            return new ExceptionPolicy(callbacks.CallbackLogger, onExceptionCleanup, onFatalErrorCleanup);
        }

        public static IExceptionPolicyFactory Instance { get; } = new ExceptionPolicyFactory();
    }
}
