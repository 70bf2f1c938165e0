using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;

namespace BelraLix
{
	/// <summary>
	/// A raycast aimed from a camera by a pointer: the pointer's position through the camera, or the device's own
	/// position and orientation for a tracked pointer. Shared by the raycasters that hit scene geometry, so each of
	/// them answers a pointer the same way.
	/// </summary>
	internal readonly struct CameraPointerRay
	{
		public readonly Ray Ray;
		public readonly float Reach;
		public readonly int Display;
		private readonly Camera camera;
		private readonly Vector2 screenPosition;
		private readonly bool tracked;

		private CameraPointerRay(Ray ray, float reach, int display, Camera camera, Vector2 screenPosition, bool tracked)
		{
			Ray = ray;
			Reach = reach;
			Display = display;
			this.camera = camera;
			this.screenPosition = screenPosition;
			this.tracked = tracked;
		}

		public static bool TryCast(Camera camera, PointerEventData eventData, out CameraPointerRay cast)
		{
			var display = camera.targetDisplay;
			// A tracked pointer casts from the device pose with unlimited reach, ignoring the
			// camera's viewport.
			if (eventData is ExtendedPointerEventData { pointerType: UIPointerType.Tracked } tracked)
			{
				cast = new CameraPointerRay(new Ray(tracked.trackedDevicePosition, tracked.trackedDeviceOrientation * Vector3.forward),
					float.PositiveInfinity, display, camera, eventData.position, true);
				return true;
			}
			var position = BelraLixRaycaster.EventPosition(eventData);
			// The z of the event position is compared with the camera's target display. A pointer
			// on another display, or outside the camera's pixel rect, gives no cast.
			if ((int)position.z != display || !camera.pixelRect.Contains(position))
			{
				cast = default;
				return false;
			}
			var ray = camera.ScreenPointToRay(position);
			var facing = Vector3.Dot(ray.direction, camera.transform.forward);
			// The clip depth is stretched for oblique rays: near 0.3 and far 100.3 with facing 0.5
			// give a reach of 200. A ray perpendicular to the view gets unlimited reach.
			var reach = Mathf.Approximately(0f, facing) ? float.PositiveInfinity : Mathf.Abs((camera.farClipPlane - camera.nearClipPlane) / facing);
			cast = new CameraPointerRay(ray, reach, display, camera, eventData.position, false);
			return true;
		}

		/// <summary>
		/// Tracked pointers project the hit point to the screen. Screen pointers report the
		/// pointer's own position.
		/// </summary>
		public Vector2 ScreenPositionOf(Vector3 point) => tracked ? (Vector2)camera.WorldToScreenPoint(point) : screenPosition;
	}
}
