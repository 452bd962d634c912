/*
 * Base for tutorial scenes; subclasses call EndScene to raise OnSceneEnd, which the manager uses
 * to advance.
 */
using System;

using UnityEngine;
public abstract class TutorialScene : MonoBehaviour
{
	public event Action OnSceneEnd;

    public abstract void StartScene ();
    public abstract void InterruptScene ();
    public abstract void Dispose ();

	protected virtual void EndScene() {
		if (OnSceneEnd != null) {
			OnSceneEnd();
		}
	}
}
