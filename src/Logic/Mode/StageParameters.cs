/*
 * Bundles the farm header to load with the player selections for a stage into a single argument.
 * The list starts empty and grows through AddSelection, while Farm can be replaced at any time.
 */
using System.Collections.Generic;
using UnityEngine;
using Logic.Farm;
using Logic.Mode;
using Lorrevia.Game;
using Lorrevia.Utils;

namespace Logic.Mode
{
    /// <summary>
    /// Class passed to BaseStageScript.Create to bundle information about connecting players and which farm to load.
    /// </summary>
    class StageParameters
    {
        public StageParameters()
        {
            // Creating the list here means Players is never null, even before any selection is
            // added.
            this.players = new List<PlayerSelection>();
        }

        // ---------------------------------------------------

        public FarmHeader Farm
        {
            get => this.farm;
            set => this.farm = value;
        }

        // ---------------------------------------------------

        public List<PlayerSelection> Players => this.players;

        public void AddSelection(PlayerSelection selection)
        {
            // There is no duplicate or slot check, and Players returns this same live list.
            this.players.Add(selection);
        }

        // ---------------------------------------------------

        private FarmHeader farm;
        private List<PlayerSelection> players;
    }
}
