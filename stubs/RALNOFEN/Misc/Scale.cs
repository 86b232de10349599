// Working replacement of the RALNOFEN tools library: how component frequencies are spread over a band.
namespace RALNOFEN.Scale.Interface
{
    public enum FrequencyDistribution
    {
        LOGARITHMIC,
        LINEAR
    }
}
