// Stand-in for the Unity engine's renderers and what they show: Renderer (material instancing on first
// `material` get, bounds), MeshRenderer, SpriteRenderer, Material, Sprite and TextMesh. Nothing is drawn.
namespace UnityEngine
{
    public class Material : Object
    {
        public Material(string name)
        {
            this.name = name;
            color = new Color(1f, 1f, 1f, 1f);
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
        }

        public Color color { get; set; }
    }

    public class Sprite : Object
    {
        public Sprite(string name = "Sprite")
        {
            this.name = name;
        }
    }

    public class Renderer : Component
    {
        private Material[] _materials = new Material[1];
        private bool _instanced;

        public Renderer()
        {
            enabled = true;
        }

        public bool enabled { get; set; }

        public int sortingOrder { get; set; }

        // The first get replaces the shared material by the renderer's own copy, which sharedMaterial then returns.
        public Material material
        {
            get
            {
                if (!_instanced)
                {
                    Material shared = _materials.Length > 0 ? _materials[0] : null;
                    Material copy = shared != null ? new Material(shared) : new Material("Default-Material");
                    copy.name = (shared != null ? shared.name : "Default-Material") + " (Instance)";
                    SetSlot(copy);
                    _instanced = true;
                }
                return _materials[0];
            }
            set
            {
                SetSlot(value);
                _instanced = true;
            }
        }

        public Material sharedMaterial
        {
            get { return _materials.Length > 0 ? _materials[0] : null; }
            set
            {
                SetSlot(value);
                _instanced = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])_materials.Clone(); }
            set
            {
                _materials = value != null ? (Material[])value.Clone() : new Material[0];
                _instanced = false;
            }
        }

        public Material[] materials
        {
            get
            {
                Material first = material;
                for (int i = 1; i < _materials.Length; i++)
                {
                    if (_materials[i] != null)
                    {
                        _materials[i] = new Material(_materials[i]) { name = _materials[i].name + " (Instance)" };
                    }
                }
                return (Material[])_materials.Clone();
            }
            set
            {
                _materials = value != null ? (Material[])value.Clone() : new Material[0];
                _instanced = true;
            }
        }

        // World box: the first collider on the object if there is one, else the transform's position and scale.
        public Bounds bounds
        {
            get
            {
                // Unity computes this box from the drawn mesh or sprite, not from a collider or
                // from the transform's scale.
                Collider collider = GetComponent<Collider>();
                if (collider != null)
                {
                    return collider.bounds;
                }
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(System.MathF.Abs(s.x), System.MathF.Abs(s.y), System.MathF.Abs(s.z)));
            }
        }

        private void SetSlot(Material value)
        {
            if (_materials.Length == 0)
            {
                _materials = new Material[1];
            }
            _materials[0] = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public SpriteRenderer()
        {
            color = new Color(1f, 1f, 1f, 1f);
        }

        public Color color { get; set; }

        public Sprite sprite { get; set; }
    }

    public class TextMesh : Component
    {
        public TextMesh()
        {
            color = new Color(1f, 1f, 1f, 1f);
        }

        public string text { get; set; }

        public Color color { get; set; }
    }
}
