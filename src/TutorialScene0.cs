/*
 * Plays the tutorial intro: a sequence of animated backgrounds with localized captions, then a
 * prompt that ends the scene when Action1 is pressed. StartScene locks pause and panels, builds
 * the GUI from GUIPrefab and finds its parts by child index. After 1.5 s, Scene01 splits the
 * localized text into one caption per entry and loads animations. PlayNextScene shows entry
 * _currentScene, loads the next and, after the entry's duration, waits for it and calls itself
 * again; after the last entry, Scene02 shows the continue prompt. Holding Action2 for timeToPress
 * seconds skips to the end.
 */
using DG.Tweening;
using EvsaLin.Languages;
using InControl;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutorialScene0 : TutorialScene
{
    public GameObject GUIPrefab;
    public GameObject TextPrefab;

    /// <summary>
    /// Timing for one intro entry, in seconds from the entry's start: the caption fades in at
    /// textDelay and the image at imageDelay, and both fade out to finish around duration, when the
    /// next entry begins. animationLoaded is set by LoadAnimation and polled by
    /// WaitUntilAnimationIsLoaded.
    /// </summary>
    [Serializable]
    public class IntroSceneAnimation
    {
        public SpriteAnimationData animationData;
        public bool isLoop;
        public bool isCenterText;
        public float textDelay;
        public float imageDelay;
        public float animationDelay;
        public float animationDuration;
        public float duration;
        public bool animationLoaded;
    }

    /// <summary>
    /// Entry i uses resource TutorialScene0/Scene{i} and caption token i, so the localized text
    /// must split into at least as many captions as there are entries.
    /// </summary>
    public List <IntroSceneAnimation> sceneAnimations;

    public Text text, centerText;
    public List<Sprite> introSprites;
    public CanvasGroup skipGroup;

    private Coroutine co;

    /// <summary>
    /// Seconds Action2 must be held, counted in unscaled time, before the intro is skipped.
    /// </summary>
    public float timeToPress = 1f;
    private float timePressed;

    [ContextMenu("Insert")]
    void Insert()
    {
        sceneAnimations.Insert(0, new IntroSceneAnimation());
    }

    public Image chargeSkip;

    /// <summary>
    /// Time.time of the last fresh button press; the skip hint hides 2 s later if no button is
    /// held.
    /// </summary>
    private float whenAnyButtonWasPressed;
    public override void StartScene()
    {
        GUIManager.Instance.canOpenPause = false;
        GUIManager.Instance.canOpenPanels = false;
        HUDManager.Instance.HideAll();

        AmbientSoundManager.PlayDungeonEntranceAmbient(false);

        GUIInstance = Instantiate(GUIPrefab);

        var c = GUIInstance.GetComponent<Canvas>();
        c.worldCamera = CameraManager.Instance._GUICamera;

        CameraManager.Instance.TeleportCameraToPoint(Vector2.zero);

        // Fixed child indices under the GUI's first child: 1 is the caption container, 2 the
        // background, 3 the continue prompt, and 5 the skip hint, with its fill bar at 1/1.
        continueGroup = GUIInstance.transform.GetChild(0).GetChild(3).GetComponent<CanvasGroup>();
        background = GUIInstance.transform.GetChild(0).GetChild(2).GetComponent<Image>();

        // SetId(this) lets SkipVideoTutorial cancel this call along with the entry chain.
        DOVirtual.DelayedCall(1.5f, () => Scene01()).SetId(this);

        var texts = GUIInstance.GetComponentsInChildren<Text>();
        // Captions are found by object name; the parent of LowerText holds the caption backdrop
        // Image.
        foreach (var text in texts)
        {
            if (text.gameObject.name == "CenterText") centerText = text;
            if (text.gameObject.name == "LowerText") this.text = text;
        }

        textImage = this.text.transform.parent.GetComponent<Image>();

        skipGroup = GUIInstance.transform.GetChild(0).GetChild(5).GetComponent<CanvasGroup>();

        chargeSkip = GUIInstance.transform.GetChild(0).GetChild(5).GetChild(1).GetChild(1).GetComponent<Image>();

        skipGroup.alpha = 0f;
        canSkip = true;
    }

    private void Scene01()
    {
        // Demo mode forces en-US before the text is read.
        if (Constants.GetBool("demoModeEnabled"))
            I2.Loc.LocalizationManager.CurrentLanguageCode = "en-US";

        var textString = EvsaLin.Languages.I2.Localization.Get("TUTORIAL/INTRODUCTION_SCENE_0");
        textString = textString.Replace("(nl)", "\n");

        // (nl) becomes a line break inside a caption and (n) separates captions; for example,
        // "A(nl)B(n)C" yields "A\nB" and "C".
        _tokens = new List<string>(textString.Split(new[] { "(n)" }, StringSplitOptions.None));

        var container = GUIInstance.transform.GetChild(0).GetChild(1);

        containerGroup = container.GetComponent<CanvasGroup>();

        var alpha = new Color(1f, 1f, 1f, 0f);
        this.background.sprite = introSprites[0];

        // Zero-length fades hide both captions immediately.
        this.centerText.DOFade(0f, 0f);
        this.text.DOFade(0f, 0f);

        PlaylistManager.Instance.mainMenuPlaylistController.StopPlaylist(false);

        if (HeroMerchant.Instance)
        {
            HeroMerchant.Instance.canUseEmblem = false;

            HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
            HeroMerchant.Instance.heroMerchantController.ForbidMovement();
            HeroMerchant.Instance.heroMerchantController.DisableAttackInput();
        }

        StartCoroutine(LoadAnimation(0));
        StartCoroutine(LoadAnimation(1));

        // The chain starts once entry 1 has loaded; only then is the main menu unloaded and the
        // loading panel closed.
        StartCoroutine(WaitUntilAnimationIsLoaded(1, () =>
        {
            GameManager.Instance.UnloadMainMenuScene();
            GUIManager.Instance.dungeonLoadingPanel.showHUDSOnDisable = false;
            GUIManager.Instance.DisableCurrentPanel();
            GUIManager.Instance.dungeonLoadingPanel.showHUDSOnDisable = true;

            PlayNextScene();
        }));
    }

    private IEnumerator WaitUntilAnimationIsLoaded(int scene, Action callback)
    {
        // Polls once per frame; an entry that never loads keeps this waiting, and the callback
        // never runs.
        while (!this.sceneAnimations[scene].animationLoaded)
        {
            yield return null;
        }

        if (callback != null) callback();
    }

    private IEnumerator LoadAnimation(int i)
    {
        var req = Resources.LoadAsync<SpriteAnimationData>("TutorialScene0/Scene" + i);

        yield return req;

        // A missing or differently typed asset yields null, yet the entry is still marked loaded.
        this.sceneAnimations[i].animationData = req.asset as SpriteAnimationData;

        this.sceneAnimations[i].animationLoaded = true;
    }

    private IEnumerator LoadAnimations()
    {
        for (int i = 0; i < sceneAnimations.Count; i++)
        {
            yield return StartCoroutine(LoadAnimation(i));
        }
    }

    private void PlayNextScene()
    {
        // c is the entry shown now; _currentScene advances below, after its tweens are set up.
        var c = _currentScene;

        // Entry 1 starts the intro music at full volume.
        if (c == 1)
        {
            PlaylistManager.Instance.introPlaylistController.StartPlaylist("IntroPlaylist");
            PlaylistManager.Instance.introPlaylistController.FadeToVolume(1f, 0f, null);
        }

        var data = this.sceneAnimations[c];
        var txt = data.isCenterText ? this.centerText : this.text;

        var txtToShow = _tokens[c];

        if (txtToShow != null)
        {
            // Removes literal backslash-n pairs from the caption.
            txtToShow = txtToShow.Replace("\\n", string.Empty);
        }
            // The new caption is set 0.5 s in; a fade-out of the same text from the previous
            // entry, begun 0.5 s before that entry ended, has finished by then.
            DOVirtual.DelayedCall(.5f, () => txt.text = txtToShow);

        // With textDelay 1 and duration 6, for example, the caption fades in over 1–2 s and out
        // over 5.5–6.5 s, while the backdrop fades in over 1–1.8 s and out over 5.2–6 s.
        txt.DOFade(1f, 1f).SetDelay(data.textDelay);
        textImage.DOFade(1f, .8f).SetDelay(data.textDelay);
        txt.DOFade(0f, 1f).SetDelay(data.duration - .5f);
        textImage.DOFade(0f, .8f).SetDelay(data.duration - .8f);

        var animation = background.DOSprite(data.animationData.sprites, data.animationDuration).SetSpeedBased(true).SetDelay(data.imageDelay);

        if (data.isLoop)
        {
            // -1 loops the sprite animation until the fade-out's OnComplete pauses it.
            animation.SetLoops(-1);
        }

        background.DOFade(1f, .8f).SetDelay(data.imageDelay);
        background.DOFade(0f, .6f).SetDelay(data.duration - .6f).SetEase(Ease.OutExpo).OnComplete(
           () =>
           {
               animation.Pause();
           });

        // With N entries, showing entry N-1 makes this N, and Scene02 runs after that entry's
        // duration.
        _currentScene++;

        if (_currentScene >= this.sceneAnimations.Count)
        {
            DOVirtual.DelayedCall(data.duration, (Scene02)).SetId(this);
            return;
        }
        else
        {
            Resources.UnloadAsset(this.sceneAnimations[_currentScene - 1].animationData);

            StartCoroutine(LoadAnimation(_currentScene));

            DOVirtual.DelayedCall(data.duration, () =>
            {
                // The delayed call carries SetId(this) and the stored coroutine runs on this
                // object, so a skip cancels both.
                co = StartCoroutine(WaitUntilAnimationIsLoaded(_currentScene, PlayNextScene));
            }).SetId(this);
        }
    }

    /// <summary>
    /// Alternative timeline that instantiates one TextPrefab per line and staggers the fade-ins
    /// every 4 s from 2 s; three lines, for example, start at 2, 6 and 10 s, and Scene02 runs at 15
    /// s.
    /// </summary>
    private void Scene01Old()
    {
        var textString = EvsaLin.Languages.I2.Localization.Get("TUTORIAL/INTRODUCTION_SCENE_0");
        textString = textString.Replace("(nl)", "\n");

        List<string> textFields = new List<string>(textString.Split('\n'));

        var container = GUIInstance.transform.GetChild(0).GetChild(1);

        containerGroup = container.GetComponent<CanvasGroup>();

        var showTime = 2.5f;
        var initialDelay = 2f;
        var nextDelay = 1.5f;
        var alpha = new Color(1f, 1f, 1f, 0f);

        for (int i = 0; i < textFields.Count; i++)
        {
            var str = textFields[i];
            var go = Instantiate(TextPrefab, container);
            var text = go.GetComponent<Text>();

            text.rectTransform.localScale = Vector2.one;
            str = str.Replace("\\n", string.Empty);
            text.text = str;
            text.color = alpha;
            text.DOFade(1f, showTime).SetDelay(initialDelay);
            initialDelay += showTime + nextDelay;
        }

        DOVirtual.DelayedCall(initialDelay + 1f, (Scene02));
    }

    private void Scene02()
    {
        // Skipping is turned off, the prompt pulses without end, and a KeyPressedChecker on this
        // object ends the scene on Action1.
        HideAndDisableSkipButton();

        continueGroup.DOFade(1f, 1.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.OutExpo);

        HUDManager.Instance.HideAll();

        TutorialChecker.Create<KeyPressedChecker>(gameObject, () =>
        {
            OnVideoTutorialEnded();
        }).Init(GUIManager.Instance.input.Action1);
    }

    public void SkipVideoTutorial()
    {
        // Stops the pending chain and its delayed calls; other tweens already scheduled keep
        // running.
        StopAllCoroutines();
        DOTween.Kill(this);
        OnVideoTutorialEnded();
    }

    public void OnVideoTutorialEnded()
    {
        // Starts the fades, plays the button sound and raises OnSceneEnd right away, without
        // waiting for the fades to finish.
        this.textImage.DOFade(0f, 1f);

        var color = GUIManager.Instance.fade.color;
        color.a = 1f;
        this.containerGroup.DOFade(0f, .5f);
        this.continueGroup.DOFade(0f, .5f);
        DarkTonic.MasterAudio.MasterAudio.PlaySound("gui_press_button");

        EndScene();
    }

    private GameObject GUIInstance;

    private Image fade, background;

    private Image textImage;
    private CanvasGroup containerGroup;
    private CanvasGroup continueGroup;



    private List<string> _tokens;

    private int _currentScene;

    private bool canSkip = true;

    private void Update()
    {
        if (canSkip)
        {
            // A fresh press of any action shows the skip hint and restarts the hold; repeats are
            // ignored.
            for (int i = 0; i < GUIManager.Instance.input.Actions.Count; i++)
            {
                if (GUIManager.Instance.input.Actions[i].WasPressed)
                {
                    if (GUIManager.Instance.input.Actions[i].WasRepeated) continue;
                    this.skipGroup.DOFade(1f, .2f);
                    whenAnyButtonWasPressed = Time.time;
                    this.chargeSkip.fillAmount = 0f;
                    this.timePressed = 0f;
                }
            }

            if (GUIManager.Instance.input.Action2.WasReleased)
            {
                this.chargeSkip.fillAmount = 0f;
            }

            if (GUIManager.Instance.input.Action2.IsPressed)
            {
                timePressed += Time.unscaledDeltaTime;
                // The fill is the held fraction; 0.25 s of a 1 s timeToPress shows a quarter.
                chargeSkip.fillAmount = timePressed / this.timeToPress;
                if (timePressed >= timeToPress)
                {
                    this.timePressed = -1f;
                    SkipVideoTutorial();
                }
            }

            // Hides the hint once no button is down and more than 2 s have passed since the last
            // fresh press.
            if (!GUIManager.Instance.input.ActiveDevice.AnyButton && Time.time > whenAnyButtonWasPressed + 2f)
            {
                skipGroup.DOFade(0f, .2f);
            }
        }
        else
        {
            // While skipping is off, the hint is forced hidden every frame.
            skipGroup.alpha = 0f;
        }
    }

    void HideAndDisableSkipButton()
    {
        canSkip = false;
        skipGroup.alpha = 0f;
    }

    /// <summary>
    /// Nothing to stop here; the manager follows this call with Dispose.
    /// </summary>
    public override void InterruptScene()
    {
    }

    protected override void EndScene()
    {
        base.EndScene();
    }

    public override void Dispose()
    {
        // Removes the intro GUI built in StartScene.
        Destroy(GUIInstance);
    }
}
