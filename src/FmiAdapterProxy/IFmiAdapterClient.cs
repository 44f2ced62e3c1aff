/*
 * Disposable source of the adapter service contract used by the proxy.
 */
using System;
using FmiFloMasterContract;

namespace FmiFloMASTERAdapterClient
{
    public interface IFmiAdapterClient : IDisposable
    {
        IFmiFloMasterContract Contract { get; }
    }
}
