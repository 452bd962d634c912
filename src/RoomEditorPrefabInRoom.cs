/*
 * Editor widget for one prefab placed in a room, tied to a PrefabSpawn whose position it edits.
 * Placement starts with SetSpawnMode: the image follows the mouse until the left button is
 * pressed, then the editor GUI's OnPrefabInRoomPositionChanged is called. Outside that mode,
 * Update asks the editor every frame to place the widget through
 * OnPrefabInRoomPositionChangedFromText. The X and Y fields write straight into the spawn info;
 * the delete handler forwards to the editor, and a click opens the info panel.
 */
using Moonlighter.DungeonGeneration;
using UnityEngine;
using UnityEngine.UI;

public class RoomEditorPrefabInRoom : MonoBehaviour {


    public DungeonRoomEditorGUI editor;

    public string prefabInRoomName;
    public UnityEngine.UI.Image image;
    public UnityEngine.UI.Button button;

    public DungeonRoomInfo.PrefabSpawn info;

    public RectTransform infoHolder;

    public RectTransform rTransform;
    public InputField X;
    public InputField Y;

    public bool isSpawning = false;

    private void Awake()
    {
        rTransform = GetComponent<RectTransform>();
    }

    public void OnDelete()
    {
        editor.OnDeletedPrefabInRoom(this);
    }

    public void OnPositionChanged()
    {
        // An empty field keeps the current coordinate. Other text goes through Convert.ToSingle,
        // which uses the current culture's number format and throws on text that is not a number,
        // before the editor is notified.
        info.position = new Vector2(string.IsNullOrEmpty(X.text)? info.position.x:System.Convert.ToSingle(X.text),
            string.IsNullOrEmpty(Y.text) ? info.position.y : System.Convert.ToSingle(Y.text));
        editor.OnPrefabInRoomPositionChangedFromText(this);
    }

    public void OnButtonClick()
    {
        infoHolder.gameObject.SetActive(true);
    }

    public void Update()
    {
        if (isSpawning)
            image.rectTransform.position = Input.mousePosition;
        else
            editor.OnPrefabInRoomPositionChangedFromText(this);

        // Ends on button press (GetKeyDown), unlike the enemy move handle, which ends on release.
        if (isSpawning && Input.GetKeyDown(KeyCode.Mouse0))
        {
            isSpawning = false;
            OnSpawnFinished();
        }
    }
    private void OnSpawnFinished()
    {
        editor.OnPrefabInRoomPositionChanged(this);
    }

    internal void SetSpawnMode()
    {
        isSpawning = true;
    }
}
