/*
 * Drives a visitor's body animator and its speech-bubble animator. Each LateUpdate reads the
 * body's speed and direction, picks a material, snaps the direction to one axis and writes four
 * facing bools to the animator; the override methods pin the facing until it is released.
 * PlayBubbleAnimation sets triggers and bools on a bubble spawned in Start. Enter and exit
 * callbacks registered by state name then restore any swapped bubble sprite, send a
 * BubbleAnimationEndedMessage to the agent system and, for the four price reactions, pass on a
 * valoration stored earlier by PrepareItemValorationAnimation. Start has to run before any bubble
 * call, since it creates the bubble and fills its references.
 */
using DG.Tweening;
using System;
using UnityEngine;

public class VisitorAnimations : MonoBehaviour
{
    /// <summary>
    /// When true, SetVisitorValues uses the FakeIdle material at speed 0.1 or below and the flash
    /// material above it; when false it always uses the flash material.
    /// </summary>
    public bool isFakeIdle = true;

    /// <summary>
    /// Start builds a new pair for each visitor, so the SetFloat calls made every frame change only
    /// this visitor's materials.
    /// </summary>
    Material idleMaterial;
    Material walkMaterial;

    SpriteRenderer visitorRenderer;

    public GameObject bubbleAnimatorPrefab;
    public Vector3 bubbleAnimatorPrefabOffset;

    [SerializeField]
    private Agent m_VisitorAgent;
    [SerializeField]
    private Body m_VisitorBody;
    [SerializeField]
    private Animator m_Animator;

    /// <summary>
    /// These three are filled in Start from the spawned bubble's child hierarchy, not from the
    /// inspector.
    /// </summary>
    private Animator m_BubbleAnimator;
    private SpriteRenderer m_BubblePopularityBase;
    private SpriteRenderer m_BubblePopularityArrow;
    [SerializeField]
    private SMAnimatorHandler m_StateAdvisor;
    [SerializeField]
    private SpriteRenderer m_BubbleSpriteRenderer;
    /// <summary>
    /// Holds the bubble's own sprite while a custom sprite from PlayBubbleAnimationWithSprite is
    /// shown; null means no swap is pending.
    /// </summary>
    private Sprite m_LastBubbleSprite;

    public SpriteDepthOrderRender depthOrderer;

    /// <summary>
    /// LookTo and the override methods leave at most one of these set; all four stay false if
    /// LookTo is given a point equal to the visitor's position.
    /// </summary>
    private bool _faceUp;
    private bool _faceDown;
    private bool _faceRight;
    private bool _faceLeft;

    /// <summary>
    /// While true, neither SetVisitorValues nor Body_OnObjectiveChange changes the four facing
    /// flags.
    /// </summary>
    private bool _overrideFacing;
    /// <summary>
    /// Kept so a visitor that has stopped keeps facing its last direction of travel.
    /// </summary>
    private Vector2 _lastDirection;

    private BubbleAnimation _waitingFor;

    public bool IsOverrideingFacing
    {
        get
        {
            return _overrideFacing;
        }
    }

    public SoundsVisitors m_Sounds;

    public Vector2 Direction;

    /// <summary>
    /// Runs in the editor when the component is reset; it expects the depth orderer on the first
    /// child of the first child.
    /// </summary>
    void Reset()
    {
        m_VisitorAgent = GetComponent<Agent>();
        m_VisitorBody = GetComponent<Body>();
        m_Animator = GetComponent<Animator>();
        depthOrderer = transform.GetChild(0).GetChild(0).GetComponent<SpriteDepthOrderRender>();
        m_Sounds = gameObject.GetOrAddComponent<SoundsVisitors>();
    }

    void Start()
    {     
        // The bubble is placed at the offset in local space, so it follows the visitor.
        var spawned = gameObject.AddChild(bubbleAnimatorPrefab, true);
        spawned.transform.localPosition = bubbleAnimatorPrefabOffset;
        m_BubbleAnimator = spawned.GetComponent<Animator>();
        // These lookups depend on the prefab's layout: popularity base at child 1 of the first
        // child, its arrow as the base's first child, and the bubble sprite at child 2.
        m_BubblePopularityBase = spawned.transform.GetChild(0).GetChild(1).GetComponent<SpriteRenderer>();
        m_BubblePopularityArrow = m_BubblePopularityBase.transform.GetChild(0).GetComponent<SpriteRenderer>();
        m_StateAdvisor = m_BubbleAnimator.gameObject.GetOrAddComponent<SMAnimatorHandler>();
        m_BubbleSpriteRenderer = m_BubbleAnimator.transform.GetChild(0).GetChild(2).GetComponent<SpriteRenderer>();
        // The popularity icons stay hidden until PlayBubbleAnimation is given Low or Popular.
        m_BubblePopularityBase.enabled = false;
        m_BubblePopularityArrow.enabled = false;
        m_VisitorBody.OnObjectiveChange += Body_OnObjectiveChange;//Invoked by agent
        // States are matched by name, so these strings must match the bubble animator's state
        // names.
        m_StateAdvisor.RegisterOnExit("TalkThinking", TalkThinking_OnExit);
        m_StateAdvisor.RegisterOnEnter("TalkThinking", TalkThinking_OnEnter);
        m_StateAdvisor.RegisterOnExit("TalkTooCheap", TalkTooCheap_OnExit);
        m_StateAdvisor.RegisterOnExit("TalkCheap", TalkCheap_OnExit);
        m_StateAdvisor.RegisterOnExit("TalkExpensive", TalkExpensive_OnExit);
        m_StateAdvisor.RegisterOnExit("TalkTooExpensive", TalkTooExpensive_OnExit);
        m_StateAdvisor.RegisterOnExit("TalkAngry", TalkAngry_OnExit);
        m_StateAdvisor.RegisterOnExit("Warning", TalkWarning_OnExit);
        m_StateAdvisor.RegisterOnEnter("Warning", TalkWarning_OnEnter);
        m_StateAdvisor.RegisterOnExit("Waiting", TalkWaiting_OnExit);
        m_StateAdvisor.RegisterOnEnter("Waiting", TalkWaiting_OnEnter);
        m_StateAdvisor.RegisterOnEnter("Disable", Disable_OnEnter);

        if (!m_Sounds)
        {
            m_Sounds = gameObject.GetOrAddComponent<SoundsVisitors>();
        }

        // The renderer is taken from depthOrderer, so depthOrderer must already be assigned
        // through Reset or the inspector.
        visitorRenderer = depthOrderer.GetComponent<SpriteRenderer>();
        idleMaterial = new Material(Shader.Find("Custom/FakeIdle"));
        walkMaterial = new Material(Shader.Find("Sprites/Diffuse Flash"));
    }

    /// <summary>
    /// Even under an override the raw offset is stored, so SetVisitorValues uses it once the
    /// override ends. For example, an objective at offset (3, 1) makes LookTo face right, and (3,
    /// 1) becomes the last direction.
    /// </summary>
    private void Body_OnObjectiveChange(Vector3 obj)
    {
        if (!_overrideFacing)
        {
            LookTo(obj);
        }
        _lastDirection = obj - transform.position;
    }

    /// <summary>
    /// LateUpdate runs after every Update in the frame, so it reads the body's speed and direction
    /// as they stand after this frame's updates.
    /// </summary>
    private void LateUpdate()
    {
        SetVisitorValues();
    }

    private void SetVisitorValues()
    {
        // The same 0.1 threshold also chooses the material below, so the Moving bool and the
        // material switch together.
        m_Animator.SetBool("Moving", m_VisitorBody.Speed > 0.1f);

        if (isFakeIdle)
        {
            visitorRenderer.sharedMaterial = m_VisitorBody.Speed > 0.1f ? walkMaterial : idleMaterial;
        } else
        {
            visitorRenderer.sharedMaterial = walkMaterial;
        }
        // Offsets are found by the name of the animator controller. When no entry matches, the
        // shader floats keep the values they already had.
        var visitorFakeIdleOffset = FakeIdleOffsetDatabase.instance.data.Find(x => x.controller == m_Animator.runtimeAnimatorController.name);
        if (visitorFakeIdleOffset != null)
        {
            visitorRenderer.sharedMaterial.SetFloat("_YoffsetPercent", visitorFakeIdleOffset.offset1);
            visitorRenderer.sharedMaterial.SetFloat("_Yoffset2Percent", visitorFakeIdleOffset.offset2);
        }

        // Direction is snapped to its larger axis: (0.8, -0.5) becomes (0.8, 0) and faces right.
        // On a tie such as (0.5, 0.5) it keeps y, becomes (0, 0.5) and faces up.
        Direction = m_VisitorBody.Direction;
        if (!_overrideFacing)
        {
            if (Direction != Vector2.zero)
            {
                if (Mathf.Abs(Direction.x) > Mathf.Abs(Direction.y))
                {
                    Direction.y = 0;
                }
                else
                {
                    Direction.x = 0;
                }
                if (Direction.x != 0 || Direction.y != 0)
                {
                    _lastDirection = Direction;
                }
            }
            // Called every frame with the remembered direction, so facing holds while the visitor
            // stands still. Before any movement or objective, the direction is zero and all four
            // flags stay false.
            LookTo(transform.position + (Vector3)_lastDirection);
        }

        // The flags are written even under an override, so an OverrideFacing call takes effect at
        // the next LateUpdate.
        m_Animator.SetBool("FaceUp", _faceUp);
        m_Animator.SetBool("FaceDown", _faceDown);
        m_Animator.SetBool("FaceRight", _faceRight);
        m_Animator.SetBool("FaceLeft", _faceLeft);
    }

    /// <summary>
    /// The original sprite is saved only when no swap is pending. A second call while swapped fires
    /// ShowBubble again but keeps the first custom sprite.
    /// </summary>
    public void PlayBubbleAnimationWithSprite(Sprite sprite)
    {
        m_BubbleAnimator.SetTrigger("ShowBubble");
        if (m_LastBubbleSprite == null)
        {
            m_LastBubbleSprite = m_BubbleSpriteRenderer.sprite;
            m_BubbleSpriteRenderer.sprite = sprite;
        }
    }

    public void PlayBubbleAnimation(BubbleAnimation animation, ItemPriceInfo.Popularity popularity = ItemPriceInfo.Popularity.None)
    {
        // A Disable trigger stays set until the animator uses it, so it is cleared here before a
        // new bubble request.
        m_BubbleAnimator.ResetTrigger("Disable");
        switch (animation)
        {
            case BubbleAnimation.Idle:
                m_BubbleAnimator.SetTrigger("Idle");
                break;
            case BubbleAnimation.Thinking:
                // Restores the saved sprite at once, as the TalkThinking enter handler also does.
                if(m_LastBubbleSprite != null)
                {
                    m_BubbleSpriteRenderer.sprite = m_LastBubbleSprite;
                    m_LastBubbleSprite = null;
                }
                m_BubbleAnimator.SetTrigger("ShowBubble");
                m_BubbleAnimator.SetBool("Thinking", true);
                m_BubbleAnimator.SetBool("HasValoration", false);
                break;
            case BubbleAnimation.StopThinking:
                m_BubbleAnimator.SetBool("Thinking", false);
                m_BubbleAnimator.SetBool("Waiting", false);
                break;
            // In each price reaction, Thinking is set false and HasValoration true, then the
            // trigger selects which of the four reaction states plays.
            case BubbleAnimation.TalkTooCheap:
                m_BubbleAnimator.SetBool("Thinking", false);
                m_BubbleAnimator.SetBool("HasValoration", true);
                m_BubbleAnimator.SetTrigger("IsTooCheap");
                break;
            case BubbleAnimation.TalkCheap:
                m_BubbleAnimator.SetBool("Thinking", false);
                m_BubbleAnimator.SetBool("HasValoration", true);
                m_BubbleAnimator.SetTrigger("IsCheaper");
                break;
            case BubbleAnimation.TalkExpensive:
                m_BubbleAnimator.SetBool("Thinking", false);
                m_BubbleAnimator.SetBool("HasValoration", true);
                m_BubbleAnimator.SetTrigger("IsExpensive");
                break;
            case BubbleAnimation.TalkTooExpensive:
                m_BubbleAnimator.SetBool("Thinking", false);
                m_BubbleAnimator.SetBool("HasValoration", true);
                m_BubbleAnimator.SetTrigger("IsTooExpensive");
                break;
            case BubbleAnimation.TalkAngry:
                m_BubbleAnimator.SetTrigger("ShowBubble");
                m_BubbleAnimator.SetTrigger("Angry");
                break;
            case BubbleAnimation.Warning:
                m_BubbleAnimator.SetTrigger("Idle");
                m_BubbleAnimator.SetTrigger("ShowBubble");
                m_BubbleAnimator.SetTrigger("Warning");
                m_BubbleAnimator.SetBool("Waiting", false);
                m_BubbleAnimator.SetBool("Thinking", false);
                break;
            case BubbleAnimation.Waiting:
                m_BubbleAnimator.SetTrigger("ShowBubble");
                m_BubbleAnimator.SetBool("Waiting", true);
                break;
            case BubbleAnimation.StopWaiting:
                m_BubbleAnimator.SetBool("Waiting", false);
                break;
            case BubbleAnimation.Disable:
                // ShowBubble is cleared together with the Disable trigger, so a show request left
                // over from before cannot open the bubble again.
                m_BubbleAnimator.SetTrigger("Disable");
                m_BubbleAnimator.ResetTrigger("ShowBubble");
                m_BubbleAnimator.SetBool("Thinking", false);
                m_BubbleAnimator.SetBool("Waiting", false);
                break;
            case BubbleAnimation.IndecisiveWaiting:
                m_BubbleAnimator.SetTrigger("IndecisiveWaiting");
                m_BubbleAnimator.SetBool("Thinking", false);
                break;
            case BubbleAnimation.StopIndecisiveWaiting:
                m_BubbleAnimator.SetBool("Waiting", false);
                m_BubbleAnimator.SetTrigger("Disable");
                m_BubbleAnimator.ResetTrigger("ShowBubble");
                break;
        }
        _waitingFor = animation;

        // Low shows the arrow turned half a turn from its Popular rotation; None or any other
        // value hides both base and arrow.
        if (popularity == ItemPriceInfo.Popularity.Low)
        {
            m_BubblePopularityBase.enabled = true;
            m_BubblePopularityArrow.enabled = true;
            m_BubblePopularityArrow.transform.localRotation = Quaternion.Euler(0f, 0f, -180f);
        }
        else if (popularity == ItemPriceInfo.Popularity.Popular)
        {
            m_BubblePopularityBase.enabled = true;
            m_BubblePopularityArrow.enabled = true;
            m_BubblePopularityArrow.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
        }
        else
        {
            m_BubblePopularityBase.enabled = false;
            m_BubblePopularityArrow.enabled = false;
        }
    }

    /// <summary>
    /// The larger axis wins and ties go vertical: an offset of (-2, 2) faces up. Because
    /// _overrideFacing is set to the argument, a plain call also clears an active override.
    /// </summary>
    public void LookTo(Vector3 point, bool overrideFacing = false)
    {
        Vector3 direction = point - transform.position;

        if ( Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
        {
            _faceLeft = direction.x < -0f;
            _faceRight = direction.x > 0f;
            _faceUp = false;
            _faceDown = false;
        }
        else
        {
            _faceUp = direction.y > 0f;
            _faceDown = direction.y < -0f;
            _faceLeft = false;
            _faceRight = false;
        }

        _overrideFacing = overrideFacing;
    }

    /// <summary>
    /// Reads the animator bools, so it reports what SetVisitorValues last wrote rather than the
    /// private flags. It checks up, down, right, then left, and returns down when none is set.
    /// </summary>
    public Vector2 GetFacing()
    {
        if (m_Animator.GetBool("FaceUp"))
        {
            return Vector2.up;
        }
        else if (m_Animator.GetBool("FaceDown"))
        {
            return Vector2.down;
        }
        else if (m_Animator.GetBool("FaceRight"))
        {
            return Vector2.right;
        }
        else if (m_Animator.GetBool("FaceLeft"))
        {
            return Vector2.left;
        }else
        {
            return Vector2.down;
        }
    }

    /// <summary>
    /// Each override pins one direction until StopOverridingFacing runs or LookTo is called with
    /// overrideFacing false.
    /// </summary>
    public void OverrideFacingUp()
    {
        _overrideFacing = true;
        _faceUp = true;
        _faceLeft = false;
        _faceDown = false;
        _faceRight = false;
    }

    public void OverrideFacingDown()
    {
        _overrideFacing = true;
        _faceDown = true;
        _faceUp = false;
        _faceLeft = false;
        _faceRight = false;
    }

    public void OverrideFacingRight()
    {
        _overrideFacing = true;
        _faceRight = true;
        _faceUp = false;
        _faceDown = false;
        _faceLeft = false;
    }

    public void OverrideFacingLeft()
    {
        _overrideFacing = true;
        _faceLeft = true;
        _faceUp = false;
        _faceDown = false;
        _faceRight = false;
    }

    /// <summary>
    /// A positive time delays the release through Invoke, which finds the method by its name
    /// string, so renaming SetOverrideFacingToFalse breaks the delayed path. Zero or a negative
    /// time releases at once.
    /// </summary>
    public void StopOverridingFacing(float time = 0f)
    {
        if (time > 0f)
        {
            Invoke("SetOverrideFacingToFalse", time);
        } else
        {
            SetOverrideFacingToFalse();
        }
    }

    private void SetOverrideFacingToFalse()
    {
        _overrideFacing = false;
    }

    /// <summary>
    /// Each exit handler reports which bubble animation ended. It skips the message if the agent
    /// component is gone or has no agent system.
    /// </summary>
    private void TalkThinking_OnExit()
    {
        if (m_VisitorAgent && m_VisitorAgent.AgentSystem())
        {
            m_VisitorAgent.AgentSystem().SendAgentMessage(m_VisitorAgent, new BubbleAnimationEndedMessage(BubbleAnimation.Thinking));
        }
    }

    private void TalkTooCheap_OnExit()
    {
        if (m_VisitorAgent && m_VisitorAgent.AgentSystem())
        {
            m_VisitorAgent.AgentSystem().SendAgentMessage(m_VisitorAgent, new BubbleAnimationEndedMessage(BubbleAnimation.TalkTooCheap));
        }
        // After the price reactions the stored valoration is passed on; the Thinking, Waiting,
        // Warning and Angry exits do not do this.
        CheckPlayUpdatePriceInNotebookAnimation();
    }

    private void TalkWaiting_OnExit()
    {
        if (m_VisitorAgent && m_VisitorAgent.AgentSystem())
        {
            m_VisitorAgent.AgentSystem().SendAgentMessage(m_VisitorAgent, new BubbleAnimationEndedMessage(BubbleAnimation.Waiting));
        }
    }

    private void TalkWarning_OnExit()
    {
        if (m_VisitorAgent && m_VisitorAgent.AgentSystem())
        {
            m_VisitorAgent.AgentSystem().SendAgentMessage(m_VisitorAgent, new BubbleAnimationEndedMessage(BubbleAnimation.Warning));
        }
    }

    private void TalkAngry_OnExit()
    {
        if (m_VisitorAgent && m_VisitorAgent.AgentSystem())
        {
            m_VisitorAgent.AgentSystem().SendAgentMessage(m_VisitorAgent, new BubbleAnimationEndedMessage(BubbleAnimation.TalkAngry));
        }
    }

    private void TalkTooExpensive_OnExit()
    {
        if (m_VisitorAgent && m_VisitorAgent.AgentSystem())
        {
            m_VisitorAgent.AgentSystem().SendAgentMessage(m_VisitorAgent, new BubbleAnimationEndedMessage(BubbleAnimation.TalkTooExpensive));
        }
        CheckPlayUpdatePriceInNotebookAnimation();
    }

    private void TalkExpensive_OnExit()
    {
        if (m_VisitorAgent && m_VisitorAgent.AgentSystem())
        {
            m_VisitorAgent.AgentSystem().SendAgentMessage(m_VisitorAgent, new BubbleAnimationEndedMessage(BubbleAnimation.TalkExpensive));
        }
        CheckPlayUpdatePriceInNotebookAnimation();
    }

    private void TalkCheap_OnExit()
    {
        if (m_VisitorAgent && m_VisitorAgent.AgentSystem())
        {
            m_VisitorAgent.AgentSystem().SendAgentMessage(m_VisitorAgent, new BubbleAnimationEndedMessage(BubbleAnimation.TalkCheap));
        }
        CheckPlayUpdatePriceInNotebookAnimation();
    }

    /// <summary>
    /// When Thinking, Warning, Waiting or Disable is entered, these handlers put back the sprite
    /// that PlayBubbleAnimationWithSprite replaced.
    /// </summary>
    private void TalkThinking_OnEnter()
    {
        if (m_LastBubbleSprite != null)
        {
            m_BubbleSpriteRenderer.sprite = m_LastBubbleSprite;
            m_LastBubbleSprite = null;
        }
    }
    private void TalkWarning_OnEnter()
    {
        if (m_LastBubbleSprite != null)
        {
            m_BubbleSpriteRenderer.sprite = m_LastBubbleSprite;
            m_LastBubbleSprite = null;
        }
    }
    private void TalkWaiting_OnEnter()
    {
        if (m_LastBubbleSprite != null)
        {
            m_BubbleSpriteRenderer.sprite = m_LastBubbleSprite;
            m_LastBubbleSprite = null;
        }
    }
    private void Disable_OnEnter()
    {
        if (m_LastBubbleSprite != null)
        {
            m_BubbleSpriteRenderer.sprite = m_LastBubbleSprite;
            m_LastBubbleSprite = null;
        }
    }

    public void PlayStepSounds()
    {
    }

    /// <summary>
    /// Fires a trigger on the visitor's body animator, not on the bubble.
    /// </summary>
    public void SetTrigger(String trigger)
    {
        m_Animator.SetTrigger(trigger);
    }

    /// <summary>
    /// Stores the item, valoration and unit selling price for the next price-reaction exit. A
    /// second call before that exit replaces the first.
    /// </summary>
    public void PrepareItemValorationAnimation(ItemStack itemStack, ItemPriceValoration valoration)
    {
        preparedValotarion = new UpdatePriceElement(itemStack.master, valoration, itemStack.unitSellingPrice);
    }

    //INTERNAL
    private UpdatePriceElement preparedValotarion;
    /// <summary>
    /// Sends the stored valoration to the notebook from the bubble's transform, then clears it, so
    /// each stored valoration is sent once.
    /// </summary>
    void CheckPlayUpdatePriceInNotebookAnimation()
    {
        if (preparedValotarion != null)
        {
            ShopPricesUpdater.Instance.UpdatePriceInNotebook(m_BubbleAnimator.transform, preparedValotarion.item, preparedValotarion.valoration, preparedValotarion.price);
            preparedValotarion = null;
        }
    }
}

public class CloseShopMessage : AgentSystemMessage
{
    public CloseShopMessage()
    {
    }
}

/// <summary>
/// The exit handlers above send this message with the bubble animation whose state has just been
/// left.
/// </summary>
public class BubbleAnimationEndedMessage : AgentSystemMessage
{
    public BubbleAnimation animation;

    public BubbleAnimationEndedMessage(BubbleAnimation anim)
    {
        animation = anim;
    }
}

/// <summary>
/// Carries the queue position the visitor should move to.
/// </summary>
public class AdvanceInQueueMessage : AgentSystemMessage
{
    public int nextPosition;

    public AdvanceInQueueMessage(int position)
    {
        nextPosition = position;
    }
}

public class BuyTransactionCompleteMessage : AgentSystemMessage
{
    public BuyTransactionCompleteMessage()
    {
    }
}
