/*
 * Stores per-frame animation values in blob assets and samples them at fractional frames by linear
 * interpolation between the two neighbouring frames. AnimationStreamBuilder copies a
 * VectorStream's values and speed into a persistent float blob. The Sample methods then read that
 * blob. The float3 variant samples the same way over vectors.
 */
using Unity.Entities;
using Unity.Entities.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;
using Unity.Collections;
using Unity.Burst;
using System.Runtime.CompilerServices;

namespace NORDEVEX
{
	public struct NativeAnimationStreamDesc
	{
		public float speed;
		public int frameCount;
		public BlobArray<float> scaleStream;
		/// <summary>
		/// The frame is clamped before indexing. With frameCount 4, a displayFrame of 1.25 gives
		/// frame0 1, frame1 2 and t 0.25. A displayFrame of 5 clamps to 3, and both indices are
		/// then 3, so t is 0 and the last value is returned. The speed field is not read here.
		/// </summary>
		public float Sample(float displayFrame)
		{
			var clampedDisplayFrame = math.clamp(displayFrame, 0, frameCount - 1);
			var frame0 = math.max(0, (int)math.floor(clampedDisplayFrame));
			var frame1 = math.min(frameCount - 1, frame0 + 1);
			// When both indices coincide at the last frame, the code uses t = 0 instead of calling
			// unlerp, which would divide by zero.
			var t = frame0 == frame1 ? 0.0f : math.unlerp(frame0, frame1, clampedDisplayFrame);
			return math.lerp(scaleStream[frame0], scaleStream[frame1], t);
		}

	}

	public struct NativeAnimationStream3Desc
	{
		public float speed;
		public int frameCount;
		public BlobArray<float3> stream3;

		public float3 Sample(float displayFrame)
		{
			var clampedDisplayFrame = math.clamp(displayFrame, 0, frameCount - 1);
			var frame0 = math.max(0, (int)math.floor(clampedDisplayFrame));
			var frame1 = math.min(frameCount - 1, frame0 + 1);
			var t = frame0 == frame1 ? 0.0f : math.unlerp(frame0, frame1, clampedDisplayFrame);
			return math.lerp(stream3[frame0], stream3[frame1], t);
		}
	}

	public class AnimationStreamBuilder
	{
		public static BlobAssetReference<NativeAnimationStreamDesc> Build(AnimationStreamDataDescription streamDesc)
		{
			return Build(streamDesc.scaleStream, streamDesc.speed);
		}

		public static BlobAssetReference<NativeAnimationStreamDesc> Build(VectorStream vectorStream, float streamSpeed)
		{
			// The builder uses the Temp allocator and is disposed after the asset is created. The
			// returned reference uses the Persistent allocator, so the caller owns it and must
			// dispose it.
			var builder = new BlobBuilder(Allocator.Temp);
			ref var desc = ref builder.ConstructRoot<NativeAnimationStreamDesc>();
			desc.speed = streamSpeed;
			var count = vectorStream.stream.Length;
			desc.frameCount = count; 
			var scaleStreamBuilder = builder.Allocate(ref desc.scaleStream, count);

			var sourceScaleStream = vectorStream.stream;
			for (int i = 0; i < count; i++)
			{
				scaleStreamBuilder[i] = sourceScaleStream[i];
			}

			var streamAsset = builder.CreateBlobAssetReference<NativeAnimationStreamDesc>(Allocator.Persistent);
			builder.Dispose();
			return streamAsset;
		}
	}
}
