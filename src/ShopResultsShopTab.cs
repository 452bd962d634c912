/*
 * Builds the shop tab's report of the run. Init picks a layout from the parent panel's
 * talkingWithHelper flag. The helper layout hides every section but the fifth and lists the
 * helper's sold items and gold. The normal layout fills customer and thief counts, animates the
 * day-progress slider, and stacks sections for sold items, sales-box sales, robbed items and the
 * quest reward. Both stack shown sections downward from initialHeight and print the summed gold,
 * switching to a millions format above 999,999; only the helper layout resets the run statistics
 * afterwards.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ShopResultsShopTab : ShopResultsTab
{
    [Space(10), Header("Internal")]
    public GameObject prefabItemSold;
    public GameObject prefabSalesBoxItemSold;

    [Space(10), Header("UI Text")]
    public Text textThieves;
    public Text textCustomers;
    public Text textTotal;

    public Slider sliderDayProgress;
    
    public override void Init()
    {
        // Normal mode
        if(!GetComponentInParent<ShopResultsPanel>().talkingWithHelper)
        {
            InitShopTabs();

        }
        // Helper mode
        else
        {
            InitHelperTab();
        }
        
        base.Init();
    }

    // ------------------------------------------------------------

    private void InitHelperTab()
    {
        // Helper mode shows no customer or thief figures, and the slider stays at 0.
        textCustomers.text = "-";
        textThieves.text = "-";
        sliderDayProgress.value = 0;

        bool tryHelperSold = HeroStatistics.Instance.helperItemsSoldThisRun.Count > 0;



        float currentHeight = initialHeight;
        int localTotalGold = 0;

        // Sections 0 to 3 belong to the normal layout; only section 4 is used here.
        tabs[0].SetActive(false);
        tabs[1].SetActive(false);
        tabs[2].SetActive(false);
        tabs[3].SetActive(false);


        tabs[4].SetPosition(currentHeight);
        tabs[4].SetActive(tryHelperSold);

        if(tryHelperSold)
        {
            var text = tabs[4].tabContent.GetComponentInChildren<Text>();
            if(HeroStatistics.Instance.totalHelperGoldThisRun <= 999999)
                text.text = HeroStatistics.Instance.totalHelperGoldThisRun.ToString("0.");
            else
            {
                // The division is on integers, so digits beyond the first decimal of a million are
                // dropped before the float step: 2,345,678 gives 23,456,780 / 1,000,000 = 23,
                // times 0.1 is 2.3, shown as "2.3M"; exactly 1,000,000 shows "1M".
                float millions = (HeroStatistics.Instance.totalHelperGoldThisRun * 10 / 1000000) * 0.1f;
                text.text = string.Format("{0}M", millions.ToString("0.#"));
            }

            localTotalGold += HeroStatistics.Instance.totalHelperGoldThisRun;

            for(int i = 0; i < HeroStatistics.Instance.helperItemsSoldThisRun.Count; i++)
            {
                GameObject go = tabs[4].AddElement(prefabSalesBoxItemSold);
                _createdObjects.Add(go);

                go.transform.GetChild(0).GetComponent<Image>().overrideSprite = ItemDatabase.GetSprite(HeroStatistics.Instance.helperItemsSoldThisRun[i]);
            }

            currentHeight -= tabs[4].GetHeight();
            Debug.LogFormat("Height: {0}", currentHeight);
        }


        // finalHeight is added after the stack, and the content never drops below its authored
        // height.
        currentHeight += finalHeight;

        scroll.content.sizeDelta = new Vector2(0, Mathf.Max(initialContentSize.y, Mathf.Abs(currentHeight)));
        scroll.DOVerticalNormalizedPos(1, 0, false).SetUpdate(true);


        if(localTotalGold <= 999999)
            textTotal.text = localTotalGold.ToString("0.");
        else
        {
            float millions = (localTotalGold * 10 / 1000000) * 0.1f;
            textTotal.text = string.Format("{0}M", millions.ToString("0.#"));
        }


        // Regenerate the data
        HeroStatistics.Instance.ResetShopThisRunStatistics();
    }

    private void InitShopTabs()
    {
        int customers = HeroStatistics.Instance.customersThisRun;
        int thieves = HeroStatistics.Instance.thievesThisRun;
        textCustomers.text = customers <= 0 ? "-" : customers.ToString("0.");
        textThieves.text = thieves <= 0 ? "-" : thieves.ToString("0.");

        sliderDayProgress.value = 0;
        // The slider rises from 0 over 0.5 s on unscaled time to the night filter's fade times
        // 100, so it animates while the game is paused.
        sliderDayProgress.DOValue(CameraManager.Instance.nightFilter.GetFade() * 100, 0.5f).SetUpdate(true);


        // Each section shows only when its source has entries; the quest section needs a positive
        // reward amount.
        bool trySold = HeroStatistics.Instance.itemsSoldThisRun.Count > 0;
        bool trySalesBox = HeroStatistics.Instance.salesBoxItemsSoldThisRun.Count > 0;
        bool tryRobbed = HeroStatistics.Instance.robbedItemsThisRun.Count > 0;
        bool tryQuestReward = HeroStatistics.Instance.questRewardsThisRun > 0;

        float currentHeight = initialHeight;
        int localTotalGold = 0;

        Debug.LogFormat("Height: {0}", currentHeight);
        tabs[0].SetPosition(currentHeight);
        tabs[0].SetActive(trySold);

        if(trySold)
        {
            for(int i = 0; i < HeroStatistics.Instance.itemsSoldThisRun.Count; i++)
            {
                GameObject go = tabs[0].AddElement(prefabItemSold);
                _createdObjects.Add(go);

                ShopResultItemSold tabItemSold = go.GetComponent<ShopResultItemSold>();

                // The sold-item, quantity and price lists are read at the same index, so they must
                // line up entry for entry.
                tabItemSold.Init(HeroStatistics.Instance.itemsSoldThisRun[i], HeroStatistics.Instance.itemsSoldQuantityThisRun[i], HeroStatistics.Instance.itemsSoldPriceThisRun[i]);

                localTotalGold += HeroStatistics.Instance.itemsSoldPriceThisRun[i];
            }

            currentHeight -= tabs[0].GetHeight();
            Debug.LogFormat("Height: {0}", currentHeight);
        }


        tabs[1].SetPosition(currentHeight);
        tabs[1].SetActive(trySalesBox);

        if(trySalesBox)
        {
            // The label shows the sales-box gold alone, in millions form once the running total
            // passes 999,999, and never below "1M" in that form.
            localTotalGold += HeroStatistics.Instance.totalSalesBoxGoldThisRun;

            var text = tabs[1].tabContent.GetComponentInChildren<Text>();

            if(localTotalGold <= 999999)
                text.text = HeroStatistics.Instance.totalSalesBoxGoldThisRun.ToString("0.");
            else
            {
                float millions = Mathf.Max(HeroStatistics.Instance.totalSalesBoxGoldThisRun * 10 / 1000000 * 0.1f, 1);
                text.text = string.Format("{0}M", millions.ToString("0.#"));
            }

            for(int i = 0; i < HeroStatistics.Instance.salesBoxItemsSoldThisRun.Count; i++)
            {
                GameObject go = tabs[1].AddElement(prefabSalesBoxItemSold);
                _createdObjects.Add(go);

                go.transform.GetChild(0).GetComponent<Image>().overrideSprite = ItemDatabase.GetSprite(HeroStatistics.Instance.salesBoxItemsSoldThisRun[i]);
            }

            currentHeight -= tabs[1].GetHeight();
            Debug.LogFormat("Height: {0}", currentHeight);
        }

        tabs[2].SetPosition(currentHeight);
        tabs[2].SetActive(tryRobbed);

        if(tryRobbed)
        {
            // Robbed items only add icons and contribute no gold.
            for(int i = 0; i < HeroStatistics.Instance.robbedItemsThisRun.Count; i++)
            {
                GameObject go = tabs[2].AddElement(prefabSalesBoxItemSold);
                _createdObjects.Add(go);

                go.transform.GetChild(0).GetComponent<Image>().overrideSprite = ItemDatabase.GetSprite(HeroStatistics.Instance.robbedItemsThisRun[i]);
            }

            currentHeight -= tabs[2].GetHeight();
        }

        tabs[3].SetPosition(currentHeight);
        tabs[3].SetActive(tryQuestReward);

        if(tryQuestReward)
        {
            GameObject go = tabs[3].AddElement(prefabItemSold);
            _createdObjects.Add(go);

            ShopResultItemSold tabItemSold = go.GetComponent<ShopResultItemSold>();

            tabItemSold.Init(HeroStatistics.Instance.questReward, HeroStatistics.Instance.questRewardItem, 0, HeroStatistics.Instance.questRewardsThisRun);

            // The quest reward's gold counts toward the total like a sale.
            localTotalGold += HeroStatistics.Instance.questRewardsThisRun;

            currentHeight -= tabs[3].GetHeight();
            Debug.LogFormat("Height: {0}", currentHeight);
        }

        // Section 4 holds helper sales and is always hidden in the normal layout.
        tabs[4].SetActive(false);

        currentHeight += finalHeight;

        scroll.content.sizeDelta = new Vector2(0, Mathf.Max(initialContentSize.y, Mathf.Abs(currentHeight)));

        if(localTotalGold <= 999999)
            textTotal.text = localTotalGold.ToString("0.");
        else
        {
            float millions = (localTotalGold * 10 / 1000000) * 0.1f;
            textTotal.text = string.Format("{0}M", millions.ToString("0.#"));
        }
    }
}
