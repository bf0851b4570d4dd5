/*
 * Holds the sound effect sources, assigned outside this code, and exposes the most recently
 * awakened instance through Instance.
 */
using UnityEngine;

/// <summary>
/// The game's sound effects; callers check Constants.SOUND before playing.
/// </summary>
public class Sounds : MonoBehaviour
{
    public static Sounds Instance { get; private set; }

    public AudioSource Button;
    public AudioSource Wrong;
    public AudioSource Move;
    public AudioSource Win;
    public AudioSource Lose;
    public AudioSource Draw;
    public AudioSource Captured;
    public AudioSource Check;
    public AudioSource NewMessage;

    void Awake()
    {
        // A later Sounds that wakes replaces this one in Instance.
        Instance = this;
    }

    public void PlayNewMessageReceive()
    {
        NewMessage.Play();
    }
}
