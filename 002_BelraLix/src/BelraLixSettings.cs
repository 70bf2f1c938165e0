/*
 * Loads one settings asset from Resources and exposes its values through static accessors: shader
 * feature flags, default input actions, accessibility, pointer routing profiles, which shaders to
 * keep in builds, and how long pooled arrays are kept. The generic base class caches that asset
 * per settings type and lets another asset replace it. It also keeps a locked subscriber list and
 * raises a Reset change after each replacement. BelraLixSettings turns every such change into
 * PointerRoutingChanged. When an asset becomes the instance, it clears its lazily built lookups
 * and pushes shader variants and array pool retention to their subsystems.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// BelraLix package settings, stored as a ScriptableObject at
    /// Resources/BelraLixSettings.asset. Read it through Instance;
    /// Project Settings provides the editor.
    /// </summary>
    public sealed class BelraLixSettings : BelraLixSettingsAsset<BelraLixSettings>
    {
        /// <summary>
        /// Every settings change, including the Reset that SetInstance raises, is forwarded as
        /// PointerRoutingChanged. Listeners therefore re-resolve profiles after an asset swap, not
        /// only after UseBelraLixInputModule changes.
        /// </summary>
        static BelraLixSettings() => Changed += OnSettingsChanged;
        /// <summary>
        /// Ignores which member changed, so even a Value change that an unrelated setting publishes
        /// reaches PointerRoutingChanged listeners.
        /// </summary>
        static void OnSettingsChanged(in StateChange change) => PointerRoutingChanged?.Invoke();
        /// <summary>
        /// Hidden from the inspector and read only through ShaderFeatures, which throws when no
        /// settings asset is present.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        internal BelraLixShaderFeature shaderFeatures;

        public static BelraLixShaderFeature ShaderFeatures => RequireInstance().shaderFeatures;

        /// <summary>
        /// Calling this static method first runs the static constructor, so the Changed
        /// subscription exists before any scene loads. Touching InstanceSilent loads the asset and
        /// runs OnBecameInstance, which applies shader variants and the array pool as early as
        /// possible.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
        static void Load() { _ = InstanceSilent; }
        //Applies the accessibility setting at startup when the settings asset is present.
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void ApplyFollowSystem()
        {
            // Uses InstanceSilent rather than RequireInstance, so a project without the asset
            // leaves Accessibility.FollowSystem unchanged instead of throwing during startup.
            BelraLixSettings settings = InstanceSilent;
            if (settings != null) Accessibility.FollowSystem = settings.followSystemAccessibility;
        }

        [SerializeField]
        [Tooltip("Automatically replaces standard Unity input modules on loaded EventSystems with BelraLixInputModule, " +
            "including modules created at runtime. Preserves their input settings and restores the original modules when disabled.")]
        bool useBelraLixInputModule;
        /// <summary>
        /// Read only through DefaultInputActions, which throws while this is unassigned. A missing
        /// asset and a missing field therefore both fail loudly.
        /// </summary>
        [SerializeField]
        UnityEngine.InputSystem.InputActionAsset defaultInputActions;
        [SerializeField]
        [Tooltip("Reduced motion and text size follow the operating system's accessibility settings in players and Play Mode. " +
            "Off, they hold what the game writes.")]
        bool followSystemAccessibility;
        /// <summary>
        /// Ordinal id-to-profile cache that ResolvePointerProfile builds on first use.
        /// OnBecameInstance and InvalidatePointerRouting set it back to null so that the next
        /// lookup rebuilds it from pointerRoutingProfiles.
        /// </summary>
        [NonSerialized]
        Dictionary<string, PointerRoutingProfile> pointerProfiles;
        internal static UnityEngine.InputSystem.InputActionAsset DefaultInputActions
        {
            get
            {
                if (RequireInstance().defaultInputActions == null)
                    throw new InvalidOperationException("BelraLixSettings requires default UI Input Actions.");
                return RequireInstance().defaultInputActions;
            }
        }
        /// <summary>
        /// Raised for every Changed event, including the Reset from SetInstance, and again whenever
        /// the UseBelraLixInputModule setter changes the value.
        /// </summary>
        public static event Action PointerRoutingChanged;

        /// <summary>
        /// Returns the serialized array itself as a read-only view, in declaration order. Throws
        /// when no settings asset is present.
        /// </summary>
        public static IReadOnlyList<PointerRoutingProfile> PointerRoutingProfiles => RequireInstance().pointerRoutingProfiles;

        /// <summary>
        /// Reading returns false when no asset exists. Setting requires the asset and does nothing
        /// when the value is unchanged, so listeners are not notified needlessly.
        /// </summary>
        public static bool UseBelraLixInputModule
        {
            get { return InstanceSilent != null && InstanceSilent.useBelraLixInputModule; }
            set
            {
                BelraLixSettings settings = RequireInstance();
                if (settings.useBelraLixInputModule == value) return;
                settings.useBelraLixInputModule = value;
                settings.InvalidatePointerRouting();
            }
        }
        /// <summary>
        /// Validates every profile the first time it builds the cache, not only the one asked for.
        /// Ids compare ordinally and case-sensitively, so "Default" does not find "default". The
        /// cache is stored only after the whole loop succeeds, so a null or duplicate entry throws
        /// again on every call until the array is corrected. A null id makes the dictionary lookup
        /// throw ArgumentNullException.
        /// </summary>
        internal static PointerRoutingProfile ResolvePointerProfile(string id)
        {
            BelraLixSettings settings = RequireInstance();
            if (settings.pointerProfiles == null)
            {
                var profiles = new Dictionary<string, PointerRoutingProfile>(StringComparer.Ordinal);
                foreach (PointerRoutingProfile profile in settings.pointerRoutingProfiles)
                {
                    if (profile == null || string.IsNullOrWhiteSpace(profile.Id))
                        throw new InvalidOperationException("BelraLix pointer routing profiles require stable identities.");
                    if (!profiles.TryAdd(profile.Id, profile))
                        throw new InvalidOperationException($"Duplicate pointer routing profile identity '{profile.Id}'.");
                }
                settings.pointerProfiles = profiles;
            }
            if (!settings.pointerProfiles.TryGetValue(id, out PointerRoutingProfile resolved))
                throw new InvalidOperationException($"Pointer routing profile '{id}' is missing from BelraLix settings.");
            return resolved;
        }
        /// <summary>
        /// Every public getter that has no fallback value goes through here, so a missing asset
        /// fails with one clear message.
        /// </summary>
        static BelraLixSettings RequireInstance()
        {
            if (InstanceSilent == null) throw new InvalidOperationException("BelraLixSettings is required in Resources.");
            return InstanceSilent;
        }

        /// <summary>
        /// Clears the profile cache before publishing, so listeners that re-resolve during
        /// PointerRoutingChanged see rebuilt profiles.
        /// </summary>
        void InvalidatePointerRouting(bool defer = false)
        {
            pointerProfiles = null;
            PublishPointerRouting();
        }
        void PublishPointerRouting() => PointerRoutingChanged?.Invoke();
        /// <summary>
        /// Seven default profiles. Each gets an id, a display name and five routing modes.
        /// "interactive" differs from "default" only in its fifth mode, and "context" is the only
        /// one that mixes all three of Receive, Pass and ReceiveAndBlock.
        /// </summary>
        [SerializeField]
        PointerRoutingProfile[] pointerRoutingProfiles = new[]
        {
            PointerRoutingProfile.Create("default", "Standard", PointerRoutingMode.ReceiveAndBlock, PointerRoutingMode.ReceiveAndBlock, PointerRoutingMode.ReceiveAndBlock, PointerRoutingMode.ReceiveAndBlock, PointerRoutingMode.ReceiveAndBlock),
            PointerRoutingProfile.Create("transparent", "Transparent", PointerRoutingMode.Pass, PointerRoutingMode.Pass, PointerRoutingMode.Pass, PointerRoutingMode.Pass, PointerRoutingMode.Pass),
            PointerRoutingProfile.Create("hover", "Hover Through", PointerRoutingMode.Receive, PointerRoutingMode.Pass, PointerRoutingMode.Pass, PointerRoutingMode.Pass, PointerRoutingMode.Pass),
            PointerRoutingProfile.Create("observe", "Observe Through", PointerRoutingMode.Receive, PointerRoutingMode.Receive, PointerRoutingMode.Receive, PointerRoutingMode.Receive, PointerRoutingMode.Receive),
            PointerRoutingProfile.Create("interactive", "Interactive", PointerRoutingMode.ReceiveAndBlock, PointerRoutingMode.ReceiveAndBlock, PointerRoutingMode.ReceiveAndBlock, PointerRoutingMode.ReceiveAndBlock, PointerRoutingMode.Receive),
            PointerRoutingProfile.Create("blocker", "Block Input", PointerRoutingMode.Block, PointerRoutingMode.Block, PointerRoutingMode.Block, PointerRoutingMode.Block, PointerRoutingMode.Block),
            PointerRoutingProfile.Create("context", "Context Only", PointerRoutingMode.Receive, PointerRoutingMode.Pass, PointerRoutingMode.ReceiveAndBlock, PointerRoutingMode.Pass, PointerRoutingMode.Pass)
        };
        /// <summary>
        /// Keep the world-space surface shaders in builds. World-space text,
        /// shapes, vector animation and effects need them. The
        /// editor draws them either way; a build without them rejects scenes
        /// that hold world-space surfaces.
        /// </summary>
        [SerializeField]
        [Tooltip("Keep the world-space surface shaders in builds. World-space text, shapes, vector animation and effects need them. The editor draws them either way; a build without them rejects scenes that hold world-space surfaces.")]
        bool includeWorldShaders = true;
        /// <summary>
        /// Keep the lit world-space surface shader in builds as well. Turn it
        /// off when nothing in the project is lit -- unlit world
        /// surfaces use their own shader and are unaffected. Lighting is the
        /// one expensive axis of the shader family.
        /// </summary>
        [SerializeField]
        [Tooltip("Keep the lit world-space surface shader in builds as well. Turn it off when nothing in the project is lit — unlit world surfaces use their own shader and are unaffected. Lighting is the one expensive axis of the shader family.")]
        bool includeLitShaders = true;

        /// <summary>
        /// Reading returns true when no asset exists, so shaders are kept by default. Setting
        /// silently does nothing without an asset, and it publishes no change event.
        /// </summary>
        public static bool IncludeWorldShaders
        {
            get { BelraLixSettings s = InstanceSilent; return s == null || s.includeWorldShaders; }
            set
            {
                BelraLixSettings s = InstanceSilent;
                if (s == null || s.includeWorldShaders == value) return;
                s.includeWorldShaders = value;
            }
        }

        /// <summary>
        /// Same fallback as IncludeWorldShaders: true without an asset, and writes are ignored when
        /// there is nothing to store them in.
        /// </summary>
        public static bool IncludeLitShaders
        {
            get { BelraLixSettings s = InstanceSilent; return s == null || s.includeLitShaders; }
            set
            {
                BelraLixSettings s = InstanceSilent;
                if (s == null || s.includeLitShaders == value) return;
                s.includeLitShaders = value;
            }
        }
        /// <summary>
        /// Handed to ArrayPool.Configure only in OnBecameInstance, so edits reach the pool the next
        /// time an asset becomes the instance. Min(0) keeps inspector input non-negative.
        /// </summary>
        [SerializeField]
        [Min(0)]
        [Tooltip("Seconds a pooled array may stay unused before it is released. Arrays in use stay cached however many a project needs.")]
        float arrayPoolIdleRetentionSeconds = 10f;

        /// <summary>
        /// Runs after the base class has already stored this asset as the instance. ShaderFeatures
        /// therefore reads this asset through InstanceSilent without starting another
        /// Resources.Load. Both caches are cleared because the same asset can become the instance
        /// again after being replaced.
        /// </summary>
        protected override void OnBecameInstance()
        {
            _shaderLookup = null;
            pointerProfiles = null;
            BelraLixShaderVariants.Apply(ShaderFeatures);
            ApplyArrayPool();
        }

        void ApplyArrayPool() => ArrayPool.Configure(arrayPoolIdleRetentionSeconds);

        /// <summary>
        /// One serialized name-to-shader pair. Resolve indexes these by name.
        /// </summary>
        [Serializable]
        internal struct ShaderEntry { public string name; public Shader shader; }

        [SerializeField]
        [HideInInspector]
        internal ShaderEntry[] shaders = Array.Empty<ShaderEntry>();

        [NonSerialized]
        Dictionary<string, Shader> _shaderLookup;

        /// <summary>
        /// Returns null both when no asset is loaded and when the name is unknown. Callers cannot
        /// tell these two cases apart.
        /// </summary>
        internal static Shader FindShader(string shaderName)
        {
            BelraLixSettings settings = InstanceSilent;
            return settings == null ? null : settings.Resolve(shaderName);
        }

        /// <summary>
        /// Builds the lookup once with ordinal keys and skips entries with a null or empty name. A
        /// later entry with the same name overwrites an earlier one: entries ("A", s1) then ("A",
        /// s2) resolve "A" to s2. A null shaderName makes TryGetValue throw ArgumentNullException.
        /// </summary>
        Shader Resolve(string shaderName)
        {
            if (_shaderLookup == null)
            {
                _shaderLookup = new Dictionary<string, Shader>(shaders.Length, StringComparer.Ordinal);
                for (int i = 0; i < shaders.Length; i++)
                {
                    ShaderEntry entry = shaders[i];
                    if (string.IsNullOrEmpty(entry.name)) continue;
                    _shaderLookup[entry.name] = entry.shader;
                }
            }

            return _shaderLookup.TryGetValue(shaderName, out Shader shader) ? shader : null;
        }

        /// <summary>
        /// Drops the lookup so that it is rebuilt from the shaders array when this asset is used
        /// again after a disable or domain reload.
        /// </summary>
        void OnDisable() => _shaderLookup = null;
    }
    /// <summary>
    /// Self-referencing generic base. Each closed TSelf gets its own static instance, subscriber
    /// list and gate, so distinct settings types never share state.
    /// </summary>
    public abstract class BelraLixSettingsAsset<TSelf> : ScriptableObject
        where TSelf : BelraLixSettingsAsset<TSelf>
    {
        static readonly object changedGate = new object();
        /// <summary>
        /// Add and remove take the same gate that Raise uses while it snapshots and releases the
        /// list. Subscribing from another thread therefore never races with a raise in progress.
        /// </summary>
        public static event SettingsChangedHandler Changed
        {
            add { lock (changedGate) changed.Add(value); }
            remove { lock (changedGate) changed.Remove(value); }
        }

        /// <summary>
        /// A Reset carries the default member, so this reports every member as affected after an
        /// asset swap.
        /// </summary>
        public static bool Affects(in StateChange change, StateMember member)
            => change.Kind == StateChangeKind.Reset || change.Member == member;

        static TSelf instance;

        // Null when no settings asset is in Resources; unlike Instance,
        // this logs nothing.
        public static TSelf InstanceSilent
        {
            // Caches the loaded asset and runs OnBecameInstance only on a successful load. When
            // the asset is missing, each access tries Resources.Load again with the type's name.
            get
            {
                if (instance != null) return instance;
                instance = Resources.Load<TSelf>(typeof(TSelf).Name);
                if (instance != null) instance.OnBecameInstance();
                return instance;
            }
        }

        /// <summary>
        /// Logs an error on every access while the asset is missing and then returns null. It does
        /// not throw.
        /// </summary>
        public static TSelf Instance
        {
            get
            {
                if (InstanceSilent == null)
                    Debug.LogError(typeof(TSelf).Name + " not found at Resources/" + typeof(TSelf).Name + ".asset. " +
                        "Open this package's page under Project Settings → BelraLix to create it.");
                return instance;
            }
        }

        /// <summary>
        /// Passing null clears the cache, so the next InstanceSilent loads from Resources again.
        /// Passing the current asset makes it resign and then become the instance again. A Reset is
        /// raised in every case, including null.
        /// </summary>
        public static void SetInstance(TSelf settings)
        {
            if (instance != null) instance.OnResignedInstance();
            instance = settings;
            if (settings != null) settings.OnBecameInstance();
            var change = new StateChange(default, StateChangeKind.Reset);
            Raise(in change);
        }

        static EventSubscribers<SettingsChangedHandler> changed;

        /// <summary>
        /// Casting to UnityEngine.Object uses Unity's equality, so a destroyed asset compares as
        /// null here.
        /// </summary>
        protected bool IsInstance => (UnityEngine.Object)this == (UnityEngine.Object)instance;

        /// <summary>
        /// Raises a Value change for one member. Unlike SetInstance, it does not touch the
        /// instance.
        /// </summary>
        protected static void Publish(StateMember member) { var change = new StateChange(member, StateChangeKind.Value); Raise(in change); }

        /// <summary>
        /// Handlers run outside the lock, on a span obtained from BeginInvoke, so other threads can
        /// subscribe or unsubscribe meanwhile. The early return skips EndInvoke because BeginInvoke
        /// never ran. The outer finally pairs each BeginInvoke with one EndInvoke even when a
        /// handler throws. The exception still propagates, and the remaining handlers are skipped.
        /// </summary>
        static void Raise(in StateChange change)
        {
            System.ReadOnlySpan<SettingsChangedHandler> subscribers;
            object gate = changedGate;
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(gate, ref lockTaken);
                if (!changed.HasSubscribers) return;
                subscribers = changed.BeginInvoke();
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(gate);
            }
            try
            {
                for (int i = 0; i < subscribers.Length; i++)
                    subscribers[i](in change);
            }
            finally
            {
                gate = changedGate;
                lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(gate, ref lockTaken);
                    changed.EndInvoke();
                }
                finally
                {
                    if (lockTaken) System.Threading.Monitor.Exit(gate);
                }
            }
        }

        /// <summary>
        /// Runs when this asset becomes the instance, including through
        /// SetInstance on asset replacement. Default:
        /// Do nothing.
        /// </summary>
        protected virtual void OnBecameInstance() { }

        /// <summary>
        /// Runs when SetInstance replaces this asset, and never
        /// for assets that never became the instance. Default: Do nothing.
        /// </summary>
        protected virtual void OnResignedInstance() { }
    }
}
