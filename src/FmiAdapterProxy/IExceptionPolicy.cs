/*
 * Runs an adapter call under exception handling; functionName defaults to the calling member's
 * name through CallerMemberName, and the two methods differ only in the shape of their result.
 */
using System;
using System.Runtime.CompilerServices;
using FloMASTER.Functional.Extensions;
using FmiFloMasterContract;

namespace FmiFloMASTERAdapterClient
{
    internal interface IExceptionPolicy
    {
        Result<FmiStatus> WithinExceptionPolicy(Func<FmiStatus> toExecute, [CallerMemberName] string functionName = null);
        Result<(FmiStatus, double[])> WithinExceptionHandler(Func<(FmiStatus, double[])> toExecute, [CallerMemberName] string functionName = null);
    }
}
