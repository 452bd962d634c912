/*
 * Builds the popularity tab from the run's popularity-change lists. Each list is first filtered to
 * items whose current popularity still matches the level the list moved them to. Then the popular,
 * neutral and low sections are stacked from the top, each filled with item icons and arrows; empty
 * sections are hidden and take no height. The scroll area is sized to the stacked height and
 * snapped to the top, and the run statistics are reset at the end.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;

public class ShopResultsPopularityTab : ShopResultsTab
{
    [Space(10), Header("Internal")]
    public GameObject prefabPopularityChanged;
    public Sprite spriteDownArrow;
    public Color colorAscend;
    public Color colorDescend;

    [Space(10), Header("UI Text")]
    public Text textAscended;
    public Text textDescended;

    public override void Init()
    {
        InitPopularityTabs();
        base.Init();
    }

    private void InitPopularityTabs()
    {
        // currentHeight walks downward: each shown section is placed at it, then its measured
        // height is subtracted so the next starts right below.
        float currentHeight = initialHeight;

        // These are the shared HeroStatistics lists, not copies, so the filtering below removes
        // entries from them directly.
        List<ItemMaster> ascendItems = HeroStatistics.Instance.popularityAscendedToNeutral;
        List<ItemMaster> popularItems = HeroStatistics.Instance.popularityAscendedToPopular;
        List<ItemMaster> descendItems = HeroStatistics.Instance.popularityDescendedToNeutral;
        List<ItemMaster> lowItems = HeroStatistics.Instance.popularityDescendedToLow;

        // Checking some dumps
        CheckEndPopularity(ascendItems, ItemPriceInfo.Popularity.Neutral);
        CheckEndPopularity(popularItems, ItemPriceInfo.Popularity.Popular);
        CheckEndPopularity(descendItems, ItemPriceInfo.Popularity.Neutral);
        CheckEndPopularity(lowItems, ItemPriceInfo.Popularity.Low);
        
        // The neutral section shows both items that rose to neutral and items that fell to it.
        bool tryLow = lowItems.Count > 0;
        bool tryNormal = ascendItems.Count + descendItems.Count > 0;
        bool tryHigh = popularItems.Count > 0;

        int totalDescended = descendItems.Count + lowItems.Count;
        int totalAscended = ascendItems.Count + popularItems.Count;

        // A total of 0 shows "-"; "0." prints whole numbers, so 3 gives "3".
        textDescended.text = totalDescended > 0 ? totalDescended.ToString("0.") : "-";
        textAscended.text = totalAscended > 0 ? totalAscended.ToString("0.") : "-";

        Debug.LogFormat("Height: {0}", currentHeight);
        // Hidden sections are still positioned, but their height is not subtracted, so the next
        // section takes their place.
        tabs[0].SetPosition(currentHeight);
        tabs[0].SetActive(tryHigh);

        if(tryHigh)
        {
            for(int i = 0; i < popularItems.Count; i++)
            {
                GameObject go = tabs[0].AddElement(prefabPopularityChanged);
                _createdObjects.Add(go);

                ItemMaster item = popularItems[i];

                go.transform.GetChild(0).GetComponent<Image>().overrideSprite = ItemDatabase.GetSprite(item);

                Image arrow = go.transform.GetChild(1).GetComponent<Image>();

                arrow.overrideSprite = spriteDownArrow;
                // The down-arrow sprite is turned 180 degrees and tinted colorAscend to show a
                // rise.
                arrow.rectTransform.localRotation = Quaternion.Euler(0, 0, 180);
                arrow.color = colorAscend;
            }

            currentHeight -= tabs[0].GetHeight();
            Debug.LogFormat("Height: {0}", currentHeight);
        }

        tabs[1].SetPosition(currentHeight);
        tabs[1].SetActive(tryNormal);

        if(tryNormal)
        {
            for(int i = 0; i < ascendItems.Count; i++)
            {
                GameObject go = tabs[1].AddElement(prefabPopularityChanged);
                _createdObjects.Add(go);

                ItemMaster item = ascendItems[i];

                go.transform.GetChild(0).GetComponent<Image>().overrideSprite = ItemDatabase.GetSprite(item);

                Image arrow = go.transform.GetChild(1).GetComponent<Image>();

                arrow.overrideSprite = spriteDownArrow;
                arrow.rectTransform.localRotation = Quaternion.Euler(0, 0, 180);
                arrow.color = colorAscend;

            }

            for(int i = 0; i < descendItems.Count; i++)
            {
                GameObject go = tabs[1].AddElement(prefabPopularityChanged);
                _createdObjects.Add(go);

                ItemMaster item = descendItems[i];

                go.transform.GetChild(0).GetComponent<Image>().overrideSprite = ItemDatabase.GetSprite(item);

                Image arrow = go.transform.GetChild(1).GetComponent<Image>();

                arrow.overrideSprite = spriteDownArrow;
                arrow.color = colorDescend;
            }

            currentHeight -= tabs[1].GetHeight();
            Debug.LogFormat("Height: {0}", currentHeight);
        }

        tabs[2].SetPosition(currentHeight);
        tabs[2].SetActive(tryLow);

        if(tryLow)
        {
            for(int i = 0; i < lowItems.Count; i++)
            {
                GameObject go = tabs[2].AddElement(prefabPopularityChanged);
                _createdObjects.Add(go);

                ItemMaster item = lowItems[i];

                go.transform.GetChild(0).GetComponent<Image>().overrideSprite = ItemDatabase.GetSprite(item);

                Image arrow = go.transform.GetChild(1).GetComponent<Image>();

                arrow.overrideSprite = spriteDownArrow;
                arrow.color = colorDescend;
            }

            currentHeight -= tabs[2].GetHeight();
            Debug.LogFormat("Height: {0}", currentHeight);
        }

        // With initialHeight -20 and shown sections of 100 and 150, the walk reaches -270;
        // finalHeight 30 makes -240, so the content is 240 high unless the authored height is
        // larger.
        currentHeight += finalHeight;

        scroll.GetRectTransform().sizeDelta = new Vector2(initialContentSize.x, Mathf.Max(initialContentSize.y, Mathf.Abs(currentHeight)));
        scroll.content.sizeDelta = new Vector2(0, Mathf.Max(initialContentSize.y, Mathf.Abs(currentHeight)));

        // A zero-duration unscaled tween snaps the view to the top even while paused.
        scroll.DOVerticalNormalizedPos(1, 0, false).SetUpdate(true);

        // Regenerate the data
        HeroStatistics.Instance.ResetShopThisRunStatistics();
    }

    private void CheckEndPopularity(List<ItemMaster> list, ItemPriceInfo.Popularity popularity)
    {
        // Keeps only items whose current popularity equals the expected level, modifying the
        // passed list in place.
        list.RemoveAll(x => ItemPriceManager.Instance.GetPopularity(x) != popularity);
    }
}
