/*
 * Groups one walking sound and several hit sounds as serializable data.
 */
using UnityEngine;

[System.Serializable]
public class CreatureSoundCollection {

  public AudioClip walk;
  public AudioClip[] hit;

}
