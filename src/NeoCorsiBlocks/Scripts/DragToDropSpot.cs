/*
 * Acts as a drop target, either the dog house or the other spot, for a draggable stimulus during
 * the distractor. Once a DraggableStimulus is dropped here, it is hidden. The engine is then told
 * whether the spot type matched, and the distractor is ended.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Cognitive.CorsiBlocks
{
    public class DragToDropSpot : MonoBehaviour, IDropHandler
    {
        [SerializeField]
        private NeoCorsiBlocksEngine engine;

        [SerializeField]
        private DraggableStimulus stimulus;

        [SerializeField]
        private bool isDogHouse;

        private bool correctDragToDropSpot;
        public void OnDrop(PointerEventData eventData)
        {
            // This local shadows the serialized field. The drop only counts if the dragged object
            // carries a DraggableStimulus.
            DraggableStimulus stimulus = eventData.pointerDrag.GetComponent<DraggableStimulus>();

            if (stimulus != null)
            {
                stimulus.gameObject.SetActive(false);

                // The match is judged from the serialized stimulus field, not from the dropped
                // object. A dog in the dog house, or a non-dog outside it, counts as correct.
                if (isDogHouse && this.stimulus.IsDog)
                {
                    engine.DistractorCorrectness(true);
                }
                else if (!isDogHouse && !this.stimulus.IsDog)
                {
                    engine.DistractorCorrectness(true);
                }
                else
                {
                    engine.DistractorCorrectness(false);
                }

                engine.DistractorEnded();
            }
        }
    }
}
