// Stand-in for Unity's rendering, animation, audio and effects modules, URP camera data, VFX Graph and Cinemachine (they keep what is set on them), plus a type each for XR, UIElements and Serialization.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        float? _aspect;
        public float fieldOfView { get; set; } = 60;
        public float nearClipPlane { get; set; } = 0.3f;
        public RenderTexture targetTexture { get; set; }
        public RenderTexture activeTexture => targetTexture;
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect { get => _aspect ?? (float)pixelWidth / pixelHeight; set => _aspect = value; }
        /// <summary>Render requests submitted for this camera.</summary>
        public int RenderCount { get; internal set; }

        public static Camera main
        {
            get { foreach (var c in UnityStub.Engine.FindAll<Camera>()) if (c.enabled && c.CompareTag("MainCamera")) return c; return null; }
        }

        /// <summary>Pixels from the bottom left of the target; z is the depth along the camera's forward (negative behind it).</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3((v.x / (v.z * tan * aspect) + 1) * 0.5f * pixelWidth, (v.y / (v.z * tan) + 1) * 0.5f * pixelHeight, v.z);
        }
    }

    public class Canvas : Behaviour { }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        /// <summary>Stand-in content: a stamp written by each render into it and carried by Graphics.CopyTexture.</summary>
        public int Content;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class RenderTexture : Texture
    {
        int _width, _height;
        bool _created;
        public RenderTexture(int width, int height, int depth) { _width = width; _height = height; }
        public RenderTexture(RenderTexture other) : this(other.width, other.height, 0) { }
        public override int width { get => _width; set => Resize(ref _width, value); }
        public override int height { get => _height; set => Resize(ref _height, value); }
        public bool Create() => _created = true;
        public void Release() => _created = false;

        void Resize(ref int size, int value)
        {
            if (_created && size != value) Debug.LogError("Setting the size of a created RenderTexture is not supported; Release it first.");
            else size = value;
        }
    }

    public static class Graphics
    {
        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src.width != dst.width || src.height != dst.height) Debug.LogError("Graphics.CopyTexture called with mismatching sizes");
            else dst.Content = src.Content;
        }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }
        public Texture2D texture { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture, rect = rect, pivot = pivot, name = "Sprite" };
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> _floats = new();
        /// <summary>
        /// Takes only a name, where Unity's constructors take a Shader or a Material to copy.
        /// </summary>
        public Material(string name = "Material") => this.name = name;
        public void SetFloat(string name, float value) => _floats[name] = value;
        public float GetFloat(string name) => _floats.TryGetValue(name, out var v) ? v : 0;
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, Texture> Textures = new();
        public void SetTexture(string name, Texture value) => Textures[name] = value;
        public void Clear() => Textures.Clear();
    }

    public class Renderer : Component
    {
        [NonSerialized] readonly MaterialPropertyBlock _block = new();
        public void SetPropertyBlock(MaterialPropertyBlock properties) => Copy(properties, _block);
        static void Copy(MaterialPropertyBlock from, MaterialPropertyBlock to)
        {
            to.Clear();
            foreach (var p in from.Textures) to.SetTexture(p.Key, p.Value);
        }
    }

    public class SkinnedMeshRenderer : Renderer { }

    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<string, float> _floats = new();
        /// <summary>
        /// Any name is stored and read back, whereas Unity's Animator only holds parameters defined
        /// in its controller and logs a warning for a name it lacks.
        /// </summary>
        public void SetFloat(string name, float value) => _floats[name] = value;
        public float GetFloat(string name) => _floats.TryGetValue(name, out var v) ? v : 0;
    }

    public class AudioClip : AudioResource { }

    public class AudioSource : Behaviour
    {
        public AudioResource resource { get; set; }
        public AudioClip clip { get => resource as AudioClip; set => resource = value; }
        public bool isPlaying { get; private set; }
        /// <summary>Times Play was called.</summary>
        public int PlayCount { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop, even with no resource set; in Unity it turns false once
        /// playback ends, and Play with no clip plays nothing.
        /// </summary>
        public void Play() { isPlaying = true; PlayCount++; }
        public void Stop() => isPlaying = false;
    }
}

namespace UnityEngine.Audio
{
    public class AudioResource : Object { }
}

namespace UnityEngine.Rendering
{
    public abstract class RenderPipeline
    {
        public class StandardRequest
        {
            public RenderTexture destination;
        }

        static int s_stamp;
        public static bool SupportsRenderRequest<T>(Camera camera, T data) => camera != null && data is StandardRequest;

        /// <summary>Counts the render on the camera and stamps the destination (else the camera's target) with new content.</summary>
        public static void SubmitRenderRequest<T>(Camera camera, T data)
        {
            camera.RenderCount++;
            var target = (data as StandardRequest)?.destination;
            if (target == null) target = camera.targetTexture;
            if (target != null) target.Content = ++s_stamp;
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum CameraRenderType { Base, Overlay }

    [RequireComponent(typeof(Camera))]
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public CameraRenderType renderType { get; set; }
        public List<Camera> cameraStack { get; } = new();
    }
}

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        [NonSerialized] readonly Dictionary<string, object> _values = new();
        T Get<T>(string name) => _values.TryGetValue(name, out var v) && v is T t ? t : default;
        public float GetFloat(string name) => Get<float>(name);
        public void SetFloat(string name, float value) => _values[name] = value;
        public Vector2 GetVector2(string name) => Get<Vector2>(name);
        public void SetVector2(string name, Vector2 value) => _values[name] = value;
        public Vector3 GetVector3(string name) => Get<Vector3>(name);
        public void SetVector3(string name, Vector3 value) => _values[name] = value;
    }
}

namespace Unity.Cinemachine
{
    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView, NearClipPlane, FarClipPlane;
    }

    public class CinemachineCamera : UnityEngine.MonoBehaviour
    {
        public LensSettings Lens = new() { FieldOfView = 40, NearClipPlane = 0.1f, FarClipPlane = 5000 };
    }
}

// Namespaces src imports but uses nothing from.
namespace UnityEngine.XR { public static class XRSettings { public static bool enabled; } }
namespace UnityEngine.UIElements { public class VisualElement { } }
namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) => this.oldName = oldName;
        public string oldName { get; }
    }
}
