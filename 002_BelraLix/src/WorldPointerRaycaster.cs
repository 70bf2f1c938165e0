using BelraLix;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

// BelraLix
// Core/UI/WorldPointerRaycaster.cs -- owns: casting the event pointer against world-space pointer targets -- exports: WorldPointerRaycaster -- depends: UnityEngine.EventSystems, UnityEngine.Physics, UnityEngine.Physics2D

namespace BelraLix {

	/// <summary>
	/// BaseRaycaster that casts the event pointer from this camera against the active world pointer targets
	/// (flat rects and volumes), optionally rejecting hits occluded by 2D or 3D colliders.
	/// </summary>
	[AddComponentMenu("BelraLix/Core/WorldPointerRaycaster")]
	[RequireComponent(typeof(Camera))]
	[DisallowMultipleComponent]
	public class WorldPointerRaycaster : BaseRaycaster {

		/// <summary>
		/// What, if anything, a hit is tested against for occlusion
		/// </summary>
		public enum BlockingObjects {
			/// <summary>
			/// off
			/// </summary>
			None,
			
			/// <summary>
			/// Only 2D colliders
			/// </summary>
			TwoD,
			
			/// <summary>
			/// Only 3D colliders
			/// </summary>
			ThreeD,
			
			/// <summary>
			/// Both 2D and 3D colliders
			/// </summary>
			All
		}

		/// <summary>
		/// Colliders that occlude a hit between the camera and the surface. Leave as None when a PhysicsRaycaster is
		/// also on this camera -- the distance sort already handles it.
		/// </summary>
		[Tooltip("Colliders that occlude a hit between the camera and the surface. Leave as None when a " +
		         "PhysicsRaycaster is also on this camera — the distance sort already handles it.")]
		[SerializeField]
		private BlockingObjects blockingObjects = BlockingObjects.None;

		/// <summary>
		/// Layers consulted for blocking colliders.
		/// </summary>
		[Tooltip("Layers consulted for blocking colliders.")]
		[SerializeField]
		private LayerMask blockingMask = Physics.AllLayers;

		/// <summary>
		/// Occlusion mode used by Raycast. It can be changed at runtime and takes effect on the
		/// next cast.
		/// </summary>
		public BlockingObjects Blocking  {
			get => blockingObjects;
			set => blockingObjects = value;
		}

		/// <summary>
		/// The layers consulted for blocking colliders. Mutable at runtime.
		/// </summary>
		public LayerMask BlockingMask {
			get => blockingMask;
			set => blockingMask = value;
		}

		// The camera on this object, looked up on first use.
		private Camera cachedCamera;

		/// <summary>
		/// The camera on this object; looked up again when the cached one is missing or destroyed.
		/// </summary>
		public override Camera eventCamera => cachedCamera != null ? cachedCamera : (cachedCamera = GetComponent<Camera>());
		
		/// <summary>
		/// Appends one result per target that passes visibility, plane or volume hit, reach and
		/// occlusion tests. Sorting is left to the EventSystem.
		/// </summary>
		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) {
			
			Camera camera = eventCamera;
			// With no camera, or when the pointer cannot be turned into a ray from this camera,
			// nothing is appended.
			if (camera == null || !CameraPointerRay.TryCast(camera, eventData, out var ray)) {
				return;
			}

			Ray worldRay = ray.Ray;
			IReadOnlyList<IWorldPointerTarget> targets = WorldPointerTargets.Active;
			
			for (int index = 0; index < targets.Count; index++) {
				IWorldPointerTarget target = targets[index];
				if (target is null || !target.RaycastTarget || !target.IsVisible) continue;
				if (!TryHit(target, worldRay, out Vector3 point, out float distance, out Vector3 normal)) continue;
				
				// Reach is checked only after the hit, because the distance along the ray is known
				// only then.
				if (distance > ray.Reach) continue;

				// The hit distance bounds the occlusion query, so colliders behind the surface
				// never block it.
				if (blockingObjects != BlockingObjects.None && IsOccluded(worldRay, distance)) continue;

				// The list may already hold results from other raycasters, so index counts those
				// as well.
				resultAppendList.Add(new RaycastResult {
					gameObject = target.HitObject,
					module = this,
					distance = distance,
					worldPosition = point,
					worldNormal = normal,
					screenPosition = ray.ScreenPositionOf(point),
					displayIndex = ray.Display,
					sortingLayer = target.SortingLayerID,
					sortingOrder = target.SortingOrder,
					depth = 0,
					index = resultAppendList.Count
				});
			}
		}

		/// <summary>
		/// Intersects the ray with a volume target, or with the plane of a rect target whose
		/// <see cref="Transform.forward">forward</see> is taken as the surface normal.
		/// </summary>
		private static bool TryHit(IWorldPointerTarget target, Ray ray, out Vector3 point, out float distance,
		                           out Vector3 normal) {
			// C# requires every out parameter to be assigned on every return path, including the
			// early false returns.
			point = default;
			distance = 0f;
			normal = default;

			if (target is IWorldPointerVolume volume) {
				if (!volume.Raycast(ray, out distance, out normal)) return false;
				point = ray.GetPoint(distance);
				return true;
			}

			RectTransform rect = target.Rect;
			if (rect == null) return false;

			// The normal is the rect's forward whichever side the ray arrives from. It is not
			// flipped toward the camera.
			Vector3 planeNormal = rect.forward;
			normal = planeNormal;

			float denom = Vector3.Dot(ray.direction, planeNormal);
			// A ray nearly parallel to the plane has no usable intersection, and dividing by the
			// tiny denom would blow up.
			if (Mathf.Abs(denom) < 1e-6f) return false;

			// Example: origin (0,0,-10), direction (0,0,1), rect at the origin facing (0,0,1).
			// Then denom is 1 and t is 10.
			float t = Vector3.Dot(rect.position - ray.origin, planeNormal) / denom;
			// A plane at or behind the ray origin is not hit.
			if (t <= 0f) return false;

			point = ray.origin + ray.direction * t;

			// The point lies on the plane, so local z is dropped and only x,y are tested against
			// the rect. The target's own IsHitAt test follows.
			Vector3 local = rect.InverseTransformPoint(point);
			var local2 = new Vector2(local.x, local.y);
			if (!rect.rect.Contains(local2)) return false;
			if (!target.IsHitAt(local2)) return false;

			distance = t;
			return true;
		}

		/// <summary>
		/// Whether something closer than <paramref name="distance"/> occludes the hit. 2D and 3D are both consulted when
		/// both modes are selected -- either one winning is occlusion.
		/// </summary>
		private bool IsOccluded(Ray ray, float distance) {
			if (blockingObjects == BlockingObjects.ThreeD || blockingObjects == BlockingObjects.All) {
				Scene scene = gameObject.scene;
				PhysicsScene physicsScene = scene.GetPhysicsScene();
				
				// Triggers are ignored. Only colliders in this object's physics scene can block.
				if (physicsScene.Raycast(ray.origin, ray.direction, out RaycastHit hit3d, distance, blockingMask,
				                 QueryTriggerInteraction.Ignore) && hit3d.distance < distance - 1e-4f) {
					return true;
				}
			}

			if (blockingObjects == BlockingObjects.TwoD || blockingObjects == BlockingObjects.All) {
				PhysicsScene2D physicsScene2D = gameObject.scene.GetPhysicsScene2D();
				
				// A miss returns a result whose collider is null. The 1e-4 margin keeps a collider
				// lying on the surface itself from occluding it.
				RaycastHit2D hit2d = physicsScene2D.GetRayIntersection(ray, distance, blockingMask);
				if (hit2d.collider != null && hit2d.distance < distance - 1e-4f) {
					return true;
				}
			}

			return false;
		}
	}
}
