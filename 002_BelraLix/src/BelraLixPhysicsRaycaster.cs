/*
 * Casts a pointer from this component's camera into 3D and/or 2D colliders on layers both rendered
 * by the camera and in the event mask. Hits are appended to the event system's result list. 3D
 * hits are ordered by distance. 2D hits on sprite renderers carry sorting group, layer and order,
 * and hits inside a sorting group take the group's sorting and depth. Hit buffers are static,
 * shared by all instances, and double in size whenever a query fills them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BelraLix
{
	/// <summary>
	/// A raycaster for scene geometry: casts the pointer from its camera into 3D and 2D colliders on the layers the
	/// camera renders, and orders 2D hits on sprites by their renderer's sorting.
	/// </summary>
	[RequireComponent(typeof(Camera))]
	[DisallowMultipleComponent]
	[AddComponentMenu("BelraLix/Core/BelraLixPhysicsRaycaster")]
	public sealed class BelraLixPhysicsRaycaster : BaseRaycaster
	{
		public enum ColliderKind
		{
			ThreeD,
			TwoD,
			Both
		}

		[Tooltip("Which colliders the pointer hits.")]
		[SerializeField] private ColliderKind colliders = ColliderKind.Both;
		[Tooltip("Layers whose colliders the pointer hits, among those the camera renders.")]
		[SerializeField] private LayerMask eventMask = -1;
		[Tooltip("Whether 3D trigger colliders count as hits. Use Global follows the project's physics settings.")]
		[SerializeField] private QueryTriggerInteraction triggers = QueryTriggerInteraction.UseGlobal;
		/// <summary>
		/// Both start at 16 entries and are replaced by one twice as large when a query fills them.
		/// </summary>
		private static RaycastHit[] hits3D = new RaycastHit[16];
		private static RaycastHit2D[] hits2D = new RaycastHit2D[16];
		private Camera cachedCamera;

		public ColliderKind Colliders { get => colliders; set => colliders = value; }
		public LayerMask EventMask { get => eventMask; set => eventMask = value; }
		public QueryTriggerInteraction Triggers { get => triggers; set => triggers = value; }
		/// <summary>
		/// The camera is looked up once and cached after that.
		/// </summary>
		public override Camera eventCamera => cachedCamera != null ? cachedCamera : (cachedCamera = GetComponent<Camera>());

		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			var camera = eventCamera;
			// Fails when the pointer is on another display or outside the camera's pixel rect, and
			// then nothing is appended.
			if (camera == null || !CameraPointerRay.TryCast(camera, eventData, out var cast)) return;
			// For example, a camera rendering layers 0 and 5 with an event mask of only layer 5
			// gives layer 5 alone.
			var mask = camera.cullingMask & eventMask.value;
			// TwoD skips the 3D query and ThreeD skips the 2D one. Both runs both, with 3D results
			// appended first.
			if (colliders != ColliderKind.TwoD) Raycast3D(in cast, mask, resultAppendList);
			if (colliders != ColliderKind.ThreeD) Raycast2D(in cast, mask, resultAppendList);
		}

		private void Raycast3D(in CameraPointerRay cast, int mask, List<RaycastResult> resultAppendList)
		{
			var physics = gameObject.scene.GetPhysicsScene();
			var ray = cast.Ray;
			int count;
			// A count equal to the buffer length may mean hits were cut off, so the buffer doubles
			// and the query reruns. For example, 20 hits fill 16 slots, then return 20 from a
			// 32-slot buffer and stop.
			while ((count = physics.Raycast(ray.origin, ray.direction, hits3D, cast.Reach, mask, triggers)) == hits3D.Length)
				hits3D = new RaycastHit[hits3D.Length * 2];
			// Only the filled part is sorted, nearest first, so appended indices follow distance.
			if (count > 1) ArraySorting.Sort(hits3D, 0, count, default(ByDistance));

			for (var i = 0; i < count; i++)
			{
				var hit = hits3D[i];
				// Each index is the result's position in the whole list, counting results appended
				// before this call.
				resultAppendList.Add(new RaycastResult
				{
					gameObject = hit.collider.gameObject,
					module = this,
					distance = hit.distance,
					worldPosition = hit.point,
					worldNormal = hit.normal,
					screenPosition = cast.ScreenPositionOf(hit.point),
					displayIndex = cast.Display,
					index = resultAppendList.Count
				});
			}
		}

		private void Raycast2D(in CameraPointerRay cast, int mask, List<RaycastResult> resultAppendList)
		{
			var physics = gameObject.scene.GetPhysicsScene2D();
			var ray = cast.Ray;
			int count;
			while ((count = physics.GetRayIntersection(ray, cast.Reach, hits2D, mask)) == hits2D.Length)
				hits2D = new RaycastHit2D[hits2D.Length * 2];

			for (var i = 0; i < count; i++)
			{
				var hit = hits2D[i];
				var go = hit.collider.gameObject;
				Renderer renderer = null;
				// Only a sprite or sprite shape renderer supplies sorting. Any other object keeps
				// the invalid group and zero layer and order.
				if (go.TryGetComponent<Renderer>(out var candidate) && DrawsSprites(candidate)) renderer = candidate;
				var result = new RaycastResult
				{
					gameObject = go,
					module = this,
					distance = hit.distance,
					worldPosition = hit.point,
					worldNormal = hit.normal,
					screenPosition = cast.ScreenPositionOf(hit.point),
					displayIndex = cast.Display,
					index = resultAppendList.Count,
					sortingGroupID = renderer != null ? RendererSorting.GroupOf(renderer) : RendererSorting.InvalidGroup,
					sortingGroupOrder = renderer != null ? RendererSorting.OrderInGroup(renderer) : 0,
					sortingLayer = renderer != null ? renderer.sortingLayerID : 0,
					sortingOrder = renderer != null ? renderer.sortingOrder : 0
				};
				// Inside a sorting group, the result takes the group's layer and order. Its
				// distance becomes the group origin's depth along the ray, so every hit in one
				// group shares it. For example, origin (0,0,-10), direction forward and group at
				// (0,0,5) give 15.
				if (result.sortingGroupID != RendererSorting.InvalidGroup && RendererSorting.GroupAt(result.sortingGroupID) is { } group)
				{
					result.distance = Vector3.Dot(ray.direction, group.transform.position - ray.origin);
					result.sortingLayer = group.sortingLayerID;
					result.sortingOrder = group.sortingOrder;
				}
				resultAppendList.Add(result);
			}
		}

		private static bool DrawsSprites(Renderer renderer)
			=> renderer is SpriteRenderer || renderer is UnityEngine.U2D.SpriteShapeRenderer;
		/// <summary>
		/// A struct comparer, passed as default, for sorting 3D hits by distance.
		/// </summary>
		private readonly struct ByDistance : System.Collections.Generic.IComparer<RaycastHit>
		{
			public int Compare(RaycastHit x, RaycastHit y) => x.distance.CompareTo(y.distance);
		}
	}
}
