using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Cognitive.MatrixReasoning
{
    /// <summary>
    /// Matrix Panel to display all rows of the matrix
    /// </summary>
    public class MatrixPanel : MonoBehaviour
    {
        /// <summary>
        /// List of all Matrix Rows
        /// </summary>
        private List<GameObject> matrixRowList = new List<GameObject>();

        /// <summary>
        /// Gets the Requested size by calculating the largest size cell based on the inputted rows, columns, and panel size
        /// </summary>
        /// <param name="rows">The rows to be displayed</param>
        /// <param name="columns">Columns to be displayed</param>
        /// <returns></returns>
        public float GetRequestedSize(int rows, int columns)
        {
            // Get the height and width of the panel
            Rect panelSize = GetComponent<RectTransform>().rect;

            // Get spacing
            float spacing = GetComponent<VerticalLayoutGroup>().spacing;

            // Calculate the size of the bounding box
            float maxHeight = (panelSize.height - ((rows - 1) * spacing)) / rows;
            // The VerticalLayoutGroup spacing is used for both axes. For example, a 600-high panel
            // with 3 rows and spacing 20 gives (600 - 40) / 3 ≈ 186.7 per cell. A rows or columns
            // value of 0 divides by zero and gives Infinity, not an exception.
            float maxWidth = (panelSize.width - ((columns - 1) * spacing)) / columns;

            // Get the min of the two to ensure square boxes that fit inside the bounding box
            return Math.Min(maxHeight, maxWidth);

        }

        /// <summary>
        /// Prepares the Matrix Reasoning Panel
        /// </summary>
        /// <param name="rows">Rows to be displayed</param>
        /// <param name="columns">Columns to be displayed</param>
        /// <param name="squareSize">The calculated size of the square element</param>
        /// <param name="buttonSlots">Area of focus, is this a button slot</param>
        public void PreparePanel(int rows, int columns, float squareSize, bool buttonSlots, GameObject matrixButtonPrefab)
        {
            // Get the difference in number of rows to be created
            int diff = rows - matrixRowList.Count;

            // If the numebr of rows do not match
            if (diff != 0)
            {
                // If we need rows
                if (diff > 0)
                {
                    // Loop for the number of rows needed
                    for (int i = matrixRowList.Count; i < rows; i++)
                    {
                        // Instantiate new Matrix Row, update the name, set the parent, and prepare the slots
                        GameObject row = new GameObject(String.Format("MatrixRow{0}", i));
                        // Rows must be direct children of the panel, in creation order, because
                        // the shrink branch walks the transform children by position.
                        row.transform.SetParent(this.transform);

                        // Prepare the gridlayout group child
                        GridLayoutGroup gridLayout = row.AddComponent<GridLayoutGroup>();
                        // Cell size and column count are set only on rows created here. Rows that
                        // already exist keep the values they were created with.
                        gridLayout.cellSize = new Vector2(squareSize, squareSize);
                        // Cells sit 20 apart on both axes, separate from the layout group spacing
                        // that GetRequestedSize subtracts.
                        gridLayout.spacing = new Vector2(20, 20);
                        gridLayout.childAlignment = TextAnchor.MiddleCenter;
                        // A fixed column count equal to columns keeps all of a row's slots on one
                        // line.
                        gridLayout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                        gridLayout.constraintCount = columns;

                        MatrixRow matrixRow = row.AddComponent<MatrixRow>();
                        matrixRow.PrepareSlots(i, columns, buttonSlots, matrixButtonPrefab);

                        matrixRowList.Add(row);
                    }
                }
                else
                {
                    // Children beyond the first `rows` are removed. Destroy takes effect later in
                    // the frame, so the loop still sees every child.
                    int index = 0;
                    // Loop through all of the rows
                    foreach (Transform child in gameObject.transform)
                    {
                        // If the index is greater than the number of rows to be displayed
                        if (++index > rows)
                        {
                            // Remove the element from the matrixRowList, destroy the child gameobject
                            matrixRowList.Remove(child.gameObject);
                            Destroy(child.gameObject);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the Image of the MatrixRow at the matching specified column
        /// </summary>
        /// 
        public void SetImage(int row, int column, Sprite image)
        {

            if (row < matrixRowList.Count)
            {
                matrixRowList[row].GetComponent<MatrixRow>().SetImage(column, image);
            }
            else
            {
                // The message shows the highest valid index, which is -1 when no rows exist.
                Debug.LogError(String.Format("Requested row out of bounds. Slot: {0} / {1}", row, (matrixRowList.Count - 1)));
            }
        }

        /// <summary>
        /// Updates the Selection based on the provided selection index
        /// </summary>
        /// <param name="selectionIndex"></param>
        public void UpdateSelection(int selectionIndex)
        {
            // Every row receives the same selection index.
            foreach (GameObject matrixRow in matrixRowList)
            {
                matrixRow.GetComponent<MatrixRow>().UpdateSelection(selectionIndex);
            }
        }

        /// <summary>
        /// Updates the selection to indicate whether it was correct or incorrect
        /// </summary>
        /// <param name="correctIndex"></param>
        /// <param name="wrongIndex"></param>
        public void PracticeHighlight(int correctIndex, int wrongIndex)
        {
            foreach (GameObject matrixRow in matrixRowList)
            {
                matrixRow.GetComponent<MatrixRow>().PracticeHighlight(correctIndex, wrongIndex);
            }
        }

        /// <summary>
        /// Sets up the buttons of every row to report clicks to the engine
        /// </summary>
        /// <param name="engine"></param>
        public void SetUpButtons(MatrixReasoningEngine engine)
        {
            int ID = 0;

            foreach (GameObject matrixRow in matrixRowList)
            {
                // Each row's return value seeds the next row. Button IDs start at 0 and continue
                // across rows in list order.
                ID = matrixRow.GetComponent<MatrixRow>().SetUpButtons(engine, ID);
            }
        }
    }

}
