// Working replacement of the RALNOFEN tools library: namespaces that src's usings name and whose types src does not use.
namespace RALNOFEN.Parameters.Randomized
{
    public static class RandomizedNamespace
    {
    }
}

namespace RALNOFEN.Parameters.Randomized.Staircases
{
    public static class StaircasesNamespace
    {
    }
}

namespace RALNOFEN.Parameters.Averaging
{
    public static class AveragingNamespace
    {
    }
}

namespace RALNOFEN.Parameters.NonInvasive
{
    public static class NonInvasiveNamespace
    {
    }
}
