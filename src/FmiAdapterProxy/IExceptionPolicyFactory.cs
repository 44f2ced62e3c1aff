/*
 * Builds an exception policy from callbacks and two cleanup actions, so the proxy's constructor
 * can be given another factory.
 */
using System;
using FmiFloMasterContract;

namespace FmiFloMASTERAdapterClient
{
    internal interface IExceptionPolicyFactory
    {
        IExceptionPolicy CreateExceptionPolicy(
            IFmiFloMasterCallbacks callbacks,
            Action                     onExceptionCleanup,
            Action                     onFatalErrorCleanup
        );
    }
}
