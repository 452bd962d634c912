/// <summary>
/// The animations of a visitor's speech bubble.
/// </summary>
public enum BubbleAnimation
{
	Idle,
	Thinking,
	StopThinking,
	TalkTooCheap,
	TalkCheap,
	TalkExpensive,
	TalkTooExpensive,
	TalkAngry,
	Warning,
	Waiting,
	StopWaiting,
	Disable,
	IndecisiveWaiting,
	StopIndecisiveWaiting
}
