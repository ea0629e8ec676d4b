/*
 * Names two kinds, Ndis and Rndis, plus an Unknown value.
 */
namespace Common
{
    public enum NdisType
    {
        Ndis,
        Rndis,
        Unknown 
    }
}
