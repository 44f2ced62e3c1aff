/*
 * Duplex WCF contract for driving one FMU instance in the adapter service. The client calls
 * FMI-style functions that each answer with an FmiStatus. The service can report log messages back
 * through IFmiFloMasterCallbacks on the same channel.
 */
using System.ServiceModel;

namespace FmiFloMasterContract
{
    [ServiceContract(CallbackContract = typeof(IFmiFloMasterCallbacks))]
    public interface IFmiFloMasterContract
    {
        [OperationContract]
        FmiStatus Instantiate(string  instanceName,
                              FmiType fmuType,
                              string  fmuGuid,
                              string  fmuResourceLocation,
                              bool    visible,
                              bool    loggingOn);

        [OperationContract]
        FmiStatus FreeInstance();

        [OperationContract]
        FmiStatus SetDebugLogging(bool loggingOn, uint numberOfCategories, string[] categories);

        [OperationContract]
        FmiStatus SetupExperiment(bool   toleranceDefined,
                                  double tolerance,
                                  double startTime,
                                  bool   stopTimeDefined,
                                  double stopTime);

        [OperationContract]
        FmiStatus EnterInitializationMode();

        [OperationContract]
        FmiStatus ExitInitializationMode();

        /// <summary>
        /// Unlike the FMI C call, which fills a buffer the caller passes in, the values come back
        /// as the second element of the returned tuple.
        /// </summary>
        [OperationContract]
        (FmiStatus, double[]) GetReal(uint[] valueReferenceIds, uint numberOfValueReferenceIds);

        /// <summary>
        /// Value references and values are parallel arrays with an explicit count, as in FMI's
        /// fmi2SetReal.
        /// </summary>
        [OperationContract]
        FmiStatus SetReal(uint[] valueReferenceIds, uint numberOfValueReferenceIds, double[] valuesByValueReferenceId);

        [OperationContract]
        FmiStatus DoStep(double currentCommunicationPoint, double communicationStepSize, bool noSetFmuStatePriorToCurrentPoint);
    }
}
