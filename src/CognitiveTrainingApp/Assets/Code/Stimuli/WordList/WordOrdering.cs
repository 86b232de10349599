/*
 * Enumerations for ordering word list trials. Recall trials can follow a given trial's order, be
 * random, or be custom. Recognition trials can keep the standard order, randomize within groups,
 * randomize the group order, do both, be fully random, or be custom.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

using RALNOFEN.Utility;
using RALNOFEN.Audio;
using RALNOFEN.Extensions;
using RALNOFEN.Study;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Panels;
using static RALNOFEN.UI.Panels.Panel;

using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;

using Initialize = RALNOFEN.Parameters.InitializeIfNullAttribute;

namespace ACT.WordList
{
    /// <summary>
    /// Options for ordering recall trials.
    /// </summary>
    public enum WordOrderType
    {
        Trial1,

        Trial2,

        Trial3,

        Random,

        Custom,


        MAX
    }

    /// <summary>
    /// Options for ordering recognition trials.
    /// </summary>
    public enum RecognitionWordOrderType
    {
        Standard,
        RandomWithinGroups,
        RandomGroupOrder,
        RandomGroupOrderAndWithinGroups,
        RandomFull,
        Custom,


        /// <summary>
        /// MAX equals 6, the number of recognition orderings.
        /// </summary>
        MAX
    }
}
