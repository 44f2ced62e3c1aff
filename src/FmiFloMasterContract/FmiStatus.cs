/*
 * Status answered by every contract call, ordered as FMI 2.0's fmi2Status.
 */
namespace FmiFloMasterContract
{
    public enum FmiStatus
    {
        fmiOK,
        fmiWarning,
        fmiDiscard,
        fmiError,
        fmiFatal,
        fmiPending
    }
}
