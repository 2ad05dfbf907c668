// The example host: builds and loads the scene, shows its first frame, then plays the game from
// typed commands, one a line on standard input.
using System;
using System.Globalization;
using System.Linq;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
  /// <summary>
  /// The action names that hold, release and axis accept. Any other word in that place makes the
  /// line unreadable, and the usage text is printed.
  /// </summary>
  static readonly string[] actions = { "Ready", "CancelReady", "Start", "Horizontal", "Vertical", "OrientationX", "OrientationY" };

  public static void Main()
  {
    SceneBuilder.Build();
    // Start is sent by Engine.Frame, not by the load, so this first frame runs it before any typed
    // command is read.
    Engine.Frame();
    string line;
    while ((line = Console.ReadLine()) != null)
    {
      // Blank lines are skipped without a message. Command also gets the raw line, because select
      // takes the rest of it as a name that may contain spaces.
      if (line.Trim() != "" && !Command(line.Split(' ', StringSplitOptions.RemoveEmptyEntries), line))
      {
        Console.WriteLine($"cannot read \"{line}\"; commands: joysticks P N, hold P ACTION, release P ACTION, axis P ACTION VALUE, wait SECONDS, look, select NAME");
      }
    }
  }

  static bool Command(string[] words, string line)
  {
    // Only ids 0, 1 and 2 name a player. Any other id, or a non-number, leaves player null, which
    // fails every case that needs one, so "hold 3 Ready" is unreadable.
    Player player = words.Length > 1 && int.TryParse(words[1], out int id) && id >= 0 && id < 3 ? ReInput.players.Players[id] : null;
    bool action = words.Length > 2 && actions.Contains(words[2]);
    float number = 0f;
    // The last word is parsed as a number with the invariant culture, so "axis 0 Horizontal 0.5"
    // reads 0.5 under any locale. Only axis and wait use this number.
    bool numeric = float.TryParse(words[^1], NumberStyles.Float, CultureInfo.InvariantCulture, out number);
    switch (words[0])
    {
      case "joysticks" when player != null && words.Length == 3 && int.TryParse(words[2], out int count) && count >= 0:
        player.controllers.joystickCount = count;
        return true;
      // The when clause applies to both words; hold presses the button and release lets it go.
      case "hold" or "release" when player != null && words.Length == 3 && action:
        player.SetButton(words[2], words[0] == "hold");
        return true;
      case "axis" when player != null && words.Length == 4 && action && numeric && Math.Abs(number) <= 1f:
        player.SetAxis(words[2], number);
        return true;
      // Runs frames for that much game time, so "wait 0.5" at the default 60 frames a second runs
      // about 30 frames.
      case "wait" when words.Length == 2 && numeric && number >= 0f:
        Engine.Run(number);
        return true;
      case "look" when words.Length == 1:
        Look();
        return true;
      case "select" when words.Length > 1:
        // For "select Blue Zone", Substring(6) of the trimmed line is " Blue Zone", which trims to
        // "Blue Zone". Only active objects are searched, and no match makes the line unreadable.
        var selected = Engine.Active().FirstOrDefault(o => o.name == line.Trim().Substring(6).Trim());
        if (selected == null)
        {
          return false;
        }
        Gizmos.color = Color.white;
        Gizmos.matrix = Matrix4x4.identity;
        Engine.Send(selected, "OnDrawGizmosSelected");
        return true;
    }
    return false;
  }

  // The UI state and time scale, then each active object with what its components show.
  static void Look()
  {
    Console.WriteLine($"time {Time.time:F2}, UI {UIManager.UIState}, time scale {Time.timeScale}");
    foreach (var shown in Engine.Active())
    {
      string line = $"  {shown.name} {shown.transform.position}";
      // The scale is shown only when it is not 1, for example while a pulsing object is scaled.
      if (shown.transform.localScale.x != 1f)
      {
        line += $" scale {shown.transform.localScale.x:F2}";
      }
      if (shown.GetComponent<TMP_Text>() is TMP_Text text)
      {
        line += text.enabled ? $" text \"{text.text}\"" : " text hidden";
      }
      if (shown.GetComponent<Image>() is Image image)
      {
        line += $" image {image.color}";
      }
      if (shown.GetComponent<MeshRenderer>() is MeshRenderer mesh)
      {
        line += $" colour {mesh.material.color}";
      }
      if (shown.GetComponent<TrailRenderer>() is TrailRenderer trail && trail.enabled)
      {
        line += $" trail {trail.startColor}";
      }
      if (shown.GetComponent<Rigidbody>() is Rigidbody body)
      {
        // A kinematic body shows no velocity.
        line += body.isKinematic ? " kinematic" : $" velocity {body.velocity}";
      }
      Console.WriteLine(line);
    }
  }
}
