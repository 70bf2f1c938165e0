using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace BelraLix
{
   /// <summary>
   /// Up/down/left/right directional navigation between visible interactables.
   /// 
   /// Registered interactables and Unity's active <see cref="Selectable"/>s are both candidates.
   /// Scoring a direction here is plain vector math on screen rects. Tab traverses in hierarchy
   /// order, and Home, End, Page Up and Page Down are handed to the focused interactable.
   /// </summary>
   public static class FocusNavigation
   {
      /// <summary>
      /// Raised through <see cref="RaiseUnhandledCancel"/> when a cancel is left unhandled.
      /// Components that drive the framework's own input subscribe here to act on cancel and back.
      /// </summary>
      public static event Action<BaseEventData> UnhandledCancel;

      /// <summary>
      /// Raised whenever the currently focused object changes, including to <see langword="null"/>.
      /// Reading <see cref="FocusNavigation"/> from inside the callback reflects the new focus.
      /// Nothing polls while this has no subscribers.
      /// </summary>
      public static event Action<GameObject> FocusChanged
      {
         add {
            // Seeded on the first subscriber so the focus already held at subscription time is not
            // reported as a change on the next update.
            if (focusChanged == null) {
               watchedFocus = CurrentFocus;
            }

            focusChanged += value;
            // The callback is cached so the same delegate can be toggled off later. Outside play
            // mode nothing is scheduled.
            CoreLoop.Updating.Toggle(ref focusTick, focusCallback ??= WatchFocus,
                                     Application.isPlaying);
         }
         remove {
            focusChanged -= value;
            // The poll stops once the last subscriber leaves.
            CoreLoop.Updating.Toggle(ref focusTick, focusCallback,
                                     focusChanged != null && Application.isPlaying);
         }
      }

      /// <summary>
      /// Whether focus was last moved by keys or a controller rather than by a pointer. Key
      /// navigation sets it; pointer input clears it.
      /// </summary>
      public static bool KeyModality { get; private set; }

      #region Scope
      // An entered root restricts directional navigation, traversal and the reading surface to
      // its own hierarchy.
      static readonly List<Transform> scopes = new List<Transform>();

      /// <summary>
      /// The innermost root being navigated, or <see langword="null"/> when no scope has been
      /// entered and the whole registry is in play.
      /// </summary>
      public static Transform Scope {
         get {
            // Walks from the innermost root outward and drops destroyed roots on the way, so a
            // destroyed inner scope falls back to the root that enclosed it. Roots below the first
            // live one are left as they are.
            for (int i = scopes.Count - 1; i >= 0; i--) {
               if (scopes[i] != null) {
                  return scopes[i];
               }

               scopes.RemoveAt(i);
            }

            return null;
         }
      }

      /// <summary>Restricts navigation and the reading surface to the given root's hierarchy.</summary>
      /// <remarks>
      /// Stacks, so a root can be entered inside the root it came from.
      /// </remarks>
      public static void EnterScope(Transform root) {
         if (root == null)
            throw new ArgumentNullException(nameof(root));

         // Removing first keeps each root listed once, and re-entering a listed root makes it
         // innermost again: with scopes A then B, entering A leaves B then A.
         scopes.Remove(root);
         scopes.Add(root);
         ScreenReader.MarkStructureChanged();
      }

      /// <summary>Removes one root's restriction.</summary>
      public static void ExitScope(Transform root) {
         // Exiting a root that was never entered leaves the stack unchanged, but the reading
         // surface is still told the structure changed.
         scopes.Remove(root);
         ScreenReader.MarkStructureChanged();
      }

      static readonly List<Interactable> interactables = new List<Interactable>();
      static readonly List<GameObject> candidates = new List<GameObject>();
      static readonly Vector3[] corners = new Vector3[4];
      /// <summary>
      /// Grown on demand to the next power of two and never shrunk.
      /// </summary>
      static Selectable[] selectables = new Selectable[32];

      /// <summary>Whether the target lies inside the current scope, or no scope is entered.</summary>
      public static bool InScope(Transform target) {
         var scope = Scope;
         return scope == null || target.IsChildOf(scope);
      }

      /// <summary>
      /// Whether focus may land on this target: active, in scope, inside the event's player root
      /// and navigable.
      /// </summary>
      public static bool CanLand(GameObject target, BaseEventData eventData = null) {
         if (target == null || !target.activeInHierarchy || !InScope(target.transform)
             || !InPlayerRoot(target.transform, eventData))
            return false;

         // When an Interactable is present it alone decides, even if the object also carries a
         // Selectable.
         if (target.TryGetComponent(out Interactable interactable))
            return interactable.IsNavigable;

         return target.TryGetComponent(out Selectable selectable) && selectable.IsInteractable()
                && selectable.navigation.mode != Navigation.Mode.None;
      }

      static Transform PlayerRoot(BaseEventData eventData) {
         // With no event data, or an input module of another type, there is no player root and
         // nothing is filtered by it.
         var module = eventData?.currentInputModule as BelraLixInputModule;
         return module is null ? null : module.PlayerRoot;
      }

      static bool InPlayerRoot(Transform target, BaseEventData eventData) {
         var module = eventData?.currentInputModule as BelraLixInputModule;
         return module is null || module.InPlayerRoot(target);
      }
      #endregion

      #region Registry
      internal static IReadOnlyList<Interactable> Interactables => interactables;

      internal static void Register(Interactable interactable) {
         interactables.Add(interactable);
         ScreenReader.MarkStructureChanged();
         // Started on registration. ReadKeys stops itself once the registry is empty, so
         // Unregister leaves the tick alone.
         if (Application.isPlaying)
            CoreLoop.Updating.Toggle(ref keyTick, keyCallback ??= ReadKeys, true);
      }

      internal static void Unregister(Interactable interactable) {
         interactables.Remove(interactable);
         ScreenReader.MarkStructureChanged();
      }
      #endregion

      #region Selection
      /// <summary>Selects the target through the framework.</summary>
      /// <remarks>
      /// While the event system is already selecting, the target is selected on the following
      /// update instead.
      /// </remarks>
      public static void Select(GameObject target) {
         var eventSystem = EventSystem.current;
         if (eventSystem == null)
            return;

         // The event system refuses a selection made while it is already selecting, so the request
         // is deferred. A later request in the same frame replaces the earlier one.
         if (eventSystem.alreadySelecting) {
            pendingTarget = target;
            CoreLoop.Updating.Toggle(ref pendingTick, pendingCallback ??= SelectPending, true);
            return;
         }

         if (target != null && target.TryGetComponent(out Interactable interactable)) {
            interactable.Focus();
            return;
         }

         eventSystem.SetSelectedGameObject(target);
      }

      static GameObject pendingTarget;
      static TickHandle pendingTick;
      static Action pendingCallback;

      static void SelectPending() {
         // One-shot: the tick is disarmed before selecting, so a deferral made during this
         // selection can arm it again.
         CoreLoop.Updating.Toggle(ref pendingTick, pendingCallback, false);
         var target = pendingTarget;
         pendingTarget = null;
         // A target that existed but was destroyed before this update is dropped. An explicit null
         // request still clears the selection.
         if (target is not null && target == null) {
            return;
         }

         Select(target);
      }

      /// <summary>
      /// Reports focus transitions to subscribers. <see cref="EventSystem"/> exposes no focus
      /// event, so this poll is the least invasive way to observe its selection. It compares
      /// object identity rather than Unity's equality, so a focus whose object died is reported
      /// once as <see langword="null"/>.
      /// </summary>
      static GameObject watchedFocus;
      static TickHandle focusTick;
      static Action focusCallback;
      static Action<GameObject> focusChanged;

      static GameObject CurrentFocus {
         get {
            var eventSystem = EventSystem.current;
            // A destroyed selection becomes a true null, so the identity comparison in WatchFocus
            // sees one stable value.
            return eventSystem != null && eventSystem.currentSelectedGameObject != null
                    ? eventSystem.currentSelectedGameObject : null;
         }
      }

      static void WatchFocus() {
         // Leaving play mode stops the poll instead of reporting edit-time selection.
         if (!Application.isPlaying) {
            CoreLoop.Updating.Remove(ref focusTick);
            return;
         }

         var focus = CurrentFocus;
         if (ReferenceEquals(focus, watchedFocus))
            return;

         // Raised in the new state.
         watchedFocus = focus;
         focusChanged?.Invoke(focus);
      }
      #endregion

      #region Key modality
      /// <summary>Set when a component's keyboard handling does its own work.</summary>
      static bool actionKeysClaimed;

      /// <summary>Marks the pending action keys as taken by a component.</summary>
      internal static void ClaimActionKeys() => actionKeysClaimed = true;

      /// <summary>Returns and clears the claim on the pending action keys.</summary>
      internal static bool TakeActionKeyClaim() {
         // Reading the claim clears it, so each claim answers one query.
         var result = actionKeysClaimed;
         actionKeysClaimed = false;
         return result;
      }
      #endregion

      #region Jump keys
      /// <summary>
      /// The first repeat comes half a second after the press, then one every tenth of a second. A
      /// press at 0 s repeats at 0.5, 0.6 and 0.7 s while the key is held.
      /// </summary>
      const float PageRepeatDelay = 0.5f;
      const float PageRepeatInterval = 0.1f;

      static GameObject startingPoint;
      static TickHandle keyTick;
      static Action keyCallback;
      static KeyCode heldPage;
      static float nextPageTime;

      /// <summary>Reads keys while there is something to navigate.</summary>
      [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
      static void ReadKeysWhilePlaying() {
         // Focus keys reference loaded objects, so none survive a session boundary.
         startingPoint = null;
         watchedFocus = null;
         actionKeysClaimed = false;
         heldPage = KeyCode.None;
         // Each tick is re-armed only if it has work: key reading when interactables are
         // registered, the focus poll when there are subscribers.
         CoreLoop.Updating.Toggle(ref keyTick, keyCallback ??= ReadKeys,
                                  interactables.Count != 0);
         CoreLoop.Updating.Toggle(ref focusTick, focusCallback ??= WatchFocus,
                                  focusChanged != null);
      }

      static void ReadKeys() {
         // Removes itself. Register re-arms it.
         if (!Application.isPlaying || interactables.Count == 0) {
            CoreLoop.Updating.Remove(ref keyTick);
            return;
         }

         var eventSystem = EventSystem.current;
         if (eventSystem == null)
            return;

         var focused = eventSystem.currentSelectedGameObject;
         // Remembered while the focus is real, so Tab can continue from it once the selection
         // is lost.
         if (focused != null)
            startingPoint = focused;

         // A suppressed input module must neither observe nor consume jump keys.
         if (!eventSystem.sendNavigationEvents)
            return;

         // Tab needs no focus, so it can enter a menu where nothing is selected. Jump keys need a
         // focused Interactable. JumpPressed is skipped when Tab fires or nothing is focused, so
         // the page repeat state only advances while something is focused.
         bool tab = TabPressed(out bool backward);
         var key = JumpKey.Home;
         Interactable interactable = null;
         if (!tab && (focused == null || !JumpPressed(out key)
                      || !focused.TryGetComponent(out interactable)))
            return;

         // One event data object is shared, so a handler that uses it cancels both Tab and the
         // jump.
         var eventData = new BaseEventData(eventSystem);
         if (focused != null) {
            // The focused object's updateSelected handlers see the keys first and may use them.
            ExecuteEvents.Execute(focused, eventData, ExecuteEvents.updateSelectedHandler);
            if (eventData.used)
               return;
         }

         if (!tab) {
            interactable.Jump(key, eventData);
            return;
         }

         // A menu often starts with nothing selected; when the remembered point leads nowhere,
         // enter the first stop instead.
         if (!Traverse(startingPoint, backward, eventData) && focused == null)
            Traverse(null, backward, eventData);
      }

      static bool TabPressed(out bool backward) {
         backward = false;
         // Tab pressed with Ctrl, Alt or Command is ignored.
         if (!InputUtils.GetKeyDown(KeyCode.Tab) || ModifierHeld())
            return false;

         backward = Held(KeyCode.LeftShift, KeyCode.RightShift);
         return true;
      }

      static bool JumpPressed(out JumpKey key) {
         key = JumpKey.Home;
         // Only one key counts per frame, in this priority order. A fresh Page press restarts the
         // repeat delay.
         if (InputUtils.GetKeyDown(KeyCode.Home))
            key = JumpKey.Home;
         else if (InputUtils.GetKeyDown(KeyCode.End))
            key = JumpKey.End;
         else if (InputUtils.GetKeyDown(KeyCode.PageUp))
            key = HoldPage(KeyCode.PageUp);
         else if (InputUtils.GetKeyDown(KeyCode.PageDown))
            key = HoldPage(KeyCode.PageDown);
         else if (PageRepeats())
            key = heldPage == KeyCode.PageUp ? JumpKey.PageUp : JumpKey.PageDown;
         else
            return false;

         // Checked after the key is detected, so a modified Page press still starts the repeat
         // timer but produces no jump.
         return !ModifierHeld();
      }

      static JumpKey HoldPage(KeyCode page) {
         heldPage = page;
         nextPageTime = Time.unscaledTime + PageRepeatDelay;
         return page == KeyCode.PageUp ? JumpKey.PageUp : JumpKey.PageDown;
      }

      static bool PageRepeats() {
         if (heldPage == KeyCode.None)
            return false;

         // Releasing the held page key ends the repeat.
         if (!InputUtils.GetKey(heldPage)) {
            heldPage = KeyCode.None;
            return false;
         }

         // Unscaled time keeps repeats running while the time scale is zero.
         if (Time.unscaledTime < nextPageTime)
            return false;

         // The next repeat is timed from now, not from when it was due, so a slow frame delays
         // later repeats instead of bunching them.
         nextPageTime = Time.unscaledTime + PageRepeatInterval;
         return true;
      }

      static bool ModifierHeld() => Held(KeyCode.LeftControl, KeyCode.RightControl)
                                    || Held(KeyCode.LeftAlt, KeyCode.RightAlt)
                                    || Held(KeyCode.LeftCommand, KeyCode.RightCommand);

      static bool Held(KeyCode left, KeyCode right) => InputUtils.GetKey(left) || InputUtils.GetKey(right);
      #endregion

      /// <summary>Marks focus as moved by keys.</summary>
      internal static void NoteKeys() => KeyModality = true;

      /// <summary>Keyboard or controller repeat navigation that marks focus as key navigation.</summary>
      public static bool Navigate(GameObject from, AxisEventData eventData) {
         // Marked even when no target is found.
         KeyModality = true;

         // The player root of the event's input module limits the candidates.
         var target = Find(from, eventData.moveDir, PlayerRoot(eventData));
         if (target == null)
            return false;

         eventData.selectedObject = target;
         return true;
      }

      /// <summary>Raises <see cref="UnhandledCancel"/> and records keyboard navigation.</summary>
      public static void RaiseUnhandledCancel(BaseEventData eventData) {
         KeyModality = true;
         UnhandledCancel?.Invoke(eventData);
      }

      /// <summary>Clears key focus for pointer and hover navigation.</summary>
      internal static void NotePointer() => KeyModality = false;

      /// <summary>
      /// The nearest navigable object from the given one in the given direction, or
      /// <see langword="null"/> when there is none.
      /// </summary>
      public static GameObject Find(GameObject from, MoveDirection direction) => Find(from, direction, null);

      static GameObject Find(GameObject from, MoveDirection direction, Transform root) {
         if (from == null || direction == MoveDirection.None || !TryScreenRect(from.transform as RectTransform, out var origin))
            return null;

         // When the source lies outside the scope, the scope is ignored, so focus that is already
         // outside can still move.
         var scope = Scope;
         if (scope != null && !from.transform.IsChildOf(scope))
            scope = null;

         // The candidates buffer is shared. It is filled and cleared within this call, so the call
         // must not be reentered.
         CollectCandidates(root);

         GameObject best = null;
         var bestDistance = float.PositiveInfinity;
         // Ties keep the earlier candidate, and registered interactables are collected before
         // selectables.
         for (int i = 0; i < candidates.Count; i++)
            Consider(candidates[i], from, in origin, direction, scope, ref best, ref bestDistance);
         candidates.Clear();
         return best;
      }

      /// <summary>
      /// The next tab stop in hierarchy order after the given object, wrapping around when none
      /// follows. With no source, the first stop in order.
      /// </summary>
      internal static GameObject FindInOrder(GameObject from, bool backward, Transform root) {
         var scope = Scope;
         if (scope != null && from != null && !from.transform.IsChildOf(scope))
            scope = null;

         var boundary = from != null ? from.transform : null;
         var step = backward ? -1 : 1;

         // The tab stop filter applies only to interactables. Every interactable selectable counts
         // as a stop.
         CollectCandidates(root, true);

         GameObject within = null;
         GameObject wrapped = null;
         for (int i = 0; i < candidates.Count; i++) {
            var candidate = candidates[i];
            var current = candidate.transform;
            if (candidate == from || (scope != null && !current.IsChildOf(scope)))
               continue;

            // Tracks the first stop in travel order: the earliest going forward, the latest going
            // backward.
            if (wrapped == null || step * Order(current, wrapped.transform) < 0)
               wrapped = candidate;

            // Tracks the closest stop past the source in travel order. With stops A, B and C going
            // forward, starting from B gives C, and starting from C leaves this null so A is
            // returned.
            if (boundary != null && step * Order(boundary, current) < 0 && (within == null || step * Order(current, within.transform) < 0))
               within = candidate;
         }

         candidates.Clear();
         // With no source, nothing lies past a boundary, so the first stop is returned. If the
         // source is the only stop, the result is null.
         return within != null ? within : wrapped;
      }

      /// <summary>Moves focus in hierarchy order while the event system sends navigation events.</summary>
      internal static bool Traverse(GameObject from, bool backward, BaseEventData eventData) {
         var eventSystem = EventSystem.current;
         return eventSystem != null
                && eventSystem.sendNavigationEvents
                && MoveInOrder(from, backward, eventData);
      }

      /// <summary>Moves focus to the next tab stop in hierarchy order as key navigation.</summary>
      internal static bool MoveInOrder(GameObject from, bool backward, BaseEventData eventData) {
         KeyModality = true;
         var target = FindInOrder(from, backward, PlayerRoot(eventData));
         if (target == null)
            return false;

         eventData.selectedObject = target;
         return true;
      }

      /// <summary>
      /// Gathers navigable interactables and interactable selectables, optionally only tab stops
      /// and only within the given root.
      /// </summary>
      static void CollectCandidates(Transform root, bool tabStops = false) {
         for (int i = 0; i < interactables.Count; i++) {
            if (interactables[i].IsNavigable) {
               var structural = !tabStops || interactables[i].TabStop;
               var inScope = root == null || interactables[i].transform.IsChildOf(root);
               if (structural && inScope)
                  candidates.Add(interactables[i].gameObject);
            }
         }

         var current = CurrentSelectables();
         foreach (var selectable in current) {
            if (selectable.navigation.mode != Navigation.Mode.None && selectable.IsInteractable()) {
               var inScope = root == null || selectable.transform.IsChildOf(root);
               if (inScope)
                  candidates.Add(selectable.gameObject);
            }
         }

         // Clearing the span nulls the used slots, so the reused buffer holds no selectable
         // references between calls.
         current.Clear();
      }

      /// <summary>The active selectables, copied into a reused buffer.</summary>
      internal static Span<Selectable> CurrentSelectables() {
         var count = Selectable.allSelectableCount;
         // For example, 33 active selectables grow a 32-slot buffer to 64.
         if (selectables.Length < count)
            selectables = new Selectable[Mathf.NextPowerOfTwo(count)];

         // The span covers only the number actually copied.
         return selectables.AsSpan(0, Selectable.AllSelectablesNoAlloc(selectables));
      }

      /// <summary>
      /// Hierarchy order between two objects: negative when the first comes before the second,
      /// positive when after.
      /// </summary>
      internal static int Order(Transform a, Transform b) {
         if (a == b)
            return 0;

         var depthA = Depth(a);
         var depthB = Depth(b);
         var walkA = a;
         var walkB = b;
         // Lifts the deeper side until both are at the same depth.
         for (int i = depthA; i > depthB; i--)
            walkA = walkA.parent;
         for (int i = depthB; i > depthA; i--)
            walkB = walkB.parent;

         // One is an ancestor of the other; the descendant comes after it.
         if (walkA == walkB)
            return depthA >= depthB ? 1 : -1;

         // Climbs both together until they share a parent.
         while (walkA.parent != walkB.parent) {
            walkA = walkA.parent;
            walkB = walkB.parent;
         }

         // Siblings compare by sibling index: a second child against a fifth child gives 1 - 4 =
         // -3.
         if (walkA.parent != null)
            return walkA.GetSiblingIndex() - walkB.GetSiblingIndex();

         // Scene roots compare by root order within one scene and by scene index across scenes.
         var sceneA = walkA.gameObject.scene;
         var sceneB = walkB.gameObject.scene;
         return sceneA == sceneB ? walkA.GetSiblingIndex() - walkB.GetSiblingIndex()
                                 : SceneIndex(sceneA) - SceneIndex(sceneB);
      }

      /// <summary>Chain length to an unparented root.</summary>
      static int Depth(Transform transform) {
         var depth = 0;
         for (var parent = transform.parent; parent != null; parent = parent.parent)
            depth++;
         return depth;
      }

      static int SceneIndex(Scene scene) {
         var count = SceneManager.sceneCount;
         for (int i = 0; i < count; i++)
            if (SceneManager.GetSceneAt(i) == scene)
               return i;

         // A scene not among the loaded scenes sorts after all of them.
         return count;
      }

      /// <summary>
      /// The closest of the objects found in each of the four directions from the given one.
      /// </summary>
      internal static GameObject FindNearest(GameObject from) {
         if (from == null || !TryScreenRect(from.transform as RectTransform, out var originRect))
            return null;

         GameObject best = null;
         var bestDistance = float.PositiveInfinity;
         // Covers Left, Up, Right and Down, which relies on those values being contiguous in
         // MoveDirection. The four winners are ranked by squared center distance, not by the
         // weighted score, and ties keep the earlier direction.
         for (MoveDirection direction = MoveDirection.Left; direction <= MoveDirection.Down; direction++) {
            var candidate = Find(from, direction, null);
            if (candidate == null || !TryScreenRect(candidate.transform as RectTransform, out var candidateRect))
               continue;

            var distance = (candidateRect.center - originRect.center).sqrMagnitude;
            if (distance < bestDistance) {
               best = candidate;
               bestDistance = distance;
            }
         }

         return best;
      }

      static void Consider(GameObject candidate, GameObject from, in Rect origin, MoveDirection direction,
                           Transform scope, ref GameObject best, ref float bestDistance) {
         // The strict comparison keeps the earlier candidate on ties.
         if (candidate == from || (scope != null && !candidate.transform.IsChildOf(scope))
             || !TryScreenRect(candidate.transform as RectTransform, out var rect)
             || !TryDistance(in origin, in rect, direction, out var distance) || distance >= bestDistance)
            return;

         best = candidate;
         bestDistance = distance;
      }

      /// <summary>The screen bounds of a rect's focus area, or false when there is no rect.</summary>
      internal static bool TryScreenRect(RectTransform rect, out Rect screen) {
         screen = default;
         if (rect == null)
            return false;

         // An explicit focus projection wins over the rect's own bounds.
         var canvas = rect.GetComponentInParent<Canvas>();
         // With no canvas or no event camera, the camera is null, and world positions then map to
         // screen positions as on an overlay canvas.
         var camera = canvas != null ? BelraLixRaycaster.EventCameraOf(canvas.rootCanvas) : null;
         Rect bounds = rect.TryGetComponent(out IFocusBounds explicitBounds)
            ? explicitBounds.FocusBounds : rect.rect;
         // All four corners are projected because rotation or scale can skew the rect. The result
         // is their axis-aligned bounding box.
         corners[0] = rect.TransformPoint(new(bounds.xMin, bounds.yMin));
         corners[1] = rect.TransformPoint(new(bounds.xMin, bounds.yMax));
         corners[2] = rect.TransformPoint(new(bounds.xMax, bounds.yMax));
         corners[3] = rect.TransformPoint(new(bounds.xMax, bounds.yMin));

         // Starts from the extremes so the first corner sets both bounds.
         var min = new Vector2(float.MaxValue, float.MaxValue);
         var max = new Vector2(float.MinValue, float.MinValue);
         for (int i = 0; i < 4; i++) {
            var screenPoint = RectTransformUtility.WorldToScreenPoint(camera, corners[i]);
            min = Vector2.Min(min, screenPoint);
            max = Vector2.Max(max, screenPoint);
         }

         screen = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
         return true;
      }

      // Only pixel round trip error may bridge a gap.
      const float EdgeTolerance = 0.5f;

      /// <summary>
      /// Weighted distance from the origin to a candidate lying in the given direction, or false
      /// when the candidate is not on that side. The gap along the direction is combined with the
      /// lateral misalignment.
      /// </summary>
      static bool TryDistance(in Rect origin, in Rect candidate, MoveDirection direction, out float distance) {
         distance = 0f;
         bool horizontal = direction is MoveDirection.Left or MoveDirection.Right;

         var gap = direction switch {
            MoveDirection.Right => candidate.xMin - origin.xMax,
            MoveDirection.Left => origin.xMin - candidate.xMax,
            MoveDirection.Up => candidate.yMin - origin.yMax,
            _ => origin.yMin - candidate.yMax
         };
         // An overlap under half a pixel still counts as on the side: a gap of -0.3 passes, while
         // -0.6 rejects the candidate.
         if (gap < -EdgeTolerance)
            return false;

         // Such small overlaps count as touching.
         gap = Mathf.Max(0f, gap);
         var originStart = horizontal ? origin.yMin : origin.xMin;
         var originEnd = horizontal ? origin.yMax : origin.xMax;
         var candidateStart = horizontal ? candidate.yMin : candidate.xMin;
         var candidateEnd = horizontal ? candidate.yMax : candidate.xMax;
         // The lateral gap between the two spans across the move. At most one of misaligned and
         // overlap is nonzero.
         float misaligned = Mathf.Max(0f, Mathf.Max(originStart, candidateStart) -
                                          Mathf.Min(originEnd, candidateEnd));
         float overlap = Mathf.Max(0f, Mathf.Min(originEnd, candidateEnd) -
                                          Mathf.Max(originStart, candidateStart));

         var extent = originEnd - originStart;
         // Left and right moves penalize misalignment far more, which keeps horizontal moves
         // within a row.
         var lateralPenalty = horizontal ? 30f : 2f;

         // Moving right from x 0..100, y 0..40, a candidate at x 110..200, y 60..100 scores
         // sqrt(10² + 20²) + 20 × 30 ≈ 622.4. One at x 300..400, y 0..40 scores 200 - 5 = 195 and
         // wins. Full overlap subtracts up to 5, so scores can be negative. The extent check
         // avoids dividing by zero for a flat origin.
         distance =
            Mathf.Sqrt((gap * gap) + (misaligned * misaligned)) + (misaligned * lateralPenalty)
            - (extent > 0f ? overlap / extent * 5f : 0f);
         return true;
      }
   }
}
