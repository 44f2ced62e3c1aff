/*
 * One-way log callback from service to client; no reply is awaited.
 */
using System.ServiceModel;

namespace FmiFloMasterContract
{
    public interface IFmiFloMasterCallbacks
    {
        [OperationContract(IsOneWay = true)]
        void CallbackLogger(FmiStatus status, string category, string message);
    }
}
