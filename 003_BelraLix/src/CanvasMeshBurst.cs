/*
 * Prepares canvas-mesh buffers with Burst: triangle indices are narrowed from 32 to 16 bits, and
 * vertex streams are interleaved into one byte buffer while their position bounds are gathered.
 * Narrow and Pack forward through NarrowEntry and PackEntry to the Burst-compiled bodies, and Pack
 * turns the gathered extremes into a Bounds. NarrowFunction and PackFunction compile Burst
 * function pointers to those same entry points on first use and cache them.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Burst;
using UnityEngine;

namespace BelraLix
{
	/// <summary>
	/// Burst-compiled helpers for canvas-mesh buffers: narrowing triangle indices to 16 bits and
	/// packing the vertex streams into one interleaved buffer together with their bounds.
	/// </summary>
	[BurstCompile]
	internal static partial class CanvasMeshBurst
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[BurstCompile(CompileSynchronously = true)]
		internal static unsafe void NarrowIndices(int* source, ushort* target, int count)
		{
			// The cast keeps only the low 16 bits, so an index of 65536 is written as 0; indices
			// must stay below 65536 to survive.
			for (int i = 0; i < count; i++) target[i] = (ushort)source[i];
		}

		// The entry points Narrow, Pack and the function pointers call; they run the Burst-compiled
		// bodies directly.
		internal static unsafe void NarrowEntry(int* source, ushort* target, int count) => NarrowIndices(source, target, count);

		internal static unsafe void PackEntry(
			Vector3* positions,
			Color32* colors,
			Vector4* uv0,
			Vector4* uv1,
			Vector4* uv2,
			Vector4* uv3,
			int count,
			byte* target,
			Unity.Mathematics.float3* min,
			Unity.Mathematics.float3* max) => PackVertices(positions, colors, uv0, uv1, uv2, uv3, count, target, min, max);

		public static unsafe void Narrow(int* source, ushort* target, int count)
		{
			NarrowEntry(source, target, count);
		}

		public static unsafe Bounds Pack(
			Vector3* positions,
			Color32* colors,
			Vector4* uv0,
			Vector4* uv1,
			Vector4* uv2,
			Vector4* uv3,
			int count,
			byte* target)
		{
			Unity.Mathematics.float3 min, max;
			// min and max start uninitialized on the stack; PackVertices writes both before it
			// returns, so SetMinMax reads set values.
			PackEntry(positions, colors, uv0, uv1, uv2, uv3, count, target, &min, &max);
			Bounds bounds = default;
			bounds.SetMinMax(min, max);
			return bounds;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[BurstCompile(CompileSynchronously = true, FloatMode = FloatMode.Fast)]
		internal static unsafe void PackVertices(
			Vector3* positions,
			Color32* colors,
			Vector4* uv0,
			Vector4* uv1,
			Vector4* uv2,
			Vector4* uv3,
			int count,
			byte* target,
			Unity.Mathematics.float3* min,
			Unity.Mathematics.float3* max)
		{
			// The caller's Vector3 and Color32 data is reinterpreted in place as float3 and uint,
			// with 12 and 4 bytes per element.
			Unity.Mathematics.float3* positionsF = (Unity.Mathematics.float3*)positions;
			uint* colorBits = (uint*)colors;
			// Bounds are seeded from the first position, so positions must hold at least one
			// element; with count 0 both bounds equal that position.
			Unity.Mathematics.float3 observedMin = positionsF[0];
			Unity.Mathematics.float3 observedMax = observedMin;

			for (int i = 0; i < count; i++)
			{
				Unity.Mathematics.float3 position = positionsF[i];
				observedMin = Unity.Mathematics.math.min(observedMin, position);
				observedMax = Unity.Mathematics.math.max(observedMax, position);
				*(Unity.Mathematics.float3*)target = position;
				*(int*)(target + 12) = (int)colorBits[i];
				*(Unity.Mathematics.float4*)(target + 16) = ((Unity.Mathematics.float4*)uv0)[i];
				target += 32;
				// Each vertex has a 32-byte head (position at 0, color at 12, uv0 at 16), then 16
				// bytes for each non-null uv1..uv3. With uv1 and uv2 set and uv3 null the stride
				// is 64, so vertex 2 starts at byte 128, and target must hold count times that
				// stride.
				if (uv1 != null)
				{
					*(Unity.Mathematics.float4*)target = ((Unity.Mathematics.float4*)uv1)[i];
					target += 16;
				}
				if (uv2 != null)
				{
					*(Unity.Mathematics.float4*)target = ((Unity.Mathematics.float4*)uv2)[i];
					target += 16;
				}
				if (uv3 != null)
				{
					*(Unity.Mathematics.float4*)target = ((Unity.Mathematics.float4*)uv3)[i];
					target += 16;
				}
			}

			*min = observedMin;
			*max = observedMax;
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate void NarrowDelegate(int* source, ushort* target, int count);

		internal static unsafe class NarrowFunction
		{
			private static nint Pointer;

			/// <summary>
			/// BurstDiscard strips this body when running under Burst, so GetFunctionPointer then
			/// returns 0. In managed code the pointer is compiled once and cached in Pointer, where
			/// zero means not yet compiled.
			/// </summary>
			[BurstDiscard]
			private static unsafe void GetFunctionPointerDiscard(ref nint pointer)
			{
				if (Pointer == 0) Pointer = BurstCompiler.CompileFunctionPointer((NarrowDelegate)(NarrowEntry)).Value;
				pointer = Pointer;
			}

			private static nint GetFunctionPointer()
			{
				nint pointer = 0;
				GetFunctionPointerDiscard(ref pointer);
				return pointer;
			}
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate void PackDelegate(
			Vector3* positions,
			Color32* colors,
			Vector4* uv0,
			Vector4* uv1,
			Vector4* uv2,
			Vector4* uv3,
			int count,
			byte* target,
			Unity.Mathematics.float3* min,
			Unity.Mathematics.float3* max);

		internal static unsafe class PackFunction
		{
			private static nint Pointer;

			[BurstDiscard]
			private static unsafe void GetFunctionPointerDiscard(ref nint pointer)
			{
				if (Pointer == 0) Pointer = BurstCompiler.CompileFunctionPointer((PackDelegate)(PackEntry)).Value;
				pointer = Pointer;
			}

			private static nint GetFunctionPointer()
			{
				nint pointer = 0;
				GetFunctionPointerDiscard(ref pointer);
				return pointer;
			}
		}
	}
}
