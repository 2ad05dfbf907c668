// Stand-in for Rewired, the gamepad layer: the host makes the players (Rewired's input
// configuration would) and sets their joysticks, buttons and axes (the devices would).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
  public static class ReInput
  {
    public static PlayerHelper players { get; } = new PlayerHelper();
    public static ControllerHelper controllers { get; } = new ControllerHelper();

    public class PlayerHelper
    {
      public List<Player> Players { get; } = new List<Player>();
    }

    public class ControllerHelper
    {
      // Every connected joystick, whichever player has it.
      public int joystickCount => players.Players.Sum(p => p.controllers.joystickCount);
    }
  }

  public class Player
  {
    // Action to the frame in which its button was first held.
    readonly Dictionary<string, int> held = new Dictionary<string, int>();
    readonly Dictionary<string, float> axes = new Dictionary<string, float>();

    public ControllerHelper controllers { get; } = new ControllerHelper();

    public bool GetButton(string actionName) => held.ContainsKey(actionName);

    public bool GetButtonDown(string actionName) => held.TryGetValue(actionName, out int frame) && frame == Engine.frame;

    public float GetAxis(string actionName) => axes.GetValueOrDefault(actionName);

    // Between frames: a button held now is down in the next frame.
    public void SetButton(string actionName, bool down)
    {
      if (!down)
      {
        held.Remove(actionName);
      }
      else
      {
        held.TryAdd(actionName, Engine.frame + 1);
      }
    }

    public void SetAxis(string actionName, float value) => axes[actionName] = value;

    public class ControllerHelper
    {
      public int joystickCount;
    }
  }
}
