/*
 * Shows a single shared yes/no prompt whose buttons fire integer events chosen by the caller, so
 * the answer is handled by whoever listens for those events. Show stores the two event ids and
 * fades the panel in, OnAccept and OnReject fire the stored ids, and Hide fades the panel out. The
 * buttons do not close the prompt themselves. The accept and reject labels are refreshed on a
 * language change.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Galbetro.Components.Managers;
using Galbetro.Components.Manager;

using Galbetro.Helpers;
using Galbetro.Helpers.Enums;

namespace Galbetro.Components.UI
{
	public class PromptOverlay : BaseComponent
	{
		#region static properties

		private const int LocalizationChanged = EventType.Local.SET_LANGUAGE;

		private static int[] EventTypes = new int[]
		{
			LocalizationChanged,
		};

		/// <summary>
		/// Set in Awake, so the last instance to wake is the one reached through it.
		/// </summary>
		public static PromptOverlay Instance { get; private set; }

		#endregion

		#region state properties

		protected OverlayGroup Overlay;

		public Text PromptText;
		public Text AcceptText;
		public Text RejectText;

		public Image AcceptImage;
		public Image RejectImage;
		public Image OverlayImage;

		public Color DefaultColor;

		/// <summary>
		/// Overwritten by each Show; a click fires whichever ids the latest call stored.
		/// </summary>
		private int AcceptEvent;
		private int RejectEvent;

		#endregion

		#region base implementation

		public override void SubscribeEvents()
		{
			EventManager.Global.Subscribe(this, EventTypes);
		}

		public override void OnEvent(int eventName, object data)
		{
			switch (eventName)
			{
				case LocalizationChanged:
					AcceptText.text = LocalizationManager.Instance.CurrentLocalization.Sure;
					RejectText.text = LocalizationManager.Instance.CurrentLocalization.NoThanks;
				break;
			}
		}

		protected override void Awake()
		{
			base.Awake();

			Instance = this;
			Overlay = GetComponent<OverlayGroup>();
		}

		#endregion

		#region public interface

		public void Show(string promptText, bool overlay, int acceptEvent, int rejectEvent)
		{
			StartCoroutine(DoShow(promptText, overlay, acceptEvent, rejectEvent));
		}

		public IEnumerator DoShow(string promptText, bool overlay, int acceptEvent, int rejectEvent)
		{
			// With overlay on, a white background is shown and the text takes DefaultColor.
			// Without it the background is clear and the text uses the current color scheme's font
			// color; the button images follow the same choice.
			OverlayImage.color = overlay ? Color.white : Color.clear;
			PromptText.color = AcceptText.color = RejectText.color = overlay ? DefaultColor : ColorSchemeManager.Instance.CurrentColorScheme.Font;
			AcceptImage.color = RejectImage.color = overlay ? DefaultColor.A(AcceptImage.color.a) : ColorSchemeManager.Instance.CurrentColorScheme.Font.A(AcceptImage.color.a);
			PromptText.text = promptText;

			AcceptEvent = acceptEvent;
			RejectEvent = rejectEvent;

			yield return Overlay.Fade(0f, 1f, 0.5f);

			// Clicks are enabled only after the fade-in completes, while DoHide blocks them before
			// fading out.
			Overlay.CanvasGroup.blocksRaycasts = true;
		}

		public void Hide()
		{
			StartCoroutine(DoHide());
		}

		public IEnumerator DoHide()
		{
			Overlay.CanvasGroup.blocksRaycasts = false;

			yield return Overlay.Fade(1f, 0f, 0.5f);
		}

		public void OnAccept()
		{
			EventManager.Global.Fire(AcceptEvent);
		}

		public void OnReject()
		{
			EventManager.Global.Fire(RejectEvent);
		}

		#endregion
	}
}
