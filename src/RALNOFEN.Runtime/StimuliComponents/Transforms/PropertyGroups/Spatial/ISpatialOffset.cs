namespace Stimuli.Transforms
{
}
