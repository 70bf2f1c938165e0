/*
 * Detects, once per UI clipping pass, which masks and clip targets have moved relative to their
 * root canvas, and turns that into mask notifications and target re-culls. Watch gives each Entry
 * a slot, and that index is the same in the entries list, the TransformAccessArray and the native
 * arrays. Unwatch keeps the slots dense by swapping the last slot into the gap. Each pass, Run
 * polls first: PollJob rates every placement as Still, Shifted or Moved, and SortJob turns those
 * ratings into index lists. Run then resolves dirty top masks, makes owed deliveries and re-culls
 * the queued targets. Entries share root canvases by reference count, so each canvas's inverse is
 * computed once per pass.
 */
#nullable enable
using System;
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Jobs;
using UnityEngine.UI;

namespace BelraLix
{
    /// <summary>
    /// Remembers, for every watched mask and clip target, the placement relative to its root canvas
    /// that its clip was last computed with, and compares it against the current one in a Burst job
    /// once per clipping pass. Moved masks are told about their move; children that moved apart from
    /// their mask, or that have no mask, are re-culled with their new placement.
    /// Everything here runs on the main thread, inside Unity's clipper pass.
    /// </summary>
    internal static class CanvasClipping
    {
        /// <summary>Relative tolerance, scaled by the magnitudes of the matrices being compared.</summary>
        private const float Resolution = 9.536743e-07f;

        /// <summary>Absolute floor added to every tolerance.</summary>
        private const float Floor = 1e-06f;

        /// <summary>Nonnegative owners are Entry indices and mean that mask's own placement.</summary>
        private const int NoMask = -1;

        /// <summary>
        /// Owner value for an Entry that is itself a mask's placement. SortJob sends such entries
        /// to the moved-mask list instead of to re-culls.
        /// </summary>
        private const int IsMask = -2;

        /// <summary>
        /// MovedMaskCount and RecullCount index sortedCounts, where SortJob reports how many
        /// leading items of movedMasks and reculls are valid.
        /// </summary>
        private const int MovedMaskCount = 0;

        private const int RecullCount = 1;

        /// <summary>
        /// The single IClipper registered with Unity. Its PerformClipping is the entry point for
        /// each pass.
        /// </summary>
        private static readonly Pass pass = new Pass();
        /// <summary>
        /// Indexed by Entry.slot. Its Count is the number of live items in every slot-aligned
        /// native array.
        /// </summary>
        private static readonly List<Entry> entries = new List<Entry>();
        /// <summary>
        /// Indexed by Root.slot. Released roots leave null gaps that Acquire reuses.
        /// </summary>
        private static readonly List<Root> roots = new List<Root>();
        /// <summary>
        /// Entries waiting for Deliver. An entry may appear here more than once; only its owed flag
        /// decides whether it is still due.
        /// </summary>
        private static readonly List<Entry> owed = new List<Entry>();
        /// <summary>
        /// Entries that Poll found need a re-cull this pass. Run empties it at the end of the pass.
        /// </summary>
        private static readonly List<Entry> moved = new List<Entry>();
        /// <summary>
        /// Masks that Run calls Resolve(false) on when masksDirty is set.
        /// </summary>
        private static readonly List<BelraLixRectMask> tops = new List<BelraLixRectMask>();

        /// <summary>NaN in m00, so the first comparison reads as a move.</summary>
        private static readonly Matrix4x4 unplaced = new Matrix4x4(new Vector4(float.NaN, 0, 0, 0), Vector4.zero, Vector4.zero, Vector4.zero);

        /// <summary>Scratch for the per-tick search, cleared straight after reading.</summary>
        private static readonly List<BelraLixRectMask> maskScratch = new List<BelraLixRectMask>();
        private static readonly List<Canvas> canvasScratch = new List<Canvas>();

        /// <summary>
        /// Holds each watched transform at its entry's slot, so PollJob can read world matrices in
        /// parallel.
        /// </summary>
        private static TransformAccessArray transforms;

        /// <summary>Index-aligned with the access array and with entries.</summary>
        private static NativeArray<Matrix4x4> placements;

        /// <summary>Slot into rootInverses. Burst cannot follow a managed Canvas reference.</summary>
        private static NativeArray<int> rootSlots;

        /// <summary>NoMask, IsMask, or an Entry index.</summary>
        private static NativeArray<int> owners;

        /// <summary>
        /// Per slot, PollJob's rating for this pass. SortJob reads it, and for an owned target it
        /// also reads the owner's rating.
        /// </summary>
        private static NativeArray<Motion> motions;

        /// <summary>Change of the placement's translation in x and y, and the slack it was judged with in z.</summary>
        private static NativeArray<Vector3> shifts;

        /// <summary>inverse(canvas) per Root.</summary>
        private static NativeArray<Matrix4x4> rootInverses;

        /// <summary>
        /// movedMasks and reculls hold slot indices written by SortJob. Only the first sortedCounts
        /// items of each are meaningful.
        /// </summary>
        private static NativeArray<int> movedMasks;
        private static NativeArray<int> reculls;
        private static NativeArray<int> sortedCounts;

        /// <summary>
        /// Whether pass has been registered with ClipperRegistry. Watch registers it only on first
        /// use.
        /// </summary>
        private static bool registered;

        /// <summary>Set when the top masks must be resolved again on the next pass.</summary>
        private static bool masksDirty;

        /// <summary>Distinguishes two deliveries in one frame from one delivered twice.</summary>
        internal static int PassNumber { get; private set; }

        internal static List<BelraLixRectMask> Tops => tops;

        /// <summary>
        /// Registers the pass with Unity's clipper registry again before the scene loads, when it
        /// was registered already.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Rebind()
        {
            // Does nothing until Watch has run at least once.
            if (registered)
                ClipperRegistry.Register(pass);
        }

        /// <summary>
        /// Gives the entry the next free slot and writes placements, rootSlots and owners at that
        /// index. Throws when the entry already has a slot.
        /// </summary>
        internal static void Watch(Entry entry, Canvas rootCanvas)
        {
            if (entry.Watched)
                throw new InvalidOperationException(entry.transform.name + " is watched already.");
            // Capacity is checked before the Add, so Grow still copies exactly the old live count.
            EnsureCapacity(entries.Count + 1);
            entry.slot = entries.Count;
            entries.Add(entry);
            transforms.Add(entry.transform);
            entry.root = Acquire(rootCanvas);
            // The NaN placement makes the first PollJob comparison fail, so a new entry always
            // reports Moved on its first pass.
            placements[entry.slot] = unplaced;
            rootSlots[entry.slot] = entry.root.slot;
            // Targets start unowned and stay NoMask until Own points them at a mask's slot.
            owners[entry.slot] = entry.placedMask != null ? IsMask : NoMask;

            if (registered)
                return;
            registered = true;
            ClipperRegistry.Register(pass);
        }

        /// <summary>
        /// Removes the entry by moving the last slot into its place, so slots stay dense from zero.
        /// It does nothing for an unwatched entry. Example: with five entries, removing slot 1
        /// moves the entry at slot 4 to slot 1 in every parallel array.
        /// </summary>
        internal static void Unwatch(Entry entry)
        {
            int removed = entry.slot;
            if (removed < 0)
                return;
            entry.slot = -1;
            entry.owed = false;
            Release(entry.root);
            entry.root = null;

            int last = entries.Count - 1;
            if (removed != last)
            {
                Entry tail = entries[last];
                entries[removed] = tail;
                tail.slot = removed;
                placements[removed] = placements[last];
                rootSlots[removed] = rootSlots[last];
                owners[removed] = owners[last];
                // The moved entry's slot number has changed, and owners store mask slots by
                // number, so a moved mask is told through Reown.
                if (tail.placedMask != null)
                    tail.placedMask.Reown();
            }
            entries.RemoveAt(last);
            // RemoveAtSwapBack does the same swap on the access array, which keeps it aligned with
            // entries.
            transforms.RemoveAtSwapBack(removed);
        }

        /// <summary>
        /// Points the target's owner at the mask's slot. It uses NoMask when the mask is null or
        /// unwatched, and does nothing for an unwatched target.
        /// </summary>
        internal static void Own(Entry target, Entry mask)
        {
            if (target.Watched)
                owners[target.slot] = mask != null && mask.Watched ? mask.slot : NoMask;
        }

        /// <summary>
        /// Moves the entry to another root canvas by releasing the old Root and acquiring or
        /// sharing the new one. The old placement was relative to the other canvas, so it is reset
        /// to NaN and the next poll reports Moved.
        /// </summary>
        internal static void Reroot(Entry entry, Canvas rootCanvas)
        {
            if (!entry.Watched || ReferenceEquals(entry.root.canvas, rootCanvas))
                return;
            Release(entry.root);
            entry.root = Acquire(rootCanvas);
            rootSlots[entry.slot] = entry.root.slot;
            placements[entry.slot] = unplaced;
        }

        /// <summary>
        /// False after Watch or Reroot until a real placement is stored, and false for an unwatched
        /// entry.
        /// </summary>
        internal static bool Placed(Entry entry) => entry.slot >= 0 && !float.IsNaN(placements[entry.slot].m00);

        /// <summary>
        /// Reads the slot without checking it, so the entry must be watched.
        /// </summary>
        internal static Matrix4x4 Placement(Entry entry) => placements[entry.slot];

        /// <summary>Records the matrix the clip was actually computed with, in the order it was computed.</summary>
        internal static void Place(Entry entry, in Matrix4x4 placement) => placements[entry.slot] = placement;

        /// <summary>
        /// Queues the entry for Deliver on the next pass. Owing twice adds it twice, but Run
        /// delivers it only once because the first delivery clears the flag.
        /// </summary>
        internal static void Owe(Entry entry)
        {
            entry.owed = true;
            owed.Add(entry);
        }

        internal static void MarkMasksDirty() => masksDirty = true;

        /// <summary>The nearest active and enabled canvas on the component or above it.</summary>
        internal static Canvas CanvasAbove(Component component)
        {
            // With includeInactive false, GetComponentsInParent returns canvases on active objects
            // from the component upward, nearest first. So the first enabled one found is the
            // nearest.
            canvasScratch.Clear();
            component.GetComponentsInParent(false, canvasScratch);
            Canvas above = null;
            for (int i = 0; i < canvasScratch.Count && above == null; i++)
            {
                if (canvasScratch[i].isActiveAndEnabled)
                    above = canvasScratch[i];
            }
            canvasScratch.Clear();
            return above;
        }

        /// <summary>
        /// Finds the clipper of a clippable: the nearest clipping mask or Unity's RectMask2D,
        /// whichever lies closer to it. At most one of the two results is non-null.
        /// </summary>
        internal static void FindClipper(IClippable clippable, out BelraLixRectMask mask, out RectMask2D rectMask2D)
        {
            // When no mask is clipping, the parent search is skipped entirely.
            mask = BelraLixRectMask.ClippingCount > 0 ? NearestMask(clippable.gameObject) : null;
            rectMask2D = MaskUtilities.GetRectMaskForClippable(clippable);
            if (mask == null || rectMask2D == null)
                return;

            Transform rm2dTransform = rectMask2D.transform;
            // A RectMask2D strictly inside the mask's subtree is nearer to the clippable, so it
            // wins. Otherwise the mask wins, including when both sit on the same object.
            if (rm2dTransform != mask.transform && rm2dTransform.IsChildOf(mask.transform))
            {
                mask = null;
                return;
            }
            rectMask2D = null;
        }

        /// <summary>The nearest clipping mask, unless a RectMask2D lies between it and the clippable.</summary>
        internal static BelraLixRectMask FindMask(IClippable clippable)
        {
            if (BelraLixRectMask.ClippingCount == 0)
                return null;
            BelraLixRectMask mask = NearestMask(clippable.gameObject);
            if (mask == null)
                return null;
            RectMask2D rectMask2D = MaskUtilities.GetRectMaskForClippable(clippable);
            if (rectMask2D == null)
                return mask;
            Transform rm2dTransform = rectMask2D.transform;
            // Same nearest-wins rule as FindClipper, but only the mask is returned.
            return rm2dTransform != mask.transform && rm2dTransform.IsChildOf(mask.transform) ? null : mask;
        }

        /// <summary>
        /// The nearest clipping mask above the object, or null when a canvas overriding sorting
        /// lies between the two.
        /// </summary>
        private static BelraLixRectMask NearestMask(GameObject from)
        {
            maskScratch.Clear();
            from.GetComponentsInParent(false, maskScratch);
            BelraLixRectMask mask = null;
            // A mask on the object itself is skipped, so an object is never clipped by its own
            // mask.
            for (int i = 0; i < maskScratch.Count && mask == null; i++)
            {
                BelraLixRectMask candidate = maskScratch[i];
                if (candidate.gameObject != from && candidate.IsClipping)
                    mask = candidate;
            }
            maskScratch.Clear();
            if (mask == null)
                return null;

            canvasScratch.Clear();
            // Walks canvases from the object upward. The walk stops at the mask's own canvas or at
            // the first canvas outside the mask, so only canvases on the object or between it and
            // the mask are checked.
            from.GetComponentsInParent(false, canvasScratch);
            Transform maskTransform = mask.transform;
            for (int i = 0; i < canvasScratch.Count; i++)
            {
                Transform canvasTransform = canvasScratch[i].transform;
                if (canvasTransform == maskTransform || !canvasTransform.IsChildOf(maskTransform))
                    break;
                // A canvas with overrideSorting between the two cuts the object off from the mask.
                if (canvasScratch[i].overrideSorting)
                {
                    mask = null;
                    break;
                }
            }
            canvasScratch.Clear();
            return mask;
        }

        /// <summary>
        /// Polls for movement first, then resolves dirty masks, delivers what is owed, and re-culls
        /// every moved target at most once per pass.
        /// </summary>
        private static void Run()
        {
            // A new pass number lets Entry.delivered tell this pass apart from earlier ones.
            ++PassNumber;
            // Polling comes first, so resolving, delivering and re-culling all see this pass's
            // placements.
            Poll();

            if (masksDirty)
            {
                // The flag is cleared before resolving. If a Resolve marks masks dirty again, that
                // is handled on the next pass rather than lost.
                masksDirty = false;
                for (int i = 0; i < tops.Count; i++)
                    tops[i].Resolve(false);
            }

            // Count is read again on each iteration, so entries owed during a Deliver are still
            // delivered in this loop.
            for (int i = 0; i < owed.Count; i++)
            {
                Entry entry = owed[i];
                // Skips duplicate entries already delivered in this loop, and entries whose flag
                // Unwatch cleared.
                if (!entry.owed)
                    continue;
                entry.owed = false;
                entry.mask.Deliver(entry);
            }
            owed.Clear();

            for (int i = 0; i < moved.Count; i++)
            {
                Entry entry = moved[i];
                // Skips mask placements, entries unwatched after polling, and entries whose
                // delivered already equals this pass number.
                if (entry.target == null || !entry.Watched || entry.delivered == PassNumber)
                    continue;
                entry.delivered = PassNumber;
                // Re-culls with the placement that PollJob has just stored.
                entry.target.Recull(placements[entry.slot]);
            }
            moved.Clear();
        }

        /// <summary>
        /// Recomputes every tracked canvas's inverse, classifies every entry's placement against the
        /// remembered one, and folds the result into moved masks and targets to re-cull.
        /// Only NativeArrays, TransformAccessArray and the jobs' Execute cross into Burst.
        /// </summary>
        private static void Poll()
        {
            // With no entries the jobs are skipped; the native arrays may not even exist yet.
            int count = entries.Count;
            if (count == 0)
                return;

            // Inverses are refreshed on the main thread because Burst cannot read a Canvas. Null
            // gaps keep their old values.
            for (int i = 0; i < roots.Count; i++)
            {
                Root root = roots[i];
                if (root != null)
                    rootInverses[i] = root.canvas.transform.worldToLocalMatrix;
            }

            // Runs synchronously. RunReadOnly only reads the transforms, while the job writes
            // placements for entries that moved.
            new PollJob
            {
                rootInverses = rootInverses,
                rootSlots = rootSlots,
                placements = placements,
                motions = motions,
                shifts = shifts
            }.RunReadOnly(transforms);

            // Runs after PollJob because an owned target is judged against its mask's motion and
            // shift.
            new SortJob
            {
                count = count,
                owners = owners,
                motions = motions,
                shifts = shifts,
                masks = movedMasks,
                reculls = reculls,
                counts = sortedCounts
            }.Run();

            // Each moved mask is told whether only its translation changed, and by how much.
            for (int i = 0; i < sortedCounts[MovedMaskCount]; i++)
            {
                int index = movedMasks[i];
                entries[index].placedMask.PlacementMoved(motions[index] == Motion.Shifted, shifts[index]);
            }
            // Targets are only queued here; Run re-culls them after the owed deliveries.
            for (int i = 0; i < sortedCounts[RecullCount]; i++)
                moved.Add(entries[reculls[i]]);
        }

        /// <summary>
        /// Returns the Root for the canvas. It adds a user to an existing Root, or creates a new
        /// one in the first null slot or at the end.
        /// </summary>
        private static Root Acquire(Canvas canvas)
        {
            for (int i = 0; i < roots.Count; i++)
            {
                Root root = roots[i];
                if (root != null && ReferenceEquals(root.canvas, canvas))
                {
                    ++root.users;
                    return root;
                }
            }
            int slot = roots.IndexOf(null);
            if (slot < 0)
            {
                slot = roots.Count;
                roots.Add(null);
            }
            Root fresh = new Root { canvas = canvas, slot = slot, users = 1 };
            roots[slot] = fresh;

            // rootInverses grows to a power of two, at least four, zero-filled, with the old
            // values copied. Example: a fifth root takes slot 4, so the array grows to
            // NextPowerOfTwo(5) = 8.
            if (!rootInverses.IsCreated || rootInverses.Length <= slot)
            {
                NativeArray<Matrix4x4> grown = new NativeArray<Matrix4x4>(
                    Mathf.Max(4, Mathf.NextPowerOfTwo(slot + 1)),
                    Allocator.Persistent,
                    NativeArrayOptions.ClearMemory);
                if (rootInverses.IsCreated)
                {
                    NativeArray<Matrix4x4>.Copy(rootInverses, grown, rootInverses.Length);
                    rootInverses.Dispose();
                }
                rootInverses = grown;
            }
            return fresh;
        }

        /// <summary>
        /// Drops one user. The last release frees the slot so Acquire can reuse it.
        /// </summary>
        private static void Release(Root root)
        {
            if (--root.users > 0)
                return;
            roots[root.slot] = null;
            root.canvas = null;
        }

        /// <summary>
        /// Makes every slot-aligned array hold at least required items. The first call allocates at
        /// least 64; later growth goes to the next power of two, so required 65 on 64 slots gives
        /// 128. sortedCounts keeps its two items, and rootInverses grows in Acquire.
        /// </summary>
        private static void EnsureCapacity(int required)
        {
            if (!placements.IsCreated)
            {
                int capacity = Mathf.Max(64, Mathf.NextPowerOfTwo(required));
                transforms = new TransformAccessArray(capacity, -1);
                // Every item is written before it is read. Watch fills placements, rootSlots and
                // owners, and PollJob fills motions before SortJob reads them.
                placements = new NativeArray<Matrix4x4>(capacity, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
                rootSlots = new NativeArray<int>(capacity, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
                owners = new NativeArray<int>(capacity, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
                motions = new NativeArray<Motion>(capacity, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
                shifts = new NativeArray<Vector3>(capacity, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
                movedMasks = new NativeArray<int>(capacity, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
                reculls = new NativeArray<int>(capacity, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
                sortedCounts = new NativeArray<int>(2, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
                return;
            }
            if (required <= placements.Length)
                return;

            int full = Mathf.NextPowerOfTwo(required);
            placements = Grow(placements, full);
            rootSlots = Grow(rootSlots, full);
            owners = Grow(owners, full);
            motions = Grow(motions, full);
            shifts = Grow(shifts, full);
            movedMasks = Grow(movedMasks, full);
            reculls = Grow(reculls, full);
            if (transforms.capacity < full)
                transforms.capacity = full;
        }

        /// <summary>
        /// Replaces source with a longer array, copies only the first entries.Count items (the live
        /// slots) and disposes source. The rest of the new array stays uninitialized.
        /// </summary>
        private static unsafe NativeArray<T> Grow<T>(NativeArray<T> source, int length) where T : unmanaged
        {
            NativeArray<T> grown = new NativeArray<T>(length, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
            UnsafeUtility.MemCpy(
                NativeArrayUnsafeUtility.GetUnsafePtr(grown),
                NativeArrayUnsafeUtility.GetUnsafeReadOnlyPtr(source),
                (long)entries.Count * UnsafeUtility.SizeOf<T>());
            source.Dispose();
            return grown;
        }

        /// <summary>
        /// Clears every entry's slot, root and owed flag before freeing the native storage, so no
        /// entry keeps an index into freed arrays.
        /// </summary>
        private static void Dispose()
        {
            for (int i = 0; i < entries.Count; i++)
            {
                Entry entry = entries[i];
                entry.slot = -1;
                entry.root = null;
                entry.owed = false;
            }
            entries.Clear();
            roots.Clear();
            owed.Clear();
            moved.Clear();
            if (transforms.isCreated) transforms.Dispose();
            if (placements.IsCreated) placements.Dispose();
            if (rootSlots.IsCreated) rootSlots.Dispose();
            if (owners.IsCreated) owners.Dispose();
            if (motions.IsCreated) motions.Dispose();
            if (shifts.IsCreated) shifts.Dispose();
            if (rootInverses.IsCreated) rootInverses.Dispose();
            if (movedMasks.IsCreated) movedMasks.Dispose();
            if (reculls.IsCreated) reculls.Dispose();
            if (sortedCounts.IsCreated) sortedCounts.Dispose();
        }

        /// <summary>
        /// One watched transform, either a clip target or a mask's own placement, together with its
        /// slot, Root and delivery state.
        /// </summary>
        internal sealed class Entry
        {
            internal readonly Transform transform;

            /// <summary>Null when this Entry is a mask's own placement.</summary>
            internal readonly ICanvasClipTarget target;

            /// <summary>The mask itself when this Entry is its own placement.</summary>
            internal readonly BelraLixRectMask placedMask;

            internal BelraLixRectMask mask;
            internal Root root;
            internal bool owed;
            internal int maskSlot = -1;

            /// <summary>Index into the access array and into rootSlots; -1 while unwatched.</summary>
            internal int slot = -1;

            /// <summary>PassNumber it was last delivered in; -1 never.</summary>
            internal int delivered = -1;

            /// <summary>
            /// Target entry; placedMask stays null.
            /// </summary>
            internal Entry(Transform transform, ICanvasClipTarget target)
            {
                this.transform = transform;
                this.target = target;
            }

            /// <summary>
            /// Mask placement entry. target stays null, so Run never re-culls it.
            /// </summary>
            internal Entry(BelraLixRectMask mask)
            {
                this.transform = mask.transform;
                this.placedMask = mask;
            }

            internal bool Watched => slot >= 0;
        }

        /// <summary>
        /// A root canvas shared by entries. users counts Acquire calls not yet released, and slot
        /// is its index in roots and rootInverses.
        /// </summary>
        internal sealed class Root
        {
            internal Canvas canvas;
            internal int slot;
            internal int users;
        }

        /// <summary>
        /// Bridges Unity's clipper pass to Run.
        /// </summary>
        private sealed class Pass : IClipper
        {
            public void PerformClipping() => Run();
        }

        /// <summary>
        /// Computes each entry's placement relative to its root canvas, compares it with the
        /// remembered one, and keeps the new placement whenever it is not still.
        /// </summary>
        [BurstCompile]
        private struct PollJob : IJobParallelForTransform
        {
            [ReadOnly] public NativeArray<Matrix4x4> rootInverses;
            [ReadOnly] public NativeArray<int> rootSlots;
            public NativeArray<Matrix4x4> placements;
            [WriteOnly] public NativeArray<Motion> motions;
            [WriteOnly] public NativeArray<Vector3> shifts;

            /// <summary>
            /// index is the entry's slot, which is the same in every array given to the job.
            /// </summary>
            public void Execute(int index, TransformAccess transform)
            {
                Matrix4x4 rootInverse = rootInverses[rootSlots[index]];
                Matrix4x4 world = transform.localToWorldMatrix;
                // Expresses the transform in its root canvas's space.
                Matrix4x4 placement = rootInverse * world;
                Matrix4x4 kept = placements[index];
                Motion motion = Compare(in placement, in kept, in rootInverse, in world, out float slack);
                motions[index] = motion;
                // On Still, neither placements nor shifts is written, so the remembered placement
                // does not drift by steps below tolerance. shifts keeps an older value, but
                // SortJob reads shifts only for Shifted entries.
                if (motion == Motion.Still)
                    return;
                placements[index] = placement;
                // x and y hold this pass's change in translation. z carries the slack, so SortJob
                // can compare two shifts with a tolerance.
                shifts[index] = new Vector3(placement.m03 - kept.m03, placement.m13 - kept.m13, slack);
            }

            /// <summary>
            /// Returns Moved when any of m00, m01, m10 or m11 differs beyond the linear tolerance,
            /// Shifted when only the x or y translation does, and Still otherwise. Z rows are not
            /// compared. The negated &lt;= tests make a NaN difference count as Moved.
            /// </summary>
            private static Motion Compare(in Matrix4x4 placement, in Matrix4x4 kept, in Matrix4x4 inverse, in Matrix4x4 world, out float slack)
            {
                // Example: an inverse and a world with largest linear entry 1 give a linear
                // tolerance of about 1.95e-06. A world translation of 1000 and an inverse
                // translation of 500 give a slack of about 9.536743e-07 * 1500 + 1e-06, which is
                // about 1.43e-03.
                float restore = Linear(in inverse);
                float bounded = Resolution * restore * Linear(in world) + Floor;
                slack = Resolution * (restore * Translation(in world) + Translation(in inverse)) + Floor;
                if (!(Mathf.Abs(placement.m00 - kept.m00) <= bounded)
                    || !(Mathf.Abs(placement.m01 - kept.m01) <= bounded)
                    || !(Mathf.Abs(placement.m10 - kept.m10) <= bounded)
                    || !(Mathf.Abs(placement.m11 - kept.m11) <= bounded))
                    return Motion.Moved;
                return Mathf.Abs(placement.m03 - kept.m03) <= slack
                    && Mathf.Abs(placement.m13 - kept.m13) <= slack
                    ? Motion.Still
                    : Motion.Shifted;
            }

            /// <summary>
            /// Largest absolute value in the upper-left 3x3 block.
            /// </summary>
            private static float Linear(in Matrix4x4 m) => Mathf.Max(
                Mathf.Max(Mathf.Max(Mathf.Abs(m.m00), Mathf.Abs(m.m01)), Mathf.Max(Mathf.Abs(m.m02), Mathf.Abs(m.m10))),
                Mathf.Max(Mathf.Max(Mathf.Abs(m.m11), Mathf.Abs(m.m12)), Mathf.Max(Mathf.Max(Mathf.Abs(m.m20), Mathf.Abs(m.m21)), Mathf.Abs(m.m22))));

            /// <summary>
            /// Largest absolute translation component.
            /// </summary>
            private static float Translation(in Matrix4x4 m) => Mathf.Max(Mathf.Max(Mathf.Abs(m.m03), Mathf.Abs(m.m13)), Mathf.Abs(m.m23));
        }

        /// <summary>Single-threaded, so the output is global-index order regardless of scheduling.</summary>
        [BurstCompile]
        private struct SortJob : IJob
        {
            public int count;
            [ReadOnly] public NativeArray<int> owners;
            [ReadOnly] public NativeArray<Motion> motions;
            [ReadOnly] public NativeArray<Vector3> shifts;
            [WriteOnly] public NativeArray<int> masks;
            [WriteOnly] public NativeArray<int> reculls;
            [WriteOnly] public NativeArray<int> counts;

            /// <summary>
            /// Walks the slots in order, appending moved masks to masks and targets that need a
            /// re-cull to reculls.
            /// </summary>
            public void Execute()
            {
                int movedMasks = 0;
                int movedTargets = 0;
                for (int i = 0; i < count; i++)
                {
                    Motion motion = motions[i];
                    int owner = owners[i];
                    // A mask entry is listed whenever it is not Still.
                    if (owner == IsMask)
                    {
                        if (motion != Motion.Still)
                            masks[movedMasks++] = i;
                    }
                    else if (owner == NoMask)
                    {
                        if (motion != Motion.Still)
                            reculls[movedTargets++] = i;
                    }
                    else
                    {
                        // Owned target: when both it and its mask are Still, nothing changed
                        // between them.
                        Motion parent = motions[owner];
                        if (motion == Motion.Still && parent == Motion.Still)
                            continue;
                        // When both shifted by the same amount, within the sum of their slacks,
                        // they moved together and their relative placement is unchanged. Example:
                        // target (10, 0) and mask (10.0005, 0), each with slack 0.001, differ by
                        // 0.0005, which is at most 0.002, so the target is skipped.
                        if (motion == Motion.Shifted && parent == Motion.Shifted)
                        {
                            Vector3 own = shifts[i];
                            Vector3 parentShift = shifts[owner];
                            if (Along(in own, in parentShift))
                                continue;
                        }
                        // Every other case is re-culled: a still target under a moving mask, a
                        // Moved on either side, or shifts that differ.
                        reculls[movedTargets++] = i;
                    }
                }
                counts[MovedMaskCount] = movedMasks;
                counts[RecullCount] = movedTargets;
            }

            private static bool Along(in Vector3 a, in Vector3 b)
            {
                float slack = a.z + b.z;
                return Mathf.Abs(a.x - b.x) <= slack && Mathf.Abs(a.y - b.y) <= slack;
            }
        }

        /// <summary>
        /// Shifted means only the x or y translation changed. Moved means the linear part changed,
        /// which includes the first poll after Watch or Reroot.
        /// </summary>
        private enum Motion : byte
        {
            Still = 0,
            Shifted = 1,
            Moved = 2,
        }
    }
}
