// Stand-in for the Unity engine: cameras, renderers and meshes, which hold state and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }
        public int pixelWidth { get { return (int)(Screen.width * rect.width); } }
        public int pixelHeight { get { return (int)(Screen.height * rect.height); } }
        public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight); } }

        public Matrix4x4 worldToCameraMatrix { get { return Matrix4x4.Scale(new Vector3(1, 1, -1)) * transform.worldToLocalMatrix; } }
        public Matrix4x4 projectionMatrix
        {
            get
            {
                var m = new Matrix4x4();
                float n = nearClipPlane, f = farClipPlane;
                if (orthographic)
                {
                    m.m00 = 1f / (orthographicSize * aspect); m.m11 = 1f / orthographicSize;
                    m.m22 = -2f / (f - n); m.m23 = -(f + n) / (f - n); m.m33 = 1f;
                }
                else
                {
                    float c = 1f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
                    m.m00 = c / aspect; m.m11 = c;
                    m.m22 = -(f + n) / (f - n); m.m23 = -2f * f * n / (f - n); m.m32 = -1f;
                }
                return m;
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 v = worldToCameraMatrix.MultiplyPoint3x4(p);
            Vector4 c = projectionMatrix * new Vector4(v.x, v.y, v.z, 1f);
            float w = c.w == 0f ? 1f : c.w;
            return new Vector3((c.x / w + 1f) * 0.5f, (c.y / w + 1f) * 0.5f, -v.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            Rect r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            Matrix4x4 inv = (projectionMatrix * worldToCameraMatrix).inverse;
            Vector3 ndc = new Vector3(p.x * 2f - 1f, p.y * 2f - 1f, 0f);
            Vector3 near = inv.MultiplyPoint(new Vector3(ndc.x, ndc.y, -1f)), far = inv.MultiplyPoint(new Vector3(ndc.x, ndc.y, 1f));
            Vector3 dir = (far - near).normalized;
            Vector3 camPos = transform.position;
            float along = Vector3.Dot(dir, transform.forward);
            return orthographic ? near + dir * (p.z - nearClipPlane) : camPos + dir * (along != 0f ? p.z / along : p.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(ScreenToViewportPoint(p)); }
        public Vector3 ScreenToViewportPoint(Vector3 p) { Rect r = pixelRect; return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z); }
        public Ray ViewportPointToRay(Vector3 p)
        {
            Vector3 a = ViewportToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), b = ViewportToWorldPoint(new Vector3(p.x, p.y, farClipPlane));
            return new Ray(a, b - a);
        }
        public Ray ScreenPointToRay(Vector3 p) { return ViewportPointToRay(ScreenToViewportPoint(p)); }
        public void Render() { }

        public delegate void CameraCallback(Camera cam);
        public static CameraCallback onPreRender;
        public static CameraCallback onPostRender;
        readonly List<(Rendering.CameraEvent evt, Rendering.CommandBuffer buffer)> commandBuffers = new List<(Rendering.CameraEvent, Rendering.CommandBuffer)>();
        public void AddCommandBuffer(Rendering.CameraEvent evt, Rendering.CommandBuffer buffer) { commandBuffers.Add((evt, buffer)); }
        public void RemoveCommandBuffer(Rendering.CameraEvent evt, Rendering.CommandBuffer buffer) { commandBuffers.Remove((evt, buffer)); }
    }

    public class Renderer : Component
    {
        Material[] materials_ = new Material[0];
        bool enabledValue = true;
        public bool enabled { get { return enabledValue; } set { enabledValue = value; } }
        public Material sharedMaterial { get { return materials_.Length > 0 ? materials_[0] : null; } set { materials_ = new[] { value }; } }
        public Material material
        {
            get
            {
                if (materials_.Length > 0 && materials_[0] != null && !instanced) { materials_[0] = new Material(materials_[0]); instanced = true; }
                return sharedMaterial;
            }
            set { sharedMaterial = value; instanced = true; }
        }
        bool instanced;
        public Material[] sharedMaterials { get { return (Material[])materials_.Clone(); } set { materials_ = (Material[])value.Clone(); } }
        public Material[] materials
        {
            get
            {
                if (!instanced) { for (int i = 0; i < materials_.Length; i++) if (materials_[i] != null) materials_[i] = new Material(materials_[i]); instanced = true; }
                return (Material[])materials_.Clone();
            }
            set { materials_ = (Material[])value.Clone(); instanced = true; }
        }
        public Bounds bounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                if (!(this is MeshRenderer) || filter == null || filter.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = filter.sharedMesh.bounds;
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 min = Vector3.one * float.MaxValue, max = Vector3.one * float.MinValue;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = m.MultiplyPoint3x4(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));
                    min = Vector3.Min(min, corner);
                    max = Vector3.Max(max, corner);
                }
                var world = new Bounds();
                world.SetMinMax(min, max);
                return world;
            }
        }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        MaterialPropertyBlock block;
        public void SetPropertyBlock(MaterialPropertyBlock properties) { block = properties; }
        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.CopyFrom(block); }
    }

    public class MeshRenderer : Renderer { }

    public class Mesh : Object
    {
        Vector3[] vertices_ = new Vector3[0];
        public Vector3[] vertices
        {
            get { return (Vector3[])vertices_.Clone(); }
            set
            {
                vertices_ = (Vector3[])value.Clone();
                if (vertices_.Length == 0) { bounds = new Bounds(); return; }
                Vector3 min = vertices_[0], max = vertices_[0];
                foreach (var v in vertices_) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
                var b = new Bounds();
                b.SetMinMax(min, max);
                bounds = b;
            }
        }
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Bounds bounds { get; set; }
        public void RecalculateNormals() { }
        public int vertexCount { get { return vertices_.Length; } }
        public int subMeshCount { get; set; } = 1;
        public void SetTriangles(int[] triangles, int submesh) { this.triangles = (int[])triangles.Clone(); }
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
        public void Clear() { vertices_ = new Vector3[0]; bounds = new Bounds(); triangles = new int[0]; uv = new Vector2[0]; colors = new Color[0]; }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
        public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
    }
}
