using System;
using System.Linq;
using System.Reflection;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The tests share the engine and the scripts' static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
  static readonly string[] names = SceneBuilder.names;
  static MyGameManager Manager => MyGameManager.Instance;
  static ProjectileBall Ball => Manager.projectileBall;
  static Player P(int id) => ReInput.players.Players[id];
  static CharacterBehaviour C(int id) => CharacterBehaviour.characters[id];
  static GameObject Find(string name) => Engine.Active().FirstOrDefault(o => o.name == name);
  /// <summary>
  /// Finds only non-public instance fields: a public field or a wrong name gives null from
  /// GetField, and the call then throws.
  /// </summary>
  static T Field<T>(object target, string name) => (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
  static string[] Scores() => Field<TMP_Text[]>(UIManager.Instance, "playersScoreTexts").Select(t => t.text).ToArray();
  /// <summary>
  /// Every Rigidbody under that player's props parent, from the parent down, active or not.
  /// </summary>
  static Rigidbody[] Pieces(int id) => Manager.playerPropsParents[id].GetComponentsInChildren<Rigidbody>();

  /// <summary>
  /// Passes when the two vectors are within a distance of 0.01.
  /// </summary>
  static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 0.01f, $"{expected} != {actual}");

  /// <summary>
  /// Checks the condition before each frame and stops once it holds. The budget counts 60 frames
  /// per second of the argument, so 5 allows at most 300 frames, and a condition still false after
  /// that fails the test.
  /// </summary>
  static void RunUntil(Func<bool> condition, float seconds)
  {
    for (int frame = 0; frame < seconds * 60 && !condition(); frame++)
    {
      Engine.Frame();
    }
    Assert.True(condition());
  }

  /// <summary>
  /// The button is held for one frame and released the next, so the game sees a single press.
  /// </summary>
  static void Press(int id, string action)
  {
    P(id).SetButton(action, true);
    Engine.Frame();
    P(id).SetButton(action, false);
    Engine.Frame();
  }

  /// <summary>
  /// The flat direction from the character to the target: its x goes to OrientationX and its z to
  /// OrientationY. A target on the character itself gives a zero vector.
  /// </summary>
  static void Aim(int id, Vector3 target)
  {
    Vector3 direction = (target - C(id).transform.position).normalized;
    P(id).SetAxis("OrientationX", direction.x);
    P(id).SetAxis("OrientationY", direction.z);
  }

  static void ReadyUp()
  {
    SceneBuilder.Build();
    for (int i = 0; i < 3; i++)
    {
      // Each player needs a joystick, because the connect test shows that a player without one
      // loses ready.
      P(i).controllers.joystickCount = 1;
      Press(i, "Ready");
    }
  }

  // Three connected players ready up and sit through the intro; returns the first server.
  static int StartMatch()
  {
    ReadyUp();
    // Allows up to 300 frames to get through the dialog that follows the ready-up.
    RunUntil(() => UIManager.UIState == UIManager.State.InGameOverlay, 5f);
    return Ball.GetLastTouchedCharacterID();
  }

  // Once the scorer serves, they shoot into the other's zone; returns as the goal begins.
  static void ScoreOn(int scorer, int conceder)
  {
    // This is the scorer's serve: time is normal, the ball is frozen and the scorer is its only
    // toucher.
    RunUntil(() => Time.timeScale == 1f && Ball.frozen && Ball.characterTouchedHistory.SequenceEqual(new[] { scorer }), 20f);
    Aim(scorer, Manager.projectileEndZones[conceder].transform.position);
    // The drop in time scale marks the start of the goal.
    RunUntil(() => Time.timeScale < 1f, 5f);
    P(scorer).SetAxis("OrientationX", 0f);
    P(scorer).SetAxis("OrientationY", 0f);
  }

  [Fact]
  public void StartUpShowsTheTitleWithZeroScoresFrozenBallAndEachPlayersProps()
  {
    SceneBuilder.Build();
    Engine.Frame();

    Assert.Equal(UIManager.State.TitleScreen, UIManager.UIState);
    Assert.NotNull(Find("Title Screen"));
    Assert.Null(Find("In-Game Overlay"));
    Assert.Equal(new[] { "P1: 0", "P2: 0", "P3: 0" }, Scores());
    Assert.True(Ball.frozen);
    for (int i = 0; i < 3; i++)
    {
      // Each props parent has exactly one child, the Player Props clone, with its meshes in that
      // player's colour and its prop owned by that player.
      var props = Manager.playerPropsParents[i].Cast<Transform>().Single();
      Assert.Equal("Player Props", props.gameObject.name);
      Assert.All(props.GetComponentsInChildren<MeshRenderer>(), m => Assert.Equal(SceneBuilder.colors[i], m.material.color));
      Assert.Equal(i, props.GetComponentsInChildren<PhysicsProp>().Single().characterOwner);
    }
  }

  [Fact]
  public void ConnectTextPulsesUnderThreeJoysticksAndAPlayerWithoutOneLosesReady()
  {
    SceneBuilder.Build();
    P(0).controllers.joystickCount = 1;
    Press(0, "Ready");
    var connect = Find("Connect");
    // Read half a second apart, the Connect text has different scales, so it is pulsing.
    Engine.Run(0.5f);
    float scale = connect.transform.localScale.x;
    Engine.Run(0.5f);

    Assert.True(connect.GetComponent<TMP_Text>().enabled);
    Assert.NotEqual(scale, connect.transform.localScale.x);
    Assert.True(C(0).playerIsReady);

    // There are three joysticks in all but none for player 0, so the text hides and player 0 loses
    // ready.
    P(0).controllers.joystickCount = 0;
    P(1).controllers.joystickCount = 3;
    Engine.Frame();
    Assert.False(connect.GetComponent<TMP_Text>().enabled);
    Assert.False(C(0).playerIsReady);
  }

  [Fact]
  public void ReadyShowsReadyAndCancelReadyTakesItBackOnTheTitle()
  {
    SceneBuilder.Build();
    P(1).controllers.joystickCount = 1;
    var panel = Find("Red Ready");

    Press(1, "Ready");
    Assert.Equal("Ready!", panel.GetComponent<TMP_Text>().text);
    Assert.Equal(SceneBuilder.colors[1], panel.GetComponent<Image>().color);

    Press(1, "CancelReady");
    Assert.Equal("Press A to ready up", panel.GetComponent<TMP_Text>().text);
  }

  [Fact]
  public void ThreeReadyPlayersSeeTheDialogThenTheOverlayAndAFirstRound()
  {
    ReadyUp();
    RunUntil(() => UIManager.UIState == UIManager.State.Dialog, 0.1f);
    var panel = Find("Dialog Panel").transform;
    // Precision 0 compares the two values rounded to whole numbers.
    Assert.Equal(-600f, panel.position.y, 0);

    // Within a second the panel is up at 0. After another 1.5 seconds it is back at -600, and the
    // overlay is still not shown.
    Engine.Run(1f);
    Assert.Equal(0f, panel.position.y);
    Engine.Run(1.5f);
    Assert.Equal(-600f, panel.position.y);
    Assert.Null(Find("In-Game Overlay"));

    RunUntil(() => UIManager.UIState == UIManager.State.InGameOverlay, 1f);
    Assert.NotNull(Find("In-Game Overlay"));
    Assert.InRange(Ball.GetLastTouchedCharacterID(), 0, 2);
  }

  [Fact]
  public void RoundStartHoldsTheBallInFrontOfTheServerThenLaunchesIt()
  {
    int server = StartMatch();
    var character = C(server);
    for (int i = 0; i < 3; i++)
    {
      // Every character is back at its start point, and only the server's zone is triggered.
      Near(Field<Transform>(C(i), "startPoint").position, C(i).transform.position);
      Assert.Equal(i == server, Manager.projectileEndZones[i].triggered);
    }

    Aim(server, SceneBuilder.centre + new Vector3(5f, 0f, 0f));
    Engine.Run(0.1f);
    Assert.NotNull(Find("Round Start"));
    Assert.True(Ball.frozen);
    // The held ball sits 2 units ahead of the server along its aim.
    Near(character.transform.position + character.projectileOrientation * 2f, Ball.transform.position);

    RunUntil(() => !Ball.frozen, 1f);
    Assert.Null(Find("Round Start"));
    // The ball is launched at startSpeed, 15, along the aim.
    Near(character.projectileOrientation * 15f, Ball.GetComponent<Rigidbody>().velocity);
    Assert.True(Manager.projectileEndZones[server].triggered);
    // The server's zone stops being triggered a little over a second after launch.
    Engine.Run(1.05f);
    Assert.False(Manager.projectileEndZones[server].triggered);
  }

  [Fact]
  public void SticksMoveAtCappedSpeedAndAimStaysWithinSixtyDegrees()
  {
    // Picks a player other than the server.
    int mover = (StartMatch() + 1) % 3;
    var character = C(mover);
    Vector3 start = character.transform.position;

    P(mover).SetAxis("Horizontal", 1f);
    Engine.Run(0.5f);
    // Half a second at full right covers 10 units, a speed of 20; precision 0 accepts anything
    // from 9.5 to 10.5.
    Assert.Equal(10f, character.transform.position.x - start.x, 0);
    P(mover).SetAxis("Vertical", 1f);
    Engine.Run(0.1f);
    // Full right and full up together still give a speed of 20, not 20 times the square root of 2
    // (about 28.3).
    Assert.Equal(20f, character.GetComponent<Rigidbody>().velocity.magnitude, 3);

    foreach (float angle in new[] { 75f, -75f })
    {
      // Aims 75 degrees to either side of the start direction, and the aim stops at 60.
      Aim(mover, character.transform.position + Quaternion.Euler(0f, angle, 0f) * character.projectileStartDirection);
      Engine.Frame();
      Assert.Equal(Math.Sign(angle) * 60f, Vector3.SignedAngle(character.projectileStartDirection, character.projectileOrientation, Vector3.up), 1);
    }
    P(mover).SetAxis("OrientationX", 0f);
    P(mover).SetAxis("OrientationY", 0f);
    Engine.Frame();
    // With the stick released, the aim stays where it was last, at -60.
    Assert.Equal(-60f, Vector3.SignedAngle(character.projectileStartDirection, character.projectileOrientation, Vector3.up), 1);
  }

  [Fact]
  public void BallLeavingBoundsRestartsAndPassingACharacterSpeedsItUpAndCreditsTheShooter()
  {
    StartMatch();
    // No aim is set, so the first launch leaves the bounds. The ball is then frozen again, with no
    // score and normal time.
    RunUntil(() => !Ball.frozen, 2f);
    RunUntil(() => Ball.frozen, 5f);
    Assert.Equal(new[] { "P1: 0", "P2: 0", "P3: 0" }, Scores());
    Assert.Equal(1f, Time.timeScale);

    int server = Ball.GetLastTouchedCharacterID(), target = (server + 1) % 3;
    Aim(server, C(target).transform.position);
    // Two touchers means the server first, then the target the ball passed through.
    RunUntil(() => Ball.characterTouchedHistory.Count == 2, 5f);
    Engine.Frame();
    Assert.Equal(target, Ball.GetLastTouchedCharacterID());
    // One pass adds speedAddition to startSpeed: 15 + 1 = 16.
    Assert.Equal(16f, Ball.GetComponent<Rigidbody>().velocity.magnitude, 3);
    // The trail takes the colour of the character the ball last passed.
    Assert.Equal(SceneBuilder.colors[target], Ball.GetComponent<TrailRenderer>().startColor);

    // Then into the target's zone: the goal goes to the last player other than its owner.
    RunUntil(() => Time.timeScale < 1f, 2f);
    Assert.Equal($"{names[server]} Scored!", Find("Scored").GetComponent<TMP_Text>().text);
  }

  [Fact]
  public void GoalsScoreForTheShooterInSlowMotionAndOwnGoalsForNobody()
  {
    int server = StartMatch(), conceder = (server + 1) % 3;
    ScoreOn(server, conceder);
    // The goal is credited to the shooter, whose score goes to 1, and it plays at a quarter of
    // normal speed.
    Assert.Equal($"{names[server]} Scored!", Find("Scored").GetComponent<TMP_Text>().text);
    Assert.Equal($"P{server + 1}: 1", Scores()[server]);
    Assert.Equal(0.25f, Time.timeScale);
    RunUntil(() => Time.timeScale == 1f, 10f);
    Engine.Run(0.3f);
    // The next serve goes to the conceder.
    Assert.Equal(new[] { conceder }, Ball.characterTouchedHistory);

    // An own goal: the conceder's own ball comes back into their zone, as a rebound would bring it.
    RunUntil(() => !Manager.projectileEndZones[conceder].triggered, 3f);
    // The ball is moved straight onto the zone's position.
    Ball.transform.position = Manager.projectileEndZones[conceder].transform.position;
    RunUntil(() => Time.timeScale < 1f, 0.1f);
    Assert.Equal($"{names[conceder]} Failed!", Find("Scored").GetComponent<TMP_Text>().text);
    Assert.Equal($"P{conceder + 1}: 0", Scores()[conceder]);
    RunUntil(() => Time.timeScale == 1f, 10f);
    Engine.Run(0.3f);
    // After an own goal, the serve goes to the next player instead.
    Assert.Equal(new[] { (conceder + 1) % 3 }, Ball.characterTouchedHistory);
  }

  [Fact]
  public void TheThirdGoalWinsThenScoresResetAndANewRoundStarts()
  {
    int winner = StartMatch(), other = (winner + 1) % 3;
    // Goals alternate with the winner first, so the winner reaches 3 on the fifth goal while the
    // other has 2.
    for (int goal = 0; goal < 5; goal++)
    {
      ScoreOn(goal % 2 == 0 ? winner : other, goal % 2 == 0 ? other : winner);
    }
    Assert.Equal($"{names[winner]} Won!", Find("Won").GetComponent<TMP_Text>().text);
    Assert.Equal(SceneBuilder.colors[winner], Find("Won").GetComponent<Image>().color);

    RunUntil(() => Time.timeScale == 1f, 20f);
    Assert.Null(Find("Won"));
    Assert.Equal(new[] { "P1: 0", "P2: 0", "P3: 0" }, Scores());
    Engine.Run(0.3f);
    // The other player conceded last, so that player serves.
    Assert.Equal(new[] { other }, Ball.characterTouchedHistory);
    Assert.True(Ball.frozen);
  }

  [Fact]
  public void AnotherPlayersBallBreaksPropsButTheOwnersPassesThrough()
  {
    int server = StartMatch(), target = (server + 1) % 3;
    var character = C(server);
    // The server backs away from its start direction for 0.2 s, which puts it beside its own props
    // when it serves toward the target's zone.
    P(server).SetAxis("Horizontal", -character.projectileStartDirection.x);
    P(server).SetAxis("Vertical", -character.projectileStartDirection.z);
    Engine.Run(0.2f);
    P(server).SetAxis("Horizontal", 0f);
    P(server).SetAxis("Vertical", 0f);
    Aim(server, Manager.projectileEndZones[target].transform.position);
    Engine.Run(0.1f);
    Assert.True((Ball.transform.position - Manager.playerPropsParents[server].position).magnitude < 2f);
    // The server's own ball leaves the server's pieces kinematic.
    Assert.All(Pieces(server), b => Assert.True(b.isKinematic));

    RunUntil(() => !Pieces(target)[0].isKinematic, 5f);
    // The target's pieces come loose and take the ball's velocity.
    Assert.All(Pieces(target), b => Near(Ball.GetComponent<Rigidbody>().velocity, b.velocity));
    Assert.All(Pieces(server), b => Assert.True(b.isKinematic));
  }

  [Fact]
  public void StartOrALostControllerDuringPlayEndsTheGoalAndReturnsToTheTitle()
  {
    int server = StartMatch(), conceder = (server + 1) % 3;
    ScoreOn(server, conceder);
    // Four seconds of frames at a quarter speed is one second of game time, still inside the goal.
    Engine.Run(4f);
    // Start from the conceder ends the goal: only the conceder loses ready, and the scores reset.
    Press(conceder, "Start");
    Assert.Equal(UIManager.State.TitleScreen, UIManager.UIState);
    Assert.False(C(conceder).playerIsReady);
    Assert.True(C(server).playerIsReady);
    Assert.Equal(new[] { "P1: 0", "P2: 0", "P3: 0" }, Scores());
    // After this the goal's effects never come back: time is normal, the Scored text is gone and
    // the ball is frozen.
    Engine.Run(12f);
    Assert.Equal(1f, Time.timeScale);
    Assert.Null(Find("Scored"));
    Assert.True(Ball.frozen);

    // Readying the conceder again restarts the match, because the other two are still ready.
    Press(conceder, "Ready");
    RunUntil(() => UIManager.UIState == UIManager.State.InGameOverlay, 5f);
    server = Ball.GetLastTouchedCharacterID();
    ScoreOn(server, conceder = (server + 1) % 3);
    Engine.Run(4f);
    // Losing the joystick during a goal does the same and takes away that player's ready.
    P(server).controllers.joystickCount = 0;
    Engine.Frame();
    Assert.Equal(UIManager.State.TitleScreen, UIManager.UIState);
    Assert.False(C(server).playerIsReady);
    Engine.Run(12f);
    Assert.Null(Find("Scored"));
    Assert.True(Ball.frozen);
  }

  [Fact]
  public void CancelReadyDuringPlayKeepsThePlayerReady()
  {
    StartMatch();
    // CancelReady has no effect during play.
    Press(0, "CancelReady");
    Assert.True(C(0).playerIsReady);
    Assert.Equal(UIManager.State.InGameOverlay, UIManager.UIState);
  }

  [Fact]
  public void BallSpeedStopsAtMaxSpeed()
  {
    int server = StartMatch(), target = (server + 1) % 3;
    // Lowering maxSpeed makes a single pass cap the ball at 15.5 instead of 16.
    SceneBuilder.Set(Ball, "maxSpeed", 15.5f);
    Aim(server, C(target).transform.position);
    RunUntil(() => Ball.characterTouchedHistory.Count == 2, 5f);
    Engine.Frame();
    Assert.Equal(15.5f, Ball.GetComponent<Rigidbody>().velocity.magnitude, 3);
  }
}
