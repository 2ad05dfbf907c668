/*
 * Runs the match as a singleton. Start initializes the characters registered in their Awake and
 * clears the placeholder props. Update switches between the title screen and play based on
 * controller and ready state. Each round resets the end zones and sets the ball on a starting
 * player. A banner coroutine then releases the ball. Goals go through one guarded coroutine that
 * slows time, updates scores, shows a banner and starts the next round. ResetGameWorld restores
 * time, scores, characters and freshly spawned props.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;

public class MyGameManager : MonoBehaviour
{
  public static MyGameManager Instance { get; protected set; }

  public int scoreToWin = 3;
  public int[] playersScores { get; protected set; } = new int[3];

  public float delayBeforeNewRound = .25f;

  public float timeScaleSlow = .25f;

  /// <summary>
  /// Captured before any slowdown so it can be restored. Scaling fixedDeltaTime with timeScale
  /// keeps the number of physics steps per real second constant during slow motion.
  /// </summary>
  public static float TrueFixedDeltaTime { get; protected set; }

  /// <summary>
  /// Indexed by player ID in StartNewRound, so the list order must match the player IDs.
  /// </summary>
  public List<ProjectileEndZone> projectileEndZones = new List<ProjectileEndZone>();

  [Space]
  public ProjectileBall projectileBall;

  [Space]
  public ColorProps playerPropsPrefabs;
  public List<Color> playerPropsColors = new List<Color>(3);
  public List<Transform> playerPropsParents = new List<Transform>(3);
  protected List<ColorProps> playerPropsInstances = new List<ColorProps>(3);

  [Space]
  public GameObject commonPropsPrefab;
  public Transform commonPropsParent;

  /// <summary>
  /// Non-null while a goal is being handled; it makes later end zone hits wait until that goal's
  /// coroutine finishes.
  /// </summary>
  protected Coroutine projectileHitsPlayerEndZoneCoroutine;

  void Awake()
  {
    Instance = this;

    TrueFixedDeltaTime = Time.fixedDeltaTime;

    Cursor.visible = false;
    Application.targetFrameRate = 60;
  }

  void Start()
  {
    foreach (var character in CharacterBehaviour.characters)
    {
      if (character)
      {
        character.Initialize();
      }
    }

    // Destroys any props placed under the player parents in the scene before ResetGameWorld spawns
    // fresh ones.
    foreach (Transform parent in playerPropsParents)
    {
      foreach (Transform props in parent.transform)
      {
        Destroy(props.gameObject);
      }
    }

    ResetGameWorld();
  }

  void Update()
  {
    if (!AllControllersConnected() || !AllPlayersReady())
    {
      if (UIManager.UIState == UIManager.State.InGameOverlay)
      {
        // StopAllCoroutines also stops the goal coroutine before it clears its own guard, so the
        // guard is cleared here.
        StopAllCoroutines();
        projectileHitsPlayerEndZoneCoroutine = null;

        ResetGameWorld();
        UIManager.Instance.ShowTitleScreen();
      }
    }
    else
    {
      // When everyone is connected and ready on the title screen, the dialog starts; its end calls
      // DialogFinished, which starts play.
      if (UIManager.UIState == UIManager.State.TitleScreen)
      {
        UIManager.Instance.ShowInGameOverlay();
      }
      else if (UIManager.UIState == UIManager.State.InGameOverlay)
      {
        // Any player pressing Start during play un-readies that player and returns everyone to the
        // title screen.
        foreach (var character in CharacterBehaviour.characters)
        {
          if (character.player.GetButtonDown("Start"))
          {
            character.playerIsReady = false;

            StopAllCoroutines();
            projectileHitsPlayerEndZoneCoroutine = null;

            ResetGameWorld();
            UIManager.Instance.ShowTitleScreen();
          }
        }
      }
    }
  }

  public void DialogFinished()
  {
    ResetGameWorld();

    var random = new System.Random();
    // Next's upper bound is exclusive, so the starter is 0, 1 or 2.
    StartNewRound(random.Next(0, 3));
  }

  /// <summary>
  /// Clears the ready flag of each player whose Rewired player has no joystick. The result itself
  /// depends only on the global joystick count reaching 3.
  /// </summary>
  public bool AllControllersConnected()
  {
    foreach (var character in CharacterBehaviour.characters)
    {
      if (character.player.controllers.joystickCount < 1)
      {
        character.playerIsReady = false;
      }
    }

    return (ReInput.controllers.joystickCount >= 3);
  }

  public bool AllPlayersReady()
  {
    foreach (var character in CharacterBehaviour.characters)
    {
      if (character.playerIsReady == false)
      {
        return false;
      }
    }

    return true;
  }

  public void SetAllPlayersNotReady()
  {
    foreach (var character in CharacterBehaviour.characters)
    {
      character.playerIsReady = false;
    }
  }

  /// <summary>
  /// Order: triggers are cleared, the ball is attached to the starter, and then the starter's zone
  /// is held so it cannot score as the round opens. Characters are reset and unlocked, and the ball
  /// is released only after the round-start banner.
  /// </summary>
  public void StartNewRound(int startingPlayerID)
  {
    foreach (ProjectileEndZone zone in projectileEndZones)
    {
      zone.ResetTrigger();
    }

    CharacterBehaviour startingPlayer = CharacterBehaviour.characters[startingPlayerID];
    projectileBall.ResetProjectile(startingPlayer);

    projectileEndZones[startingPlayerID].HoldForASec();

    foreach (var character in CharacterBehaviour.characters)
    {
      character.ResetForNewRound();
      character.StartNewRound();
    }

    StartCoroutine(StartNewRoundCoroutine());
  }

  protected IEnumerator StartNewRoundCoroutine()
  {
    yield return null;
    yield return UIManager.Instance.ShowNewRoundStart();
    projectileBall.UnFreeze();
  }

  /// <summary>
  /// Object destruction in Unity is deferred to the end of the frame, so the old and new props
  /// exist together briefly.
  /// </summary>
  public void ResetGameWorld()
  {
    Time.timeScale = 1f;
    Time.fixedDeltaTime = TrueFixedDeltaTime;

    playersScores = new int[3];

    UIManager.Instance.ResetScores();

    foreach (var projectileEndZone in projectileEndZones)
    {
      projectileEndZone.ResetTrigger();
    }

    projectileBall.Freeze();

    foreach (var character in CharacterBehaviour.characters)
    {
      if (character)
      {
        character.ResetForNewRound();
      }
      else
      {
        Debug.LogWarning("Character not assigned.");
      }
    }

    foreach (var props in playerPropsInstances)
    {
      Destroy(props.gameObject);
    }
    playerPropsInstances.Clear();

    // Exactly three player prop sets are spawned, so playerPropsParents and playerPropsColors need
    // three entries. Set i is owned by player i, so PhysicsProp ignores that player's own ball.
    for (int i = 0; i < 3; i++)
    {
      var propsInstance = Instantiate(playerPropsPrefabs, playerPropsParents[i], false);
      propsInstance.transform.localPosition = Vector3.zero;
      propsInstance.ApplyColor(playerPropsColors[i]);
      propsInstance.SetOwner(i);
      playerPropsInstances.Add(propsInstance);
    }

    foreach (Transform common in commonPropsParent)
    {
      Destroy(common.gameObject);
    }
    Instantiate(commonPropsPrefab, commonPropsParent);
  }

  public void OnProjectileHitsPlayerEndZone(int playerThatScored, int playerThatTookTheGoal)
  {
    if (projectileHitsPlayerEndZoneCoroutine == null)
    {
      projectileHitsPlayerEndZoneCoroutine = StartCoroutine(ProjectileHitsPlayerEndZoneCoroutine(playerThatScored, playerThatTookTheGoal));
    }
  }

  protected IEnumerator ProjectileHitsPlayerEndZoneCoroutine(int playerThatScored, int playerThatTookTheGoal)
  {
    Debug.Log($"Player {playerThatScored} scored!");

    // The player who conceded starts next. When the scorer is the zone owner, meaning only the
    // owner touched the ball, no point is given and the next player starts. For example, an own
    // goal by player 2 gives a starter of (2+1)%3 = 0.
    int nextStartingPlayer = playerThatTookTheGoal;
    if (playerThatScored != playerThatTookTheGoal)
    {
      playersScores[playerThatScored]++;
      UIManager.Instance.SetPlayerScore(playerThatScored, playersScores[playerThatScored]);
    }
    else
    {
      nextStartingPlayer = (nextStartingPlayer + 1) % 3;
    }

    Time.timeScale = timeScaleSlow;
    Time.fixedDeltaTime = timeScaleSlow * TrueFixedDeltaTime;

    // On an own goal this compares the owner's unchanged score, which can still meet scoreToWin if
    // it was already reached.
    if (playersScores[playerThatScored] >= scoreToWin)
    {
      Debug.Log($"Player {playerThatScored} wins!");
      yield return UIManager.Instance.ShowThatPlayerWon(playerThatScored);
      // Resetting here restores time scale and zeroes scores before the pause, so the following
      // wait runs at normal speed.
      ResetGameWorld();
      yield return new WaitForSeconds(delayBeforeNewRound);
      StartNewRound(nextStartingPlayer);
    }
    else
    {
      yield return UIManager.Instance.ShowThatPlayerScored(playerThatScored, playerThatScored == playerThatTookTheGoal);

      Time.timeScale = 1f;
      Time.fixedDeltaTime = TrueFixedDeltaTime;

      yield return new WaitForSeconds(delayBeforeNewRound);
      StartNewRound(nextStartingPlayer);
    }

    // Cleared only after the next round has started, so hits during banners are ignored.
    projectileHitsPlayerEndZoneCoroutine = null;
  }

  /// <summary>
  /// Called by the ball every frame it is outside its bounds. StartNewRound places it back on a
  /// player, which ends the repeats.
  /// </summary>
  public void ProjectileOutOfBounds()
  {
    Debug.Log("Out Of Bounds! Silly bugs..");

    var random = new System.Random();
    StartNewRound(random.Next(0, 3));
  }

}
