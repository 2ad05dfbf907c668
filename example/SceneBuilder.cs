// The host's part: makes the objects that the game's Unity scene holds, sets their fields as the
// scene file would (by reflection where a field is protected), makes Rewired's three players, then
// loads the scene.
using System.Reflection;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class SceneBuilder
{
  /// <summary>
  /// Indexed by player id, 0 to 2, like every per-player array below. The names prefix the
  /// per-player objects, and the tests use them to build the expected "Scored!" and "Won!" texts.
  /// </summary>
  public static readonly string[] names = { "Blue", "Red", "Green" };
  /// <summary>
  /// This very array, not a copy, is handed to the ball's charactercolors and to playerWonColor, so
  /// changing an entry changes both.
  /// </summary>
  public static readonly Color[] colors = { new Color(0.2f, 0.4f, 1f), new Color(1f, 0.2f, 0.2f), new Color(0.2f, 0.8f, 0.3f) };
  public static readonly Vector3 centre = new Vector3(35f, 0f, 10f);
  /// <summary>
  /// Each player sits on its own ray out from centre, the rays 120 degrees apart: the start is 18
  /// units out, the props 21 and the zone 24. The aim is the unit vector from the start back to
  /// centre. For Red, the start (19.41, 19) is (-15.59, 9) from centre, length 18, and its aim
  /// (0.866, -0.5) is that offset reversed and divided by 18.
  /// </summary>
  static readonly Vector3[] starts = { new Vector3(35f, 0f, -8f), new Vector3(19.41f, 0f, 19f), new Vector3(50.59f, 0f, 19f) };
  static readonly Vector3[] aims = { new Vector3(0f, 0f, 1f), new Vector3(0.866f, 0f, -0.5f), new Vector3(-0.866f, 0f, -0.5f) };
  static readonly Vector3[] zones = { new Vector3(35f, 0f, -14f), new Vector3(14.22f, 0f, 22f), new Vector3(55.78f, 0f, 22f) };
  static readonly Vector3[] props = { new Vector3(35f, 0f, -11f), new Vector3(16.8f, 0f, 20.5f), new Vector3(53.2f, 0f, 20.5f) };

  public static void Build()
  {
    // Every Build starts from an empty engine, so each test and the host get a fresh scene, fresh
    // layers and a fresh clock.
    Engine.Reset();
    // Names these layer numbers so that LayerMask.NameToLayer finds Character and Projectile.
    Engine.DeclareLayer(8, "Character");
    Engine.DeclareLayer(9, "Projectile");
    // The loop adds the players back in id order, so Players[i] is player i.
    ReInput.players.Players.Clear();

    var manager = Make("Managers", null).AddComponent<MyGameManager>();
    manager.gameObject.AddComponent<DontDestroyOnLoad>();

    for (int i = 0; i < 3; i++)
    {
      ReInput.players.Players.Add(new Player());

      var character = Make(names[i], null, starts[i]).AddComponent<CharacterBehaviour>();
      character.gameObject.layer = 8;
      character.playerID = i;
      character.projectileStartDirection = aims[i];
      // The start point is a separate object at the start position, so it stays fixed while the
      // character moves.
      Set(character, "startPoint", Make(names[i] + " Start", null, starts[i]).transform);
      Set(character, "myRigidbody", character.gameObject.AddComponent<Rigidbody>());
      Box(character.gameObject, new Vector3(1.5f, 3f, 1.5f));

      var zone = Make(names[i] + " Zone", null, zones[i]).AddComponent<ProjectileEndZone>();
      zone.zoneOwnerID = i;
      Set(zone, "boxCollider", Box(zone.gameObject, new Vector3(8f, 4f, 8f)));
      manager.projectileEndZones.Add(zone);

      var propsParent = Make(names[i] + " Props", null, props[i]).transform;
      // A child that is present at load; the start-up test expects the parent's only child after
      // the first frame to be a Player Props clone.
      Make("Placeholder", propsParent);
      manager.playerPropsParents.Add(propsParent);
      manager.playerPropsColors.Add(colors[i]);
    }

    var ball = Make("Ball", null, centre).AddComponent<ProjectileBall>();
    ball.gameObject.layer = 9;
    Set(ball, "charactercolors", colors);
    // The ball launches at 15 and gains 1 per pass up to a cap of 25; the tests expect 15 at
    // launch and 16 after one pass.
    Set(ball, "startSpeed", 15f);
    Set(ball, "speedAddition", 1f);
    Set(ball, "maxSpeed", 25f);
    Set(ball, "myRigidbody", ball.gameObject.AddComponent<Rigidbody>());
    Set(ball, "myTrailRenderer", ball.gameObject.AddComponent<TrailRenderer>());
    Box(ball.gameObject, Vector3.one * 1.5f);
    manager.projectileBall = ball;

    // The Prefabs object is inactive, so the templates under it get no Awake, Start or Update and
    // are left out of Active. The templates keep their own active flag true, so clones placed
    // under an active parent are live.
    var prefabs = Make("Prefabs", null);
    prefabs.SetActive(false);
    manager.playerPropsPrefabs = Make("Player Props", prefabs.transform).AddComponent<ColorProps>();
    var prop = Make("Prop", manager.playerPropsPrefabs.transform).AddComponent<PhysicsProp>();
    // The bound box is 4 wide in x, and the two 2-wide pieces at x -1 and 1 fill it exactly; each
    // piece has its own Rigidbody.
    Set(prop, "boundBox", Box(prop.gameObject, new Vector3(4f, 2f, 4f)));
    foreach (float x in new[] { -1f, 1f })
    {
      var piece = Make("Piece", prop.transform, new Vector3(x, 0f, 0f));
      piece.AddComponent<MeshRenderer>();
      Box(piece, new Vector3(2f, 2f, 4f));
      piece.AddComponent<Rigidbody>();
    }
    manager.commonPropsPrefab = Make("Common Props", prefabs.transform);
    manager.commonPropsPrefab.AddComponent<MeshRenderer>();
    manager.commonPropsParent = Make("Common Props Parent", null, centre).transform;

    var ui = Make("UI", manager.transform).AddComponent<UIManager>();
    ui.mainCanvas = ui.gameObject.AddComponent<Canvas>();
    var title = Make("Title Screen", ui.transform);
    Set(ui, "titleScreen", title);
    var scoreTexts = new TMP_Text[3];
    var overlay = Make("In-Game Overlay", ui.transform);
    Set(ui, "inGameOverlay", overlay);
    for (int i = 0; i < 3; i++)
    {
      var ready = Make(names[i] + " Ready", title.transform).AddComponent<PlayerReadyStateUI>();
      ready.playerID = i;
      Set(ready, "readyUpText", Text(ready.gameObject, ""));
      Set(ready, "readyUpImage", ready.gameObject.AddComponent<Image>());
      Set(ready, "colorReady", colors[i]);
      Set(ready, "colorNotReady", new Color(0.5f, 0.5f, 0.5f));
      // The score texts start empty; the start-up test expects "P1: 0" and so on after the first
      // frame.
      scoreTexts[i] = Text(Make($"P{i + 1} Score", overlay.transform), "");
    }
    var bump = Make("Connect", title.transform).AddComponent<Bump>();
    Set(bump, "text", Text(bump.gameObject, "Connect three controllers"));
    Set(ui, "playersScoreTexts", scoreTexts);

    var scored = Make("Scored", ui.transform);
    Set(ui, "playerScoredParent", scored);
    Set(ui, "playerScoredText", Text(scored, ""));
    // The round-start parent is the text's own object, not a separate container.
    Set(ui, "roundStartParent", Text(Make("Round Start", ui.transform), "Round start!").gameObject);
    var won = Make("Won", ui.transform);
    Set(ui, "playerWonParent", won);
    Set(ui, "playerWonText", Text(won, ""));
    Set(ui, "playerWonImage", won.AddComponent<Image>());
    Set(ui, "playerWonColor", colors);

    var dialog = Make("Dialog", ui.transform).AddComponent<DialogScript>();
    Set(dialog, "theParent", Make("Dialog Panel", dialog.transform).transform);
    // The hidden spot is 600 below the visible one; the dialog test expects the panel at y -600,
    // then 0, then -600 again.
    Set(dialog, "parentHiddenPos", new Vector3(0f, -600f, 0f));
    Set(dialog, "parentVisiblePos", Vector3.zero);
    Set(ui, "dialogScript", dialog);

    // Loading last means every field is set before any Awake or OnEnable runs, and all these
    // objects become one scene.
    Engine.Load();
  }

  /// <summary>
  /// The position is in world space and is set after parenting. With the default, a child lands at
  /// the world origin, not on its parent, so Placeholder under Blue Props (35, 0, -11) gets local
  /// position (-35, 0, 11).
  /// </summary>
  static GameObject Make(string name, Transform parent, Vector3 position = default)
  {
    var made = new GameObject(name);
    made.transform.SetParent(parent);
    made.transform.position = position;
    return made;
  }

  static BoxCollider Box(GameObject target, Vector3 size)
  {
    var box = target.AddComponent<BoxCollider>();
    box.size = size;
    return box;
  }

  static TMP_Text Text(GameObject target, string text)
  {
    var label = target.AddComponent<TMP_Text>();
    label.text = text;
    return label;
  }

  /// <summary>
  /// Finds a public or non-public instance field on the runtime type. A wrong name gives null from
  /// GetField and the call throws, and SetValue refuses a value of the wrong type.
  /// </summary>
  public static void Set(object target, string field, object value) => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
}
