/*
 * Tints each MeshRenderer under this object and hands an owner ID to each PhysicsProp beneath it.
 */
using UnityEngine;

public class ColorProps : MonoBehaviour
{
  public void ApplyColor(Color color)
  {
    foreach (var mesh in transform.GetComponentsInChildren<MeshRenderer>())
    {
      mesh.material.color = color;
    }
  }

  public void SetOwner(int characterOwner)
  {
    foreach (var prop in transform.GetComponentsInChildren<PhysicsProp>())
    {
      prop.SetOwner(characterOwner);
    }
  }

}
