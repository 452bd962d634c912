/*
 * Runs the tutorial as a chain of scene prefabs loaded by index from Tutorial/Scenes/Scene{n}.
 * Start(int) loads one scene, starts it and subscribes to its end. When it ends, PlayNextScene
 * reports the finished index, destroys it and starts the next, either from a prefab kept by
 * PreloadNextScene or by loading it. Once the index reaches SCENE_COUNT, it raises
 * OnTutorialFinished and destroys itself. Exiting to the main menu interrupts and disposes the
 * current scene and destroys the manager.
 */
using System;
using EvsaLin;
using EvsaLin.Resources;
using UnityEngine;

public class TutorialManager : MonoBehaviour
{
    public static Action<int> OnTutorialSceneFinished;
    public static Action OnTutorialFinished;

    public const int SCENE_COUNT = 4;
    private int _current;

    private TutorialScene _currentScene;

    private GameObject _nextScenePrefab;

    public bool canAttack;

    private void Start()
    {
        GameManager.Instance.OnExitToMainMenu += InterruptTutorial;
    }

    private void InterruptTutorial()
    {
        if (this._currentScene)
        {
            this._currentScene.InterruptScene();
            this._currentScene.Dispose();
        }
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        GameManager.Instance.OnExitToMainMenu -= InterruptTutorial;

        if (this._currentScene)
        {
            this._currentScene.InterruptScene();
            this._currentScene.Dispose();
        }
    }

    public void Start(int scene)
    {
        StartCoroutine(ResourceController.LoadResourceAsync<GameObject>("Tutorial/Scenes/Scene" + scene, (scenePrefab) =>
        {
            // If the prefab fails to load, nothing starts and _current keeps its old value.
            if (!scenePrefab) return;
            this._currentScene = Instantiate(scenePrefab).GetComponent<TutorialScene>();
            this._currentScene.StartScene();
            this._currentScene.OnSceneEnd += this.PlayNextScene;
            _current = scene;
        }));
    }

    private void PlayNextScene()
    {
        if (OnTutorialSceneFinished != null)
        {
            OnTutorialSceneFinished(_current);
        }

        this._currentScene.Dispose();
        Destroy(this._currentScene.gameObject);
        // Finishing scene 3, for example, makes _current 4, which equals SCENE_COUNT and ends the
        // tutorial.
        _current++;

        if (_current >= SCENE_COUNT)
        {
            if (OnTutorialFinished != null)
            {
                OnTutorialFinished();
            }
            Destroy(gameObject);
            return;
        }

        // A preloaded prefab is used once and then cleared, so a later scene loads fresh unless it
        // is preloaded again.
        if (this._nextScenePrefab)
        {
            this._currentScene = Instantiate(this._nextScenePrefab).GetComponent<TutorialScene>();
            this._currentScene.StartScene();
            this._currentScene.OnSceneEnd += this.PlayNextScene;
            this._nextScenePrefab = null;
        }
        else
        {
            this.Start(_current);
        }
    }

    public void PreloadNextScene()
    {
        // Loads at low background priority and restores the previous priority when the load
        // completes.
        var priority = Application.backgroundLoadingPriority;
        Application.backgroundLoadingPriority = ThreadPriority.Low;
        var next = _current + 1;
        StartCoroutine(ResourceController.LoadResourceAsync<GameObject>("Tutorial/Scenes/Scene" + next, (scenePrefab) =>
        {
            Application.backgroundLoadingPriority = priority;
            // The prefab is dropped if the current scene moved on during the load. A request made
            // in scene 1 targets 3... rather, next is 2; if scene 2 has already started, 2 != 3
            // and it is discarded.
            if (!scenePrefab || next != _current + 1) return;
            this._nextScenePrefab = scenePrefab;
        }));
    }
}
