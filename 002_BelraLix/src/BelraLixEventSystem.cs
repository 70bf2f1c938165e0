using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BelraLix
{
	/// <summary>
	/// Event system whose raycast ranks the hits of every active raycaster,
	/// most significant first:
	/// <list type="number">
	/// <item>higher camera depth, when both raycasters have a camera;</item>
	/// <item>higher sort order priority, then higher render order priority;</item>
	/// <item>higher sorting layer, then higher sorting order;</item>
	/// <item>greater depth, between hits under the same root raycaster;</item>
	/// <item>nearer distance;</item>
	/// <item>sorting group id, then higher sorting group order, when both hits are in a group;</item>
	/// <item>hit index.</item>
	/// </list>
	/// </summary>
	[DisallowMultipleComponent]
	[AddComponentMenu(BelraLixCore.Menu.AddComponent.BelraLixEventSystem)]
	public sealed class BelraLixEventSystem : EventSystem
	{
		/// <summary>
		/// Read once per sort into a static field because the comparer is a stateless struct.
		/// </summary>
		private static int invalidSortingGroup;

		/// <summary>
		/// Collects the hits of every active raycaster into <paramref name="results"/>
		/// and ranks them as described on the type.
		/// </summary>
		public static void Raycast(
			PointerEventData eventData,
			List<RaycastResult> results)
		{
			// Raycasters append to the list, so stale hits are cleared first.
			results.Clear();

			List<BaseRaycaster> raycasters = RaycasterManager.GetRaycasters();
			int count = raycasters.Count;

			for (int i = 0; i < count; i++)
			{
				BaseRaycaster raycaster = raycasters[i];
				// Null or inactive raycasters add no hits.
				if (raycaster != null && raycaster.IsActive())
				{
					raycaster.Raycast(eventData, results);
				}
			}

			// Zero or one hit needs no ranking.
			if (results.Count > 1)
			{
				Sort(results);
			}
		}

		// Scratch buffers for Sort; the hit indices are sorted, not the hits.
		private static RaycastResult[] hits = new RaycastResult[16];
		private static int[] order = new int[16];
		private static int[] moduleOf = new int[16];
		private static int[] layerOf = new int[16];

		// SortingLayer.GetLayerValueFromID once per layer, not per comparison.
		private static ModuleOrder[] modules = new ModuleOrder[8];
		private static int[] layerIds = new int[8];
		private static int[] layerValues = new int[8];

		static void Sort(List<RaycastResult> results)
		{
			int count = results.Count;
			if (hits.Length < count)
			{
				// The four buffers grow together to the next power of two, e.g. 17 hits -> 32,
				// because every index in order addresses all of them.
				int capacity = Mathf.NextPowerOfTwo(count);
				hits = new RaycastResult[capacity];
				order = new int[capacity];
				moduleOf = new int[capacity];
				layerOf = new int[capacity];
			}

			invalidSortingGroup = RendererSorting.InvalidGroup;

			// Module slots and layer values are resolved once per hit, before the sort.
			int moduleCount = 0;
			int layerCount = 0;
			for (int i = 0; i < count; i++)
			{
				RaycastResult result = results[i];
				hits[i] = result;
				order[i] = i;
				moduleOf[i] = ModuleSlot(result.module, ref moduleCount);
				layerOf[i] = LayerValue(result.sortingLayer, ref layerCount);
			}

			// Indices are sorted and the comparer reads the static buffers, so only one sort can
			// run at a time.
			ArraySorting.Sort(order, 0, count, default(HitOrder));
			for (int i = 0; i < count; i++)
			{
				results[i] = hits[order[i]];
			}

			// Clearing drops the object references held by hits and modules once the sort ends.
			Array.Clear(hits, 0, count);
			Array.Clear(modules, 0, moduleCount);
		}

		static int ModuleSlot(BaseRaycaster raycaster, ref int count)
		{
			// The search starts at the newest slot because one raycaster's hits arrive together,
			// so the match is usually the last slot added.
			for (int i = count - 1; i >= 0; i--)
			{
				if (modules[i].raycaster == raycaster)
				{
					return i;
				}
			}

			if (count == modules.Length)
			{
				Array.Resize(ref modules, count * 2);
			}

			// Resolved once per raycaster so the keys cannot move under a comparison.
			Camera camera = raycaster.eventCamera;
			bool hasCamera = camera != null;
			modules[count] = new ModuleOrder
			{
				raycaster = raycaster,
				root = raycaster.rootRaycaster,
				hasCamera = hasCamera,
				cameraDepth = hasCamera ? camera.depth : 0f,
				sortOrderPriority = raycaster.sortOrderPriority,
				renderOrderPriority = raycaster.renderOrderPriority,
			};

			return count++;
		}

		static int LayerValue(int id, ref int count)
		{
			for (int i = 0; i < count; i++)
			{
				if (layerIds[i] == id)
				{
					return layerValues[i];
				}
			}

			if (count == layerIds.Length)
			{
				Array.Resize(ref layerIds, count * 2);
				Array.Resize(ref layerValues, count * 2);
			}

			layerIds[count] = id;
			// Sorting layer ids carry no order; the layer value is the layer's position in the
			// sorting layer list, and that is what gets compared.
			return layerValues[count++] = SortingLayer.GetLayerValueFromID(id);
		}

		readonly struct HitOrder : IComparer<int>
		{
			public int Compare(int i, int j)
			{
				ref RaycastResult a = ref hits[i];
				ref RaycastResult b = ref hits[j];

				int mi = moduleOf[i];
				int mj = moduleOf[j];
				// Camera depth and raycaster priorities apply only between hits from different
				// raycasters.
				if (mi != mj)
				{
					ref ModuleOrder ma = ref modules[mi];
					ref ModuleOrder mb = ref modules[mj];
					if (ma.hasCamera && mb.hasCamera)
					{
						// Higher camera depth first; equal depths fall through to the
						// raycaster priorities.
						int byCameraDepth = mb.cameraDepth.CompareTo(ma.cameraDepth);
						if (byCameraDepth != 0)
						{
							return byCameraDepth;
						}
					}

					int bySort = mb.sortOrderPriority.CompareTo(ma.sortOrderPriority);
					if (bySort != 0)
					{
						return bySort;
					}

					int byRender = mb.renderOrderPriority.CompareTo(ma.renderOrderPriority);
					if (byRender != 0)
					{
						return byRender;
					}
				}

				// Higher sorting layer, then higher sorting order, first.
				if (a.sortingLayer != b.sortingLayer)
				{
					// Compares the resolved layer values, not the ids.
					return layerOf[j].CompareTo(layerOf[i]);
				}

				if (a.sortingOrder != b.sortingOrder)
				{
					return b.sortingOrder.CompareTo(a.sortingOrder);
				}

				// Greater depth first, only between hits under the same root raycaster.
				if (a.depth != b.depth
					&& modules[mi].root == modules[mj].root)
				{
					return b.depth.CompareTo(a.depth);
				}

				if (a.distance != b.distance)
				{
					// Nearer first: distance ascends, unlike the other keys.
					return a.distance.CompareTo(b.distance);
				}

				// Only hits that both sit in a sorting group compare by group id,
				// then by higher group order.
				if (a.sortingGroupID != invalidSortingGroup
					&& b.sortingGroupID != invalidSortingGroup)
				{
					if (a.sortingGroupID != b.sortingGroupID)
					{
						// Group ids ascend; group order descends.
						return a.sortingGroupID.CompareTo(b.sortingGroupID);
					}

					if (a.sortingGroupOrder != b.sortingGroupOrder)
					{
						return b.sortingGroupOrder.CompareTo(a.sortingGroupOrder);
					}
				}

				// Index ascending settles every remaining tie, so the ranking never depends on the
				// sort algorithm.
				return a.index.CompareTo(b.index);
			}
		}

		struct ModuleOrder
		{
			public BaseRaycaster raycaster;
			public BaseRaycaster root;
			public float cameraDepth;
			public bool hasCamera;
			public int sortOrderPriority;
			public int renderOrderPriority;
		}
	}
}
