// Stand-in for the Unity engine's object model (UnityEngine, UnityEngine.SceneManagement, TMPro):
// a real scene graph of objects, components and transforms, copied and destroyed as the engine
// does, with behaviours run one frame at a time by Host.RunFrame. Nothing is drawn: objects only
// hold their state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
  public class Object
  {
    internal bool m_destroyed;

    public virtual string name { get; set; }

    private static bool Alive(Object o) => o is not null && !o.m_destroyed;

    // a destroyed object compares equal to null, as the engine's do
    public static bool operator ==(Object a, Object b) => !Alive(a) && !Alive(b) || ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => Alive(o);
    public override bool Equals(object other) => other is Object o ? this == o : other is null && !Alive(this);
    public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

    // Copies the whole hierarchy with every component; with worldPositionStays false the copy
    // keeps its local transform under the new parent.
    public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
    {
      if (!Alive(original)) throw new ArgumentException("The object to instantiate is null or destroyed");
      var copy = Copy(original.transform, original.transform.parent).gameObject;
      copy.name = original.name + "(Clone)";
      copy.transform.SetParent(parent, worldPositionStays);
      foreach (var behaviour in copy.GetComponentsInChildren<MonoBehaviour>(true)) Host.Add(behaviour);
      return copy;
    }

    private static Transform Copy(Transform source, Transform parent)
    {
      var copy = new GameObject(source.name) { m_active = source.gameObject.m_active };
      copy.transform.SetParent(parent, false);
      copy.transform.localPosition = source.localPosition;
      copy.transform.localRotation = source.localRotation;
      copy.transform.localScale = source.localScale;
      foreach (var component in source.gameObject.m_components)
        if (component is not Transform) copy.m_components.Add(component.CopyTo(copy));
      foreach (var child in source.m_children) Copy(child, copy.transform);
      return copy.transform;
    }

    // Takes the object out at once; a parent's children can still be walked meanwhile, since
    // walking them goes over a copy of the list.
    public static void Destroy(Object obj)
    {
      if (!Alive(obj)) return;
      if (obj is Component component)
      {
        component.gameObject.m_components.Remove(component);
        TakeOut(component);
        return;
      }
      var gameObject = (GameObject)obj;
      gameObject.transform.SetParent(null, false);
      TakeOut(gameObject);
    }

    private static void TakeOut(Object obj)
    {
      obj.m_destroyed = true;
      if (obj is MonoBehaviour behaviour) Host.Remove(behaviour);
      if (obj is not GameObject gameObject) return;
      foreach (var component in gameObject.m_components) TakeOut(component);
      foreach (var child in gameObject.transform.m_children) TakeOut(child.gameObject);
    }
  }

  public sealed class GameObject : Object
  {
    internal readonly List<Component> m_components = new List<Component>();
    internal bool m_active = true;

    public GameObject(string name)
    {
      this.name = name;
      transform = new Transform { m_gameObject = this };
      m_components.Add(transform);
    }

    public Transform transform { get; }
    public bool activeSelf => m_active;
    internal bool activeInHierarchy => m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value) => m_active = value;

    public T GetComponent<T>()
    {
      foreach (var component in m_components)
        if (component is T found) return found;
      return default;
    }

    public T AddComponent<T>() where T : Component, new()
    {
      var component = new T { m_gameObject = this };
      m_components.Add(component);
      if (component is MonoBehaviour behaviour) Host.Add(behaviour);
      return component;
    }

    // depth first, the object itself first, so that a copy lists its parts as its original does
    public T[] GetComponentsInChildren<T>(bool includeInactive)
    {
      var found = new List<T>();
      Collect(transform, includeInactive, found);
      return found.ToArray();
    }

    private static void Collect<T>(Transform t, bool includeInactive, List<T> found)
    {
      if (!includeInactive && !t.gameObject.activeInHierarchy) return;
      foreach (var component in t.gameObject.m_components)
        if (component is T each) found.Add(each);
      foreach (var child in t.m_children) Collect(child, includeInactive, found);
    }
  }

  public class Component : Object
  {
    internal GameObject m_gameObject;

    public GameObject gameObject => m_gameObject;
    public Transform transform => m_gameObject.transform;
    public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }

    public T GetComponent<T>() => m_gameObject.GetComponent<T>();

    public T[] GetComponentsInChildren<T>(bool includeInactive) =>
        m_gameObject.GetComponentsInChildren<T>(includeInactive);

    public T GetComponentInParent<T>()
    {
      for (var t = transform; t != null; t = t.parent)
        if (t.GetComponent<T>() is T found) return found;
      return default;
    }

    // a field-by-field copy, as the engine copies a component's settings
    internal virtual Component CopyTo(GameObject owner)
    {
      var copy = (Component)MemberwiseClone();
      copy.m_gameObject = owner;
      return copy;
    }
  }

  public sealed class Transform : Component, IEnumerable
  {
    internal readonly List<Transform> m_children = new List<Transform>();

    public Transform parent { get; private set; }
    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;

    public void SetParent(Transform newParent, bool worldPositionStays)
    {
      if (!worldPositionStays)
      {
        MoveUnder(newParent);
        return;
      }
      // the world placement is read only when it is to be kept
      var world = localToWorldMatrix;
      var worldRotation = rotation;
      MoveUnder(newParent);
      rotation = worldRotation;
      position = world.MultiplyPoint3x4(Vector3.zero);
      // the scale that keeps each axis as long in the world as before
      var rest = (newParent is null ? Matrix4x4.identity : newParent.worldToLocalMatrix) * world;
      localScale = new Vector3(rest.GetColumn(0).magnitude, rest.GetColumn(1).magnitude, rest.GetColumn(2).magnitude);
    }

    private void MoveUnder(Transform newParent)
    {
      parent?.m_children.Remove(this);
      parent = newParent;
      newParent?.m_children.Add(this);
    }

    public Vector3 position
    {
      get => localToWorldMatrix.MultiplyPoint3x4(Vector3.zero);
      set => localPosition = parent is null ? value : parent.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
      get => parent is null ? localRotation : parent.rotation * localRotation;
      set => localRotation = parent is null ? value : Quaternion.Inverse(parent.rotation) * value;
    }

    public Matrix4x4 localToWorldMatrix =>
        (parent is null ? Matrix4x4.identity : parent.localToWorldMatrix) * Matrix4x4.TRS(localPosition, localRotation, localScale);

    // the inverse of localToWorldMatrix: unscale, unrotate and untranslate, then the parent's
    public Matrix4x4 worldToLocalMatrix
    {
      get
      {
        var unrotate = Quaternion.Inverse(localRotation);
        var unscale = new Vector3(1 / localScale.x, 1 / localScale.y, 1 / localScale.z);
        return Matrix4x4.TRS(Vector3.zero, Quaternion.identity, unscale)
            * Matrix4x4.TRS(unrotate * -localPosition, unrotate, Vector3.one)
            * (parent is null ? Matrix4x4.identity : parent.worldToLocalMatrix);
      }
    }

    public Vector3 TransformPoint(Vector3 point) => localToWorldMatrix.MultiplyPoint3x4(point);
    public Vector3 InverseTransformPoint(Vector3 point) => worldToLocalMatrix.MultiplyPoint3x4(point);
    public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
    public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

    // a path of child names, e.g. "Keyboard/Block"
    public Transform Find(string path)
    {
      var found = this;
      foreach (var step in path.Split('/'))
        if ((found = found.m_children.Find(child => child.name == step)) is null) return null;
      return found;
    }

    public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();
  }

  public class MonoBehaviour : Component
  {
    internal bool m_awake, m_started;

    internal override Component CopyTo(GameObject owner)
    {
      var copy = (MonoBehaviour)base.CopyTo(owner);
      copy.m_awake = copy.m_started = false;
      return copy;
    }
  }

  // The engine's player loop, driven by the host: Awake once a behaviour is on an active object,
  // Start before its first Update, Update once a frame and OnDestroy when it is taken out.
  public static class Host
  {
    private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();

    internal static void Add(MonoBehaviour behaviour)
    {
      s_behaviours.Add(behaviour);
      if (behaviour.gameObject.activeInHierarchy) Wake(behaviour);
    }

    internal static void Remove(MonoBehaviour behaviour)
    {
      if (s_behaviours.Remove(behaviour) && behaviour.m_awake) Send(behaviour, "OnDestroy");
    }

    public static void RunFrame()
    {
      foreach (var behaviour in s_behaviours.ToArray())
      {
        if (!behaviour || !behaviour.gameObject.activeInHierarchy) continue;
        Wake(behaviour);
        if (!behaviour.m_started)
        {
          behaviour.m_started = true;
          Send(behaviour, "Start");
        }
        if (behaviour) Send(behaviour, "Update");
      }
    }

    private static void Wake(MonoBehaviour behaviour)
    {
      if (behaviour.m_awake) return;
      behaviour.m_awake = true;
      Send(behaviour, "Awake");
    }

    // The engine finds these messages by name, private ones and those of base classes too; an
    // exception is logged and the frame goes on.
    private static void Send(MonoBehaviour behaviour, string message)
    {
      const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
          | BindingFlags.DeclaredOnly;
      for (var type = behaviour.GetType(); type != null; type = type.BaseType)
      {
        var method = type.GetMethod(message, flags, Type.EmptyTypes);
        if (method == null) continue;
        try
        {
          method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
        catch (Exception e)
        {
          Console.WriteLine($"[Exception] {behaviour.GetType().Name}.{message}: {e}");
        }
        return;
      }
    }
  }

  public sealed class Mesh : Object
  {
    public Bounds bounds { get; set; }
    public bool isReadable { get; internal set; } = true;
  }

  public sealed class MeshFilter : Component
  {
    public Mesh sharedMesh { get; set; }
  }

  public sealed class MeshRenderer : Component { }

  public sealed class Light : Component { }

  public static class Application
  {
    // a dedicated server is started with -batchmode
    public static bool isBatchMode { get; } =
        Array.IndexOf(Environment.GetCommandLineArgs(), "-batchmode") >= 0;
  }

  public enum KeyCode
  {
    None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
  }
}

namespace UnityEngine.SceneManagement
{
  public struct Scene { }

  public enum LoadSceneMode { Single }

  public static class SceneManager
  {
    public static event Action<Scene, LoadSceneMode> sceneLoaded;

    public static void LoadScene(string sceneName) =>
        sceneLoaded?.Invoke(new Scene(), LoadSceneMode.Single);
  }
}

namespace TMPro
{
  public class TMP_Text : UnityEngine.Component
  {
    public string text { get; set; }
  }

  public sealed class TextMeshProUGUI : TMP_Text { }
}
