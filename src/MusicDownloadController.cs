/*
 * Opens one of two configurable links in the platform's external handler when the matching button
 * method is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class MusicDownloadController : MonoBehaviour 
{
    public string itunesURL = "https://geo.itunes.apple.com/us/music-video/never-gonna-give-you-up/277040657?mt=5&app=music";
    public string spotifyURL = "https://www.youtube.com/watch?v=DLzxrzFCyOs";

    public void downloadITunes()
    {
        Application.OpenURL(itunesURL);
    }

    public void downloadSpotify()
    {
        Application.OpenURL(spotifyURL);
    }

}
