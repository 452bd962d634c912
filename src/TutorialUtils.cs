/*
 * Scripts tutorial steps as static helpers: multi-part dialog conversations, moving an agent point
 * by point, waiting for a visitor's price opinion or sale, locking the hero's movement, and
 * blinking outline highlights on sprites and UI images. Each sequence is driven by callbacks: a
 * step shows or moves something, then attaches a TutorialChecker to a game object, and that
 * checker's callback runs the next step until the final endCallback fires. Conversation and
 * movement progress lives in small structs captured by the callback lambdas. Visitor waits and
 * highlights keep their state in static fields shared by every caller.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TutorialUtils
{
    /// <summary>
    /// Shared DOTween id for every highlight tween, so either Stop method kills sprite and image
    /// blinks alike.
    /// </summary>
    const string TutorialHighlightKey = "TutorialHighlight";
    /// <summary>
    /// Opinion that must match before the pending visitor wait completes; each SpawnVisitor call
    /// overwrites it and the callback below.
    /// </summary>
    private static ItemPriceValoration _opinion;
    private static Action _endConversationCallback;
    private static readonly string[] _tokenSeparator = { "(n)" };
    /// <summary>
    /// Parallel to _outlinedImage: index i holds the material that image i had before it was
    /// outlined.
    /// </summary>
    private static List<Material> _previousMaterial = new List<Material>();
    /// <summary>
    /// Parallel to _outlinedSprite in the same way, so both lists must always be added to and
    /// cleared together.
    /// </summary>
    private static List<Material> _previousSpriteMaterial = new List<Material>();
    private static List<Image> _outlinedImage = new List<Image>();
    private static List<SpriteRenderer> _outlinedSprite = new List<SpriteRenderer>();

    /// <summary>
    /// Splits text on "(n)" and shows one token per dialog end; "Hi(n)Bye" gives ["Hi","Bye"], and
    /// an empty text still gives one empty token.
    /// </summary>
    public static void StartConversation(string text, CitizenDialog dialog, Action callback)
    {
        AgentConversationData data = new AgentConversationData
        {
            dialog = dialog,
            endCallback = callback,
            tokens = text.Split(_tokenSeparator, StringSplitOptions.None)
        };

        data.dialog.ShowDialog(data.tokens[0]);

        TutorialChecker.Create<DialogEndedChecker>(
            dialog.gameObject,
            ()=>ShowNextTokenDialog(data));
        // Set after the lambda is built, which still works because the lambda captures the
        // variable itself, so its first call sees index 1.
        data.tokenIndex = 1;
    }

    /// <summary>
    /// Shared by both conversation overloads; only one of agent or dialog is filled, depending on
    /// which overload built it.
    /// </summary>
    struct AgentConversationData
    {
        public DummyMind agent;
        public CitizenDialog dialog;
        public Action endCallback;
        public string[] tokens;
        public int tokenIndex;
    }

    public static void StartConversation(string text, DummyMind agentMind, Action endCallback)
    {
        AgentConversationData data = new AgentConversationData
        {
            agent = agentMind,
            endCallback = endCallback,
            tokens = text.Split(_tokenSeparator, StringSplitOptions.None)
        };

        // The agent variant shows text through an agent message rather than calling the dialog
        // directly, but waits on the agent's Dialog object.
        data.agent.Owner.SendAgentMessage(new ShowTextDialogMessage(data.tokens[0]));

        TutorialChecker.Create<DialogEndedChecker>(
            data.agent.Dialog.gameObject, 
            ()=>ShowNextTokenAgent(data));
        data.tokenIndex = 1;
    }

    /// <summary>
    /// Hides the text and destroys the pending checker, so no further token is shown and the
    /// conversation's endCallback never runs.
    /// </summary>
    public static void SkipConversation(DummyMind agentMind)
    {
        agentMind.Owner.SendAgentMessage(new HideTextDialogMessage());
        DialogEndedChecker checker = agentMind.Dialog.gameObject.GetComponent<DialogEndedChecker>();
        if (checker)
        {
            UnityEngine.Object.Destroy(checker);
        }
    }

    public static void SpawnVisitorAndWaitToOpinion(GameObject visitorPrefab, Action endCallback, ItemPriceValoration opinion)
    {
        _endConversationCallback = endCallback;
        _opinion = opinion;
        UnityEngine.Object.FindObjectOfType<VisitorGenerator>().SpawnVisitor(visitorPrefab, false);
        // The handler unsubscribes itself only once a valoration equal to _opinion arrives; other
        // valorations leave it waiting.
        ItemPriceManager.Instance.OnValorationMade += Instance_OnValorationMade;
    }

    public static void SpawnVisitorAndWaitToSell(GameObject visitorPrefab, Action endCallback, ItemPriceValoration opinion)
    {
        _endConversationCallback = endCallback;
        _opinion = opinion;
        UnityEngine.Object.FindObjectOfType<VisitorGenerator>().SpawnVisitor(visitorPrefab, false);
        CashPoint.OnItemSold += Instance_OnItemSold;
    }

    public static void MoveAgentTo(Vector3 endPos, DummyMind agent, Action endCallback)
    {
        AgentMovementData movementData = new AgentMovementData
        {
            agent = agent,
            endCallback = endCallback
        };

        SetAgentLookAtFree(movementData.agent, 0.15f);
        // An unreachable target is snapped to the nearest navigable edge point before the path
        // search.
        if (!PolyNav2D.current.PointIsValid(endPos))
        {
            endPos = PolyNav2D.current.GetCloserEdgePoint(endPos);
        }
       
        // Movement starts only when FindPath hands back the path, which then feeds
        // MoveToNextPoint.
        PolyNav2D.current.FindPath(movementData.agent.transform.position, endPos,
            path => SetPathToAgent(movementData, path));

        Debug.DrawLine(movementData.agent.transform.position, endPos, Color.red, 10000);
    }

    struct AgentMovementData
    {
        public DummyMind agent;
        public Vector2[] path;
        public int pathIndex;
        public Action endCallback;
    }

    /// <summary>
    /// Skips navigation by building a one-point path, so the agent heads straight to endPos even
    /// across obstacles.
    /// </summary>
    public static void MoveAgentToNoPathfinding(Vector3 endPos, DummyMind agent, Action endCallback = null)
    {
        AgentMovementData movementData = new AgentMovementData
        {
            agent = agent,
            endCallback = endCallback,
            path = new[] { (Vector2)endPos },
            pathIndex = 0,
        };
        SetAgentLookAtFree(movementData.agent, 0.15f);
        MoveToNextPoint(movementData);
        Debug.DrawLine(movementData.agent.transform.position, endPos, Color.red, 10000);
    }

    /// <summary>
    /// Paired with AllowWillMovement, which undoes the two steps in reverse order.
    /// </summary>
    public static void PreventWillMovement()
    {
        HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
        HeroMerchant.Instance.heroMerchantController.ForbidMovement();
    }

    public static void AllowWillMovement()
    {
        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
    }

    public static Tweener HighlightSprite(SpriteRenderer sprite, Color32 start, Color32 end, float blinkTime)
    {
        // An already outlined sprite returns null instead of a tween, so callers must allow for a
        // null result.
        if (_outlinedSprite.Contains(sprite))
        {
            return null;
        }
        // Stored before the swap so StopHighlightingSprite can restore it at the same index.
        _previousSpriteMaterial.Add(sprite.material);
        _outlinedSprite.Add(sprite);
        sprite.material = new Material(Shader.Find("Custom/Outline"));
        sprite.material.SetColor("_Color", start);
        // Loops forever, yo-yoing between start and end every blinkTime seconds, until killed by
        // its id.
        return DOTween.To(() => sprite.material.GetColor("_Color"),
            c => sprite.material.SetColor("_Color", c), end, blinkTime).SetLoops(-1, LoopType.Yoyo).SetId(TutorialHighlightKey);
    }

    public static void StopHighlightingSprite()
    {
        // Kills with completion, then puts back the saved materials.
        DOTween.Kill(TutorialHighlightKey, true);
        for (int i = 0; i < _outlinedSprite.Count; i++)
        {
            _outlinedSprite[i].material = _previousSpriteMaterial[i];
        }
        _outlinedSprite.Clear();
        _previousSpriteMaterial.Clear();
    }

    public static Tweener HighlightImage(Image image, Color32 start, Color32 end, float blinkTime)
    {
        if (_outlinedImage.Contains(image))
        {
            return null;
        }

        _previousMaterial.Add(image.material);
        _outlinedImage.Add(image);
        image.material = new Material(Shader.Find("Custom/Outline"));
        image.material.SetColor("_Color", start);
        return DOTween.To(() => image.material.GetColor("_Color"),
            c => image.material.SetColor("_Color", c), end, blinkTime).SetLoops(-1, LoopType.Yoyo).SetId(TutorialHighlightKey);
    }

    public static void StopHighlightingImage()
    {
        // Uses the shared id, so this also stops blinking on any highlighted sprites, though their
        // outline materials stay until StopHighlightingSprite.
        DOTween.Kill(TutorialHighlightKey, true);
        for (int i = 0; i < _outlinedImage.Count; i++)
        {
            _outlinedImage[i].material = _previousMaterial[i];
        }
        _outlinedImage.Clear();
        _previousMaterial.Clear();
    }

    public static void SetAgentLookAtDirection(Vector3 dir, DummyMind mind)
    {
        // LookTo always runs; the facing overrides fire only for exact unit axes, so (2,0,0) gets
        // LookTo alone.
        mind.VisitorAnimations.LookTo(mind.transform.position + dir, true);
        if (dir == Vector3.left)
        {
            mind.VisitorAnimations.OverrideFacingLeft();
        }
        if (dir == Vector3.right)
        {
            mind.VisitorAnimations.OverrideFacingRight();
        }
        if (dir == Vector3.down)
        {
            mind.VisitorAnimations.OverrideFacingDown();
        }
        if (dir == Vector3.up)
        {
            mind.VisitorAnimations.OverrideFacingUp();
        }
    }

    public static void SetAgentLookAtFree(DummyMind mind, float delay = 0f)
    {
        // Agents without VisitorAnimations are ignored.
        VisitorAnimations animations = mind.GetComponent<VisitorAnimations>();
        if (animations)
        {
            animations.StopOverridingFacing(delay);
        }
    }

    private static void ShowNextTokenDialog(AgentConversationData data)
    {
        // With two tokens the index goes 1, then 2, and the third dialog end finds 2 >= 2 and
        // invokes endCallback.
        if (data.tokenIndex >= data.tokens.Length)
        {
            data.endCallback?.Invoke();
        }
        else
        {
            data.dialog.ShowDialog(data.tokens[data.tokenIndex]);

            TutorialChecker.Create<DialogEndedChecker>(
                data.dialog.gameObject,
                ()=>ShowNextTokenDialog(data));
            data.tokenIndex++;
        }
    }

    private static void ShowNextTokenAgent(AgentConversationData data)
    {
        // Plays on every dialog end, including the last one that only fires endCallback.
        PlayCompleteDialogSound();
        if (data.tokenIndex >= data.tokens.Length)
        {
            data.endCallback?.Invoke();
        }
        else
        {
            data.agent.Owner.SendAgentMessage(new ShowTextDialogMessage(data.tokens[data.tokenIndex]));

            TutorialChecker.Create<DialogEndedChecker>(
                data.agent.Dialog.gameObject, 
                ()=>ShowNextTokenAgent(data));
            data.tokenIndex++;
        }
    }

    /// <summary>
    /// Receives the path from FindPath and restarts the walk at its first point.
    /// </summary>
    private static void SetPathToAgent(AgentMovementData movementData, Vector2[] obj)
    {
        movementData.path = obj;
        movementData.pathIndex = 0;
        MoveToNextPoint(movementData);
    }

    private static void MoveToNextPoint(AgentMovementData movementData)
    {
        // Each point sends a MoveTo order and a PositionChecker whose callback advances to the
        // next point; past the last point, endCallback runs.
        if (movementData.pathIndex < movementData.path.Length)
        {
            Vector3 pos = movementData.path[movementData.pathIndex];
            movementData.agent.Owner.Body().MoveTo(pos);
            TutorialChecker.Create<PositionChecker>(movementData.agent.gameObject, () => MoveToNextPoint(movementData)).Init(pos, 1f);
            // Incremented after the lambda is built; the captured variable makes the next call use
            // the following point.
            movementData.pathIndex++;
        }
        else
        {
            movementData.endCallback?.Invoke();
        }
    }

    private static void Instance_OnItemSold(ItemMaster arg1, int arg2, ItemPriceValoration arg3)
    {
        // Valoration events are compared with the stored opinion, so only a sale carrying the
        // expected opinion ends the wait.
        if (_opinion == arg3)
        {
            _endConversationCallback.Invoke();
            CashPoint.OnItemSold -= Instance_OnItemSold;
        }
    }

    private static void Instance_OnValorationMade(ItemMaster arg1, int arg2, ItemPriceValoration arg3)
    {
        // Same matching rule as the sale handler, but driven by ItemPriceManager valorations.
        if (_opinion == arg3)
        {
            _endConversationCallback.Invoke();
            ItemPriceManager.Instance.OnValorationMade -= Instance_OnValorationMade;
        }
    }

    public static void PlayCompleteDialogSound()
    {
        MasterAudio.PlaySound("gui_press_button");
    }
}
