/*
 * FMU kind passed to Instantiate: model exchange or co-simulation.
 */
namespace FmiFloMasterContract
{
    public enum FmiType
    {
        fmiModelExchange,
        fmiCoSimulation
    }
}
