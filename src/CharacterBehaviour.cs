/*
 * Drives one player's character from that player's Rewired input and keeps the aim direction used
 * to place and launch the ball. Awake registers the character in a static slot by playerID.
 * Initialize, called from the game manager's Start, looks up the Rewired player, so Update needs
 * Initialize to have run first. Update turns the sticks into a target velocity, which FixedUpdate
 * applies, and clamps the aim around projectileStartDirection. ResetForNewRound locks input and
 * StartNewRound unlocks it, so a round begins with the character motionless at its start point.
 */
using UnityEngine;
using Rewired;

public class CharacterBehaviour : MonoBehaviour
{
  /// <summary>
  /// Indexed by playerID, so playerID must be 0 to 2 or Awake throws.
  /// </summary>
  public static CharacterBehaviour[] characters = new CharacterBehaviour[3];

  /// <summary>
  /// LayerMask.NameToLayer returns -1 when no layer named "Character" exists.
  /// </summary>
  public static int CharacterLayer { get; protected set; }

  public int playerID;

  public Player player;

  public bool playerIsReady;

  [SerializeField]
  protected Transform startPoint;

  [SerializeField]
  protected Rigidbody myRigidbody;

  [Space]
  [SerializeField]
  protected float speed = 20.0f;
  [SerializeField]
  protected float vericalInputForce = 10f;

  [SerializeField]
  protected float radius = 0.75f;

  [SerializeField]
  protected float height = 3f;

  [Space]
  [SerializeField]
  protected float projectileMaxAngle = 60f;
  [SerializeField]
  public Vector3 projectileStartDirection = Vector3.one;
  [SerializeField]
  public float projectileStartDistance = 2f;

  public Vector3 projectileOrientation { get; protected set; }

  private float horizontalVelocity;
  private float verticalVelocity;

  private bool controlsLocked;

  void Awake()
  {
    characters[playerID] = this;
    CharacterLayer = LayerMask.NameToLayer("Character");
  }

  public void Initialize()
  {
    player = ReInput.players.Players[playerID];

    // Normalized in place because the aim clamp and the gizmo both measure angles and distances
    // against this field.
    projectileStartDirection.Normalize();

    ResetForNewRound();
  }

  void Update()
  {
    // Ready latches: once pressed it stays true until CancelReady on the title screen or until the
    // game manager clears it.
    if (!playerIsReady)
    {
      playerIsReady = player.GetButton("Ready");
    }
    else
    {
      if (UIManager.UIState == UIManager.State.TitleScreen)
      {
        if(player.GetButtonDown("CancelReady"))
        {
          playerIsReady = false;
        }
      }
    }

    // When locked, both axes read as zero, so the character stops and the aim keeps its reset
    // value.
    float horizontal = controlsLocked ? 0f : player.GetAxis("Horizontal");
    float vertical = controlsLocked ? 0f : player.GetAxis("Vertical");

    horizontalVelocity = horizontal * speed;
    verticalVelocity = vertical * speed;

    // Orientation
    {
      float orientationX = controlsLocked ? 0f : player.GetAxis("OrientationX");
      float orientationY = controlsLocked ? 0f : player.GetAxis("OrientationY");

      // A centred stick keeps the previous orientation, so the aim holds when the stick is
      // released.
      if (orientationX != 0f || orientationY != 0f)
      {
        projectileOrientation = new Vector3(orientationX, 0f, orientationY).normalized;
      }

      // Signed angle about world up; for example, with maxAngle 60 a stick aim at 90 degrees is
      // replaced by the start direction turned 60 degrees.
      float signedAngle = Vector3.SignedAngle(projectileStartDirection, projectileOrientation, Vector3.up);
      if (signedAngle > projectileMaxAngle)
      {
        projectileOrientation = Quaternion.Euler(0f, projectileMaxAngle, 0f) * projectileStartDirection;
      }
      else if (signedAngle < -projectileMaxAngle)
      {
        projectileOrientation = Quaternion.Euler(0f, -projectileMaxAngle, 0f) * projectileStartDirection;
      }

      projectileOrientation.Normalize();
    }
  }

  void FixedUpdate()
  {
    // Physics
    Vector3 desiredVelocity = new Vector3(horizontalVelocity, 0f, verticalVelocity);
    Vector3 directionDesiredVelocity = desiredVelocity.normalized;

    Vector3 newClampedVelocity = desiredVelocity;

    // Diagonal input exceeds speed: axes 1 and 1 at speed 20 give a magnitude of about 28.3, which
    // is cut to 20 in the same direction.
    if (desiredVelocity.magnitude > speed)
    {
      newClampedVelocity = directionDesiredVelocity * speed;
    }

    // The velocity is overwritten on every step, including y set to 0, so collisions leave no
    // lasting push.
    myRigidbody.velocity = newClampedVelocity;

  }

  #region Round Events

  /// <summary>
  /// Leaves controls locked until StartNewRound, so the character stays at startPoint during
  /// banners and dialogs.
  /// </summary>
  public void ResetForNewRound()
  {
    controlsLocked = true;

    horizontalVelocity = 0f;
    verticalVelocity = 0f;

    transform.position = startPoint.position;
    projectileOrientation = projectileStartDirection.normalized;
  }

  public void StartNewRound()
  {
    controlsLocked = false;
  }

  #endregion

  private void OnDrawGizmosSelected()
  {
    if (startPoint)
    {
      Gizmos.color = Color.red;
      Gizmos.DrawLine(startPoint.position, startPoint.position + projectileStartDirection.normalized * projectileStartDistance);
    }
  }
}
