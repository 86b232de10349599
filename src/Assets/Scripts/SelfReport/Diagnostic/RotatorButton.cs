/*
 * Acts as a press-and-hold button. Pressing shows a depressed sprite and calls the callback with
 * true, and releasing clears the override and calls it with false. TaskDial's rotate callbacks
 * match this bool signature.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class RotatorButton : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField] private Image buttonImage;
    [SerializeField] private Texture2D depressedTexture;

    Sprite depressedSprite;

    Action<bool> callback;

    void Awake()
    {
        // Builds the sprite from the whole texture, with its pivot at the bottom-left corner and
        // 100 pixels per unit.
        depressedSprite = Sprite.Create(depressedTexture, new Rect(0f, 0f, depressedTexture.width, depressedTexture.height), new Vector2(0f, 0f), 100f);
    }

    public void Initialize(Action<bool> callback)
    {
        this.callback = callback;
    }

    #region IEventInterface Handlers
    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {

    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        buttonImage.overrideSprite = depressedSprite;
        // The callback is invoked without a null check, so Initialize must run before the first
        // press.
        callback(true);
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        buttonImage.overrideSprite = null;
        callback(false);
    }
    #endregion
}
