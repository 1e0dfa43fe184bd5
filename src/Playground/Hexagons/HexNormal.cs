/*
 * A plain tile that can show two markers: a traverse arrow pointing in from an arrows tile and a
 * neighbor marker. At Start it keeps only the traverse arrow built for the level's island type and
 * hides both markers. Deselection by code, or a character being deselected while this tile is
 * selected, hides them again. Dock tiles skip all traverse-arrow work.
 */
namespace Playground.Hexagons
{
    using Common;
    using UnityEngine;
    using Units.Characters;

    public class HexNormal : Hexagon
    {
        [SerializeField] private GameObject _arrowedTraversContainer;
        [SerializeField] private GameObject _arrowedNeighbor;

        private GameObject _arrowedTravers;

        /// <summary>
        /// Puts the arrow on the edge that faces the arrows tile and points it away from that tile.
        /// For example, with the arrows tile at (0,0,0), this tile at (2,0,0) and a visual 2 wide,
        /// the direction is (1,0,0) and the local offset is (-1,0,0).
        /// </summary>
        public void ShowArrowedTravers(HexArrows hexArrow)
        {
            if (Definition.HexagonType != HexagonType.DOCK)
            {
                Vector3 direction = this.transform.position - hexArrow.transform.position;
                direction = Vector3.Normalize(direction);
                Vector3 offset = direction * this.Visual.renderer.bounds.size.x * 0.5f * -1;
                this._arrowedTravers.transform.localPosition = offset;
                this._arrowedTravers.transform.forward = direction;
                this._arrowedTravers.SetActive(true);
            }
        }

        public void ShowArrowedNeighbor()
        {
            this._arrowedNeighbor.SetActive(true);
        }

        #region UNITY CALLS

        protected override void Start()
        {
            base.Start();

            this.Selectable.TouchManagerIgnored = true;

            if (Definition.HexagonType != HexagonType.DOCK)
            {
                PlayArea.IslandType islandType = GameController.Get().LevelInfo.IslandType;
                GameObject arrowTravers = null;

                // Keeps children whose name contains "_" plus the island type's name and destroys
                // the others; the last match wins. Destroy is deferred to the end of the frame, so
                // child indices stay valid inside the loop. At least one child must match, or the
                // SetActive call below has no arrow.
                for (int i = 0; i < this._arrowedTraversContainer.transform.childCount; i++)
                {
                    arrowTravers = this._arrowedTraversContainer.transform.GetChild(i).gameObject;
                    if (arrowTravers.name.IndexOf("_" + islandType) == -1)
                    {
                        Destroy(arrowTravers);
                        arrowTravers = null;
                    }
                    else
                    {
                        this._arrowedTravers = arrowTravers;
                    }
                }

                this._arrowedNeighbor.SetActive(false);
                this._arrowedTravers.SetActive(false);
            }
        }

        #endregion

        protected override void OnDeselectedByCode(valdetix.TouchManager.Selectable selectable)
        {
            if (Definition.HexagonType != HexagonType.DOCK)
            {
                this._arrowedNeighbor.SetActive(false);
                this._arrowedTravers.SetActive(false);
            }

            base.OnDeselectedByCode(selectable);
        }

        protected override void CharacterSelectedEvent(Character character)
        {
            base.CharacterSelectedEvent(character);
        }

        protected override void CharacterDeselectedEvent(Character character)
        {
            // Only a tile that is still selected hides its arrows, and it does this before the
            // base call deselects it.
            if (Selectable.IsSelected && Definition.HexagonType != HexagonType.DOCK)
            {
                this._arrowedNeighbor.SetActive(false);
                this._arrowedTravers.SetActive(false);
            }

            base.CharacterDeselectedEvent(character);
        }
    }
}
