/*
 * Crossfades background music: other code assigns clip, and Update lowers the volume by one per
 * second, swaps in the new clip at zero and plays it, then raises the volume back to 1. Assigning
 * the clip already playing changes nothing.
 */
using UnityEngine;

public class MusicManager : MonoBehaviour {

    public AudioClip clip;

    private AudioSource audioSource;

	// Use this for initialization
	void Start () {
        audioSource = GetComponent<AudioSource>();
        // Starts equal to the playing clip so no fade happens until another clip is assigned.
        clip = audioSource.clip;
	}
	
	// Update is called once per frame
	void Update () {
	
        if (audioSource.clip != clip)
        {
            if (audioSource.volume > 0)
            {
                audioSource.volume -= Time.deltaTime;
            }
            else
            {
                audioSource.clip = clip;
                audioSource.Play();
            }
        }
        else
        {
            if (audioSource.volume < 1)
            {
                audioSource.volume += Time.deltaTime;
            }
        }

	}
}
