// Scene wiring that Unity keeps in components the example has no stand-in for: clip curves on a child's active flag
// and EventTrigger entries (drag events sent to a scene's handler methods).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Example
{
    // Stands in for a clip curve on a child's active flag (Unity animations key GameObject.IsActive): the clip
    // calls it as an animation event.
    public class KeyedActive : MonoBehaviour
    {
        public void Deactivate(string childPath)
        {
            Transform child = transform.Find(childPath);
            if (child != null)
            {
                child.gameObject.SetActive(false);
            }
        }
    }

    // Stands in for an EventTrigger: the handlers a scene wires to the begin-drag, drag and end-drag events of an
    // object, called with the event data the event system would fill in.
    public class DragTrigger : MonoBehaviour
    {
        public readonly List<System.Action<BaseEventData>> BeginDrag = new List<System.Action<BaseEventData>>();
        public readonly List<System.Action<BaseEventData>> Drag = new List<System.Action<BaseEventData>>();
        public readonly List<System.Action<BaseEventData>> EndDrag = new List<System.Action<BaseEventData>>();

        // A finger drag from one screen point to another, one event per frame.
        public void Send(Vector2 from, Vector2 to, int frames)
        {
            PointerEventData data = new PointerEventData { position = from, pressPosition = from, selectedObject = gameObject };
            Invoke(BeginDrag, data);
            for (int i = 1; i <= frames; i++)
            {
                EngineHost.Step();
                data.position = from + (to - from) * ((float)i / frames);
                Invoke(Drag, data);
            }
            EngineHost.Step();
            Invoke(EndDrag, data);
        }

        private static void Invoke(List<System.Action<BaseEventData>> handlers, BaseEventData data)
        {
            foreach (System.Action<BaseEventData> handler in handlers)
            {
                handler(data);
            }
        }
    }
}
