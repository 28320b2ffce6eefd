// Stand-in for the game engine: renderers, meshes, colliders, cameras, materials and the other
// rendering state, recorded rather than drawn; frustum tests and raycasts computed for real.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material instance;

        public bool enabled = true;
        public Material sharedMaterial;
        public bool castShadows = true;
        public bool receiveShadows = true;

        public bool isVisible { get; internal set; }

        /// <summary>
        /// This renderer's own copy of the shared material, made on first use; from then on it is
        /// also the shared one.
        /// </summary>
        public Material material
        {
            get
            {
                if (instance == null)
                {
                    instance = sharedMaterial != null ? new Material(sharedMaterial) : new Material("Default-Material");
                    sharedMaterial = instance;
                }
                return instance;
            }
            set { instance = sharedMaterial = value; }
        }

        /// <summary>
        /// The world box around the mesh's bounds, or a point at the object's position.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                MeshFilter mf = GetComponent<MeshFilter>();
                if (mf == null || mf.sharedMesh == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                Bounds local = mf.sharedMesh.bounds;
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = local.center + Vector3.Scale(new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1), local.extents);
                    Vector3 p = m.MultiplyPoint(corner);
                    min = Vector3.Min(min, p);
                    max = Vector3.Max(max, p);
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        internal override Component Clone()
        {
            Renderer r = (Renderer)base.Clone();
            r.isVisible = false;
            return r;
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];

        public int[] triangles = new int[0];
        public Bounds bounds;

        /// <summary>
        /// Setting the vertices recalculates the bounds.
        /// </summary>
        public Vector3[] vertices
        {
            get { return _vertices; }
            set
            {
                _vertices = value;
                if (value.Length > 0)
                {
                    Vector3 min = value.Aggregate(Vector3.Min), max = value.Aggregate(Vector3.Max);
                    bounds = new Bounds((min + max) * 0.5f, max - min);
                }
            }
        }
    }

    /// <summary>
    /// A box collider around a unit cube: the object's position, sized by its scale.
    /// </summary>
    public class Collider : Component
    {
        public bool enabled = true;

        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
    }

    public class ParticleSystem : Component { }

    public class Canvas : Behaviour { }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000;

        /// <summary>
        /// The first enabled camera tagged "MainCamera".
        /// </summary>
        public static Camera main
        {
            get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera"); }
        }

        /// <summary>
        /// Set only while the engine renders, which it never does here.
        /// </summary>
        public static Camera current { get { return null; } }

        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>
        /// The view matrix: camera space looks down -Z.
        /// </summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get { return Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
        }

        public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

        public Matrix4x4 projectionMatrix { get { return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane); } }

        /// <summary>
        /// Pixels from the bottom left; z is the distance in front of the camera.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint(position);
            Vector3 ndc = projectionMatrix.MultiplyPoint(view);
            return new Vector3((ndc.x + 1) / 2 * pixelWidth, (ndc.y + 1) / 2 * pixelHeight, -view.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float tan = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            float x = (position.x / pixelWidth * 2 - 1) * tan * aspect * position.z;
            float y = (position.y / pixelHeight * 2 - 1) * tan * position.z;
            return cameraToWorldMatrix.MultiplyPoint(new Vector3(x, y, -position.z));
        }
    }

    /// <summary>
    /// Records the values and keywords set on it; nothing is drawn.
    /// </summary>
    public class Material : Object
    {
        private readonly Dictionary<string, object> properties;
        private readonly HashSet<string> keywords;

        public Material(string name)
        {
            this.name = name;
            properties = new Dictionary<string, object>();
            keywords = new HashSet<string>();
        }

        public Material(Material source)
        {
            name = source.name + " (Instance)";
            properties = new Dictionary<string, object>(source.properties);
            keywords = new HashSet<string>(source.keywords);
        }

        private T Get<T>(string name) { object v; return properties.TryGetValue(name, out v) ? (T)v : default(T); }

        public void SetFloat(string name, float value) { properties[name] = value; }
        public float GetFloat(string name) { return Get<float>(name); }
        public void SetInt(string name, int value) { properties[name] = value; }
        public int GetInt(string name) { return Get<int>(name); }
        public void SetColor(string name, Color value) { properties[name] = value; }
        public Color GetColor(string name) { return Get<Color>(name); }
        public void SetVector(string name, Vector4 value) { properties[name] = value; }
        public Vector4 GetVector(string name) { return Get<Vector4>(name); }
        public void SetMatrix(string name, Matrix4x4 value) { properties[name] = value; }
        public Matrix4x4 GetMatrix(string name) { return Get<Matrix4x4>(name); }
        public bool HasProperty(string name) { return properties.ContainsKey(name); }

        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
    }

    /// <summary>
    /// Shader globals, recorded.
    /// </summary>
    public class Shader : Object
    {
        internal static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

        private static T Get<T>(string name) { object v; return globals.TryGetValue(name, out v) ? (T)v : default(T); }

        public static void SetGlobalVector(string name, Vector4 value) { globals[name] = value; }
        public static Vector4 GetGlobalVector(string name) { return Get<Vector4>(name); }
        public static void SetGlobalFloat(string name, float value) { globals[name] = value; }
        public static float GetGlobalFloat(string name) { return Get<float>(name); }
        public static void SetGlobalColor(string name, Color value) { globals[name] = value; }
        public static Color GetGlobalColor(string name) { return Get<Color>(name); }
    }

    /// <summary>
    /// A native plugin's render event: kept as the last id and a count.
    /// </summary>
    public static class GL
    {
        public static int lastPluginEvent { get; private set; }
        public static int pluginEventCount { get; internal set; }

        public static void IssuePluginEvent(int eventID)
        {
            lastPluginEvent = eventID;
            pluginEventCount++;
        }
    }

    /// <summary>
    /// Editor drawing aids: nothing to draw.
    /// </summary>
    public static class Gizmos
    {
        public static Color color;
        public static Matrix4x4 matrix;

        public static void DrawSphere(Vector3 center, float radius) { }
    }

    /// <summary>
    /// Baked light probes: 27 coefficients a probe. The getters give copies, the setter copies in.
    /// </summary>
    public class LightProbes : Object
    {
        private readonly Vector3[] _positions;
        private readonly float[] _coefficients;

        public LightProbes(Vector3[] positions, float[] coefficients)
        {
            _positions = (Vector3[])positions.Clone();
            _coefficients = (float[])coefficients.Clone();
        }

        public Vector3[] positions { get { return (Vector3[])_positions.Clone(); } }

        public float[] coefficients
        {
            get { return (float[])_coefficients.Clone(); }
            set { Array.Copy(value, _coefficients, Math.Min(value.Length, _coefficients.Length)); }
        }
    }

    public static class LightmapSettings
    {
        public static LightProbes lightProbes;
    }

    public static class GeometryUtility
    {
        /// <summary>
        /// Left, right, bottom, top, near, far; normals point into the frustum.
        /// </summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Matrix4x4 m = camera.projectionMatrix * camera.worldToCameraMatrix;
            Plane[] planes = new Plane[6];
            for (int i = 0; i < 6; i++)
            {
                int row = i / 2;
                float sign = i % 2 == 0 ? 1 : -1;
                Vector3 n = new Vector3(m[3, 0] + sign * m[row, 0], m[3, 1] + sign * m[row, 1], m[3, 2] + sign * m[row, 2]);
                float d = m[3, 3] + sign * m[row, 3];
                float len = n.magnitude;
                planes[i] = new Plane { normal = n / len, distance = d / len };
            }
            return planes;
        }

        /// <summary>
        /// False when the box lies wholly behind any one plane.
        /// </summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane p in planes)
            {
                Vector3 e = bounds.extents;
                float r = Math.Abs(p.normal.x) * e.x + Math.Abs(p.normal.y) * e.y + Math.Abs(p.normal.z) * e.z;
                if (p.GetDistanceToPoint(bounds.center) < -r)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public static class Physics
    {
        /// <summary>
        /// Hits the box of an enabled collider on an active object in one of the mask's layers,
        /// entered within distance of the origin.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask)
        {
            Vector3 dir = direction.normalized;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0)
                {
                    continue;
                }
                Bounds b = c.bounds;
                float enter = 0, exit = distance;
                for (int i = 0; i < 3 && enter <= exit; i++)
                {
                    if (Math.Abs(dir[i]) < 1e-8f)
                    {
                        if (origin[i] < b.min[i] || origin[i] > b.max[i]) enter = float.MaxValue;
                        continue;
                    }
                    float t1 = (b.min[i] - origin[i]) / dir[i], t2 = (b.max[i] - origin[i]) / dir[i];
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (enter <= exit)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public static class LayerMask
    {
        private static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };

        /// <summary>
        /// The built-in layers; a user layer's name gets the next free user layer the first time it
        /// is asked for.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            int i = names.IndexOf(layerName);
            if (i < 0 && names.Count < 32)
            {
                names.Add(layerName);
                i = names.Count - 1;
            }
            return i;
        }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public class SerializeField : Attribute { }

    public class ExecuteInEditMode : Attribute { }

    public class DisallowMultipleComponent : Attribute { }
}

namespace UnityEngine.Rendering
{
    public enum CompareFunction
    {
        LessEqual = 4,
        Always = 8
    }

    public enum StencilOp
    {
        Keep = 0,
        IncrementWrap = 6,
        DecrementWrap = 7
    }
}
