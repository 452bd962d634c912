/*
 * Swaps the door art's sprite to the opened-eyes sprite when OpenDoorEyes is called.
 */
using UnityEngine;

public class PrototypeBossRoomDoor : MonoBehaviour {

    public Sprite openedEyesSprite;
    public GameObject levelDoorArt;

    public void OpenDoorEyes()
    {

        levelDoorArt.GetComponent<SpriteRenderer>().sprite = openedEyesSprite;
    }

}
