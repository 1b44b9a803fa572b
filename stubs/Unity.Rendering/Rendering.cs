// Stand-in for Unity.Rendering (Hybrid Renderer): material property attribute and RenderMesh; nothing is drawn (stubs/, see README).
using System;
using Unity.Entities;

namespace Unity.Rendering
{
    public enum MaterialPropertyFormat
    {
        Float,
        Float2,
        Float4,
    }

    [AttributeUsage(AttributeTargets.Struct, AllowMultiple = true)]
    public class MaterialPropertyAttribute : Attribute
    {
        public string Name { get; }
        public MaterialPropertyFormat Format { get; }

        public MaterialPropertyAttribute(string materialPropertyName, MaterialPropertyFormat format, short overrideSizeGPU = -1)
        {
            Name = materialPropertyName;
            Format = format;
        }
    }

    public struct RenderMesh : ISharedComponentData
    {
        public UnityEngine.Mesh mesh;
        public UnityEngine.Material material;
    }
}
