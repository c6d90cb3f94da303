/*
 * Plays one chosen clip, then destroys its object after the clip's length.
 */
using UnityEngine;

public class SoundPlayerScript : MonoBehaviour
{
    public AudioClip[] sounds;

    public void PlaySound(int sound)
    {
        GetComponent<AudioSource>().PlayOneShot(sounds[sound]);
        Destroy(gameObject, sounds[sound].length);
    }
}
