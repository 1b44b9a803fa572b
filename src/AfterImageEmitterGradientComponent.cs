/*
 * Binds its float4 per entity to the _AlbedoColorTint shader property, with generated authoring.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Rendering;

[MaterialProperty("_AlbedoColorTint", MaterialPropertyFormat.Float4)]
[GenerateAuthoringComponent]
public struct AfterImageEmitterGradientComponent : IComponentData
{
	public float4 Value;
}
