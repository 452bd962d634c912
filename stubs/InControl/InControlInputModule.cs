// Stand-in for the InControl input plug-in (InControl.InControlInputModule): the module that drives the
// engine's UI navigation from player actions. It holds the actions that submit, cancel and move; no
// input is read here, so it moves nothing.
using UnityEngine;

namespace InControl
{
	public class InControlInputModule : MonoBehaviour
	{
		public PlayerAction SubmitAction { get; set; }
		public PlayerAction CancelAction { get; set; }
		public PlayerTwoAxisAction MoveAction { get; set; }
	}
}
