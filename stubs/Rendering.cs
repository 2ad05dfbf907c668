// Stand-ins for what Unity, its UI and TextMeshPro draw (UnityEngine, UnityEngine.UI, TMPro): no
// renderer, the components hold the values that the scripts set, and Gizmos prints its shapes.
namespace UnityEngine
{
  public class Material
  {
    public Color color = Color.white;
  }

  public class MeshRenderer : Component
  {
    // Each renderer has its own material instance.
    readonly Material instance = new Material();

    public Material material => instance;
  }

  public class TrailRenderer : Component
  {
    public Color startColor, endColor;
  }

  public class Canvas : Component
  {
  }

  public static class Gizmos
  {
    public static Color color = Color.white;
    public static Matrix4x4 matrix = Matrix4x4.identity;

    public static void DrawLine(Vector3 from, Vector3 to) => Debug.Log($"gizmo {color} line {matrix.MultiplyPoint(from)} to {matrix.MultiplyPoint(to)}");

    public static void DrawWireCube(Vector3 center, Vector3 size) => Debug.Log($"gizmo {color} wire cube {matrix.MultiplyPoint(center - size * 0.5f)} to {matrix.MultiplyPoint(center + size * 0.5f)}");
  }
}

namespace UnityEngine.UI
{
  public class Image : Component
  {
    public Color color = Color.white;
  }
}

namespace TMPro
{
  public class TMP_Text : UnityEngine.Component
  {
    public string text = "";
  }
}
