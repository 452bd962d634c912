// Stand-in for the DOTween plug-in (DG.Tweening.Core.DOTweenComponent): the hidden behaviour that
// advances the tweens on the engine's frames (Update, LateUpdate, FixedUpdate).
using UnityEngine;

namespace DG.Tweening.Core
{
	public class DOTweenComponent : MonoBehaviour
	{
		void Update()
		{
			TweenManager.Update(UpdateType.Normal, Time.deltaTime, Time.unscaledDeltaTime);
		}

		void LateUpdate()
		{
			TweenManager.Update(UpdateType.Late, Time.deltaTime, Time.unscaledDeltaTime);
		}

		void FixedUpdate()
		{
			TweenManager.Update(UpdateType.Fixed, Time.deltaTime, Time.unscaledDeltaTime);
		}

		void OnDestroy()
		{
			TweenManager.HostDestroyed(this);
		}
	}
}
