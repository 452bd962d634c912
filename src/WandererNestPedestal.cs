/*
 * Places one culture-specific item in the room's chest and shows a copy floating over the
 * pedestal. Whenever the chest closes, the display is rebuilt from the chest's contents. Once the
 * chest is empty, the display is removed and a wanderer is forced to spawn, only once.
 */
using UnityEngine;

public class WandererNestPedestal : MonoBehaviour {
    private DungeonRoom room;
    public Chest chest;

    private ItemStack stack;
    private ItemStack showStack;
    private bool wandererSummoned;

    public Vector3 stackOffset = Vector3.one * 17f;

    void Start() {
        // Setup runs only when slot 0 of the chest is empty, and that is also the only case in
        // which the close handler is subscribed.
        if (room == null) {
            room = DungeonManager.Instance.currentDungeonRoom;
            if (chest.ChestContent[0] == null) {
                // The item name is picked by indexing the wandererNestRoomItems array with the
                // culture value, then fetched at the current game-plus level.
                var item = Constants.GetStringArray("wandererNestRoomItems")[(int)DungeonManager.Instance.culture];
                var gp = GameManager.Instance.GetCurrentGamePlusLevel();
                stack = ItemStack.Create(ItemDatabase.GetItemByName(item, gp), 1);
                // stack goes into the chest, while showStack is a separate display copy with
                // collision off, placed stackOffset away from the pedestal.
                showStack = ItemStack.Create(ItemDatabase.GetItemByName(item, gp), 1);
                showStack.Show();
                showStack.DisableCollision();
                showStack.SetParent(transform, false);
                (showStack).transform.position = transform.position + stackOffset;
                SpriteDepthOrderRender so = (showStack.itemShadow).GetComponent<SpriteDepthOrderRender>();
                so.over = GetComponentInChildren<SpriteDepthOrderRender>();
                // The shadow is ordered over the pedestal's renderer, and the item over its own
                // shadow.
                showStack.depthOrderer.over = so;

                chest.TryAddItem(stack, 0);

                chest.OnChestClosed += ChestClosed;
            }
        }
    }

    /// <summary>
    /// Counts the items left. If none, removes the display and, the first time only, spawns a
    /// wanderer; otherwise shows the last non-null item found.
    /// </summary>
    private void ChestClosed() {
        int count = 0;
        string name = string.Empty ;
        foreach (ItemStack i in chest.ChestContent) {
            if (i != null) {
                count++;
                name = i.master.name;
            }
        }

        if(count == 0) {
            if (showStack) Destroy(showStack.gameObject);
            if (!wandererSummoned) {
                wandererSummoned = true;
                DungeonManager.Instance.ForceSpawnWanderer();
            }
        } else {
            if (showStack) Destroy(showStack.gameObject);
            var gp = GameManager.Instance.GetCurrentGamePlusLevel();
            // The display is recreated from the name alone as a single unit at the current
            // game-plus level.
            showStack = ItemStack.Create(ItemDatabase.GetItemByName(name, gp), 1);
            showStack.Show();
            showStack.DisableCollision();
            showStack.SetParent(transform, false);
            (showStack).transform.position = transform.position + stackOffset;
            SpriteDepthOrderRender so = (showStack.itemShadow).GetComponent<SpriteDepthOrderRender>();
            so.over = GetComponentInChildren<SpriteDepthOrderRender>();
            showStack.depthOrderer.over = so;
        }
    }
}
