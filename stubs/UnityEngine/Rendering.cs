// Stand-in for Unity's renderer, animation and physics components. Nothing is drawn: cameras,
// renderers, blend shapes, materials and animators keep their state; box colliders give bounds
// for the engine's trigger checks.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public float aspect = 16f / 9f;
        public float nearClipPlane = 0.3f;

        public static Camera main => Engine.FindObjects<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        // Orthographic, looking along +z: viewport (0,0) is the bottom left, (1,1) the top right.
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            Vector3 p = transform.position;
            return new Vector3(p.x + (v.x - 0.5f) * 2f * orthographicSize * aspect, p.y + (v.y - 0.5f) * 2f * orthographicSize, p.z + v.z);
        }
    }

    public sealed class Material : Object
    {
        public Texture mainTexture;
        public Material() { }
        public Material(Material source) { name = source?.name ?? ""; mainTexture = source?.mainTexture; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        [System.NonSerialized] Material instance;
        // As Unity: the first use of .material gives this renderer its own copy.
        public Material material { get => instance ??= new Material(sharedMaterial); set => instance = value; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        /// <summary>The sprite's size in world units at scale 1 (set by the scene).</summary>
        public Vector2 size = Vector2.one;
        public Color color = Color.white;
        public override Bounds bounds => new Bounds(transform.position, Vector3.Scale(size, transform.lossyScale));
    }

    public sealed class Mesh : Object
    {
        public int blendShapeCount;
    }

    public sealed class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        float[] weights = new float[0];

        public float GetBlendShapeWeight(int index) => index >= 0 && index < weights.Length ? weights[index] : 0f;
        public void SetBlendShapeWeight(int index, float value)
        {
            int count = sharedMesh == null ? 0 : sharedMesh.blendShapeCount;
            if (index < 0 || index >= count) { Debug.LogError($"SetBlendShapeWeight: index {index} is out of range (0..{count - 1}) on '{name}'."); return; }
            if (weights.Length < count) System.Array.Resize(ref weights, count);
            weights[index] = value;
        }
    }

    public class RuntimeAnimatorController : Object { }

    public struct AnimatorStateInfo
    {
        internal string stateName;
        public float normalizedTime { get; internal set; }
        public bool IsName(string name) => stateName == name;
    }

    public sealed class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        /// <summary>The state the controller starts in and its length (set by the scene).</summary>
        public string entryState = "";
        public float entryStateLength = 1f;
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        [System.NonSerialized] float enabledAt;

        internal override void EngineEnabled() => enabledAt = Time.time;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        /// <summary>The bool parameters set so far, in name order (the host's screen).</summary>
        public IEnumerable<(string name, bool value)> BoolParameters =>
            parameters.Where(p => p.Value is bool).OrderBy(p => p.Key, System.StringComparer.Ordinal).Select(p => (p.Key, (bool)p.Value));
        public void SetTrigger(string name) => parameters[name] = true;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { stateName = entryState, normalizedTime = (Time.time - enabledAt) / entryStateLength };
    }

    public sealed class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public virtual Bounds bounds => new Bounds(transform.position + (Vector3)offset, Vector3.zero);
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public override Bounds bounds => new Bounds(transform.position + (Vector3)offset, Vector3.Scale(size, transform.lossyScale));
    }
}
