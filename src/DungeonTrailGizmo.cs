/*
 * Drives a dungeon progress trail in the UI, made of a fill bar and a row of circles that each
 * have a half image and a full image. Init chooses one of two trail objects from the culture and
 * dungeon type held by DungeonManager, caches that trail's images and hides them all.
 * UpdateProgress then clears the trail and builds a DOTween sequence. The sequence fades in full
 * circles for floors already passed, moves the fill bar toward each of them, and fades in the half
 * circle of the current floor. Each sequence is kept in PlayingSequence. Init must run before
 * ClearProgress or UpdateProgress, because both read the images Init caches.
 */
using System;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Init looks up the scene objects by name. Each trail needs a child called "Image - Progress",
/// plus circle children that each hold "Image - HalfCircle" and "Image - FullCircle". Two
/// intermediate marker children are optional. Renaming any of these in the scene breaks the
/// lookups.
/// </summary>
public class DungeonTrailGizmo : MonoBehaviour
{
    /// <summary>
    /// Trail shown for any culture other than Wanderer, and for intermediate dungeons; its circles
    /// run up to the boss after three floors.
    /// </summary>
    [Header("DungeonTrailGizmo")]
    public GameObject defaultTrail;
    
    /// <summary>
    /// Trail shown only for the Wanderer culture outside intermediate dungeons; the circle fields
    /// up to the ninth are filled from this trail.
    /// </summary>
    public GameObject wandererTrail;
    /// <summary>
    /// Init replaces any value set in the inspector with the "Image - Progress" child of the chosen
    /// trail; its fillAmount is the bar that the sequences animate.
    /// </summary>
    public Image imageProgress;
    /// <summary>
    /// Init rebuilds this from the chosen trail's children, and the list order is taken as floor
    /// order.
    /// </summary>
    public List<Transform> transformCircles;

    /// <summary>
    /// Shared settings applied to every sequence through SetAs: a linear ease, and SetUpdate(true)
    /// so the sequences run on unscaled time and keep playing when Time.timeScale is zero.
    /// </summary>
    private TweenParams _tweenParams;
    /// <summary>
    /// For each circle, the half image marks the floor currently reached and the full image marks a
    /// floor already passed. Init always fills the first three pairs; it fills the fourth to ninth
    /// only when the trail has more than three circles, and otherwise they stay null.
    /// </summary>
    private Image _imageFirstHalfCircle;
    private Image _imageFirstFullCircle;
    private Image _imageSecondHalfCircle;
    private Image _imageSecondFullCircle;
    private Image _imageThirdHalfCircle;
    private Image _imageThirdFullCircle;
    private Image _imageForthHalfCircle;
    private Image _imageForthFullCircle;
    private Image _imageFifthHalfCircle;
    private Image _imageFifthFullCircle;
    private Image _imageSixthHalfCircle;
    private Image _imageSixthFullCircle;
    private Image _imageSeventhHalfCircle;
    private Image _imageSeventhFullCircle;
    private Image _imageEighthHalfCircle;
    private Image _imageEighthFullCircle;
    private Image _imageNinthHalfCircle;
    private Image _imageNinthFullCircle;
    /// <summary>
    /// Optional marker objects found by name in Init, left null when the trail lacks them; the
    /// first and second level sequences switch them on only in intermediate dungeons.
    /// </summary>
    private GameObject _intermediateFirstInterrogation;
    private GameObject _intermediateSecondInterrogation;
    /// <summary>
    /// Replaced by a new sequence each time one of the Play methods runs.
    /// </summary>
    private Sequence _playingSequence;

    public Sequence PlayingSequence
    {
        get { return _playingSequence; }
    }

    [Header("Test")]
    public bool testImmediate;


    private void OnEnable()
    {
    }


    public void UpdateProgress(Progress progress, bool immediate = false)
    {
        // Resetting the fill and every alpha to zero first makes the new sequence animate from an
        // empty trail instead of from whatever the last call left behind.
        ClearProgress();

        // The default trail has only three circles before the boss, so ForthLevel there counts as
        // reaching the boss. For example, a non-Wanderer culture at ForthLevel fills the bar to
        // 1/3, then 2/3, then 3/3, and shows no fourth circle.
        if ((DungeonManager.Instance.culture != ItemMaster.Culture.Wanderer ||
             DungeonManager.Instance.intermediateInfo.dungeonType == DungeonManager.DungeonType.Intermediate) &&
            progress == Progress.ForthLevel)
        {
            PlayBossLevelAnims(immediate);
            return;
        }

        switch (progress)
        {
            case Progress.FirstLevel:
                PlayFirstLevelAnims(immediate);
                break;
            case Progress.SecondLevel:
                PlaySecondLevelAnims(immediate);
                break;
            case Progress.ThirdLevel:
                PlayThirdLevelAnims(immediate);
                break;
            // On the Wanderer trail this fills all nine circles; on the default trail it fills
            // three.
            case Progress.Boss:
                PlayBossLevelAnims(immediate);
                break;
            case Progress.ForthLevel:
                PlayForthLevelAnims(immediate);
                break;
            case Progress.FifthLevel:
                PlayFifthLevelAnims(immediate);
                break;
            case Progress.SixthLevel:
                PlaySixthLevelAnims(immediate);
                break;
            case Progress.SeventhLevel:
                PlaySeventhLevelAnims(immediate);
                break;
            case Progress.EighthLevel:
                PlayEighthLevelAnims(immediate);
                break;
            case Progress.NinthLevel:
                PlayNinthLevelAnims(immediate);
                break;
        }
    }

    /// <summary>
    /// By declaration order FirstLevel is 0, ForthLevel is 3 and Boss is 9. Only the Wanderer trail
    /// has circles of its own for ForthLevel through NinthLevel.
    /// </summary>
    public enum Progress
    {
        FirstLevel,
        SecondLevel,
        ThirdLevel,
        ForthLevel,
        FifthLevel,
        SixthLevel,
        SeventhLevel,
        EighthLevel,
        NinthLevel,
        Boss
    }
    
    /// <summary>
    /// Picks the trail, caches its images and markers, and leaves everything hidden; this has to
    /// happen before any progress is shown.
    /// </summary>
    public void Init()
    {
        GameObject currentTrail;
        // This test also appears in UpdateProgress, and its inverse appears in PlayBossLevelAnims
        // and GetDungeonProgress. Changing one without the others would make the fill fractions
        // disagree with the trail being shown.
        if (DungeonManager.Instance.culture != ItemMaster.Culture.Wanderer ||
            DungeonManager.Instance.intermediateInfo.dungeonType == DungeonManager.DungeonType.Intermediate)
        {
            currentTrail = defaultTrail;
            defaultTrail.SetActive(true);
            wandererTrail.SetActive(false);
        }
        else
        {
            currentTrail = wandererTrail;
            defaultTrail.SetActive(false);
            wandererTrail.SetActive(true);
        }
        
        imageProgress = currentTrail.transform.Find("Image - Progress").GetComponent<Image>();
        // Keeps each child whose name contains neither "Boss" nor "Progress". That also drops the
        // fill image and both "...IntermediateProgress" markers, so only circles remain.
        transformCircles = currentTrail.transform.GetAllChilds().Where(x => 
                !(x.name.Contains("Boss") || x.name.Contains("Progress"))).Select(y => y.transform).ToList();

        // Built once here and reused by every Play method.
        _tweenParams = new TweenParams().SetEase(Ease.Linear).SetUpdate(true);

        // Indexes 0 to 2 are always read, so a trail with fewer than three circles throws from the
        // list indexer.
        _imageFirstHalfCircle = transformCircles[0].Find("Image - HalfCircle").GetComponent<Image>();
        _imageFirstFullCircle = transformCircles[0].Find("Image - FullCircle").GetComponent<Image>();
        _imageSecondHalfCircle = transformCircles[1].Find("Image - HalfCircle").GetComponent<Image>();
        _imageSecondFullCircle = transformCircles[1].Find("Image - FullCircle").GetComponent<Image>();
        _imageThirdHalfCircle = transformCircles[2].Find("Image - HalfCircle").GetComponent<Image>();
        _imageThirdFullCircle = transformCircles[2].Find("Image - FullCircle").GetComponent<Image>();

        // Past three circles, indexes up to 8 are read, so such a trail needs at least nine
        // circles.
        if (transformCircles.Count > 3)
        {
            _imageForthHalfCircle = transformCircles[3].Find("Image - HalfCircle").GetComponent<Image>();
            _imageForthFullCircle = transformCircles[3].Find("Image - FullCircle").GetComponent<Image>();
            _imageFifthHalfCircle = transformCircles[4].Find("Image - HalfCircle").GetComponent<Image>();
            _imageFifthFullCircle = transformCircles[4].Find("Image - FullCircle").GetComponent<Image>();
            _imageSixthHalfCircle = transformCircles[5].Find("Image - HalfCircle").GetComponent<Image>();
            _imageSixthFullCircle = transformCircles[5].Find("Image - FullCircle").GetComponent<Image>();
            _imageSeventhHalfCircle = transformCircles[6].Find("Image - HalfCircle").GetComponent<Image>();
            _imageSeventhFullCircle = transformCircles[6].Find("Image - FullCircle").GetComponent<Image>();
            _imageEighthHalfCircle = transformCircles[7].Find("Image - HalfCircle").GetComponent<Image>();
            _imageEighthFullCircle = transformCircles[7].Find("Image - FullCircle").GetComponent<Image>();
            _imageNinthHalfCircle = transformCircles[8].Find("Image - HalfCircle").GetComponent<Image>();
            _imageNinthFullCircle = transformCircles[8].Find("Image - FullCircle").GetComponent<Image>();
        }

        // Unity's implicit bool on Transform is false when Find returned nothing, which leaves the
        // marker field null.
        var firstIntermediateMarker = currentTrail.transform.Find("Image - FirstIntermediateProgress");
        if (firstIntermediateMarker)
        {
            _intermediateFirstInterrogation = firstIntermediateMarker.gameObject;
        }

        var secondIntermediateMarker = currentTrail.transform.Find("Image - SecondIntermediateProgress");
        if (secondIntermediateMarker)
        {
            _intermediateSecondInterrogation = secondIntermediateMarker.gameObject;
        }

        // Starts the chosen trail fully transparent with an empty bar.
        ClearProgress();
    }


    /// <summary>
    /// In an intermediate dungeon, the first circle shows as passed and the bar fills part way; in
    /// other dungeons only the first half circle appears and the bar stays at zero.
    /// </summary>
    private void PlayFirstLevelAnims(bool immediate)
    {
        _playingSequence = DOTween.Sequence().SetAs(_tweenParams);

        if (DungeonManager.Instance.intermediateInfo.dungeonType == DungeonManager.DungeonType.Intermediate)
        {
            _intermediateFirstInterrogation.SetActive(true);
            _playingSequence.Insert(0, _imageFirstFullCircle.DOFade(1f, 0.1f));
            // 0.6 of a floor over three floors gives a fillAmount of 0.2, reached over one second.
            _playingSequence.Insert(0, imageProgress.DOFillAmount(GetDungeonProgress(0.6f), 1));
            // The marker's text starts fading in at one second, when the fill tween ends.
            _playingSequence.Insert(1, _intermediateFirstInterrogation.GetComponentInChildren<Text>().DOFade(1f, 0.1f));
        }
        else
        {
            _playingSequence.Insert(0, _imageFirstHalfCircle.DOFade(1f, 0.1f));
        }
    }

    private void PlaySecondLevelAnims(bool immediate)
    {
        _playingSequence = DOTween.Sequence().SetAs(_tweenParams);
        // order is a start time in seconds. Each fill lasts one second, so raising order by one
        // starts the next fill exactly when the previous one ends.
        var order = 0f;

        // In an intermediate dungeon, the bar reaches 1/3 by one second and then 1.5/3 = 0.5 by
        // two seconds. The second circle shows as full and the second marker text fades in at one
        // second.
        if (DungeonManager.Instance.intermediateInfo.dungeonType == DungeonManager.DungeonType.Intermediate)
        {
            _intermediateSecondInterrogation.SetActive(true);
            _playingSequence.Insert(0, _imageFirstFullCircle.DOFade(1f, 0.1f));
            _playingSequence.Insert(0, imageProgress.DOFillAmount(GetDungeonProgress(1), 1));
            order += 1;
            _playingSequence.Insert(1, _imageSecondFullCircle.DOFade(1f, 0.1f));
            _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(1.5f), 1));
            _playingSequence.Insert(1, _intermediateSecondInterrogation.GetComponentInChildren<Text>().DOFade(1f, 0.1f));
        }
        else
        {
            _playingSequence.Insert(order, _imageFirstFullCircle.DOFade(1f, 0.1f));
            _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(1), 1));
            order += 1;
            _playingSequence.Insert(order, _imageSecondHalfCircle.DOFade(1f, 0.1f));
        }

        // Complete jumps the sequence to its end, so the fill and alphas take their final values
        // at once instead of over the timeline.
        if (immediate) _playingSequence.Complete();
    }

    /// <summary>
    /// Fills to GetDungeonProgress(2), which is 2/3 on the default trail and 2/9 on the Wanderer
    /// trail. The third half circle fades in at two seconds, when the second fill finishes.
    /// </summary>
    private void PlayThirdLevelAnims(bool immediate)
    {
        _playingSequence = DOTween.Sequence().SetAs(_tweenParams);
        var order = 0f;

        _playingSequence.Insert(order, _imageFirstFullCircle.DOFade(1f, 0.1f));
        _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(1), 1));
        order++;
        _playingSequence.Insert(order, _imageSecondFullCircle.DOFade(1f, 0.1f));
        _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(2), 1));
        order++;
        _playingSequence.Insert(order, _imageThirdHalfCircle.DOFade(1f, 0.1f));

        if (immediate) _playingSequence.Complete();
    }
    
     /// <summary>
     /// UpdateProgress redirects ForthLevel on the default trail, so this runs only for the
     /// Wanderer trail. The bar ends at 3/9 and the fourth half circle appears at three seconds.
     /// </summary>
     private void PlayForthLevelAnims(bool immediate)
    {
        _playingSequence = DOTween.Sequence().SetAs(_tweenParams);
        var order = 0f;
        
        _playingSequence.Insert(order, _imageFirstFullCircle.DOFade(1f, 0.1f));
        _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(1), 1));
        order++;
        _playingSequence.Insert(order, _imageSecondFullCircle.DOFade(1f, 0.1f));
        _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(2), 1));
        order++;
        _playingSequence.Insert(order, _imageThirdFullCircle.DOFade(1f, 0.1f));
        _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(3), 1));
        order++;
        _playingSequence.Insert(order, _imageForthHalfCircle.DOFade(1f, 0.1f));

        if (immediate) _playingSequence.Complete();
    }
    
     /// <summary>
     /// Follows the same pattern as the lower levels: four one-second fills end at 4/9 at four
     /// seconds, and then the fifth half circle fades in.
     /// </summary>
     private void PlayFifthLevelAnims(bool immediate)
     {
         _playingSequence = DOTween.Sequence().SetAs(_tweenParams);
         var order = 0f;
         
         _playingSequence.Insert(order, _imageFirstFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(1), 1));
         order++;
         _playingSequence.Insert(order, _imageSecondFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(2), 1));
         order++;
         _playingSequence.Insert(order, _imageThirdFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(3), 1));
         order++;
         _playingSequence.Insert(order, _imageForthFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(4), 1));
         order++;
         _playingSequence.Insert(order, _imageFifthHalfCircle.DOFade(1f, 0.1f));
     
         if (immediate) _playingSequence.Complete();
     }
     
     /// <summary>
     /// Five one-second steps take the bar to 5/9 by five seconds, and then the sixth half circle
     /// fades in.
     /// </summary>
     private void PlaySixthLevelAnims(bool immediate)
     {
         _playingSequence = DOTween.Sequence().SetAs(_tweenParams);
         var order = 0f;
         
         _playingSequence.Insert(order, _imageFirstFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(1), 1));
         order++;
         _playingSequence.Insert(order, _imageSecondFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(2), 1));
         order++;
         _playingSequence.Insert(order, _imageThirdFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(3), 1));
         order++;
         _playingSequence.Insert(order, _imageForthFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(4), 1));
         order++;
         _playingSequence.Insert(order, _imageFifthFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(5), 1));
         order++;
         _playingSequence.Insert(order, _imageSixthHalfCircle.DOFade(1f, 0.1f));
         
         
         if (immediate) _playingSequence.Complete();
     }
     
     /// <summary>
     /// Six steps end at 6/9 at six seconds, and then the seventh half circle fades in.
     /// </summary>
     private void PlaySeventhLevelAnims(bool immediate)
     {
         _playingSequence = DOTween.Sequence().SetAs(_tweenParams);
         var order = 0f;
         
         _playingSequence.Insert(order, _imageFirstFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(1), 1));
         order++;
         _playingSequence.Insert(order, _imageSecondFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(2), 1));
         order++;
         _playingSequence.Insert(order, _imageThirdFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(3), 1));
         order++;
         _playingSequence.Insert(order, _imageForthFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(4), 1));
         order++;
         _playingSequence.Insert(order, _imageFifthFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(5), 1));
         order++;
         _playingSequence.Insert(order, _imageSixthFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(6), 1));
         order++;
         _playingSequence.Insert(order, _imageSeventhHalfCircle.DOFade(1f, 0.1f));
         
         
         if (immediate) _playingSequence.Complete();
     }
     
     /// <summary>
     /// Seven steps end at 7/9 at seven seconds, and then the eighth half circle fades in.
     /// </summary>
     private void PlayEighthLevelAnims(bool immediate)
     {
         _playingSequence = DOTween.Sequence().SetAs(_tweenParams);
         var order = 0f;
         
         _playingSequence.Insert(order, _imageFirstFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(1), 1));
         order++;
         _playingSequence.Insert(order, _imageSecondFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(2), 1));
         order++;
         _playingSequence.Insert(order, _imageThirdFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(3), 1));
         order++;
         _playingSequence.Insert(order, _imageForthFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(4), 1));
         order++;
         _playingSequence.Insert(order, _imageFifthFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(5), 1));
         order++;
         _playingSequence.Insert(order, _imageSixthFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(6), 1));
         order++;
         _playingSequence.Insert(order, _imageSeventhFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(7), 1));
         order++;
         _playingSequence.Insert(order, _imageEighthHalfCircle.DOFade(1f, 0.1f));
         
         
         if (immediate) _playingSequence.Complete();
     }
     
     /// <summary>
     /// For level N, the Play method fills the bar to (N-1)/9 over N-1 seconds and fades in circle
     /// N's half image at that moment. Here eight steps end at 8/9 at eight seconds, so the whole
     /// sequence lasts about 8.1 seconds.
     /// </summary>
     private void PlayNinthLevelAnims(bool immediate)
     {
         _playingSequence = DOTween.Sequence().SetAs(_tweenParams);
         var order = 0f;
         
         _playingSequence.Insert(order, _imageFirstFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(1), 1));
         order++;
         _playingSequence.Insert(order, _imageSecondFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(2), 1));
         order++;
         _playingSequence.Insert(order, _imageThirdFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(3), 1));
         order++;
         _playingSequence.Insert(order, _imageForthFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(4), 1));
         order++;
         _playingSequence.Insert(order, _imageFifthFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(5), 1));
         order++;
         _playingSequence.Insert(order, _imageSixthFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(6), 1));
         order++;
         _playingSequence.Insert(order, _imageSeventhFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(7), 1));
         order++;
         _playingSequence.Insert(order, _imageEighthFullCircle.DOFade(1f, 0.1f));
         _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(8), 1));
         order++;
         _playingSequence.Insert(order, _imageNinthHalfCircle.DOFade(1f, 0.1f));
         
         
         if (immediate) _playingSequence.Complete();
     }

    /// <summary>
    /// Marks every circle as passed and ends with a full bar. On the default trail that is 3/3
    /// after three seconds; on the Wanderer trail it is 9/9 after nine seconds. No half circle is
    /// shown.
    /// </summary>
    private void PlayBossLevelAnims(bool immediate)
    {
        _playingSequence = DOTween.Sequence().SetAs(_tweenParams);
        var order = 0f;

        _playingSequence.Insert(order, _imageFirstFullCircle.DOFade(1f, 0.1f));
        _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(1), 1));
        order++;
        _playingSequence.Insert(order, _imageSecondFullCircle.DOFade(1f, 0.1f));
        _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(2), 1));
        order++;
        _playingSequence.Insert(order, _imageThirdFullCircle.DOFade(1f, 0.1f));
        _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(3), 1));

        // Only the Wanderer trail outside intermediate dungeons has circles four to nine, so only
        // that case continues past the third step.
        if (DungeonManager.Instance.culture == ItemMaster.Culture.Wanderer &&
            DungeonManager.Instance.intermediateInfo.dungeonType != DungeonManager.DungeonType.Intermediate)
        {
            order++;
            _playingSequence.Insert(order, _imageForthFullCircle.DOFade(1f, 0.1f));
            _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(4), 1));
            order++;
            _playingSequence.Insert(order, _imageFifthFullCircle.DOFade(1f, 0.1f));
            _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(5), 1));
            order++;
            _playingSequence.Insert(order, _imageSixthFullCircle.DOFade(1f, 0.1f));
            _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(6), 1));
            order++;
            _playingSequence.Insert(order, _imageSeventhFullCircle.DOFade(1f, 0.1f));
            _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(7), 1));
            order++;
            _playingSequence.Insert(order, _imageEighthFullCircle.DOFade(1f, 0.1f));
            _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(8), 1));
            order++;
            _playingSequence.Insert(order, _imageNinthFullCircle.DOFade(1f, 0.1f));
            _playingSequence.Insert(order, imageProgress.DOFillAmount(GetDungeonProgress(9), 1));
        }

        if (immediate) _playingSequence.Complete();
    }

    /// <summary>
    /// Turns a floor count into a fillAmount fraction over nine circles on the Wanderer trail or
    /// three otherwise. For example, floor 2 gives 2/9, about 0.22, or 2/3, about 0.67. It reads
    /// DungeonManager each time it is called, so the fraction matches the trail only while that
    /// state matches what Init saw.
    /// </summary>
    private static float GetDungeonProgress(float floor)
    {
        if (DungeonManager.Instance.culture == ItemMaster.Culture.Wanderer &&
            DungeonManager.Instance.intermediateInfo.dungeonType != DungeonManager.DungeonType.Intermediate)
        {
            return floor / 9;
        }

        return floor / 3;
    }

    /// <summary>
    /// Uses imageProgress and the first three circle pairs without checks, so it depends on Init
    /// having run.
    /// </summary>
    public void ClearProgress()
    {
        imageProgress.fillAmount = 0f;
        const byte MAX_TRANSPARENCY = 0;
        // With the constant at zero, each channel is 255 minus 0 = 255 and alpha is 0, giving
        // transparent white. Because of this, DOFade to 1 later shows each image untinted.
        var clear = new
            Color32(Byte.MaxValue - MAX_TRANSPARENCY, Byte.MaxValue - MAX_TRANSPARENCY, Byte.MaxValue -
                                                                                        MAX_TRANSPARENCY,
                MAX_TRANSPARENCY);
        _imageFirstFullCircle.color = clear;
        _imageFirstHalfCircle.color = clear;
        _imageSecondFullCircle.color = clear;
        _imageSecondHalfCircle.color = clear;
        _imageThirdFullCircle.color = clear;
        _imageThirdHalfCircle.color = clear;

        // Unity's null check skips the fourth to ninth images, which stay unassigned when the
        // trail has only three circles.
        if (_imageForthHalfCircle) _imageForthHalfCircle.color = clear;
        if (_imageForthFullCircle) _imageForthFullCircle.color = clear;

        if (_imageFifthHalfCircle) _imageFifthHalfCircle.color = clear;
        if (_imageFifthFullCircle) _imageFifthFullCircle.color = clear;

        if (_imageSixthHalfCircle) _imageSixthHalfCircle.color = clear;
        if (_imageSixthFullCircle) _imageSixthFullCircle.color = clear;

        if (_imageSeventhHalfCircle) _imageSeventhHalfCircle.color = clear;
        if (_imageSeventhFullCircle) _imageSeventhFullCircle.color = clear;

        if (_imageEighthHalfCircle) _imageEighthHalfCircle.color = clear;
        if (_imageEighthFullCircle) _imageEighthFullCircle.color = clear;

        if (_imageNinthHalfCircle) _imageNinthHalfCircle.color = clear;
        if (_imageNinthFullCircle) _imageNinthFullCircle.color = clear;

        // Hidden here and switched on again only by the intermediate first or second level
        // sequences.
        if (_intermediateFirstInterrogation)_intermediateFirstInterrogation.SetActive(false);
        if (_intermediateSecondInterrogation) _intermediateSecondInterrogation.SetActive(false);
    }


    /// <summary>
    /// Editor entry points run from the component's context menu, with testImmediate choosing
    /// whether the sequence jumps to its end. Init must have run first, or ClearProgress fails on
    /// the unassigned images.
    /// </summary>
    [ContextMenu("Play First Seq")]
    void TestFirstSeq()
    {
        ClearProgress();
        UpdateProgress(Progress.FirstLevel, testImmediate);
    }

    /// <summary>
    /// Plays the second level sequence in the same way, for checking the fill and circle timing in
    /// the editor.
    /// </summary>
    [ContextMenu("Play Second Seq")]
    void TestSecondSeq()
    {
        ClearProgress();
        UpdateProgress(Progress.SecondLevel, testImmediate);
    }

    /// <summary>
    /// Plays the third level sequence the same way; which trail it draws on depends on
    /// DungeonManager's current state.
    /// </summary>
    [ContextMenu("Play Third Seq")]
    void TestThirdSeq()
    {
        ClearProgress();
        UpdateProgress(Progress.ThirdLevel, testImmediate);
    }

    /// <summary>
    /// Plays the boss sequence, which fills the whole bar on whichever trail Init chose.
    /// </summary>
    [ContextMenu("Play Boss Seq")]
    void TestBossSeq()
    {
        ClearProgress();
        UpdateProgress(Progress.Boss, testImmediate);
    }
}
