/*
 * Plays a shop montage in which the shop opens, fills with visitors and closes several times while
 * the animator's "age" parameter advances. Start hides the hero, keeps the first showcase for
 * itself and empties the shop's showcase list, then after 5 seconds runs the first opening.
 * CloseShop and OpenShop call each other through delayed calls, removing and spawning visitors and
 * restocking items, until animationIndex reaches lastAnimationIndex. OnLastAnimationFinished walks
 * the hero into view, switches to shop mode and destroys the object 10 seconds later.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

public class TrailerScene4 :MonoBehaviour
{
    public Animator animatorController;
    public Transform scene;
    public Transform willContinuePosition;
    public Transform willEndPosition;

    public SpriteRenderer father;
    public SpriteRenderer mother;

    public List<GameObject> visitorPrefabs;
    List<GameObject> spawnedVisitor;

    int indexVisitors;

    int animationIndex;
    /// <summary>
    /// Openings stop adding cycles once animationIndex reaches this value, so age runs 1, 2, 3.
    /// </summary>
    int lastAnimationIndex=3;
    List<string> items = new List<string>()
    {
        "Vine",
        "Iron Bar",
        "Teethstone",
        "Broken Sword",
        "Foundry Rests",
    };

    HeroMerchantController will;

    Showcase showcase;
    void Start()
    {
        spawnedVisitor = new List<GameObject>();
        float timeBetweenShops = 20;
        float timeToSchopStart = 5;
        scene.transform.position = ShopManager.Instance.transform.position;
        PolyNav2D.current.GenerateMap(true);
        FindObjectOfType<MoonlighterConsoleDebugPanel>().Disable();
        CameraManager.Instance._GUICamera.gameObject.SetActive(false);
        TimeManagerV2.Instance.ChangeToMorning();
        will = HeroMerchant.Instance.heroMerchantController;
        will.SetDirection(HeroMerchantController.Direction.Front);
        will.DisableMoveInput();
        will.ForbidMovement();
        will.DisableHeroMerchantArt();
        will.transform.position = willEndPosition.position;
        FindObjectOfType<DoorToStorageCameraSwap>().MoveCameraToShop();
        showcase = ShopManager.Instance.references.shopShowcases[0];
        // Only the stored showcase is filled by this script; the shop's own list is emptied and
        // item positions refreshed.
        ShopManager.Instance.references.shopShowcases.Clear();
        ShopManager.Instance.RefreshItemPositions();
        ShopManager.Instance.references.shopCash.gameObject.SetActive(false);

        DOVirtual.DelayedCall(timeToSchopStart, () =>
        {
            animatorController.SetTrigger("reset");
            animatorController.SetInteger("age", ++animationIndex);
            PlaceRandomItemsOnShowcases();
            ShopManager.Instance.OpenShop();
            var visitorGenerator = FindObjectOfType<VisitorGenerator>();
            visitorGenerator.DisableSpawn();
            SpawnPeople();

            DOVirtual.DelayedCall(timeBetweenShops, CloseShop);
        });
    }

    void CloseShop()
    {
        float timeBetween = 8;
        DespawnPeople();

        DOVirtual.DelayedCall(timeBetween, OpenShop);
    }

    void SpawnPeople()
    {
        var visitorGenerator = FindObjectOfType<VisitorGenerator>();
        visitorGenerator.visitorSpawners.Clear();
        var spawningVisitors = new[] {0, 3, 2, 0, 0};
        // The count comes from spawningVisitors at the current age: 3 visitors at age 1, 2 at age
        // 2, none at age 3.
        for (int i = 0; i < spawningVisitors[animationIndex]; i++)
        {
            spawnedVisitor.Add(visitorGenerator.SpawnVisitor(visitorPrefabs[indexVisitors]).gameObject);
            // Prefabs are taken round-robin across openings: with three prefabs age 1 spawns 0, 1,
            // 2 and age 2 spawns 0, 1. visitorPrefabs must hold at least one prefab whenever a
            // visitor is spawned.
            indexVisitors = (indexVisitors + 1) % visitorPrefabs.Count;
        }

        visitorGenerator.DisableSpawn();
        
    }

    void DespawnPeople()
    {
        foreach (var visitor in spawnedVisitor)
        {
            // The Unity null check skips visitors already destroyed elsewhere.
            if(visitor)
                Destroy(visitor);
        }

        var cashpoint = FindObjectOfType<CashPoint>();
        if (cashpoint && cashpoint.lastStack)
            Destroy(cashpoint.lastStack.gameObject);

        spawnedVisitor.Clear();
    }

    void OpenShop()
    {
        float timeToNextCycle = 25;
        TimeManagerV2.Instance.ChangeToMorning();
        float time = 10;

        // Timeline with defaults: age 1 at 5 s, closes at 25 s, age 2 opens at 33 s, closes at 58
        // s, age 3 at 66 s, closes at 91 s; the opening at 99 s finds animationIndex at 3 and only
        // empties the showcase, ending the loop.
        if (animationIndex < lastAnimationIndex) 
        {
            DOVirtual.DelayedCall(timeToNextCycle, CloseShop);
            animatorController.SetTrigger("reset");
            animatorController.SetInteger("age", ++animationIndex);
            PlaceRandomItemsOnShowcases();
            SpawnPeople();
        }
        else
        {
            for(int i=0;i<4;i++)
                showcase.SetItemInPosition(null, i);
        }
    }

    //Called trigger from animator
    public void OnLastAnimationFinished()
    {
        float timeToMoveWillToViewPoint = 3;
        float timeToEndScene = 10;
        HeroMerchant.Instance.transform.position = willContinuePosition.position;
        HeroMerchant.Instance.ChangeToShopMode();
        will.SetDirection(HeroMerchantController.Direction.Right);
        will.EnableHeroMerchantArt(true);
        will.SetDirection(HeroMerchantController.Direction.Right);
        will.MoveAutomaticallyToPoint(willEndPosition.position, timeToMoveWillToViewPoint, true);
        // Waits half a second past the walk before facing down; the shop-mode trigger then comes a
        // moment after the direction bools, so it fires on a later tick than they do.
        DOVirtual.DelayedCall(timeToMoveWillToViewPoint + 0.5f, () =>
        {
            will.characterAnimator.SetBool("UpDirection", false);
            will.characterAnimator.SetBool("DownDirection", true);
            will.characterAnimator.SetBool("LeftDirection", false);
            will.characterAnimator.SetBool("RightDirection", false);
            DOVirtual.DelayedCall(0.01f, () =>
            {
                will.characterAnimator.SetTrigger("ChangeToShopMode");
                DOVirtual.DelayedCall(timeToEndScene, () => { Destroy(gameObject); });
            });
        });
    }

    void PlaceRandomItemsOnShowcases()
    {
        // Needs at least four item positions; any stack already there is destroyed before a fresh
        // one-item stack priced at 1 replaces it.
        for (int i = 0; i < 4; i++)
        {
            if (showcase.itemPositions[i].itemStack)
                Destroy(showcase.itemPositions[i].itemStack.gameObject);

            ItemStack stack = ItemStack.Create(ItemDatabase.GetItemByName(items.GetRandom()), 1);
            stack.unitSellingPrice = 1;
            showcase.SetItemInPosition(stack, i);
            stack.Show();
        }
    }

    private void OnDestroy()
    {
        CameraManager.Instance._GUICamera.gameObject.SetActive(true);
        will.EnableMoveInput();
        will.AllowMovement();
    }
}
