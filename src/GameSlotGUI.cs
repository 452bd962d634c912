/*
 * Shows one save slot in a slot-selection list. Init is the entry point: it fills the slot number,
 * last-save date, play time, defeated-culture badges, a beaten-game mark and a game-type badge
 * from a GameSlot, or switches to the not-valid canvas when there is no usable save. Select,
 * Deselect, the erase marks and the availability fades then restyle the slot with short DOTween
 * tweens. All colours, alphas and sprites come from the shared GameSlotGUIData asset. Init must
 * run before MarkAsAvailable or MarkAsUnavailable, because it creates the CanvasGroup they fade.
 */
using System;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class GameSlotGUI : MonoBehaviour
{
    [Header("Game Slot")]
    public GameSlotGUIData gameSlotGUIData;

    [Space] public Canvas valid;
    public Canvas notValid;

    [Space] public Image imageSlotNumberBase;
    public Image imageBase;
    public Text textSlotNumber;
    public Text textSlotData;
    public Localize localizeNotValid;

    [Space] public Image imageGolem;
    public Image imageForest;
    public Image imageDesert;
    public Image imageTesla;

    [Space] public Image imageGameBeated;

    [Space]
    public GameObject gameObjectGameType;
    public Image imageGameType;
    
    [Space]
    public GameObject optionsParent;
    public GameObject selectableParent;

    public GameSlot GameSlot => _gameSlot;
    private GameSlot _gameSlot;
    private int _index;
    public int Index => _index;

    /// <summary>
    /// One bit per culture in GameSlot.culturesDefeated. Only the four with an image field (golem,
    /// forest, desert, tesla) get a badge; the merchant and unknown bits only count toward _all.
    /// </summary>
    private const int _merchantMask = 1;
    private const int _golemMask = 1 << 1;
    private const int _forestMask = 1 << 2;
    private const int _desertMask = 1 << 3;
    private const int _teslaMask = 1 << 4;
    private const int _unknownMask = 1 << 5;
    /// <summary>
    /// All six bits, 0b111111 = 63.
    /// </summary>
    private const int _all = _unknownMask | _teslaMask | _desertMask | _forestMask | _golemMask | _merchantMask;

    /// <summary>
    /// Set only by Init. It is true only when all six culture bits are set, including the merchant
    /// and unknown bits that have no badge.
    /// </summary>
    public bool HasBeatedGame { get; private set; }

    private CanvasGroup _canvasGroup;
    private RectTransform rectTransform;

    private void Awake()
    {
        rectTransform = transform as RectTransform;
    }

    public void Init(int index, GameSlot gameSlot)
    {
        _gameSlot = gameSlot;
        _index = index;
        // The CanvasGroup is fetched or added here rather than in Awake, so the availability fades
        // depend on Init having run first.
        _canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();

        // Slots are numbered from one on screen while the index stays zero-based.
        textSlotNumber.text = (index + 1).ToString();
        // A null slot and an invalid slot are treated alike: the not-valid canvas is shown and no
        // slot fields are read.
        valid.enabled = gameSlot != null && gameSlot.IsValid;
        notValid.enabled = gameSlot == null || !gameSlot.IsValid;

        if (valid.enabled)
        {
            // Play time is divided by 60 twice and split into hours and leftover minutes. For
            // example, 7500 gives 125 minutes, which is 2 hours and 5 minutes.
            long minutesPlayed = gameSlot.achievements.totalPlayTime / 60;
            long hoursPlayed = minutesPlayed / 60;
            minutesPlayed %= 60;

            // The escaped slashes force a literal '/' whatever the culture's date separator. Zero
            // parts are dropped, so 7500 shows as "MM/dd/yyyy - 2h 5m", and a total under 60
            // leaves only the date and dash.
            textSlotData.text = $"{gameSlot.timeLastSave.ToString(@"MM\/dd\/yyyy")} - " +
                                $"{(hoursPlayed <= 0 ? string.Empty : $"{hoursPlayed}h ")}" +
                                $"{(minutesPlayed <= 0 ? string.Empty : $"{minutesPlayed}m")}";

            textSlotData.enabled = true;
            imageGolem.enabled = (gameSlot.culturesDefeated & _golemMask) == _golemMask;
            imageForest.enabled = (gameSlot.culturesDefeated & _forestMask) == _forestMask;
            imageDesert.enabled = (gameSlot.culturesDefeated & _desertMask) == _desertMask;
            imageTesla.enabled = (gameSlot.culturesDefeated & _teslaMask) == _teslaMask;

            imageGolem.color = gameSlotGUIData.golemColorDeselected;
            imageForest.color = gameSlotGUIData.forestColorDeselected;
            imageDesert.color = gameSlotGUIData.desertColorDeselected;
            imageTesla.color = gameSlotGUIData.teslaColorDeselected;
            // A zero-length tween sets the deselected alpha at once, so each newly initialised
            // slot starts out deselected.
            imageBase.DOFade(gameSlotGUIData.baseAlphaDeselected, 0);

            HasBeatedGame = (gameSlot.culturesDefeated & _all) == _all;
            imageGameBeated.enabled = HasBeatedGame;
            // Empty and Normal both hide the game-type badge; only NewGamePlus and Custom show
            // one, each with its own sprite.
            switch (gameSlot.gameType)
            {
                case GameSlot.GameType.Empty:
                case GameSlot.GameType.Normal:
                    gameObjectGameType.SetActive(false);
                    break;
                case GameSlot.GameType.NewGamePlus:
                    gameObjectGameType.SetActive(true);
                    imageGameType.sprite = gameSlotGUIData.spriteGameTypeNewGame;
                    break;
                case GameSlot.GameType.Custom:
                    gameObjectGameType.SetActive(true);
                    imageGameType.sprite = gameSlotGUIData.spriteGameTypeCustom;
                    break;
            }
        }
        else
        {
            // No culture data is read for an invalid slot, so every badge is hidden.
            imageGolem.enabled = false;
            imageForest.enabled = false;
            imageDesert.enabled = false;
            imageTesla.enabled = false;
            imageGameBeated.enabled = false;
            
            textSlotData.enabled = false;

            HasBeatedGame = false;
            gameObjectGameType.SetActive(false);
        }
    }

    public void Select()
    {
        // Selecting and deselecting use the same 0.1 s tweens on the base alpha, number-base
        // colour and culture badge colours. Calling one right after the other lets the newer
        // tweens take over the same properties.
        imageBase.DOFade(gameSlotGUIData.baseAlphaSelected, 0.1f);
        imageSlotNumberBase.DOColor(gameSlotGUIData.baseNumberBaseColorSelected, 0.1f);

        imageGolem.DOColor(gameSlotGUIData.golemColorSelected, 0.1f);
        imageForest.DOColor(gameSlotGUIData.forestColorSelected, 0.1f);
        imageDesert.DOColor(gameSlotGUIData.desertColorSelected, 0.1f);
        imageTesla.DOColor(gameSlotGUIData.teslaColorSelected, 0.1f);
    }

    public void Deselect()
    {
        imageBase.DOFade(gameSlotGUIData.baseAlphaDeselected, 0.1f);
        imageSlotNumberBase.DOColor(gameSlotGUIData.baseNumberBaseColorDeselected, 0.1f);

        imageGolem.DOColor(gameSlotGUIData.golemColorDeselected, 0.1f);
        imageForest.DOColor(gameSlotGUIData.forestColorDeselected, 0.1f);
        imageDesert.DOColor(gameSlotGUIData.desertColorDeselected, 0.1f);
        imageTesla.DOColor(gameSlotGUIData.teslaColorDeselected, 0.1f);
    }

    public void MarkAsUnavailable()
    {
        // Passing true to DOKill completes any running fade on the group before the new one
        // starts, so repeated availability changes do not stack conflicting fades.
        _canvasGroup.DOKill(true);
        _canvasGroup.DOFade(gameSlotGUIData.baseAlphaNotAvailable, 0.3f);
    }

    public void MarkAsAvailable()
    {
        _canvasGroup.DOKill(true);
        _canvasGroup.DOFade(1, 0.3f);
    }

    public void MarkToErase()
    {
        imageSlotNumberBase.DOColor(gameSlotGUIData.colorRed, 0.1f);
    }

    public void UnmarkErase()
    {
        // The erase mark is cleared back to the selected number-base colour, not the deselected
        // one.
        imageSlotNumberBase.DOColor(gameSlotGUIData.baseNumberBaseColorSelected, 0.1f);
    }

    /// <summary>
    /// Changes the localisation term shown on the not-valid canvas.
    /// </summary>
    public void SetNotValidText(string I2Key)
    {
        localizeNotValid.SetTerm(I2Key);
    }
}
