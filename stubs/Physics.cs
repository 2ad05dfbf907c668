// Stand-in for Unity's physics (UnityEngine): bodies that move by their velocity (no gravity, no
// contact response), axis-aligned box overlaps, and OnCollisionExit when two boxes part.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
  public class Rigidbody : Component
  {
    public Vector3 velocity;
    public bool isKinematic;
  }

  public abstract class Collider : Component
  {
    // Rotation and scale are ignored.
    internal abstract bool Overlaps(Vector3 center, Vector3 halfExtents);

    internal abstract bool Overlaps(Collider other);
  }

  public class BoxCollider : Collider
  {
    public Vector3 center;
    public Vector3 size = Vector3.one;

    internal override bool Overlaps(Vector3 otherCenter, Vector3 halfExtents)
    {
      Vector3 d = transform.position + center - otherCenter;
      Vector3 reach = halfExtents + size * 0.5f;
      return Mathf.Abs(d.x) < reach.x && Mathf.Abs(d.y) < reach.y && Mathf.Abs(d.z) < reach.z;
    }

    internal override bool Overlaps(Collider other) => other is BoxCollider box && Overlaps(box.transform.position + box.center, box.size * 0.5f);
  }

  public class Collision
  {
    public GameObject gameObject { get; internal set; }
  }

  public static class Physics
  {
    internal static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

    /// <summary>
    /// The orientation argument is ignored and the box stays axis-aligned, whereas Unity's
    /// OverlapBox turns the box by it.
    /// </summary>
    public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation) => Colliders().Where(c => c.Overlaps(center, halfExtents)).ToArray();

    static List<Collider> Colliders() => Engine.Live<Collider>().Where(c => c.enabled).ToList();

    static bool Moving(Collider c) => c.GetComponent<Rigidbody>() is { isKinematic: false };

    // One fixed step: bodies move, then the pairs that stopped overlapping get OnCollisionExit.
    internal static void Step(float deltaTime)
    {
      foreach (var body in Engine.Live<Rigidbody>().Where(b => !b.isKinematic))
      {
        body.transform.position += body.velocity * deltaTime;
      }

      var colliders = Colliders();
      var now = new HashSet<(Collider, Collider)>();
      for (int i = 0; i < colliders.Count; i++)
      {
        for (int j = i + 1; j < colliders.Count; j++)
        {
          var (a, b) = colliders[i].id < colliders[j].id ? (colliders[i], colliders[j]) : (colliders[j], colliders[i]);
          if ((Moving(a) || Moving(b)) && a.Overlaps(b))
          {
            now.Add((a, b));
          }
        }
      }

      foreach (var (a, b) in touching.Where(p => !now.Contains(p) && colliders.Contains(p.Item1) && colliders.Contains(p.Item2) && (Moving(p.Item1) || Moving(p.Item2))).ToList())
      {
        Engine.Send(a.gameObject, "OnCollisionExit", new Collision { gameObject = b.gameObject });
        Engine.Send(b.gameObject, "OnCollisionExit", new Collision { gameObject = a.gameObject });
      }
      touching.Clear();
      touching.UnionWith(now);
    }
  }
}
