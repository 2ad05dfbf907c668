/*
 * Pulses this object's scale between 1 and 1 + scaleFactor and shows its text while the game
 * manager reports missing controllers, hiding the text otherwise.
 */
using UnityEngine;
using TMPro;

public class Bump : MonoBehaviour
{

  [SerializeField]
  protected float scaleFactor = 0.5f;

  [SerializeField]
  protected TMP_Text text;

  void Update()
  {
    if (!MyGameManager.Instance.AllControllersConnected())
    {
      text.enabled = true;
      transform.localScale = Vector3.one + (Vector3.one * scaleFactor * Mathf.Abs(Mathf.Sin(Time.time)));
    }
    else
    {
      text.enabled = false;
    }
  }
}
