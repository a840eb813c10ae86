/*
 * Wraps the CanvasGroup on the same object. It can snap the group fully visible and clickable, or
 * hidden and click-through, or animate only its alpha through Fade, which leaves blocksRaycasts to
 * the caller.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Galbetro.Components.Manager;
using Galbetro.Helpers;
using Galbetro.Helpers.Enums;

namespace Galbetro.Components.UI
{
	public class OverlayGroup : MonoBehaviour
	{
		#region interface properties

		public CanvasGroup CanvasGroup { get; protected set; }

		#endregion

		#region mono implementation

		protected void Awake()
		{
			CanvasGroup = GetComponent<CanvasGroup>();
		}

		#endregion

		#region public interface

		public void Show()
		{
			CanvasGroup.alpha = 1f;
			CanvasGroup.blocksRaycasts = true;
		}

		public void Hide()
		{
			CanvasGroup.alpha = 0f;
			CanvasGroup.blocksRaycasts = false;
		}

		/// <summary>
		/// Advances once per frame as a coroutine. Mathf.Lerp clamps its fraction, so the last
		/// frame, where time may pass duration, lands exactly on the target value.
		/// </summary>
		public IEnumerator Fade(float from, float to, float duration)
		{
			float time = 0f;

			while (time < duration)
			{
				time += Time.deltaTime;

				CanvasGroup.alpha = Mathf.Lerp(from, to, time / duration);

				yield return null;
			}

			// Without a frame to run, the target is set at once.
			if (duration <= 0f)
			{
				CanvasGroup.alpha = to;
			}
		}

		#endregion
	}
}
