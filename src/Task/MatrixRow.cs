/*
 * Holds one row of the matrix reasoning grid as a list of child slots that can be grown, shrunk,
 * filled with sprites and, when built as buttons, wired to the engine. PrepareSlots must run
 * first, because SetImage, SetUpButtons, UpdateSelection and PracticeHighlight act only on the
 * slots it has created. Slots are either instances of a button prefab or plain items built in code
 * with a grey background and a stretched inner image; the button methods look for a
 * MatrixReasoningButton on each slot and stop at the first slot that lacks one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Cognitive.MatrixReasoning
{
	public class MatrixRow : MonoBehaviour
	{
		/// <summary>
		/// Slots in creation order; indices into this list are the slot numbers used by SetImage
		/// and by SetUpButtons.
		/// </summary>
		private List<GameObject> imageSlots = new List<GameObject>();
		/// <summary>
		/// Opaque mid grey applied as the background of every new slot, whether built from the
		/// prefab or in code.
		/// </summary>
		private readonly Color bgColor = new Color (0.5f, 0.5f, 0.5f, 1);

		/// <summary>
		/// Creates one slot parented to this row; buttonSlots chooses between a prefab instance and
		/// a plain image item, and the prefab is only read when buttonSlots is true.
		/// </summary>
		private GameObject BuildNewItem (bool buttonSlots, GameObject matrixButtonPrefab)
		{
			GameObject item = null;

			if (buttonSlots)
			{
				item = Instantiate (matrixButtonPrefab) as GameObject;
				item.transform.SetParent(transform);
				// The prefab is expected to carry a MatrixImage whose background is already
				// assigned; only its color is changed here.
				item.GetComponent<MatrixImage> ().background.color = bgColor;
			}
			else
			{
				item = new GameObject ("item");
				// Adding a RectTransform first turns the new object into a UI element before it is
				// placed under the row.
				item.AddComponent<RectTransform> ();
				item.transform.SetParent (transform);
				MatrixImage matrixImage = item.AddComponent<MatrixImage> ();
				matrixImage.background = item.AddComponent<Image>();
				GameObject imageSlot = new GameObject ("Matrix Image Container");
				// The inner image lives on a separate child so it can be stretched over the
				// background independently of it.
				matrixImage.image = imageSlot.AddComponent<Image> ();
				RectTransform rt = imageSlot.GetComponent<RectTransform>();
				// Anchors at 0,0 and 1,1 with zero offsets below make the inner image fill the
				// whole slot whatever size the row gives it.
				rt.anchorMin = new Vector2(0,0);
				rt.anchorMax = new Vector2(1,1);
				// Passing false keeps the local layout instead of preserving the world position,
				// so the anchor settings apply relative to the item.
				rt.SetParent (item.transform, false);

				rt.offsetMin = new Vector2(0, 0);
				rt.offsetMax = new Vector2(0, 0);
				matrixImage.background.color = bgColor;
			}

			return item;
		}

		/// <summary>
		/// Adjusts the row to exactly slotCount slots; existing slots are kept as they are, so a
		/// change of buttonSlots only affects slots created by this call.
		/// </summary>
		public void PrepareSlots (int id, int slotCount, bool buttonSlots, GameObject matrixButtonPrefab)
		{
			int difference = slotCount - imageSlots.Count;

			if (difference == 0)
			{
				return;
			}
			else if (difference > 0)
			{
				// Growing adds slots from the current count up; for example id 2 growing from 1 to
				// 3 slots creates Image21 and Image22.
				for (int i = imageSlots.Count; i < slotCount; i++)
				{
					GameObject item = BuildNewItem (buttonSlots, matrixButtonPrefab);
					item.name = string.Format ("Image{0}{1}", id, i);
					imageSlots.Add (item);
				}
			}
			else
			{
				// Shrinking walks the row's children in sibling order and removes every child past
				// slotCount; with 5 children and slotCount 3, the 4th and 5th are removed from the
				// list and destroyed.
				int itemCounter = 0;
				foreach (Transform child in transform.gameObject.transform)
				{
					itemCounter++;
					if (itemCounter > slotCount)
					{
						imageSlots.Remove (child.gameObject);
						// Destroy is deferred to the end of the frame, so the children being
						// iterated stay in place while this loop runs.
						Destroy(child.gameObject);
					}
				}
			}
		}

		/// <summary>
		/// Puts a sprite into the given slot; slots at or past the current count are reported as an
		/// error and left unchanged.
		/// </summary>
		public void SetImage (int slot, Sprite image)
		{
			if (slot < imageSlots.Count)
			{
				imageSlots [slot].GetComponent<MatrixImage> ().image.sprite = image;
				imageSlots [slot].GetComponent<MatrixImage> ().image.type = Image.Type.Simple;
				// preserveAspect is off, so the sprite is stretched to fill the slot.
				imageSlots [slot].GetComponent<MatrixImage> ().image.preserveAspect = false;
			}
			else
			{
				Debug.LogError (string.Format("Requested slot out of bounds. Slot: {0} / {1}", slot, imageSlots.Count - 1));
			}
		}

		/// <summary>
		/// Assigns consecutive answer indices across rows; starting at 4 with four slots gives
		/// indices 4 to 7 and returns 8 for the next row. If a slot has no button, setup stops
		/// there and the returned value is that slot's index.
		/// </summary>
		public int SetUpButtons (MatrixReasoningEngine engine, int startingIndex)
		{
			for (int i = 0; i < imageSlots.Count; i++)
			{
				MatrixReasoningButton button = imageSlots [i].GetComponent<MatrixReasoningButton> ();

				if (button == null)
				{
					Debug.LogError ("Button not found!");
					return startingIndex + i;
				}

				button.SetupButtons (engine, startingIndex + i);
			}

			return startingIndex + imageSlots.Count;
		}

		/// <summary>
		/// Forwards the current selection to every button in the row, stopping with an error at the
		/// first slot that has no button.
		/// </summary>
		public void UpdateSelection (int selectionIndex)
		{
			foreach (GameObject imageSlot in imageSlots)
			{
				MatrixReasoningButton button = imageSlot.GetComponent<MatrixReasoningButton> ();

				if (button == null)
				{
					Debug.LogError ("Button not found!");
					return;
				}

				button.UpdateSelection (selectionIndex);
			}
		}

		/// <summary>
		/// Forwards both indices to every button for practice feedback, with the same early stop on
		/// a slot that has no button.
		/// </summary>
		public void PracticeHighlight (int correctIndex, int wrongIndex)
		{
			foreach (GameObject imageSlot in imageSlots)
			{
				MatrixReasoningButton button = imageSlot.GetComponent<MatrixReasoningButton> ();

				if (button == null)
				{
					Debug.LogError ("Button not found!");
					return;
				}

				button.PracticeHighlight (correctIndex, wrongIndex);
			}
		}
	}

}
