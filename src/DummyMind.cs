/*
 * Mind for a scripted character. ProcessMessage only stores values and raises flags, and Tick
 * consumes them through an Idle, Moving and Talk state machine in which a text request takes
 * priority over movement. The dialog box is a separate object created from Resources in Start, and
 * OnKill destroys it.
 */
using UnityEngine;

public class DummyMind : Mind
{
    /// <summary>
    /// Shown as a coloured title line above the text; when localizeName is set, it is looked up as
    /// the term "GUI/" followed by this name.
    /// </summary>
    public string citizenName;
    public bool localizeName;
    public Sprite portrait;

    private enum State
    {
        Idle,
		Moving,
        Talk
    }

    private State _state;
    private bool _hasReceivedMoveMessage;
    private bool _hasReceivedShowTextMessage;
    private bool _hasReceivedHideTextMessage;
    private Vector3 _movePosition;
    private Vector3 _lookPosition;
    private string _text;
    private VisitorAnimations _animations; 

    private CitizenDialog _dialog;
    public CitizenDialog Dialog { get { return _dialog; } }

    public VisitorAnimations VisitorAnimations { get { return _animations; } }

    void Start()
    {
        _animations = gameObject.GetComponent<VisitorAnimations>();
        // Instantiated without a parent, so it is not destroyed along with this character; OnKill
        // does that.
        _dialog = Instantiate(Resources.Load("Citizen/CitizenDialog") as GameObject).GetComponent<CitizenDialog>();
        _dialog.HideDialog();
    }

    /// <summary>
    /// Messages of different types can all be flagged before the next Tick; a second message of the
    /// same type overwrites the stored value.
    /// </summary>
    public override bool ProcessMessage(AgentSystemMessage message)
    {
        if (message is MoveToMessage)
        {
            _movePosition = (message as MoveToMessage).position;
            _hasReceivedMoveMessage = true;
        }

        if (message is ShowTextDialogMessage)
        {
            _text = (message as ShowTextDialogMessage).text;
            _hasReceivedShowTextMessage = true;
        }

        if (message is HideTextDialogMessage)
        {
            _hasReceivedHideTextMessage = true;
        }
        return true;
    }

    public override void Tick(float delta)
    {
        base.Tick(delta);
        switch(_state)
        {
            case State.Idle: Idle(delta);
                break;
			case State.Moving: Moving(delta);
                break;
			case State.Talk: Talk(delta);
                break;
        }
    }

    public override void OnKill()
    {
        base.OnKill();
        if (_dialog)
        {
            _dialog.gameObject.SetActive(false);
            Destroy(_dialog.gameObject);
        }
    }

    /// <summary>
    /// The text is shown once per message, then the dialog follows the character every tick until a
    /// hide message returns the state to Idle.
    /// </summary>
    void Talk(float delta)
    {
        if (_hasReceivedShowTextMessage)
        {
            if (!string.IsNullOrEmpty(citizenName))
            {
                _dialog.ShowDialog("<color=#422909FF>" + (localizeName ? I2.Loc.ScriptLocalization.Get("GUI/" + citizenName) : citizenName) + ":</color>\n" + _text, portrait);
            }
            else
            {
                _dialog.ShowDialog(_text, portrait);
            }
            
            _hasReceivedShowTextMessage = false;
        }

        if (_hasReceivedHideTextMessage)
        {
            _dialog.HideDialog();
            _state = State.Idle;
            _hasReceivedHideTextMessage = false;
        }

        // The dialog sits 15 units to the side and 10 up, mirrored on each axis that is flipped;
        // flipped horizontally only, the offset is (-15, 10).
        _dialog.transform.position = transform.position + new Vector3(15f*(_dialog.IsFlippedHorizontal ? -1f : 1f), 10f*(_dialog.IsFlippedVertical ? -1f : 1f));
    }

    void Moving(float delta)
    {
        // The state changes here, but the movement check below still runs this tick.
        if (_hasReceivedShowTextMessage)
        {
            _state = State.Talk;
        }

        // While the body is idle the move order is issued again; Idle is chosen only while the
        // body reports that it is moving and has reached its objective.
        if (!m_OwnerBody.IsMoving)
        {
            m_OwnerBody.MoveTo(_movePosition);
        }
		else
		{
			if (m_OwnerBody.ReachedObjective)
			{
				_state = State.Idle;
			}
		}
    }

    void Idle(float delta)
    {
        // A pending text blocks the move, and the move flag stays set so the move is taken after
        // the talk ends.
        if (_hasReceivedMoveMessage && !_hasReceivedShowTextMessage)
        {
            _state = State.Moving;
            _hasReceivedMoveMessage = false;
        }

        if (_hasReceivedShowTextMessage)
        {
            _state = State.Talk;
            // Clears a hide order that arrived before this talk, so it can't close the new dialog
            // at once.
            _hasReceivedHideTextMessage = false;
        }
    }
}
