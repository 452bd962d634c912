/*
 * Placeholder room whose entry fades its image to opaque in 0.1 seconds and asks the hero to load
 * the next dungeon level scene for the current culture.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FakeDungeonRoomThatLoadNextLevelDungeon : DungeonRoom {
    [Header("FakeDungeonRoomThatLoadNextLevelDungeon")]
    public Image fade;

    #region Dungeon Room

    public override void RoomPlaced(int dungeonLevel, int version)
    {
        //nothing to do here
    }

    public override void EnterRoom()
    {
        fade.DOFade(1, 0.1f);
        // base.EnterRoom is not called, so the normal room entry logic does not run here.
        HeroMerchant.Instance.LoadNextLevelDungeonScene(DungeonManager.Instance.culture, false);
    }
	
	#endregion
}
