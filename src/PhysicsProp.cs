/*
 * Handles a breakable prop. Start makes the child rigidbodies kinematic and disables every
 * collider except boundBox, so the prop acts as one box. Each physics step, until triggered, it
 * looks for a projectile inside boundBox. A ball last touched by someone other than the owner
 * breaks it: the box turns off, the pieces get colliders and physics and take the ball's velocity.
 * Once triggered, it stops checking.
 */
using System.Collections.Generic;
using UnityEngine;

public class PhysicsProp : MonoBehaviour
{
  public int characterOwner;

  protected bool triggered;

  public void SetOwner(int owner)
  {
    characterOwner = owner;
  }

  [SerializeField]
  protected BoxCollider boundBox;

  protected List<Rigidbody> allRigidbodies = new List<Rigidbody>();
  protected List<Collider> allColliders = new List<Collider>();

  private void Start()
  {
    triggered = false;

    foreach (var rigidbody in transform.GetComponentsInChildren<Rigidbody>())
    {
      rigidbody.isKinematic = true;
      allRigidbodies.Add(rigidbody);
    }

    foreach (var collider in transform.GetComponentsInChildren<Collider>())
    {
      if (collider != boundBox)
      {
        collider.enabled = false;
        allColliders.Add(collider);
      }
    }

  }

  private void FixedUpdate()
  {
    if (triggered)
    {
      return;
    }

    // OverlapBox takes half extents, hence size * 0.5.
    foreach (var collider in Physics.OverlapBox(transform.position + boundBox.center, boundBox.size * 0.5f, transform.rotation))
    {
      if (collider.gameObject.layer == LayerMask.NameToLayer("Projectile"))
      {
        int projectileLastTouchedCharacterId = collider.GetComponent<ProjectileBall>().GetLastTouchedCharacterID();
        // The owner's own ball only ends this step's scan; the prop is checked again next step.
        if (characterOwner == projectileLastTouchedCharacterId)
        {
          break;
        }

        boundBox.enabled = false;
        var velocity = collider.gameObject.GetComponent<Rigidbody>().velocity;

        foreach (var mesh in allColliders)
        {
          mesh.enabled = true;
        }

        foreach (var body in allRigidbodies)
        {
          body.isKinematic = false;
          // Every piece starts with the same velocity, the ball's at the moment of contact.
          body.velocity = velocity;
        }

        triggered = true;
        break;
      }
    }
  }

}
