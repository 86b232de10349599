using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
}
