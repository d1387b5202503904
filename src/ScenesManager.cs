/*
 * Follows the page changes of a Player to show a loading screen, fire static events and keep a
 * short stack of scenes for going back. When a change starts, the loading screen is shown and the
 * scene being left may be pushed. When the change finishes, the screen is hidden, onMainMenuLoaded
 * or onDinoListSceneLoaded fires depending on the page index, and the stack is trimmed.
 * LoadPreviousScene pops the stack.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BookPlayer;

public class ScenesManager : MonoBehaviour
{
    public Player player;
    public LoadingScreenDino loadingScreenDino;

    public static System.Action onDinoListSceneLoaded;
    public static System.Action onMainMenuLoaded;
    public static System.Action onStartSceneChange;

    public static ScenesManager instance;

    private Stack<BookPlayer.Scene> _scenesStack;
    private int _lastSceneId = -1;

    void Awake()
    {
        instance = this;
        _scenesStack = new Stack<BookPlayer.Scene>();

        // Subscribing in Awake requires player to be assigned before this object wakes.
        player.onDoneSceneChange += OnDoneSceneChange;
        player.onStartSceneChange += OnStartSceneChange;
    }
    
    public void OnDoneSceneChange()
    {
        loadingScreenDino.Hide();
        int sceneId = player.GetCurrentPageIndex();
        switch (sceneId)
        {
            case -1:
                if (onMainMenuLoaded != null)
                {
                    onMainMenuLoaded();
                }
                _scenesStack.Clear();
                break;
            case 0:
                // On reaching page 0 with two entries, one is dropped, so the stack does not grow
                // past two through repeated trips.
                if (_scenesStack.Count == 2)
                {
                    _scenesStack.Pop();
                }
                  
                if (onDinoListSceneLoaded != null)
                {
                    onDinoListSceneLoaded();
                }
                break;
        }
        _lastSceneId = sceneId;
    }

    public void OnStartSceneChange()
    {
        if (onStartSceneChange != null)
        {
            onStartSceneChange();
        }
        loadingScreenDino.Show();

        var scene = player.GetCurrentScene();
        int sceneId = player.GetCurrentPageIndex();

        if (scene == null)
        {
            return;
        }

        // Only scenes at page index 0 or below are pushed, so positive pages are never returned to
        // through the stack.
        if (sceneId > 0)
        {
            return;
        }

        _scenesStack.Push( player.GetCurrentScene() );
    }

    public void LoadPreviousScene()
    {
        if (_scenesStack.Count > 0)
        {
            player.SwitchToScene(_scenesStack.Pop(), null, false);
        }
    }
}
