/*
 * Disposable set of FMI co-simulation calls. Each returns an FmiStatus, and GetReal also returns
 * the values for the requested references. The implementation in FmiAdapterProxy reports every
 * failure, including a closed or unstarted service, as fmiFatal instead of throwing, so callers
 * must check the status after each call.
 */
using System;
using FmiFloMasterContract;

namespace FmiFloMASTERAdapterClient
{
    public interface IFmiAdapterProxy : IDisposable
    {
        FmiStatus Instantiate(string instanceName,
                              FmiType fmuType,
                              string   fmuGuid,
                              string   fmuResourceLocation,
                              bool     visible,
                              bool     loggingOn);

        FmiStatus FreeInstance();

        FmiStatus SetDebugLogging(bool loggingOn, uint numberOfCategories, string[] categories);

        FmiStatus SetupExperiment(bool toleranceDefined,
                                  double tolerance,
                                  double startTime,
                                  bool   stopTimeDefined,
                                  double stopTime);

        FmiStatus EnterInitializationMode();

        FmiStatus ExitInitializationMode();


        (FmiStatus status, double[] valueByValueReferenceId)  GetReal(uint[] valueReferenceIds,
                                                    uint   numberOfValueReferenceIds);

        FmiStatus SetReal(uint[] valueReferenceIds,
                          uint   numberOfValueReferenceIds,
                          double[] valuesByValueReferenceId);


        FmiStatus DoStep(double currentCommunicationPoint,
                         double communicationStepSize,
                         bool     noSetFmuStatePriorToCurrentPoint);
    }
}
