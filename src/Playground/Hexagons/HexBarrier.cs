/*
 * A hex tile whose selectable the touch manager ignores after base setup.
 */
using UnityEngine;

namespace Playground.Hexagons {
    public class HexBarrier : Hexagon {
        protected override void Start() {
            base.Start();
            Selectable.TouchManagerIgnored = true;
        }
    }
}
