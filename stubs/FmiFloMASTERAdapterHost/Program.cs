// Stand-in for FloMASTER's adapter service host, FmiFloMASTERAdapterHost.exe (part of FloMASTER, not rebuilt here).
// No FMU model: it keeps the values it is given, advances its time on DoStep, answers fmiOK,
// and reports each call through the client's callbacks while logging is on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using FmiFloMasterContract;

namespace FmiFloMASTERAdapterHost
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal sealed class Program : IFmiFloMasterContract
    {
        private readonly Dictionary<uint, double> valueByValueReferenceId = new Dictionary<uint, double>();
        private bool                              loggingOn;
        private double                            time;

        private static void Main(string[] args)
        {
            var host = new ServiceHost(new Program());
            host.AddServiceEndpoint(typeof(IFmiFloMasterContract), new NetTcpBinding(SecurityMode.None), args[0]);
            host.Open();
            Console.WriteLine($"Listening at {args[0]}");
            Console.In.ReadToEnd();
            host.Abort();
        }

        public FmiStatus Instantiate(string  instanceName,
                                     FmiType fmuType,
                                     string  fmuGuid,
                                     string  fmuResourceLocation,
                                     bool    visible,
                                     bool    loggingOn)
        {
            this.loggingOn = loggingOn;
            return this.Log($"Instantiate {instanceName} as {fmuType}");
        }

        public FmiStatus FreeInstance() => this.Log("FreeInstance");

        public FmiStatus SetDebugLogging(bool loggingOn, uint numberOfCategories, string[] categories)
        {
            this.loggingOn = loggingOn;
            return this.Log($"SetDebugLogging for {numberOfCategories} categories");
        }

        public FmiStatus SetupExperiment(bool   toleranceDefined,
                                         double tolerance,
                                         double startTime,
                                         bool   stopTimeDefined,
                                         double stopTime)
        {
            this.time = startTime;
            return this.Log($"SetupExperiment at time {startTime}");
        }

        public FmiStatus EnterInitializationMode() => this.Log("EnterInitializationMode");

        public FmiStatus ExitInitializationMode() => this.Log("ExitInitializationMode");

        public (FmiStatus, double[]) GetReal(uint[] valueReferenceIds, uint numberOfValueReferenceIds)
        {
            var values = valueReferenceIds.Take((int)numberOfValueReferenceIds)
                .Select(id => this.valueByValueReferenceId.TryGetValue(id, out var value) ? value : 0.0)
                .ToArray();
            return (this.Log($"GetReal of {numberOfValueReferenceIds} values"), values);
        }

        public FmiStatus SetReal(uint[] valueReferenceIds, uint numberOfValueReferenceIds, double[] valuesByValueReferenceId)
        {
            for (var i = 0; i < numberOfValueReferenceIds; i++)
            {
                this.valueByValueReferenceId[valueReferenceIds[i]] = valuesByValueReferenceId[i];
            }

            return this.Log($"SetReal of {numberOfValueReferenceIds} values");
        }

        public FmiStatus DoStep(double currentCommunicationPoint, double communicationStepSize, bool noSetFmuStatePriorToCurrentPoint)
        {
            this.time = currentCommunicationPoint + communicationStepSize;
            return this.Log($"DoStep to time {this.time}");
        }

        private FmiStatus Log(string message)
        {
            if (this.loggingOn)
            {
                OperationContext.Current.GetCallbackChannel<IFmiFloMasterCallbacks>().CallbackLogger(FmiStatus.fmiOK, "logAll", message);
            }

            return FmiStatus.fmiOK;
        }
    }
}
