/*
 * Loads a helper scene, then draws a draggable window for choosing a culture, one of three levels
 * and a test count, and on Generate runs a coroutine that loads the dungeon scene and generates
 * dungeons in a loop. Each pass waits until the generator's completion event clears isGenerating,
 * then frames the camera over the rooms and pauses the editor. The Generate button works only
 * after Start has loaded the helper scene and while no test is running.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class DungeonGenerationTester : MonoBehaviour
{
    /// <summary>
    /// Passed to GenerateDungeon by value, so edits in the window during a run do not change that
    /// run.
    /// </summary>
    struct TesterData
    {
        public Rect GUIRect;
        public int cultureSelected;
        public string[] cultureNames;
        public int levelToGenerate;
        public int numberOfTests;
    }

    // data
    TesterData m_TesterData;
    
    // state
    bool testInProgess;
    bool isGenerating;
    bool isTestAvailable;
    int _testsDone;

    void Awake()
    {
        Initialize();
    }

    IEnumerator Start()
    {
        yield return SceneManager.LoadSceneAsync("TestManagers", LoadSceneMode.Additive);
        isTestAvailable = true;

        // The merchant singleton may appear some frames after the scene load, so this polls every
        // frame before disabling its collider.
        while(!HeroMerchant.Instance)
            yield return null;
        HeroMerchant.Instance.GetComponentInChildren<Collider2D>().enabled = false;
    }

    #region GUI
    /// <summary>
    /// Initializes data for the tester's gui.
    /// </summary>
    void Initialize()
    {
        m_TesterData.cultureNames = new string[] { ItemMaster.Culture.Golem.ToString(), ItemMaster.Culture.Forest.ToString(), ItemMaster.Culture.Desert.ToString(), ItemMaster.Culture.Tech.ToString(), ItemMaster.Culture.Unknown.ToString() };
        m_TesterData.GUIRect.height = 170f;
        m_TesterData.GUIRect.width = 500f;
        m_TesterData.numberOfTests = 1;
    }

    void OnGUI()
    {
        // GUI.Window returns the possibly dragged rect; storing it keeps the window where the user
        // moved it.
        m_TesterData.GUIRect = GUI.Window(0, m_TesterData.GUIRect, RenderTester, "Tester");
    }

    /// <summary>
    /// Renders the tester's gui.
    /// </summary>
    /// <param name="id"></param>
    void RenderTester(int id)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label("Culture: ");
        m_TesterData.cultureSelected = GUILayout.Toolbar(m_TesterData.cultureSelected, m_TesterData.cultureNames);
        GUILayout.EndHorizontal();

        // level selector and tests number
        GUILayout.BeginHorizontal();
        GUILayout.BeginVertical();
        if (GUILayout.Toggle(m_TesterData.levelToGenerate == 0, "Level 1:"))
        {
            m_TesterData.levelToGenerate = 0;
        }
        if (GUILayout.Toggle(m_TesterData.levelToGenerate == 1, "Level 2:"))
        {
            m_TesterData.levelToGenerate = 1;
        }
        if (GUILayout.Toggle(m_TesterData.levelToGenerate == 2, "Level 3:"))
        {
            m_TesterData.levelToGenerate = 2;
        }
        GUILayout.EndVertical();

        GUILayout.Label("Tests: ");
        // TryParse writes 0 when parsing fails, so non-numeric text resets the test count to zero.
        int.TryParse(GUILayout.TextField(m_TesterData.numberOfTests.ToString()), out m_TesterData.numberOfTests);
        GUILayout.EndHorizontal();

        // test button
        GUI.enabled = isTestAvailable && !testInProgess;
        // GUI.enabled is false during a test, so the slider only shows progress and cannot be
        // edited.
        if (testInProgess)
        {
            GUILayout.HorizontalSlider(_testsDone, 0, m_TesterData.numberOfTests);
        }
        else
        {
            if (GUILayout.Button("Generate"))
            {
                StartCoroutine(GenerateDungeon(m_TesterData));
            }
        }
    }
    #endregion

    IEnumerator GenerateDungeon(TesterData data)
    {
        testInProgess = true;
        isTestAvailable = false;
        isGenerating = false;
        _testsDone = 0;

        yield return SceneManager.LoadSceneAsync("Dungeon", LoadSceneMode.Additive);
        // Subscribed only after the dungeon scene loads and removed at the end, so the flag is
        // cleared only during a run.
        DungeonGenerator.OnGeneratedDungeon += DungeonGenerator_OnGeneratedDungeon;
        var mainCamera = Camera.main;
        var wait = new WaitForSeconds(1f);
        while (_testsDone <= data.numberOfTests)
        {
            if (DungeonManager.Instance)
            {
                // The previous dungeon is destroyed after a short delay; the three one-second
                // waits give that time to finish.
                Destroy(DungeonManager.Instance.gameObject, 0.1f);
            }
            yield return wait;
            yield return wait;
            yield return wait;

            // The cast binds before the addition, so the enum value is the toolbar index plus one;
            // index 0 gives value 1.
            var culture = (ItemMaster.Culture)data.cultureSelected+1;
            isGenerating = true;
            yield return StartCoroutine(DungeonGenerator.GenerateDungeon(culture, data.levelToGenerate, false));

            while (isGenerating)
                yield return null;

            Vector2 min = Vector2.zero;
            Vector2 max = Vector2.zero;

            // calculates min and max for all rooms and sets up their visibility
            foreach (var item in DungeonManager.Instance.dungeonRooms)
            {
                item.gameObject.SetActive(!item.isSecret);
                // min and max start at zero, so the bounds always include the origin; with all
                // rooms between x 10 and 20, min.x stays 0.
                min.x = Mathf.Min(item.transform.position.x - item.size.x * 0.5f, min.x);
                min.y = Mathf.Min(item.transform.position.y - item.size.y * 0.5f, min.y);
                max.x = Mathf.Max(item.transform.position.x + item.size.x * 0.5f, max.x);
                max.y = Mathf.Max(item.transform.position.y + item.size.y * 0.5f, max.y);

            }

            // places camera at center of all rooms
            mainCamera.transform.position = (Vector3)(min + max) * 0.5f;

            // sets up the camera zoom to the total size of all rooms
            mainCamera.orthographicSize = Mathf.Abs(max.x - min.x) * 0.1725f;

            _testsDone++;
            yield return wait;
            // Pauses the editor after each pass so the framed dungeon can be inspected before the
            // next one.
            Debug.Break();
            yield return wait;
        }
        DungeonGenerator.OnGeneratedDungeon -= DungeonGenerator_OnGeneratedDungeon;
        yield return SceneManager.UnloadSceneAsync("Dungeon");
        testInProgess = false;
        isTestAvailable = true;
    }

    private void DungeonGenerator_OnGeneratedDungeon()
    {
        isGenerating = false;
    }
}
