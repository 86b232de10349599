// A stage button in the battery editor's list, shown selected or not.
using UnityEngine;
using UnityEngine.UI;

public class ListViewButtonControl : MonoBehaviour
{
    [SerializeField] private Image background;
    [SerializeField] private Color activeColor = new Color(0.6f, 0.8f, 1f);
    [SerializeField] private Color inactiveColor = Color.white;

    public bool Active { get; private set; }

    public void SetButtonState(bool active)
    {
        Active = active;
        background.color = active ? activeColor : inactiveColor;
    }
}
