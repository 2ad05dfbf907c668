// Stand-in for the Unity engine (UnityEngine): not Unity itself, only the objects, components,
// coroutines and frame loop that the game's scripts call, plus the host's handle, Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
  public class Object
  {
    static int count;
    internal readonly int id = ++count;
    internal bool destroyed;

    public string name;

    public static implicit operator bool(Object o) => o is not null && !o.destroyed;

    // Takes effect at the end of the frame.
    public static void Destroy(GameObject obj) => Engine.doomed.Add(obj);

    public static void DontDestroyOnLoad(GameObject target) => target.kept = true;

    /// <summary>
    /// worldPositionStays is ignored: the clone keeps the original's local position under the new
    /// parent, whereas Unity with true keeps its world position.
    /// </summary>
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Engine.Clone(original, parent);

    public static GameObject Instantiate(GameObject original, Transform parent) => (GameObject)Engine.Clone(original, parent);
  }

  public class GameObject : Object
  {
    internal bool active = true, kept;
    internal int scene = Engine.loaded ? Engine.scene : 0;
    internal readonly List<Component> components = new List<Component>();

    public int layer;
    public Transform transform { get; }

    public GameObject(string name)
    {
      this.name = name;
      transform = AddComponent<Transform>();
      Engine.objects.Add(this);
    }

    public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Deactivating sends no OnDisable here, unlike Unity; only a change from inactive to active
    /// sends anything.
    /// </summary>
    public void SetActive(bool value)
    {
      bool was = activeInHierarchy;
      active = value;
      if (!was && activeInHierarchy)
      {
        Engine.Wake(this);
      }
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    /// <summary>
    /// No Awake or OnEnable runs here when the object is active, unlike Unity, which calls them
    /// inside AddComponent; they wait for Engine.Load or a later activation.
    /// </summary>
    public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

    internal Component Attach(Component component)
    {
      component.gameObject = this;
      components.Add(component);
      return component;
    }
  }

  public class Component : Object
  {
    /// <summary>
    /// A plain field: setting it sends no OnEnable or OnDisable, unlike Unity's Behaviour.enabled.
    /// </summary>
    public bool enabled = true;

    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    // Self and descendants.
    public T[] GetComponentsInChildren<T>() => transform.Tree().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
  }

  public class MonoBehaviour : Component
  {
    internal bool awoken, started;

    /// <summary>
    /// Starts even when the object is inactive, whereas Unity refuses with an error.
    /// </summary>
    public Coroutine StartCoroutine(IEnumerator routine)
    {
      var coroutine = new Coroutine(this, routine);
      Engine.coroutines.Add(coroutine);
      coroutine.Step();
      return coroutine;
    }

    public void StopAllCoroutines()
    {
      foreach (var coroutine in Engine.coroutines.Where(c => c.owner == this))
      {
        coroutine.done = true;
      }
    }
  }

  public class Transform : Component, IEnumerable
  {
    readonly List<Transform> children = new List<Transform>();

    public Vector3 localPosition;
    public Vector3 localScale = Vector3.one;
    public Quaternion rotation = Quaternion.identity;

    public Transform parent { get; private set; }

    // Parents' rotation and scale are ignored.
    public Vector3 position
    {
      get => (parent == null ? Vector3.zero : parent.position) + localPosition;
      set => localPosition = value - (parent == null ? Vector3.zero : parent.position);
    }

    public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, localScale);
    public Vector3 TransformPoint(Vector3 point) => localToWorldMatrix.MultiplyPoint(point);

    public void Rotate(Vector3 eulers) => rotation = rotation * Quaternion.Euler(eulers.x, eulers.y, eulers.z);

    // Keeps the local position.
    public void SetParent(Transform newParent)
    {
      // Unity's one-argument SetParent keeps the world position instead; here the world position
      // shifts by the difference between the old and new parents' positions.
      parent?.children.Remove(this);
      parent = newParent;
      parent?.children.Add(this);
    }

    public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

    internal IEnumerable<Transform> Tree() => children.SelectMany(c => c.Tree()).Prepend(this);
  }

  public class Coroutine
  {
    readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    int resumeFrame;
    double resumeTime;

    internal readonly MonoBehaviour owner;
    internal bool done;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine)
    {
      this.owner = owner;
      stack.Push(routine);
    }

    internal bool Due => Engine.frame >= resumeFrame && Engine.clock >= resumeTime;

    // Runs to the next yield: a yielded IEnumerator runs inside, and the outer one waits for it.
    internal void Step()
    {
      while (!done && stack.Count > 0)
      {
        IEnumerator top = stack.Peek();
        bool more;
        try
        {
          more = top.MoveNext();
        }
        catch (Exception e)
        {
          Engine.Report(e, owner, "coroutine");
          break;
        }
        if (!more)
        {
          stack.Pop();
        }
        else if (top.Current is IEnumerator inner)
        {
          stack.Push(inner);
        }
        else
        {
          resumeFrame = Engine.frame + 1;
          resumeTime = Engine.clock + (top.Current is WaitForSeconds wait ? wait.seconds : 0);
          return;
        }
      }
      done = true;
    }
  }

  public class WaitForSeconds
  {
    internal readonly float seconds;

    public WaitForSeconds(float seconds) => this.seconds = seconds;
  }

  [AttributeUsage(AttributeTargets.Field)]
  public class SerializeField : Attribute { }

  [AttributeUsage(AttributeTargets.Field)]
  public class SpaceAttribute : Attribute { }

  public static class Time
  {
    public static float time => (float)Engine.clock;
    public static float deltaTime { get; internal set; }
    public static float fixedDeltaTime = 0.02f;
    public static float timeScale = 1f;
  }

  public static class Application
  {
    public static int targetFrameRate = -1;
  }

  public static class Cursor
  {
    public static bool visible = true;
  }

  public static class Debug
  {
    public static void Log(object message) => Console.WriteLine(message);

    public static void LogWarning(object message) => Console.WriteLine($"Warning: {message}");
  }

  public static class LayerMask
  {
    public static int NameToLayer(string layerName) => Engine.layers.TryGetValue(layerName, out int layer) ? layer : -1;
  }

  /// <summary>
  /// The host's handle on the engine: declares layers, loads the scene, runs frames, starts afresh.
  /// </summary>
  public static class Engine
  {
    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<GameObject> doomed = new List<GameObject>();
    internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
    internal static readonly Dictionary<string, int> layers = new Dictionary<string, int>();
    static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
    internal static bool loaded;
    internal static int scene, frame;
    internal static double clock;
    static double fixedClock;

    public static void Reset()
    {
      objects.Clear();
      doomed.Clear();
      coroutines.Clear();
      layers.Clear();
      Physics.touching.Clear();
      loaded = false;
      scene = frame = 0;
      clock = fixedClock = 0;
      Time.timeScale = 1f;
      Time.fixedDeltaTime = 0.02f;
      Application.targetFrameRate = -1;
      Cursor.visible = true;
    }

    public static void DeclareLayer(int layer, string layerName) => layers[layerName] = layer;

    // The objects made since the last load form the scene; the earlier scene leaves, but for what
    // DontDestroyOnLoad kept. Active objects get Awake, then OnEnable.
    public static void Load()
    {
      scene++;
      objects.Where(o => o.scene != 0 && o.transform.parent == null && !o.kept).ToList().ForEach(Remove);
      loaded = true;
      foreach (var o in objects.Where(o => o.scene == 0).ToList())
      {
        o.scene = scene;
      }
      objects.Where(o => o.transform.parent == null).ToList().ForEach(Wake);
    }

    public static IEnumerable<GameObject> Active() => objects.Where(o => o.activeInHierarchy).ToList();

    // Runs frames at the target frame rate for that much real time.
    public static void Run(float seconds)
    {
      for (double t = 0; t < seconds - 1e-6; t += FrameLength)
      {
        Frame();
      }
    }

    static float FrameLength => 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);

    public static void Frame()
    {
      frame++;
      float delta = Time.deltaTime = FrameLength * Time.timeScale;
      clock += delta;

      foreach (var behaviour in Behaviours().Where(b => !b.started))
      {
        behaviour.started = true;
        Send(behaviour, "Start");
      }

      fixedClock += delta;
      while (fixedClock >= Time.fixedDeltaTime)
      {
        fixedClock -= Time.deltaTime = Time.fixedDeltaTime;
        foreach (var behaviour in Behaviours().Where(b => b.started))
        {
          Send(behaviour, "FixedUpdate");
        }
        Physics.Step(Time.fixedDeltaTime);
      }
      Time.deltaTime = delta;

      // Unity also sends LateUpdate after Update; this loop does not.
      foreach (var behaviour in Behaviours().Where(b => b.started))
      {
        Send(behaviour, "Update");
      }

      coroutines.RemoveAll(c => c.done || !c.owner);
      foreach (var coroutine in coroutines.Where(c => c.Due).ToList())
      {
        coroutine.Step();
      }

      doomed.ToList().ForEach(Remove);
      doomed.Clear();
    }

    internal static List<T> Live<T>() => Active().SelectMany(o => o.components.OfType<T>()).ToList();

    static IEnumerable<MonoBehaviour> Behaviours() => Live<MonoBehaviour>().Where(b => b.enabled && b.gameObject.activeInHierarchy);

    // A message goes to each behaviour of the object that has a method of that name.
    public static void Send(GameObject target, string message, params object[] args)
    {
      foreach (var behaviour in target.components.OfType<MonoBehaviour>().ToList())
      {
        Send(behaviour, message, args);
      }
    }

    internal static void Send(MonoBehaviour behaviour, string message, params object[] args)
    {
      var key = (behaviour.GetType(), message);
      if (!messages.TryGetValue(key, out var method))
      {
        messages[key] = method = key.Item1.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
      }
      try
      {
        method?.Invoke(behaviour, method.GetParameters().Length == 0 ? null : args);
      }
      catch (TargetInvocationException e)
      {
        Report(e.InnerException, behaviour, message);
      }
    }

    // As the engine does, an exception in a script is logged and the frame goes on.
    internal static void Report(Exception e, MonoBehaviour behaviour, string where) => Console.WriteLine($"Exception in {behaviour.GetType().Name} {where}: {e}");

    // Awake (once) then OnEnable for the behaviours of an object that became active, and its
    // active children.
    internal static void Wake(GameObject target)
    {
      if (!loaded || !target.activeInHierarchy)
      {
        return;
      }
      foreach (var behaviour in target.transform.Tree().Where(t => t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.components.OfType<MonoBehaviour>()).ToList())
      {
        if (!behaviour.awoken)
        {
          behaviour.awoken = true;
          Send(behaviour, "Awake");
        }
        if (behaviour.enabled)
        {
          Send(behaviour, "OnEnable");
        }
      }
    }

    /// <summary>
    /// Removed objects get no OnDisable or OnDestroy, unlike objects removed by Unity's Destroy or
    /// by unloading a scene.
    /// </summary>
    static void Remove(GameObject target)
    {
      target.transform.SetParent(null);
      foreach (var t in target.transform.Tree().ToList())
      {
        t.gameObject.destroyed = true;
        t.gameObject.components.ForEach(c => c.destroyed = true);
        objects.Remove(t.gameObject);
      }
    }

    // Clones the hierarchy: fresh components with their public and serialized fields copied, and
    // references into the original hierarchy pointed at the clones.
    internal static Object Clone(Object original, Transform parent)
    {
      var map = new Dictionary<Object, Object>();
      var copy = CloneTree(original as GameObject ?? ((Component)original).gameObject, map);
      foreach (var (from, to) in map.Where(p => p.Key is Component && p.Key is not Transform).ToList())
      {
        ((Component)to).enabled = ((Component)from).enabled;
        for (var type = from.GetType(); type != typeof(Component); type = type.BaseType)
        {
          foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
          {
            if (field.IsPublic || field.IsDefined(typeof(SerializeField)))
            {
              var value = field.GetValue(from);
              field.SetValue(to, value is Object inner && map.TryGetValue(inner, out var clone) ? clone : value);
            }
          }
        }
      }
      copy.transform.SetParent(parent);
      Wake(copy);
      return map[original];
    }

    static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
    {
      var copy = new GameObject(original.name) { layer = original.layer, active = original.active };
      map[original] = copy;
      map[original.transform] = copy.transform;
      copy.transform.localPosition = original.transform.localPosition;
      copy.transform.localScale = original.transform.localScale;
      copy.transform.rotation = original.transform.rotation;
      foreach (var component in original.components.Where(c => c is not Transform))
      {
        map[component] = copy.Attach((Component)Activator.CreateInstance(component.GetType()));
      }
      foreach (Transform child in original.transform)
      {
        CloneTree(child.gameObject, map).transform.SetParent(copy.transform);
      }
      return copy;
    }
  }
}
