/*
 * Shows a blocking message while in-app purchases and restores are in progress, driven by events
 * from the global event manager. It owns the PurchaseManager, which is created and initialized in
 * Awake and reached by other panels through the static Instance. A start event fades the overlay
 * in with a progress message and a success event fades it out. A failure event cross-fades the
 * message to an error text and then waits for the player to call Dismiss.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Galbetro.Helpers;
using Galbetro.Helpers.Enums;

using Galbetro.Components.Managers;
using Galbetro.Components.Manager;

namespace Galbetro.Components.UI
{
	using EventManager = Managers.EventManager;

	public class PurchaseOverlay : BaseComponent
	{
		#region static properties

		/// <summary>
		/// Purchase and restore progress; only these six are handled.
		/// </summary>
		private const int PurchaseStarted = EventType.UIEvent.PURCHASE_STARTED;
		private const int PurchaseSucceeded = EventType.UIEvent.PURCHASE_SUCCESS;
		private const int PurchaseFailed = EventType.UIEvent.PURCHASE_FAILED;
		private const int RestoreStarted = EventType.UIEvent.RESTORE_PURCHASE_STARTED;
		private const int RestoreSucceeded = EventType.UIEvent.RESTORE_PURCHASE_COMPLETE;
		private const int RestoreFailed = EventType.UIEvent.RESTORE_PURCHASE_FAILED;

		private static int[] EventTypes = new int[]
		{
			PurchaseStarted,
			PurchaseFailed,
			PurchaseSucceeded,
			RestoreStarted,
			RestoreFailed,
			RestoreSucceeded,
		};

		/// <summary>
		/// Assigned before base.Awake, so it is already set while the base setup runs.
		/// </summary>
		public static PurchaseOverlay Instance;

		#endregion

		#region interface properties

		public Text Message;

		public float FadeDuration;

		#endregion

		#region state properties

		public PurchaseManager PurchaseManager { get; private set; }

		/// <summary>
		/// Set only once a failure message has fully faded in. Dismiss does nothing until then and
		/// clears it again.
		/// </summary>
		protected bool CanDismiss;

		protected OverlayGroup Overlay;
		
		#endregion

		#region base implementation

		protected override void Awake()
		{
			Instance = this;

			base.Awake();

			PurchaseManager = new PurchaseManager();
			PurchaseManager.InitializePurchases();

			Overlay = GetComponent<OverlayGroup>();
		}

		public override void SubscribeEvents()
		{
			EventManager.Global.Subscribe(this, EventTypes);
		}

		public override void OnEvent(int eventName, object data)
		{
			switch (eventName)
			{
				case PurchaseStarted:
					Message.text = LocalizationManager.Instance.CurrentLocalization.Purchasing;

					Overlay.CanvasGroup.blocksRaycasts = true;
					StartCoroutine(Overlay.Fade(0f, 1f, FadeDuration));
				break;

				case RestoreStarted:
					Message.text = LocalizationManager.Instance.CurrentLocalization.Restoring;

					Overlay.CanvasGroup.blocksRaycasts = true;
					StartCoroutine(Overlay.Fade(0f, 1f, FadeDuration));
				break;

				case PurchaseSucceeded:
				case RestoreSucceeded:
					// Success hides the overlay without waiting for a tap.
					Overlay.CanvasGroup.blocksRaycasts = false;

					StartCoroutine(Overlay.Fade(1f, 0f, FadeDuration));
				break;

				case PurchaseFailed:
					StartCoroutine(FadeShowText(LocalizationManager.Instance.CurrentLocalization.PurchaseFailed));
				break;

				case RestoreFailed:
					StartCoroutine(FadeShowText(LocalizationManager.Instance.CurrentLocalization.RestoreFailed));
				break;
			}
		}

		/// <summary>
		/// Fades Message from its current color to the target over FadeDuration, swaps in the new
		/// text, and fades back over the same time, so the change takes twice FadeDuration. With
		/// FadeDuration at zero or less, both loops are skipped and the text changes at once. The
		/// overlay stays up and blocking throughout.
		/// </summary>
		protected IEnumerator FadeShowText(string text)
		{
			Color from = Message.color;
			Color to = Message.color.A(0f);

			float time = 0f;

			while (time < FadeDuration)
			{
				time += Time.deltaTime;

				Message.color = Color.Lerp(from, to, time / FadeDuration);

				yield return null;
			}

			Message.text = text;

			time = 0f;

			while (time < FadeDuration)
			{
				time += Time.deltaTime;

				Message.color = Color.Lerp(to, from, time / FadeDuration);

				yield return null;
			}

			CanDismiss = true;
		}

		#endregion

		#region public interface

		public void Dismiss()
		{
			// Ignores taps made during the failure animation and repeated taps after the first.
			if (CanDismiss)
			{
				CanDismiss = false;
				Overlay.CanvasGroup.blocksRaycasts = false;

				StartCoroutine(Overlay.Fade(1f, 0f, FadeDuration));
			}
		}

		#endregion
	}
}
