// Stand-in for the Unity engine's RectTransform and Canvas: anchoredPosition is the local x/y position
// (anchors and pivot are not modelled), sizeDelta is a plain stored size; the canvas only carries scaleFactor.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        private Vector2 _sizeDelta = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            get
            {
                Vector3 p = gameObject.transform.localPosition;
                return new Vector2(p.x, p.y);
            }
            set
            {
                Transform t = gameObject.transform;
                t.localPosition = new Vector3(value.x, value.y, t.localPosition.z);
            }
        }

        public Vector2 sizeDelta
        {
            get { return _sizeDelta; }
            set { _sizeDelta = value; }
        }
    }

    public class Canvas : Behaviour
    {
        private float _scaleFactor = 1f;

        public float scaleFactor
        {
            get { return _scaleFactor; }
            set { _scaleFactor = value; }
        }
    }
}
