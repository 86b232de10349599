// Stand-in for the Unity UI Extensions plug-in: the UnityEngine.UI.Extensions namespace (src/ only imports it), with its UILineRenderer graphic.
namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        public Vector2[] Points { get; set; } = new Vector2[0];
        public float LineThickness { get; set; } = 2f;
    }
}
