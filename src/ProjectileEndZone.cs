/*
 * Acts as one player's goal zone. Each physics step, unless triggered, it looks for a projectile
 * in its box and reports the scorer and itself to the game manager. The triggered flag latches
 * after a hit until ResetTrigger, or it is set for holdDuration by HoldForASec at round start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ProjectileEndZone : MonoBehaviour
{
  [SerializeField]
  protected BoxCollider boxCollider;

  public int zoneOwnerID;

  protected float holdDuration = 2f;

  public bool triggered { get; protected set; }

  public void ResetTrigger()
  {
    triggered = false;
  }

  public void HoldForASec()
  {
    StartCoroutine(HoldCoroutine(holdDuration));
  }

  /// <summary>
  /// Sets triggered back to false at the end even if ResetTrigger or a goal changed it in the
  /// meantime.
  /// </summary>
  protected IEnumerator HoldCoroutine(float duration)
  {
    triggered = true;
    yield return new WaitForSeconds(duration);
    triggered = false;
  }

  private void FixedUpdate()
  {
    if (triggered)
    {
      return;
    }

    // TransformPoint moves the box center into world space; OverlapBox takes half extents.
    foreach (var collider in Physics.OverlapBox(transform.TransformPoint(boxCollider.center), boxCollider.size * 0.5f, transform.rotation))
    {
      if (collider.gameObject.layer == LayerMask.NameToLayer("Projectile"))
      {
        OnProjectileEnter(collider.GetComponent<ProjectileBall>());
        break;
      }
    }
  }

  private void OnProjectileEnter(ProjectileBall projectile)
  {
    if (!projectile)
    {
      return;
    }

    triggered = true;

    int playerThatScored = zoneOwnerID;

    // Walks the history from newest to oldest. The scorer is the latest toucher who is not the
    // owner; for example, [0,1,2,1] into zone 1 gives scorer 2. If only the owner touched the
    // ball, the owner is reported, which the manager treats as a self goal.
    int i = projectile.characterTouchedHistory.Count;
    while (--i >= 0)
    {
      if (projectile.characterTouchedHistory[i] != zoneOwnerID)
      {
        playerThatScored = projectile.characterTouchedHistory[i];
        break;
      }
    }

    MyGameManager.Instance.OnProjectileHitsPlayerEndZone(playerThatScored, zoneOwnerID);
  }

  private void OnDrawGizmosSelected()
  {
    Gizmos.color = Color.red;
    Gizmos.matrix = transform.localToWorldMatrix;
    Gizmos.DrawWireCube(boxCollider.center, boxCollider.size);
  }

}
