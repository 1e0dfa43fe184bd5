/*
 * Tracks one in-progress flag. ProcessStart raises it, and repeated calls are ignored while it is
 * set. OnEffectEnd lowers it again.
 */
namespace Units.Characters
{
    public class DeadCharacter : valdetix.MonoBehaviourExtend
    {
        public bool InProgress { get; private set; }

        public void ProcessStart()
        {
            if (InProgress)
            {
                return;
            }
            InProgress = true;
        }

        private void Awake()
        {
            InProgress = false;
        }

        private void OnEffectEnd()
        {
            InProgress = false;
        }
    }
}
