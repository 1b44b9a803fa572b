// Stand-in for UnityEngine: Time, Debug, inspector attributes, Camera, Material, renderers (stubs/, see README).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float smoothDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static int frameCount { get; private set; }

        // Host-only: starts a frame of the given length.
        public static void Advance(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            // Set equal to deltaTime, unlike Unity, which smooths it over recent frames.
            smoothDeltaTime = deltaTime;
            time += deltaTime;
            frameCount++;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteAlways : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// Min and max are dropped here; Unity's RangeAttribute keeps them in public fields.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    public sealed class ColorUsageAttribute : Attribute
    {
        public ColorUsageAttribute(bool showAlpha, bool hdr) { }
    }

    public class Camera : Behaviour
    {
        static readonly List<Camera> s_All = new List<Camera>();

        public Camera() { s_All.Add(this); }

        // The first live, enabled camera on an active GameObject tagged "MainCamera".
        public static Camera main
        {
            get
            {
                s_All.RemoveAll(c => c.m_Destroyed);
                return s_All.Find(c => c.enabled && c.gameObject != null && !c.gameObject.m_IsAsset
                                       && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera");
            }
        }
    }

    // Keeps the values it is given; draws nothing.
    public class Material : Object
    {
        Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        HashSet<string> m_Keywords = new HashSet<string>();

        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);

        internal override void OnCloned()
        {
            m_Floats = new Dictionary<string, float>(m_Floats);
            m_Keywords = new HashSet<string>(m_Keywords);
        }
    }

    public class Renderer : Component
    {
        /// <summary>
        /// A field here, where Unity's Renderer.enabled is a property.
        /// </summary>
        public bool enabled = true;
        public Material sharedMaterial;
    }

    public class MeshRenderer : Renderer
    {
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>
    /// Has no members, unlike Unity's Assert, which offers checks such as IsTrue and AreEqual.
    /// </summary>
    public static class Assert
    {
    }
}

namespace UnityEngine.Scripting
{
    // The files only import this namespace.
    internal static class NamespacePlaceholder { }
}

namespace UnityEngine.Rendering
{
    // The files only import this namespace.
    internal static class NamespacePlaceholder { }
}
