using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Example use of MimiMovie
/// </summary>
public class PlayMovieTextureExample_GarraNia : MonoBehaviour
{
  public MimiMovie m_exMovieTex; //A reference to the MimiMovie component in the scene

  /// <summary>
  /// Specifies movie file names to be played
  /// 
  /// Example filename:
  /// Tutorial - 2 - 1DOF Joint.bk2Vid.dorkus
  /// </summary>
  public string[] m_examplePlaylist;

  private AudioSource m_audioSource = null;

  private void Start()
  {
    // Makes this object receive mimiMovieFinished through SendMessage.
    m_exMovieTex.registerCallbackObject(gameObject);

    m_audioSource = gameObject.AddComponent<AudioSource>();

    if (m_examplePlaylist.Length > 0)
    {
      //Activate first movie
      m_currentMovie = 0;
      // If the playlist is empty, m_currentMovie stays -1 and nothing plays.
      PlayMovie();
    }
    else
    {
      Debug.LogWarning("[NG] No movies have been added to the example playlist.");
    }
  }

  private int m_currentMovie = -1;

  private void Update()
  {
    if (m_audioSource.isPlaying)
    {
      // Keeps the video clock following the audio clock.
      m_exMovieTex.setAudioSyncTime(m_audioSource.time);
    }

    if (Input.GetKeyDown(KeyCode.Space))
    {
      // Stopping goes through the same finished path, so this moves on to the next movie.
      m_exMovieTex.stop();
    }

    if (Input.GetKeyDown(KeyCode.X))
    {
      // Only the audio is moved here; the video catches up through setAudioSyncTime on the next
      // frame.
      m_audioSource.time = m_audioSource.time + UnityEngine.Random.Range(1.000f, 2.000f);
    }
    if (Input.GetKeyDown(KeyCode.Z))
    {
      m_audioSource.time = m_audioSource.time + UnityEngine.Random.Range(-1.000f, -2.000f);
    }
  }

  private void mimiMovieFinished()
  {
    m_audioSource.Stop();

    //Change to the next movie so it is ready to go by the time that the user presses space
    StartCoroutine(ChangeToNextMovie());
  }


  System.Collections.IEnumerator ChangeToNextMovie()
  {
    m_currentMovie++;

    //Cycle back through
    if (m_currentMovie >= m_examplePlaylist.Length)
    {
      // Wraps to the start, so a one-entry list replays the same movie.
      m_currentMovie = 0;
    }

    //Let Video refresh
    yield return new WaitForSeconds(0.5f);

    PlayMovie();
  }

  private void PlayMovie()
  {
    // The clip is loaded from Resources/Audio/<name> without an extension; a missing clip gives
    // null.
    m_audioSource.clip = Resources.Load("Audio/" + m_examplePlaylist[m_currentMovie]) as AudioClip;
    m_audioSource.time = 0;
    m_audioSource.Play();
    // The audio is started before the movie, so the sync offset is measured against a running
    // track.
    m_exMovieTex.loadMovieFromFilename(m_examplePlaylist[m_currentMovie] + ".dorkus"); //With extension
    m_exMovieTex.play();
  }
}
