/*
 * Plays the iOS splash clip on iPhone and the Android clip elsewhere, waits for it to finish, then
 * loads the next scene in build order.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using System.Collections;


public class Splash : MonoBehaviour
{
    public GameObject videoPlane;
    public VideoPlayer videoPlayer;
    public VideoClip iosSplashClip;
    public VideoClip androidSplashClip;

    IEnumerator Start()
    {
        videoPlayer.clip = Application.platform == RuntimePlatform.IPhonePlayer ? iosSplashClip : androidSplashClip;
        videoPlayer.Prepare();
        while (!videoPlayer.isPrepared)
        {
            yield return null;
        }

        videoPlayer.Play();
        
        // The video plane appears 0.4 s after playback starts, so the first frames stay hidden.
        yield return new WaitForSeconds(0.4f);
        
        videoPlane.SetActive(true);
        
        while (videoPlayer.isPlaying)
        {
            yield return null;
        }

        
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
    }

}
