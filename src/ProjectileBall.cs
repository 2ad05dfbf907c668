/*
 * Moves and scores the ball. ResetProjectile attaches it in front of a character, frozen and
 * following. While it follows, FixedUpdate tracks that character's aim. UnFreeze launches it along
 * the last aim at startSpeed, and from then on FixedUpdate holds its speed constant while physics
 * picks the direction. Each collision adds spin. Character contacts also add speed, record the
 * toucher, recolor the trail and can bend the path. Update checks the play bounds and applies the
 * spin.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProjectileBall : MonoBehaviour
{
  [SerializeField]
  protected Color[] charactercolors = new Color[3];

  [Space]
  [SerializeField]
  protected float radius = 0.75f;

  [SerializeField]
  protected float startSpeed = 0.15f;
  [SerializeField]
  protected float speed = 1f;
  [SerializeField]
  protected float speedAddition = 0.1f;
  [SerializeField]
  protected float maxSpeed = 2f;

  [Space]
  [SerializeField]
  protected float minZ = -20;
  [SerializeField]
  protected float maxZ = 40;

  [SerializeField]
  protected float minX = 10;
  [SerializeField]
  protected float maxX = 60;

  [SerializeField]
  protected Rigidbody myRigidbody;

  [SerializeField]
  protected TrailRenderer myTrailRenderer;

  /// <summary>
  /// Player IDs in touch order; the first is the starter. End zones scan it backwards to find the
  /// scorer, and PhysicsProp reads the last entry.
  /// </summary>
  public List<int> characterTouchedHistory { get; protected set; } = new List<int>();

  [Space]
  public float torqueForceSideAdd = 100f;
  public float torqueForceUpAdd = 10f;
  public float torqueForceUpStart = 500;
  public float torqueForceUpMax = 2000;

  protected Vector3 currentDirection;

  public bool frozen { get; protected set; }

  protected bool follow;

  protected CharacterBehaviour parentCharacter;

  protected bool flip;

  protected float torqueForceUp;
  protected float torqueForceSide;

  public void ResetProjectile(CharacterBehaviour parentCharacter)
  {
    characterTouchedHistory.Clear();
    characterTouchedHistory.Add(parentCharacter.playerID);

    this.parentCharacter = parentCharacter;

    // speed changes during play; startSpeed is its value at each reset.
    speed = startSpeed;

    transform.position = parentCharacter.transform.position + (parentCharacter.projectileOrientation * parentCharacter.projectileStartDistance);
    currentDirection = parentCharacter.projectileOrientation;

    myTrailRenderer.startColor = charactercolors[parentCharacter.playerID];
    myTrailRenderer.endColor = charactercolors[parentCharacter.playerID];

    Freeze();

    follow = true;

    flip = false;
    torqueForceUp = 0f;
    torqueForceSide = 0f;
  }

  public int GetLastTouchedCharacterID()
  {
    if (characterTouchedHistory.Count > 0)
    {
      return characterTouchedHistory[characterTouchedHistory.Count - 1];
    }

    // Returns -1 only when the history is empty, which happens only before the first
    // ResetProjectile.
    return -1;
  }

  public void UnFreeze()
  {
    frozen = false;
    follow = false;

    // Launch velocity is the last aim times the reset speed, for example 0.15 with the defaults.
    myRigidbody.velocity = (currentDirection * speed);

    myTrailRenderer.enabled = true;

    torqueForceUp = torqueForceUpStart;
    torqueForceSide = 0f;
  }

  public void Freeze()
  {
    frozen = true;

    myRigidbody.velocity = Vector3.zero;

    myTrailRenderer.enabled = false;

    torqueForceUp = 0f;
    torqueForceSide = 0f;
  }

  private void OnCollisionExit(Collision collision)
  {
    torqueForceUp += torqueForceUpAdd;
    if (torqueForceUp > torqueForceUpMax)
    {
      torqueForceUp = torqueForceUpMax;
    }

    torqueForceSide += torqueForceSideAdd;
    if (torqueForceSide > torqueForceUpMax)
    {
      torqueForceSide = torqueForceUpMax;
    }

    // The spin direction reverses on every contact, whatever was hit.
    flip = !flip;

    if (collision.gameObject.layer != LayerMask.NameToLayer("Character"))
    {
      return;
    }

    // Speed grows on character contacts only. With the defaults it goes 0.15 + 0.1 per hit and is
    // capped at 2 on the 19th hit.
    speed += speedAddition;
    if (speed > maxSpeed)
    {
      speed = maxSpeed;
    }


    CharacterBehaviour hitCharacter = collision.gameObject.GetComponent<CharacterBehaviour>();

    if (hitCharacter)
    {
      characterTouchedHistory.Add(hitCharacter.playerID);

      myTrailRenderer.startColor = charactercolors[hitCharacter.playerID];
      myTrailRenderer.endColor = charactercolors[hitCharacter.playerID];

      // Uses the character's own motion direction. If it points along the ball's travel (dot > 0),
      // the ball's direction becomes the average of both, scaled to speed. A stationary character
      // gives a zero vector and no change.
      Vector3 pushDirection = hitCharacter.GetComponent<Rigidbody>().velocity.normalized;

      if (Vector3.Dot(myRigidbody.velocity.normalized, pushDirection) > 0f)
      {
        myRigidbody.velocity = (myRigidbody.velocity.normalized + pushDirection).normalized * speed;
      }
    }
  }

  private void Update()
  {
    Vector3 position = transform.position;

    // Checked every frame, so the round restarts as soon as the ball leaves the rectangle.
    if (position.x < minX ||
      position.x > maxX ||
      position.z < minZ ||
      position.z > maxZ)
    {
      MyGameManager.Instance.ProjectileOutOfBounds();
    }

    // Torque
    transform.Rotate(Vector3.right * torqueForceUp * Time.deltaTime * (flip ? 1f : -1f) + Vector3.up * torqueForceSide * Time.deltaTime * (flip ? 1f : -1f));
  }

  /// <summary>
  /// After ResetProjectile both follow and frozen are true, so the ball tracks the character and
  /// skips the speed step. UnFreeze clears both.
  /// </summary>
  private void FixedUpdate()
  {
    if (follow)
    {
      transform.position = parentCharacter.transform.position + (parentCharacter.projectileOrientation * parentCharacter.projectileStartDistance);

      currentDirection = parentCharacter.projectileOrientation;

      myRigidbody.velocity = Vector3.zero;
    }

    if (frozen)
    {
      return;
    }

    // Keeps the physics direction but forces the magnitude to speed; a zero velocity stays zero.
    myRigidbody.velocity = myRigidbody.velocity.normalized * speed;
  }

}
