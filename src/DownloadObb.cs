/*
 * Requests scene index 1 from LateUpdate, so the request repeats every frame for as long as this
 * object stays alive.
 */
using UnityEngine;
using BookStore.Misc;

public class DownloadObb : MonoBehaviour
{
    string expPath;
    bool alreadyLogged;
    bool downloadStarted, isFetchStarted;

    public Preloader preloader;

    void Start()
    {
    }

    void LateUpdate()
    {
        Application.LoadLevel(1);
    }
}
