/*
 * Drives a villager who wanders the town and can be talked to. After Initialize gathers walk
 * points and hooks the navigation events, a self-rescheduling Invoke timer picks a random
 * direction. It box-casts against boundary, enemy and water layers to shorten the walk, then
 * tweens the transform there, while SetAnimatorValues sets facing flags and swaps between idle and
 * walk materials. Talking goes through OnWillInteract, which builds a localization key from the
 * first undefeated culture, tries unlock-suffixed fallback keys, colours item names and splits the
 * text into tokens shown one per press. All citizens share one dialog and a static record of who
 * is talking, so only one conversation runs at a time.
 */
using DG.Tweening;
using Moonlighter.DLC.WandererDungeon;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class Citizen : MonoBehaviour, IActionable {
    /// <summary>
    /// Shared by every citizen. While it is set to another citizen, OnWillInteract and
    /// IsInstantActionBlocked refuse to start a talk; HideDialog's callback clears it.
    /// </summary>
    private static Citizen _talkingCitizen;
    /// <summary>
    /// One dialog object for all citizens, loaded from Resources on the first talk and reused
    /// afterwards.
    /// </summary>
    private static CitizenDialog _dialog;

    [Header("Walk Distance")]
    public float minWalkDistance = 40f;
    public float maxWalkDistance = 500f;

    [Header("Wait Time")]
    public float minWaitTime = 2f;
    public float maxWaitTime = 10f;

    public bool isMale = true;

    public bool isFakeIdle = true;

    public PolyNavAgent navigationAgent;
    public Animator citizenAnimator;
    public Sprite portrait;

    private Material idleMaterial;
    private Material walkMaterial;
    private SpriteRenderer visitorRenderer;

    public string citizenName;
    private List<GameObject> safeWalkablePoints;

    public bool debug;

    /// <summary>
    /// The sentence index cycles 0, 1, 2 through IncrementSentenceCount and appears in keys as
    /// suffix 1 to 3.
    /// </summary>
    private const int maxSentenceCount = 3;
    private const int maxVillagerCount = 5;
    private int _sentenceCount = 0;
    private int _villagerId = 0;
    /// <summary>
    /// Index of the next token in _tokens to show in the current conversation.
    /// </summary>
    private int _currentToken = 0;
    private ActionTrigger _actionTrigger;
    private List<string> _tokens = new List<string>();
    private Vector3 _dialogOffset = new Vector3(7.5f, 15f, 0f);
    /// <summary>
    /// Static switch: when false, no citizen can start or page a conversation, and Update stops
    /// moving the dialog.
    /// </summary>
    public static bool canTalk = true;
    private bool _isTalking;
    public ActionTrigger ActionTrigger => _actionTrigger;

    private void Awake() {
        _actionTrigger = GetComponentInChildren<ActionTrigger>();
    }

    private void Start() {
        Initialize();

        // Random.Range with ints excludes the upper bound, so this gives 0 to 4, plus one gives
        // villager 1 to 5 for the localization keys.
        _villagerId = Random.Range(0, maxVillagerCount) + 1;
        visitorRenderer = GetComponentInChildren<SpriteRenderer>();
        // Each citizen creates its own materials; SetAnimatorValues assigns them as sharedMaterial
        // and writes offsets into them.
        idleMaterial = new Material(Shader.Find("Custom/FakeIdle"));
        walkMaterial = new Material(Shader.Find("Sprites/Diffuse Flash"));
    }

    private void Update() {
        // Only the citizen recorded as talking keeps the dialog pinned to itself, each frame at
        // its position plus the trigger's world offset, with z set to 0.
        if (_isTalking && _talkingCitizen == this && canTalk) {
            if (_dialog) {
                Vector3 worldPos = transform.position + _actionTrigger._worldOffset;
                worldPos.z = 0;
                _dialog.transform.position = worldPos;
                _dialog.CheckOrientation();
            }

            // Action2 closes the conversation at once, whatever tokens remain; the sentence count
            // still advances, so the next talk uses the next line.
            if (InputActionsManager.Instance.actions.Action2.WasPressed) {
                if (_dialog.IsAnimatingText()) {
                    _dialog.CompleteTextAnimation();
                }

                _isTalking = false;
                IncrementSentenceCount();
                HideDialog();
                PlayContinueDialogSound();
            }
        }
    }

    public virtual void Initialize() {
        safeWalkablePoints = new List<GameObject>();

        // The scene must contain this path; every child transform under it becomes a walk point.
        GameObject safePointsTransforms = GameObject.Find("Environment/VillageOutdoors/WalkableCitizenPoints");

        foreach (Transform point in safePointsTransforms.transform) {
            safeWalkablePoints.Add(point.gameObject);
        }

        navigationAgent.OnDestinationReached += OnDestinationReached;

        navigationAgent.OnNavigationStarted += OnNavigationStarted;
        navigationAgent.OnNavigationPointReached += OnNavigationPointReached;
        // Starts the wander loop after half a second. Each run either reschedules itself or goes
        // through GoToPoint, which always schedules the next run.
        Invoke("TryToLookForNewDestinationPeriodically", 0.5f);
    }

    public void MoveToRandomPosition() {
        // Kills any running tween on the transform so the new DOMove in GoToPoint does not compete
        // with an old one.
        transform.DOKill();

        GoToPoint();
    }

    /// <summary>
    /// Picks one Direction value and offsets the current position by a random distance in
    /// [minWalkDistance, maxWalkDistance] along one axis. Back moves down in y and Front moves up.
    /// Any other enum value leaves the position unchanged. Example: Right with distance 120 from
    /// (10, 0) gives (130, 0).
    /// </summary>
    public virtual Vector3 GetRandomDirectionToWalk() {
        HeroMerchantController.Direction randomDirection = GetRandomEnum<HeroMerchantController.Direction>();

        float distance = UnityEngine.Random.Range(minWalkDistance, maxWalkDistance);

        Vector3 destination = transform.position;

        switch (randomDirection) {
            case HeroMerchantController.Direction.Back:
                destination += new Vector3(0, -1f) * distance;
                break;

            case HeroMerchantController.Direction.Front:
                destination += new Vector3(0, 1f) * distance;
                break;

            case HeroMerchantController.Direction.Left:
                destination += new Vector3(-1, 0f) * distance;
                break;

            case HeroMerchantController.Direction.Right:
                destination += new Vector3(+1, 0f) * distance;
                break;

            default:
                break;
        }

        return destination;
    }

    public bool CheckIfDestinationPointIsReachable(Vector3 point) {
        return PolyNav2D.current.PointIsValid(point);
    }

    public void GoToPoint() {
        // Cancels any pending timer, so exactly one stays scheduled after this method.
        CancelInvoke("TryToLookForNewDestinationPeriodically");
        float walkspeed = 20f;

        float circleSize = 32;
        // insideUnitCircle returns a random vector of length up to 1, so the unobstructed target
        // below lies up to 100 units away, not always 100.
        Vector3 direction = Random.insideUnitCircle;
        LayerMask layer = (1 << LayerMask.NameToLayer("LevelBoundary")) | (1 << LayerMask.NameToLayer("GroundEnemy")) | (1 << LayerMask.NameToLayer("Water"));
        // Sweeps a 16-unit box (32 * 0.5) up to 100 units along the direction against the
        // boundary, enemy and water mask.
        RaycastHit2D hit = Physics2D.BoxCast(transform.position, Vector2.one * circleSize * 0.5f, 0f, direction, 100f, layer);

        Vector2 finalDestination = transform.position + direction * 100;

        if (hit.collider != null) {
            Vector3 toHit = (Vector3)hit.point - transform.position;
            // On a hit, the target is pulled back to stop 32 units short of the hit point.
            // Example: a hit 70 units away gives a target 38 units away. Any hit nearer than 96
            // units leaves under 64 units, so the check below keeps the citizen in place.
            finalDestination = transform.position + toHit.normalized * (Vector3.Distance(hit.point, transform.position) - circleSize);
        }
        float distance = Vector3.Distance(finalDestination, transform.position);

        // The citizen walks only when the trip exceeds 64 units and the SeasonManager exists and
        // has Finished; otherwise it retries in 0.2 s. Example: a clear 100-unit trip at walkspeed
        // 20 takes 5 s.
        if (distance > circleSize * 2 && SeasonalBehaviours.SeasonManager.Instance != null && SeasonalBehaviours.SeasonManager.Instance.Finished) {
            // A linear tween lasting distance / 20 keeps the speed constant; on completion,
            // OnDestinationReached switches to idle.
            transform.DOMove(finalDestination, distance / walkspeed).OnComplete(OnDestinationReached).SetUpdate(false).SetEase(Ease.Linear);
            SetAnimatorValues(true, direction);
            // The next attempt is counted from the start of this walk. If a walk outlasts
            // maxWaitTime, the next MoveToRandomPosition kills it midway.
            Invoke("TryToLookForNewDestinationPeriodically", maxWaitTime);
        }
        else
        {
            Invoke("TryToLookForNewDestinationPeriodically", 0.2f);
        }
    }

    protected virtual void OnNavigationStarted() { }

    protected virtual void OnNavigationPointReached(Vector2 obj) {
    }

    /// <summary>
    /// Stops the tween and switches to the idle pose facing a random direction.
    /// </summary>
    public void OnDestinationReached() {
        transform.DOKill();

        SetAnimatorValues(false, UnityEngine.Random.insideUnitCircle);
    }

    private void AgentReachedDestination(bool couldReachPosition) {
        OnDestinationReached();
    }

    public void TryToLookForNewDestinationPeriodically() {
        // Talking citizens stay put; the timer is rescheduled so wandering resumes after the talk.
        if (_isTalking) {
            Invoke("TryToLookForNewDestinationPeriodically", maxWaitTime);
            return;
        }

        MoveToRandomPosition();
    }

    private void SetAnimatorValues(bool moving, Vector2 dir) {
        // The dominant axis of dir picks exactly one facing flag, and ties go to vertical.
        // Example: (-0.3, 0.8) gives FaceUp and (-0.9, 0.2) gives FaceLeft.
        Vector2 posToUse = new Vector2(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
        bool faceUp = false;
        bool faceRight = false;
        bool faceDown = false;
        bool faceLeft = false;

        if (posToUse.x > posToUse.y) {
            faceLeft = dir.x < 0;
            faceRight = !faceLeft;
        }
        else {
            faceDown = dir.y < 0;
            faceUp = !faceDown;
        }

        // Animator parameters are written only while the animator's object is active.
        if (citizenAnimator.gameObject.activeSelf) {
            citizenAnimator.SetBool("Moving", moving);
        }

        // With isFakeIdle, standing still uses the idle material; otherwise the walk material is
        // used in both states.
        if (isFakeIdle) {
            visitorRenderer.sharedMaterial = moving ? walkMaterial : idleMaterial;
        }
        else {
            visitorRenderer.sharedMaterial = walkMaterial;
        }

        // Offsets are looked up by the animator controller's name. When found, they are written
        // into whichever material was just assigned.
        FakeIdleOffsetDatabase.FakeIdleOffsetString fakeIdleOffset = FakeIdleOffsetDatabase.instance.data.Find(x => x.controller == citizenAnimator.runtimeAnimatorController.name);

        if (fakeIdleOffset != null) {
            visitorRenderer.sharedMaterial.SetFloat("_YoffsetPercent", fakeIdleOffset.offset1);
            visitorRenderer.sharedMaterial.SetFloat("_Yoffset2Percent", fakeIdleOffset.offset2);
        }

        if (citizenAnimator.gameObject.activeSelf) {
            citizenAnimator.SetBool("FaceUp", faceUp);
            citizenAnimator.SetBool("FaceDown", faceDown);
            citizenAnimator.SetBool("FaceLeft", faceLeft);
            citizenAnimator.SetBool("FaceRight", faceRight);
        }
    }

    public static T GetRandomEnum<T>() {
        System.Array A = System.Enum.GetValues(typeof(T));
        return (T)A.GetValue(UnityEngine.Random.Range(0, A.Length));
    }

    private void LateUpdate() {
        // While the agent has a path, the facing follows its moving direction every frame, after
        // Update has run.
        if (navigationAgent.hasPath) {
            SetAnimatorValues(true, navigationAgent.movingDirection);
        }

        // While talking, Action1 pages the conversation through OnWillInteract.
        if (_isTalking && GUIManager.Instance.input.Action1.WasPressed) {
            OnWillInteract();
        }
    }

    /// <summary>
    /// Start talking to a citizen.
    /// </summary>
    public void OnWillInteract() {
        // No talk starts or advances while an inventory is open.
        if (GUIManager.Instance.currentInventory)
            return;

        // && binds tighter than ||, so this returns when another citizen is talking, or whenever
        // talking is globally disabled.
        if (_talkingCitizen && _talkingCitizen != this || !canTalk)
            return;

        // Only the first press builds the tokens and freezes the citizen; later presses skip
        // straight to paging.
        if (!_isTalking) {
            //Get the sentence corresponding from the localization.

            string locKey = GetLocalizationKey(_sentenceCount, isMale);
            string text = EvsaLin.Languages.I2.Localization.Get(locKey);

            // Fallback keys add _BLACKYES or _BLACKNO by blacksmith unlock, then the _WITCH
            // suffix, then the _RETAIL suffix by rival unlock. Example: "..._2" becomes
            // "..._2_BLACKYES". If all are empty, nothing happens and the citizen keeps wandering.
            if (string.IsNullOrEmpty(text)) {
                string blackSmithLocKey = $"{locKey}_BLACK{(GameManager.Instance.currentGameSlot.townboardSaveInfo.blacksmithUnlocked ? "YES" : "NO")}";
                text = EvsaLin.Languages.I2.Localization.Get(blackSmithLocKey);
                Debug.Log("No key found. Trying with " + blackSmithLocKey);
            }
            if (string.IsNullOrEmpty(text)) {
                string witchLocKey = $"{locKey}_WITCH{(GameManager.Instance.currentGameSlot.townboardSaveInfo.witchUnlocked ? "YES" : "NO")}";
                text = EvsaLin.Languages.I2.Localization.Get(witchLocKey);
                Debug.Log("No key found. Trying with " + witchLocKey);
            }
            if (string.IsNullOrEmpty(text)) {
                string retailLocKey = $"{locKey}_RETAIL{(GameManager.Instance.currentGameSlot.townboardSaveInfo.rivalUnlocked ? "YES" : "NO")}";
                text = EvsaLin.Languages.I2.Localization.Get(retailLocKey);
                Debug.Log("No key found. Trying with " + retailLocKey);
            }

            if (string.IsNullOrEmpty(text)) {
                Debug.Log("No key found.");
                return;
            }

            // Player move input is disabled only once a text exists; HideDialog's callback enables
            // it again.
            HeroMerchant.Instance.heroMerchantController.DisableMoveInput();

            text = CheckForItemNames(text);

            _tokens.Clear();

            // Splits on "(n)". Example: "Hi(n)Bye" gives "Hi" and "Bye". A trailing "(n)" adds no
            // empty last token, but a leading one yields an empty first token.
            int lastIdx = 0;
            int idx = text.IndexOf("(n)");
            if (idx == -1) {
                _tokens.Add(text);
            }
            else {
                while (idx != -1) {
                    _tokens.Add(text.Substring(lastIdx, idx - lastIdx));
                    lastIdx = idx + 3;
                    idx = text.IndexOf("(n)", lastIdx);
                }
                if (lastIdx < text.Length) {
                    _tokens.Add(text.Substring(lastIdx));
                }
            }

            navigationAgent.Stop();
            transform.DOKill();

            // Stops the citizen and turns it to face the player before the first line appears.
            SetAnimatorValues(false, (HeroMerchant.Instance.transform.position - transform.position).normalized);

            // The trigger collider stays off for the whole talk; HideDialog's callback turns it
            // back on.
            _actionTrigger.DeactivateWithCollider();

            _currentToken = 0;
            _isTalking = true;
        }

        if (!_dialog) {
            var dialog = (GameObject)Resources.Load("Citizen/CitizenDialog");
            var instance = Instantiate(dialog);
            _dialog = instance.GetComponent<CitizenDialog>();
        }

        // Paging order: a press during text animation completes the text, a press past the last
        // token closes the talk, and otherwise the next token is shown. The first press lands in
        // the final branch, showing token 0 and moving the index to 1.
        if (_dialog.IsAnimatingText()) {
            _dialog.CompleteTextAnimation();
        }
        else if (_currentToken >= _tokens.Count) {
            _isTalking = false;
            IncrementSentenceCount();
            HideDialog();
            PlayContinueDialogSound();
        }
        else if (_currentToken > 0) {
            ShowNextToken();
            PlayContinueDialogSound();
        }
        else {
            ShowDialog(_tokens[_currentToken++]);
        }
    }

    /// <summary>
    /// "[i]" markers are taken in pairs: the first opens a colour tag in greenMoonlighter written
    /// as #RRGGBBAA hex, and the second closes it. Example: "Buy [i]Sword[i] now" becomes "Buy
    /// &lt;color=#…&gt;Sword&lt;/color&gt; now".
    /// </summary>
    protected string CheckForItemNames(string sentence) {
        Color32 c = Constants.GetColor("greenMoonlighter");
        string colorStart = "<color=" + string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a) + ">";
        string colorEnd = "</color>";

        string pattern = "[i]";
        string newString = string.Empty;

        //first replacement starts at 0
        int lastIdx = 0;
        int idx = sentence.IndexOf(pattern);
        while (idx != -1) {
            newString += sentence.Substring(lastIdx, idx - lastIdx);
            newString += colorStart;
            lastIdx = idx + pattern.Length;
            idx = sentence.IndexOf(pattern, lastIdx);

            newString += sentence.Substring(lastIdx, idx - lastIdx);
            newString += colorEnd;
            lastIdx = idx + pattern.Length;
            idx = sentence.IndexOf(pattern, lastIdx);
        }

        //add the remaining string
        newString += sentence.Substring(lastIdx);

        return newString;
    }

    public bool IsInstantActionBlocked() {
        return (_talkingCitizen && _talkingCitizen != this) || !canTalk;
    }

    public string GetInstantActionText() {
        return EvsaLin.Languages.I2.Localization.Get("GUI/ACTION_TRIGGER_TALK");
    }

    public string GetLongPressedActionText() {
        throw new System.NotImplementedException();
    }

    /// <summary>
    /// Starts at Golem and steps the culture value upward past every culture set in the
    /// culturesDefeated bitmask, and past Developer, so the key follows the first undefeated
    /// culture.
    /// </summary>
    protected virtual string GetLocalizationKey(int sentenceCount, bool isMale) {
        var gs = GameManager.Instance.currentGameSlot;
        ItemMaster.Culture culture = ItemMaster.Culture.Golem;

        while ((gs.culturesDefeated & (1 << (int)culture)) != 0 || culture == ItemMaster.Culture.Developer) {
            culture = culture + 1;
        }

        string text;
        // The floor is the culture's highest visited level clamped at 0, plus one. Example: level
        // 2, villager 4, sentenceCount 1 and a male citizen give "..._FLOOR3_MALE_VILLAGER4_2".
        if ((int)culture <= 4) {
            text = string.Format("CITIZENS/CITIZEN_{0}_{1}_{2}_VILLAGER{3}_{4}",
                culture.ToString().ToUpper(),
                string.Format("FLOOR{0}", Mathf.Max(gs.maxDungeonLevelVisited[(int)culture], 0) + 1),
                isMale == false ? "FEMALE" : "MALE",
                _villagerId,
                (sentenceCount + 1)
            );
        }
        else if (culture == ItemMaster.Culture.Unknown) {
            text = string.Format("CITIZENS/CITIZEN_{0}_{1}_{2}_VILLAGER{3}_{4}",
                culture.ToString().ToUpper(),
                "FLOOR1",
                isMale == false ? "FEMALE" : "MALE",
                _villagerId,
                (sentenceCount + 1)
            );
        }
        else if (culture == ItemMaster.Culture.Wanderer) {
            // The Wanderer keys are split into FLOOR1_4 and FLOOR5_10 at visited level 4 only
            // after the DLC intro has played; before that the CITIZEN_END keys are used.
            if (Moonlighter.DLC.WandererDungeon.WandererDLCController.Instance != null && WandererDLCController.Instance.saveInfo.hasPlayedDLCIntro) {
                text = string.Format("WANDERER_DLC/CITIZEN_{0}_{1}_VILLAGER{2}_{3}",
                gs.maxDungeonLevelVisited[(int)culture] >= 4 ? "FLOOR5_10" : "FLOOR1_4",
                isMale == false ? "FEMALE" : "MALE",
                _villagerId,
                (sentenceCount + 1)
                );
            }
            else {
                text = string.Format("CITIZENS/CITIZEN_END_{0}_VILLAGER{1}_{2}",
                isMale == false ? "FEMALE" : "MALE",
                _villagerId,
                (sentenceCount + 1)
                );
            }
        }
        else {
            // Any culture after Wanderer uses the BOSS_DEFEATED keys.
            text = string.Format("WANDERER_DLC/CITIZEN_{0}_{1}_VILLAGER{2}_{3}",
                "BOSS_DEFEATED",
                isMale == false ? "FEMALE" : "MALE",
                _villagerId,
                (sentenceCount + 1)
            );
        }
        Debug.Log(text);
        return text;
    }

    private void IncrementSentenceCount() {
        // Wraps around 0, 1, 2, 0.
        _sentenceCount = ++_sentenceCount % maxSentenceCount;
    }

    private void ShowNextToken() {
        ShowDialog(_tokens[_currentToken]);
        _currentToken++;
    }

    private void ShowDialog(string text) {
        // Player movement and panel changes stay locked while a line shows.
        HeroMerchant.Instance.heroMerchantController.ForbidMovement();
        GUIManager.Instance.PreventPanelChange();

        if (!string.IsNullOrEmpty(citizenName)) {
            // When citizenName is set, each line is prefixed with the localized name, in brown and
            // followed by a colon, on its own line.
            _dialog.ShowDialog("<color=#422909FF>" + I2.Loc.ScriptLocalization.Get("GUI/" + citizenName) + ":</color>\n" + text, portrait);
        }
        else {
            _dialog.ShowDialog(text, portrait);
        }
        _talkingCitizen = this;
    }

    private void HideDialog() {
        // Cleanup runs in the hide callback, so the talking record and player control stay locked
        // until the dialog has finished hiding.
        _dialog.HideDialog(() => {
            _talkingCitizen = null;
            HeroMerchant.Instance.heroMerchantController.AllowMovement();
            HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
            GUIManager.Instance.AllowPanelChange();
            _actionTrigger.triggerCollider.enabled = true;
        });
    }

    public bool IsLongPressedActionBlocked() {
        throw new System.NotImplementedException();
    }

    public static void PlayContinueDialogSound() {
        DarkTonic.MasterAudio.MasterAudio.PlaySound("gui_press_button");
    }

    [ContextMenu(itemName: "UpdateAniamtorAndNaveAgent")]
    public void UpdateAnimatorAndNavAgent() {
        // Editor context menu that refills both references from components on this same
        // GameObject.
        navigationAgent = GetComponent<PolyNavAgent>();
        citizenAnimator = GetComponent<Animator>();
    }
}
