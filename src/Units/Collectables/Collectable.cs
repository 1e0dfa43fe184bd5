/*
 * Base for board pickups. Collect hands off to each subclass's DoCollect, and
 * ProcessMoveWithPrioritizedActionTest decides which follow-up action, if any, is pushed to
 * GameCtrl.
 */
namespace Units.Collectables
{
    using valdetix;
    using valdetix.TouchManager;
    using UnityEngine;
    using Units.Characters;

    public abstract class Collectable : Unit
    {
        public enum CollectableType
        {
            UNDEFINED,
            BOMB,
            POWERUP,
        }

        [SerializeField]
        CollectableType _collectableType;
        public bool TakeEnergy = false;
        public GameCtrl.GCAction PrioritizedAction = null;

        public CollectableType GetCollectableType { get { return _collectableType; } }

        public void Collect(Character character, bool fromDock)
        {
            DoCollect(character, fromDock);
        }

        protected override void Start()
        {
            base.Start();
        }

        protected override void OnSelected(Selectable selectable)
        {
        }

        protected override void OnDeselected(Selectable selectable)
        {
        }

        /// <summary>
        /// A set PrioritizedAction takes precedence. Otherwise PlayersCtrlProcessMove is pushed
        /// only if TakeEnergy is set or the pickup came from the dock; in every other case nothing
        /// is pushed.
        /// </summary>
        protected virtual void ProcessMoveWithPrioritizedActionTest(bool fromDock)
        {
            if (PrioritizedAction != null)
            {
                GameCtrl.Push(PrioritizedAction);
            }
            else if (TakeEnergy || fromDock)
            {
                GameCtrl.Push(new Actions.PlayersCtrlProcessMove());
            }
        }

        protected abstract void DoCollect(Character character, bool fromDock);
    }
}
