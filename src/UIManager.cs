/*
 * Manages the screens as a singleton with a static state going TitleScreen, Dialog, InGameOverlay.
 * ShowInGameOverlay plays the dialog, switches to the overlay and only then calls the game
 * manager's DialogFinished to start play. The banner methods are coroutines that show a panel for
 * a set time. The game manager yields on them, so its goal and round flow waits for each banner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
  public static UIManager Instance { get; protected set; }

  public enum State { TitleScreen, Dialog, InGameOverlay };
  /// <summary>
  /// Static so characters and the game manager can read it without the instance.
  /// </summary>
  public static State UIState { get; protected set; }

  public Canvas mainCanvas;

  [SerializeField]
  protected GameObject inGameOverlay;

  [SerializeField]
  protected GameObject titleScreen;

  [SerializeField]
  protected DialogScript dialogScript;

  [Space]
  [SerializeField]
  protected TMP_Text[] playersScoreTexts;

  [SerializeField]
  protected GameObject playerScoredParent;
  [SerializeField]
  protected TMP_Text playerScoredText;
  [Space]
  [SerializeField]
  protected float playerScoredTextDuration = 2f;

  [Space]
  [SerializeField]
  protected GameObject roundStartParent;

  [Space]
  [SerializeField]
  protected GameObject playerWonParent;
  [SerializeField]
  protected TMP_Text playerWonText;
  [SerializeField]
  protected Image playerWonImage;
  [SerializeField]
  protected Color[] playerWonColor;

  [SerializeField]
  protected float playerWonTextDuration = 4f;

  [SerializeField]
  protected float delayBeforeNewRound = 1f;

  void Awake()
  {
    Instance = this;
  }

  void Start()
  {
    ShowTitleScreen();
  }

  public string GetPlayerName(int playerID)
  {
    switch (playerID)
    {
      case 0:
        return "Blue";
      case 1:
        return "Red";
      case 2:
        return "Green";
      default:
        // Any other ID falls back to the number.
        return playerID.ToString();
    }
  }

  public void ResetScores()
  {
    for (int i = 0; i < playersScoreTexts.Length; i++)
    {
      SetPlayerScore(i, 0);
    }
  }

  public void SetPlayerScore(int playerID, int score)
  {
    // The label is one-based, so player 0 with score 3 shows "P1: 3"; playersScoreTexts needs an
    // entry per player ID.
    playersScoreTexts[playerID].text = $"P{playerID + 1}: {score}";
  }

  public IEnumerator ShowThatPlayerScored(int playerID, bool selfScore = false)
  {
    playerScoredParent.SetActive(true);
    if (selfScore)
    {
      playerScoredText.text = $"{GetPlayerName(playerID)} Failed!";
    }
    else
    {
      playerScoredText.text = $"{GetPlayerName(playerID)} Scored!";
    }
    yield return new WaitForSeconds(playerScoredTextDuration);
    playerScoredParent.SetActive(false);
  }

  public IEnumerator ShowThatPlayerWon(int playerID)
  {
    playerWonParent.SetActive(true);
    playerWonText.text = $"{GetPlayerName(playerID)} Won!";
    // playerWonColor is indexed by player ID, so it needs an entry for each winner ID.
    playerWonImage.color = playerWonColor[playerID];
    yield return new WaitForSeconds(playerWonTextDuration);

    playerWonParent.SetActive(false);
  }

  public IEnumerator ShowNewRoundStart()
  {
    roundStartParent.SetActive(true);
    yield return new WaitForSeconds(delayBeforeNewRound);
    roundStartParent.SetActive(false);
  }

  /// <summary>
  /// Hides every transient panel, so banners stopped mid-coroutine by the game manager do not stay
  /// on screen.
  /// </summary>
  public void ShowTitleScreen()
  {
    inGameOverlay.SetActive(false);
    titleScreen.SetActive(true);
    dialogScript.gameObject.SetActive(false);

    playerScoredParent.SetActive(false);
    roundStartParent.SetActive(false);
    playerWonParent.SetActive(false);

    UIState = State.TitleScreen;
  }

  /// <summary>
  /// Hides the overlay and enters Dialog first; the overlay appears only after the dialog finishes.
  /// </summary>
  public void ShowInGameOverlay()
  {
    inGameOverlay.SetActive(false);
    titleScreen.SetActive(false);
    dialogScript.gameObject.SetActive(true);

    UIState = State.Dialog;
    StartCoroutine(StartPlayingCoroutine());
  }

  protected IEnumerator StartPlayingCoroutine()
  {
    yield return dialogScript.PlayDialog();
    inGameOverlay.SetActive(true);
    UIState = State.InGameOverlay;

    MyGameManager.Instance.DialogFinished();
  }
}
