/*
 * Slides theParent between a hidden and a visible local position as a timed sequence. PlayDialog
 * is a coroutine that appears, holds, hides and pauses, and it is meant to be yielded by another
 * coroutine so the caller waits for the whole sequence. OnEnable snaps theParent to the hidden
 * position, so each activation starts from there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DialogScript : MonoBehaviour
{

  [SerializeField]
  protected Transform theParent;

  [SerializeField]
  protected Vector3 parentHiddenPos;
  [SerializeField]
  protected Vector3 parentVisiblePos;

  [SerializeField]
  protected float appearingDuration = .5f;
  [SerializeField]
  protected float readingDuration = 1.5f;
  [SerializeField]
  protected float hidingDuration = .5f;
  [SerializeField]
  protected float afterwardsDuration = .5f;

  void OnEnable()
  {
    theParent.localPosition = parentHiddenPos;
  }

  public IEnumerator PlayDialog()
  {
    yield return LerpyFunc(appearingDuration, parentHiddenPos, parentVisiblePos);
    yield return new WaitForSeconds(readingDuration);
    yield return LerpyFunc(hidingDuration, parentVisiblePos, parentHiddenPos);
    yield return new WaitForSeconds(afterwardsDuration);
  }

  /// <summary>
  /// Interpolates linearly by elapsed Time.time. With a duration of 0.5, the factor is 0.5 at 0.25
  /// s. With a duration of zero the loop never runs. The final assignment lands exactly on toPos
  /// because the loop exits before the factor reaches 1.
  /// </summary>
  protected IEnumerator LerpyFunc(float duration, Vector3 fromPos, Vector3 toPos)
  {
    for( float t = Time.time, startTime = t, endTime = startTime+duration; t < endTime; t = Time.time )
    {
      theParent.localPosition = Vector3.Lerp(fromPos, toPos, (t-startTime)/duration);
      yield return null;
    }

    theParent.localPosition = toPos;
  }

}
