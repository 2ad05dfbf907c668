/*
 * Mirrors one character's ready flag into a label and an image color each frame; playerID indexes
 * the static characters array, so it must match a registered character.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class PlayerReadyStateUI : MonoBehaviour
{
  public int playerID;

  [Space]
  [SerializeField]
  protected TMP_Text readyUpText;

  [SerializeField]
  protected Image readyUpImage;
  [SerializeField]
  protected Color colorReady;
  [SerializeField]
  protected Color colorNotReady;

  void Update()
  {
    if(CharacterBehaviour.characters[playerID].playerIsReady)
    {
      readyUpText.text = "Ready!";
      readyUpImage.color = colorReady;
    }
    else
    {
      readyUpText.text = "Press A to ready up";
      readyUpImage.color = colorNotReady;
    }
  }
}
