// Stand-in for the Unity UI event system types the game receives: UIBehaviour (base of the UI components),
// BaseEventData and PointerEventData, which hosts construct and pass to scene-wired handlers.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class BaseEventData
    {
        public GameObject selectedObject { get; set; }

        public bool used { get; private set; }

        public void Use()
        {
            used = true;
        }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }

        public Vector2 delta { get; set; }

        public Vector2 pressPosition { get; set; }

        public int pointerId { get; set; }
    }
}
