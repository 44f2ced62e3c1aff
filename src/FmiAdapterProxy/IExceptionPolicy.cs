using System;
using FloMASTER.Functional.Extensions;
using FmiFloMasterContract;

namespace FmiFloMASTERAdapterClient
{
    internal interface IExceptionPolicy
    {
        Result<FmiStatus> WithinExceptionPolicy(Func<FmiStatus> toExecute, string functionName = null);
        Result<(FmiStatus, double[])> WithinExceptionHandler(Func<(FmiStatus, double[])> toExecute, string functionName = null);
    }
}
