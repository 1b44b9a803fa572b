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
        public MaterialPropertyAttribute(string materialPropertyName, MaterialPropertyFormat format, short overrideSizeGPU = -1)
        {
        }
    }

    public struct RenderMesh : ISharedComponentData
    {
        public UnityEngine.Material material;
    }
}
