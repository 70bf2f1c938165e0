/*
 * Layers camera-style shake, punch and bob offsets onto registered transforms. Each offset is
 * added on top of a stored base local pose. Each target owns a pool of 16 entries; a new effect
 * takes a free entry, or takes over the oldest active one when none is free. LateTick advances
 * every entry and returns finished ones to the pool. It then sums all offsets and writes base pose
 * plus offsets to the transform. AddShake and AddBob return handles for stopping an effect early,
 * and a handle of 0 means nothing was added.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using FMOD.Studio;
using UnityEngine;
using UnityEngine.InputSystem;
using VContainer;
using VContainer.Unity;

namespace Mirarix
{
    public sealed class ShakeManager : ILateTickable
    {
        const int Capacity = 16;
        public const float DeathThreshold = 0.002f;

        /// <summary>
        /// One running effect. Its kind is set by a non-null Shake, a non-null Punch, or IsBob.
        /// </summary>
        sealed class Entry
        {
            public ShakeBobSettings Shake;
            public PunchBobSettings Punch;
            public bool IsBob, LoopShake;
            public uint Handle;
            public Vector3 PositionSeed, RotationSeed;
            public Vector3 PositionOffset, RotationOffset;
            public float Time;
            public readonly BobEntry Bob = new();
        }

        /// <summary>
        /// The base local pose here is what every effect offsets from.
        /// </summary>
        sealed class Target
        {
            public Transform Transform;
            public Vector3 Position;
            public Quaternion Rotation;
            public readonly List<Entry> Active = new(Capacity);
            public readonly Stack<Entry> Free = new(Capacity);
        }

        readonly TimeManager clock;
        readonly Dictionary<Transform, Target> targets = new();
        /// <summary>
        /// Increments skip 0 on wraparound, so 0 always means no handle.
        /// </summary>
        uint nextHandle;

        public ShakeManager(TimeManager clock) => this.clock = clock;

        public void RegisterTarget(Transform transform, Vector3 position, Quaternion rotation)
        {
            if (!transform)
                return;
            // Registering again only updates the base pose and keeps running effects.
            if (targets.TryGetValue(transform, out Target existing))
            {
                existing.Position = position;
                existing.Rotation = rotation;
                return;
            }
            Target target = new() { Transform = transform, Position = position, Rotation = rotation };
            for (int i = 0; i < Capacity; i++)
                target.Free.Push(new Entry());
            targets.Add(transform, target);
        }

        public void UnregisterTarget(Transform transform)
        {
            // The object cast compares the raw reference, so a destroyed transform that Unity's ==
            // reports as null can still be removed.
            if ((object)transform != null)
                targets.Remove(transform);
        }

        public void StopAll(Transform transform)
        {
            if ((object)transform == null || !targets.TryGetValue(transform, out Target target))
                return;
            foreach (Entry entry in target.Active)
                target.Free.Push(entry);
            target.Active.Clear();
            // Applying with no entries left puts the transform back to its base pose.
            Apply(target);
        }

        Entry Acquire(Target target)
        {
            Entry entry;
            if (target.Free.Count > 0)
                entry = target.Free.Pop();
            else
            {
                // With every entry in use, the oldest one is taken over. Its previous handle no
                // longer matches anything because a new handle or 0 is assigned.
                entry = target.Active[0];
                target.Active.RemoveAt(0);
            }

            // Pooled entries keep their old state, so every field is reset before reuse.
            entry.Time = 0f;
            entry.Shake = null;
            entry.Punch = null;
            entry.IsBob = entry.LoopShake = false;
            entry.Handle = 0;
            entry.PositionOffset = entry.RotationOffset = Vector3.zero;
            target.Active.Add(entry);
            return entry;
        }

        public uint AddShake(Transform transform, ShakeBobSettings settings, bool loop = false)
        {
            // Returns 0 when feedback is off, the transform is not registered, or the settings are
            // null.
            if (!clock.AcceptsGameplayFeedback || !transform || settings == null ||
                !targets.TryGetValue(transform, out Target target)) return 0;
            Entry entry = Acquire(target);
            entry.Shake = settings;
            entry.LoopShake = loop;
            if (++nextHandle == 0)
                nextHandle = 1;
            entry.Handle = nextHandle;
            // Random seeds shift each shake's noise so that shakes running together do not move in
            // step.
            entry.PositionSeed = new Vector3(UnityEngine.Random.Range(0f, 99999f), UnityEngine.Random.Range(0f, 99999f), UnityEngine.Random.Range(0f, 99999f));
            entry.RotationSeed = new Vector3(UnityEngine.Random.Range(0f, 99999f), UnityEngine.Random.Range(0f, 99999f), UnityEngine.Random.Range(0f, 99999f));
            return entry.Handle;
        }

        public void StopShake(Transform transform, uint handle)
        {
            if (handle == 0 || (object)transform == null || !targets.TryGetValue(transform, out Target target))
                return;
            for (int i = target.Active.Count - 1; i >= 0; i--)
            {
                Entry entry = target.Active[i];
                // Only shake entries match, so a bob handle passed here stops nothing.
                if (entry.Shake == null || entry.Handle != handle)
                    continue;
                target.Active.RemoveAt(i);
                target.Free.Push(entry);
                Apply(target);
                return;
            }
        }

        public void AddPunch(Transform transform, PunchBobSettings settings)
        {
            if (!clock.AcceptsGameplayFeedback || !transform || settings == null ||
                !targets.TryGetValue(transform, out Target target)) return;
            Entry entry = Acquire(target);
            // Punches get no handle and run to their duration unless StopAll or eviction removes
            // them.
            entry.Punch = settings;
        }

        public uint AddBob(Transform transform, BobSettings settings, Vector3 weight, float duration, FeedbackClock feedbackClock = FeedbackClock.Scaled)
        {
            if (!clock.AcceptsGameplayFeedback || !transform || settings == null ||
                !targets.TryGetValue(transform, out Target target)) return 0;
            Entry entry = Acquire(target);
            entry.IsBob = true;
            if (++nextHandle == 0)
                nextHandle = 1;
            entry.Handle = nextHandle;
            // Duration is floored at 0.001.
            entry.Bob.Reset(settings, weight, feedbackClock, Mathf.Max(0.001f, duration));
            return entry.Handle;
        }

        public void StopBob(Transform transform, uint handle)
        {
            if (handle == 0 || (object)transform == null || !targets.TryGetValue(transform, out Target target))
                return;
            for (int i = target.Active.Count - 1; i >= 0; i--)
            {
                Entry entry = target.Active[i];
                if (!entry.IsBob || entry.Handle != handle)
                    continue;
                target.Active.RemoveAt(i);
                target.Free.Push(entry);
                Apply(target);
                return;
            }
        }

        public void LateTick()
        {
            // While paused, offsets keep their last values and the transforms are not rewritten.
            if (clock.IsPausedOrDebugFrozen)
                return;
            foreach (KeyValuePair<Transform, Target> pair in targets)
            {
                Target target = pair.Value;
                if (!target.Transform)
                    continue;
                for (int i = target.Active.Count - 1; i >= 0; i--)
                {
                    Entry entry = target.Active[i];
                    if (entry.IsBob)
                    {
                        // Bobs tick on scaled time or on the pause-aware unscaled delta, depending
                        // on their clock.
                        float delta = entry.Bob.Clock == FeedbackClock.Scaled ? Time.deltaTime : clock.PauseAwareUnscaledDelta;
                        // A false result from Tick means the bob is finished and its entry goes
                        // back to the pool.
                        if (!entry.Bob.Tick(delta, out entry.PositionOffset, out entry.RotationOffset))
                        {
                            target.Active.RemoveAt(i);
                            target.Free.Push(entry);
                        }
                        continue;
                    }

                    entry.Time += Time.deltaTime;
                    float duration = entry.Shake != null ? entry.Shake.Duration : entry.Punch.Duration;
                    // Looping shakes never expire here. Only StopShake, StopAll or eviction
                    // removes them.
                    if (!entry.LoopShake && entry.Time >= duration)
                    {
                        target.Active.RemoveAt(i);
                        target.Free.Push(entry);
                        continue;
                    }
                    // Looping progress wraps around. For example, duration 0.5 at time 1.2 gives
                    // Repeat(2.4, 1) = 0.4. One-shot progress is clamped to the range 0 to 1.
                    float progress = entry.LoopShake ? Mathf.Repeat(entry.Time / Mathf.Max(0.001f, duration), 1f) : Mathf.Clamp01(entry.Time / Mathf.Max(0.001f, duration));
                    if (entry.Shake != null)
                    {
                        ShakeBobSettings settings = entry.Shake;
                        float strength = settings.Strength.Evaluate(progress);
                        // The noise coordinate advances with time × ScrollSpeed × the Scroll
                        // curve, so the curve changes how fast the shake jitters.
                        float scroll = entry.Time * settings.ScrollSpeed * settings.Scroll.Evaluate(progress);
                        entry.PositionOffset = Vector3.Scale(Noise(entry.PositionSeed, scroll), settings.Translation) * strength;
                        entry.RotationOffset = Vector3.Scale(Noise(entry.RotationSeed, scroll), settings.Rotation) * strength;
                    }
                    else
                    {
                        float amount = entry.Punch.Curve.Evaluate(progress);
                        entry.PositionOffset = entry.Punch.Translation * amount;
                        entry.RotationOffset = entry.Punch.Rotation * amount;
                    }
                }
                Apply(target);
            }
        }

        /// <summary>
        /// Offsets from all entries are summed, with rotation summed as Euler degrees, and applied
        /// after the base rotation.
        /// </summary>
        static void Apply(Target target)
        {
            if (!target.Transform)
                return;
            Vector3 position = Vector3.zero, rotation = Vector3.zero;
            foreach (Entry entry in target.Active)
            {
                position += entry.PositionOffset;
                rotation += entry.RotationOffset;
            }
            target.Transform.SetLocalPositionAndRotation(target.Position + position, target.Rotation * Quaternion.Euler(rotation));
        }

        /// <summary>
        /// PerlinNoise, roughly 0 to 1, is remapped to about -1 to 1, with the seed as one
        /// coordinate and scroll time as the other.
        /// </summary>
        static Vector3 Noise(Vector3 seed, float time) => new(Mathf.PerlinNoise(seed.x, time) * 2f - 1f, Mathf.PerlinNoise(seed.y, time) * 2f - 1f, Mathf.PerlinNoise(seed.z, time) * 2f - 1f);
    }
}
