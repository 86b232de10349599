// Stand-in for the DOTween plug-in: the DG.Tweening namespace (src/ only imports it and calls no tween), with its Ease names.
namespace DG.Tweening
{
    public enum Ease
    {
        Unset,
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad
    }
}
