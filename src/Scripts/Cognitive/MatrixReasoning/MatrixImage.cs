/*
 * Holds two Inspector-assigned UI Images, background and image, with no behavior.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Cognitive.MatrixReasoning
{
	public class MatrixImage : MonoBehaviour
	{
		[SerializeField]
		public Image background;
		[SerializeField]
		public Image image;
	}
}
