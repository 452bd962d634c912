/*
 * Scripts a shop cutscene: Start locks the hero, opens the shop with three cheap random items and
 * one visitor, hides the GUI camera, and fades the night filter to 1 over 20 seconds. The first
 * item sale, reported through CashPoint.OnItemSold, triggers FinishedOpinion, which chains delayed
 * calls that walk the hero along willPathToBag, swap the bag for its animation and finally destroy
 * this object. OnDestroy then hands movement, input and the GUI camera back.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TrailerScene1 :MonoBehaviour
{
    public GameObject bagAnimation;
    public GameObject bag;
    public Vector3 willStartPoint;
    /// <summary>
    /// Offsets from the shop position; FinishedOpinion reads the first two entries, so at least two
    /// are needed.
    /// </summary>
    public List<Vector3> willPathToBag;


    public Sprite vine;
    public GameObject visitor;

    public Animator willReference;

    private HeroMerchantController will;

    public float timeWillFirstPath = 3;
    public float timeWillSecondPath = 1;
    public float timeWillThirdPath = 1;
    // Start is called before the first frame update
    void Start()
    {
        float firstTime = 20;
        TimeManagerV2.Instance.ChangeToMorning();
        transform.position = ShopManager.Instance.transform.position;
        FindObjectOfType<MoonlighterConsoleDebugPanel>().Disable();
        CameraManager.Instance._GUICamera.gameObject.SetActive(false);
        will = HeroMerchant.Instance.heroMerchantController;
        will.ForbidMovement();
        will.DisableMoveInput();
        will.SetDirection(HeroMerchantController.Direction.Front);
        // The hero starts at willStartPoint measured from the shop, so the scene follows wherever
        // the shop sits.
        will.TeleportTo(ShopManager.Instance.transform.position + willStartPoint);

        FindObjectOfType<DoorToStorageCameraSwap>().MoveCameraToShop();
        ShopManager.Instance.OpenShop();

        var randomItems = new List<string>()
        {
            "Vine",
            "Iron Bar",
            "Teethstone",
            "Broken Sword",
            "Foundry Rests",
        };

        // Fills slots 0 to 2 of the first showcase; each gets a one-item stack priced at 1.
        for (int i = 0; i < 3; i++)
        {
            ItemStack stack = ItemStack.Create(ItemDatabase.GetItemByName(randomItems.GetRandom()), 1);
            stack.unitSellingPrice = 1;
            ShopManager.Instance.references.shopShowcases[0].SetItemInPosition(stack, i);
        }

        var visitorGenerator = FindObjectOfType<VisitorGenerator>();
        visitorGenerator.DisableSpawn();
        visitorGenerator.SpawnVisitor(visitor);

        // Any item sale from here on starts the exit sequence.
        CashPoint.OnItemSold += FinishedOpinion;


        DOTween.To(()=>CameraManager.Instance.nightFilter.GetFade(), (value)=> CameraManager.Instance.nightFilter.SetFade(value), 1, firstTime);
    }

    void FinishedOpinion(ItemMaster arg1, int arg2, ItemPriceValoration arg3)
    {
        float distanceTime = 6;
        // Unsubscribing first means only the first sale runs the sequence. With defaults the hero
        // turns to walk 6 s after it, takes the second leg at 9 s, vanishes with the bag at 10 s,
        // and the scene is destroyed at 25 s.
        CashPoint.OnItemSold -= FinishedOpinion;

        DOVirtual.DelayedCall(distanceTime, () =>
        {
            will.SetDirection(HeroMerchantController.Direction.Back);
            will.MoveAutomaticallyToPoint(willPathToBag[0] + ShopManager.Instance.transform.position, timeWillFirstPath);
            DOVirtual.DelayedCall(timeWillFirstPath, () =>
            {
                will.SetDirection(HeroMerchantController.Direction.Left);
                will.MoveAutomaticallyToPoint(willPathToBag[1] + ShopManager.Instance.transform.position, timeWillSecondPath);
                DOVirtual.DelayedCall(timeWillSecondPath, () =>
                {
                    will.gameObject.SetActive(false);
                    bag.gameObject.SetActive(false);
                    bagAnimation.gameObject.SetActive(true);

                    DOVirtual.DelayedCall(15, () =>
                    {
                        Destroy(gameObject);
                    });
                });
            });
           
        });
    }

    private void OnDestroy()
    {
        will.gameObject.SetActive(true);
        will.AllowMovement();
        will.EnableHeroMerchantArt(true);
        will.EnableMoveInput();
        CameraManager.Instance._GUICamera.gameObject.SetActive(true);
    }

    private void OnDrawGizmos()
    {
        // Draws the path from the raw offsets, not shifted by the shop position as the walk is.
        for (int i = 0; i < willPathToBag.Count-1; i++)
        {
            Debug.DrawLine(willPathToBag[i], willPathToBag[i + 1]);
        }
    }
}
