/*
 * Loads a matrix-reasoning problem set. A text list names each item's image sheet and its answer,
 * and each PNG sheet is cut into nine problem cells and eight response choices. PrepareTestData or
 * PrepareTutorialData must run first. They clear all earlier state and rebuild three dictionaries
 * keyed by the zero-based item index, which GetSprite, GetChoiceSprite and GetAnswerIndex then
 * read. GetTrialCount counts every listed item, including any whose sheet failed to load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PathologicalGames;
using UnityEngine;

namespace Cognitive.MatrixReasoning
{
    public class MatrixReasoningAssets : MonoBehaviour
    {
        /// <summary>
        /// Both sprite dictionaries are keyed by the item's position in baseNameList, and an item
        /// whose PNG fails to load has no entry in either.
        /// </summary>
        private Dictionary<int, Sprite[,]> matrixDictionary = new Dictionary<int, Sprite[,]>();
        private Dictionary<int, Sprite[]> choiceDictionary = new Dictionary<int, Sprite[]>();

        /// <summary>
        /// Holds the zero-based correct choice per item, keyed the same way, so an answer of 1 in
        /// the list file is stored as 0.
        /// </summary>
        private Dictionary<int, int> targetDictionary = new Dictionary<int, int>();

        private const string DATA_PATH = "Modules/MatrixReasoning";
        private const string TUT_DATA_PATH = "Modules/MRTutorial";

        /// <summary>
        /// Item base names in file order. A name's position is its item index, and the list is also
        /// used to reject duplicates.
        /// </summary>
        private List<string> baseNameList = new List<string>();

        private int trialCount;

        /// <summary>
        /// Pixel gap between neighbouring cells on a sheet, so cells start 178 + 12 = 190 pixels
        /// apart.
        /// </summary>
        private float borderWidth = 12;

        public void PrepareTestData(string assetListFile)
        {
            PrepareData(DATA_PATH, assetListFile);
        }

        public void PrepareTutorialData(string assetListFile)
        {
            PrepareData(TUT_DATA_PATH, assetListFile);
        }

        private void PrepareData(string dataPath, string assetListFile)
        {
            baseNameList.Clear();
            matrixDictionary.Clear();
            choiceDictionary.Clear();
            targetDictionary.Clear();
            trialCount = 0;

            using (StreamReader reader = new StreamReader(RALNOFEN.IO.DataManagement.PathForDataFile(dataPath, assetListFile)))
            {
                // Reading stops at end of file or at the first empty line. Each line is
                // "name,answer", and any fields after the second are ignored.
                while (reader.ReadLine() is string content && content != "")
                {
                    string[] tokens = content.Split(',');

                    if (tokens.Length < 2)
                    {
                        Debug.LogError("Invalid Line: " + content);
                        continue;
                    }

                    // A repeated name is skipped together with its answer, so item indices stay
                    // unique and keep matching baseNameList.
                    if (baseNameList.Contains(tokens[0]))
                    {
                        Debug.LogError("Asset listed twice: " + tokens[0]);
                        continue;
                    }

                    baseNameList.Add(tokens[0]);

                    // int.Parse throws on a non-numeric answer. A zero or negative answer is
                    // logged but still stored, so no choice index from 0 to 7 matches it.
                    int target = int.Parse(tokens[1]) - 1;

                    if (target < 0)
                    {
                        Debug.LogError(String.Format("Invalid answer index: {0}", target));
                    }


                    targetDictionary.Add((baseNameList.Count - 1), target);
                }
            }

            float matrixOffset = 0;
            for (int i = 0; i < baseNameList.Count; i++)
            {
                // A missing or undecodable sheet is skipped, which leaves gaps in the sprite
                // dictionaries while trialCount below still counts the item; GetSprite then logs
                // and returns null for it.
                Texture2D tex = LoadPNG(RALNOFEN.IO.DataManagement.PathForDataFile(dataPath, baseNameList[i] + ".png"));

                if (tex == null)
                {
                    Debug.LogError("Skipping assetname: " + baseNameList[i]);
                    continue;                  
                }

                //make matrices for this test item
                float spriteWidth = 178;
                float spriteHeight = 178;

                // Texture rects count y from the bottom edge, so the top row of cells starts at
                // tex.height - 178. This offset is taken from the first sheet that loads and
                // reused for every later sheet.
                if (matrixOffset == 0)
                {
                    //scroll to the bottom of the problem spritesheet
                    matrixOffset = tex.height - spriteHeight;
                }

                //problem matrices
                Sprite[,] matrix = new Sprite[3, 3];
                // Cell (pu, pv) is cut at x = pv * 190 and y = offset - pu * 190. For a
                // 570-pixel-high sheet the offset is 392, so cell (1, 2) starts at x 380, y 202.
                for (int pu = 0; pu < 3; pu++)
                {
                    for (int pv = 0; pv < 3; pv++)
                    {
                        Sprite s = Sprite.Create(tex, new Rect(pv * (spriteWidth + borderWidth) + (pv == 4 ? -1 : 0), matrixOffset - (pu * (spriteHeight + borderWidth)), spriteWidth, spriteHeight), new Vector2(.5f, .5f));
                        matrix[pu, pv] = s;
                    }
                }

                //response choices
                Sprite[] choices = new Sprite[8];
                // Choices fill sheet columns 3 and 4, two per row over four rows. For c = 5, u = 2
                // and v = 4, giving x = 4 * 190 - 1 = 759 and y = offset - 380, so column 4 is
                // shifted one pixel left.
                for (int c = 0; c < 8; c++)
                {
                    int u = c / 2;              // 0 0 1 1 2 2 3 3
                    int v = 3 + (c % 2);        // 3 4 3 4 3 4 3 4

                    Sprite s = Sprite.Create(tex, new Rect(v * (spriteWidth + borderWidth) + (v == 4 ? -1 : 0), matrixOffset - (u * (spriteHeight + borderWidth)), spriteWidth, spriteHeight), new Vector2(.5f, .5f));
                    choices[c] = s;
                }

                matrixDictionary.Add(i, matrix);
                choiceDictionary.Add(i, choices);
            }

            trialCount = baseNameList.Count;
        }

        public int GetTrialCount()
        {
            return trialCount;
        }

        /// <summary>
        /// Arguments arrive as (column, row), but the array is indexed [row, column]. An unknown
        /// trial logs and returns null, while a row or column outside 0 to 2 throws.
        /// </summary>
        public Sprite GetSprite(int trial, int column, int row)
        {
            if (matrixDictionary.ContainsKey(trial))
            {
                return matrixDictionary[trial][row, column];
            }
            else
            {
                Debug.LogError(String.Format("Trial out of range: {0}", trial));
                return null;
            }

        }

        /// <summary>
        /// index must be 0 to 7. The engine passes row * 2 + column from its 4 by 2 response grid.
        /// </summary>
        public Sprite GetChoiceSprite(int trial, int index)
        {
            if (choiceDictionary.ContainsKey(trial))
            {
                return choiceDictionary[trial][index];
            }
            else
            {
                Debug.LogError(String.Format("Trial out of range: {0}", trial));
                return null;
            }

        }

        /// <summary>
        /// A missing trial logs and returns 0, which is also a valid choice index.
        /// </summary>
        public int GetAnswerIndex(int trial)
        {
            if (targetDictionary.ContainsKey(trial))
            {
                return targetDictionary[trial];
            }
            else
            {
                Debug.LogError(String.Format("Trial out of range: {0}", trial));
                return 0;
            }
        }

        /// <summary>
        /// Load PNG by raw data
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private static Texture2D LoadPNG(string filePath)
        {
            // Returns null when the file is absent or its bytes cannot be decoded, and callers
            // then skip that item.
            if (File.Exists(filePath)) // Check if an image on the filepath exists
            {
                // Create a texture. Texture size does not matter since LoadImage will replace with the incoming image size.
                var tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);

                // Read the raw bytes of the image file.
                byte[] bytesDL = File.ReadAllBytes(filePath);

                // Finally applies readonly image data to the texture.
                if (tex.LoadImage(bytesDL))
                {
                    return tex;
                }
            }
            return null;
        }
    }
}
