/*
 * Makes a stimulus image draggable. OnBeginDrag moves the image under the root transform and stops
 * it blocking raycasts. OnDrag makes it follow the pointer. OnEndDrag always calls CancelDrag,
 * which puts the image back under its former parent at that parent's position. A drop spot detects
 * the drop and decides the outcome; the drag itself never does.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Cognitive.CorsiBlocks
{
    public class DraggableStimulus : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField]
        private Image stimulusImage;

        [SerializeField]
        private Transform parentToReturnTo;

        /// <summary>
        /// Other scripts set IsDog. Drop spots read it to judge whether a placement was correct.
        /// </summary>
        public bool IsDog { get; set; }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Whatever value was serialized is overwritten here. CancelDrag called before any drag
            // uses that serialized parent.
            parentToReturnTo = this.transform.parent;
            transform.SetParent(this.transform.root);

            // While blocksRaycasts is off, the pointer ray passes through the dragged image, so
            // the spot underneath receives OnDrop.
            GetComponent<CanvasGroup>().blocksRaycasts = false;
        }

        public void OnDrag(PointerEventData eventData)
        {
            transform.position = eventData.position;
        }

        public void OnEndDrag(PointerEventData eventData)
        {            
            CancelDrag();
        }

        public void CancelDrag()
        {
            transform.SetParent(parentToReturnTo);
            transform.position = parentToReturnTo.transform.position;

            GetComponent<CanvasGroup>().blocksRaycasts = true;
        }

        public void SetStimulusSprite(Sprite sprite)
        {
            stimulusImage.sprite = sprite;
        }
    }
}
