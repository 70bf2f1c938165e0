// Part of the stand-in for the Unity engine (not Unity's code, and no Unity API): what a host program calls in
// place of the Unity player. It registers the scenes it builds in code, starts a play session (the
// RuntimeInitializeOnLoadMethod calls by load type around the first scene load) and runs the player loop
// (UnityEngine.LowLevel.PlayerLoop) frame by frame. Its default loop has Unity's phases, each holding the host's own
// steps in the order of the events below; other stand-ins hook into those steps through the events.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine.LowLevel;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class Host
    {
        static readonly Stopwatch s_Clock = new Stopwatch();

        /// <summary>Start of each frame, after time advances and before queued scene loads finish.</summary>
        public static event Action Initialization;
        /// <summary>Before the fixed steps: where input devices publish the frame's state.</summary>
        public static event Action EarlyUpdate;
        /// <summary>Each fixed step, before the behaviours' FixedUpdate.</summary>
        public static event Action FixedUpdate;
        /// <summary>Each fixed step, after the behaviours' FixedUpdate: the physics simulation.</summary>
        public static event Action FixedUpdatePhysics;
        /// <summary>Before the behaviours' Update.</summary>
        public static event Action Update;
        /// <summary>Before the behaviours' LateUpdate.</summary>
        public static event Action PreLateUpdate;
        /// <summary>After LateUpdate, before the canvases' willRenderCanvases and the cameras: where the frame's rendering is prepared.</summary>
        public static event Action PostLateUpdate;
        /// <summary>Raised by Reset, for stand-ins that keep state of their own.</summary>
        public static event Action Resetting;

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>The addresses Application.OpenURL was asked to open, oldest first; a reset empties it.</summary>
        public static List<string> OpenedUrls { get; } = new List<string>();

        /// <summary>Adds a scene to the build list (build index in registration order); building it runs build.</summary>
        public static void RegisterScene(string path, Action build)
        {
            SceneManager.s_Build.RemoveAll(r => r.path == path);
            SceneManager.s_Build.Add(new SceneManager.Registered { path = path, build = build });
        }

        /// <summary>Ends the session: every object and scene goes, time and the engine's statics start over.</summary>
        public static void Reset()
        {
            Resetting?.Invoke();
            World.Reset();
            Coroutines.Reset();
            SceneManager.Reset();
            Time.Reset();
            Application.Reset();
            QuitRequested = false;
            OpenedUrls.Clear();
            s_Clock.Restart();
        }

        /// <summary>Starts a play session: RuntimeInitializeOnLoadMethod calls by load type, then the first scene.</summary>
        public static void Start(string firstScenePath = null)
        {
            Reset();
            var methods = InitializeMethods();
            Run(methods, RuntimeInitializeLoadType.SubsystemRegistration);
            Run(methods, RuntimeInitializeLoadType.AfterAssembliesLoaded);
            Run(methods, RuntimeInitializeLoadType.BeforeSplashScreen);
            Run(methods, RuntimeInitializeLoadType.BeforeSceneLoad);
            if (firstScenePath != null) SceneManager.LoadScene(firstScenePath);
            Run(methods, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        /// <summary>The object stops belonging to a scene: it becomes an asset, such as a prefab, that gets no messages.</summary>
        public static GameObject MakeAsset(GameObject go)
        {
            if (go.transform.parent != null) go.transform.SetParent(null);
            go.m_Scene?.roots.Remove(go.transform);
            go.m_Scene = null;
            World.Refresh(go);
            return go;
        }

        public static void Frames(int count, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < count; i++) Frame(deltaTime);
        }

        /// <summary>One frame of the player loop, deltaTime seconds of real time after the previous one.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.s_UnscaledTime += deltaTime;
            Time.s_Realtime = Math.Max(Time.s_Realtime + deltaTime, s_Clock.Elapsed.TotalSeconds);
            Time.s_DeltaTime = Math.Min(deltaTime * Time.timeScale, Time.maximumDeltaTime);
            Time.s_Time += Time.s_DeltaTime;

            foreach (PlayerLoopSystem phase in LowLevel.PlayerLoop.s_Current.subSystemList)
            {
                if (phase.type != typeof(PlayerLoop.FixedUpdate))
                {
                    Run(phase);
                    continue;
                }
                float fixedStep = Time.fixedDeltaTime;
                while (fixedStep > 0f && Time.s_FixedTime + fixedStep <= Time.s_Time + 1e-6)
                {
                    Time.s_InFixedStep = true;
                    Time.s_FixedTime += fixedStep;
                    Run(phase);
                    Time.s_InFixedStep = false;
                    fixedStep = Time.fixedDeltaTime;
                }
            }
        }

        /// <summary>The loop the player starts with: Unity's phases, holding the host's steps (typed Host) in frame order.</summary>
        internal static PlayerLoopSystem DefaultLoop() => new PlayerLoopSystem
        {
            subSystemList = new[]
            {
                Phase(typeof(PlayerLoop.Initialization), Step(() => Initialization?.Invoke()), Step(SceneManager.ProcessQueued)),
                Phase(typeof(PlayerLoop.EarlyUpdate), Step(() => EarlyUpdate?.Invoke())),
                Phase(typeof(PlayerLoop.FixedUpdate), Step(World.RunStarts), Step(() => FixedUpdate?.Invoke()),
                    Step(() => World.Broadcast("FixedUpdate")), Step(() => FixedUpdatePhysics?.Invoke()), Step(World.ProcessDestroys)),
                Phase(typeof(PlayerLoop.Update), Step(World.RunStarts), Step(() => Update?.Invoke()),
                    Step(() => World.Broadcast("Update")), Step(Coroutines.Resume), Step(World.ProcessDestroys)),
                Phase(typeof(PlayerLoop.PreLateUpdate), Step(World.RunStarts), Step(() => PreLateUpdate?.Invoke()),
                    Step(() => World.Broadcast("LateUpdate")), Step(World.ProcessDestroys)),
                Phase(typeof(PlayerLoop.PostLateUpdate), Step(() => PostLateUpdate?.Invoke()),
                    Step(Canvas.SendWillRenderCanvases, typeof(PlayerLoop.PostLateUpdate.PlayerUpdateCanvases)),
                    Step(Camera.RenderAll), Step(World.ProcessDestroys)),
            },
        };

        static PlayerLoopSystem Phase(Type type, params PlayerLoopSystem[] steps) => new PlayerLoopSystem { type = type, subSystemList = steps };

        static PlayerLoopSystem Step(PlayerLoopSystem.UpdateFunction update, Type type = null) =>
            new PlayerLoopSystem { type = type ?? typeof(Host), updateDelegate = update };

        static void Run(PlayerLoopSystem system)
        {
            system.updateDelegate?.Invoke();
            if (system.subSystemList != null)
                foreach (PlayerLoopSystem subsystem in system.subSystemList) Run(subsystem);
        }

        static void Run(List<MethodInfo> methods, RuntimeInitializeLoadType type)
        {
            foreach (var m in methods)
            {
                var attribute = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                if (attribute.loadType != type) continue;
                try { m.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        /// <summary>The static methods marked RuntimeInitializeOnLoadMethod in the loaded assemblies and those they reference.</summary>
        static List<MethodInfo> InitializeMethods()
        {
            var seen = new Dictionary<string, Assembly>();
            var pending = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            while (pending.Count > 0)
            {
                var assembly = pending.Dequeue();
                var name = assembly.GetName().Name;
                if (seen.ContainsKey(name) || IsPlatform(name)) continue;
                seen[name] = assembly;
                foreach (var reference in assembly.GetReferencedAssemblies())
                {
                    if (seen.ContainsKey(reference.Name) || IsPlatform(reference.Name)) continue;
                    try { pending.Enqueue(Assembly.Load(reference)); }
                    catch (Exception) { }
                }
            }
            var methods = new List<MethodInfo>();
            foreach (var assembly in seen.Values.OrderBy(a => a.GetName().Name, StringComparer.Ordinal))
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types)
                    foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!m.ContainsGenericParameters && m.GetParameters().Length == 0 && m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false))
                            methods.Add(m);
            }
            return methods;
        }

        static bool IsPlatform(string name) => name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft", StringComparison.Ordinal)
                                               || name == "mscorlib" || name == "netstandard" || name.StartsWith("xunit", StringComparison.Ordinal)
                                               || name.StartsWith("testhost", StringComparison.Ordinal);
    }
}
