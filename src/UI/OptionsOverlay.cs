/*
 * Drives the options panel: it shows localized labels, toggles sound by flipping the stored flag
 * and setting the mixer's master volume, and steps a start-level selector that loops through the
 * unlocked levels and an Endless entry. The panel fades in and out through the OverlayGroup on the
 * same object. Language-change events arrive through the global event manager and rewrite every
 * label, including the sound and level texts that depend on current state. Choices are flushed
 * through CachedPlayerPrefs when the game mode changes and when the panel closes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

using Galbetro.Components.Managers;
using Galbetro.Components.Manager;
using Galbetro.Components.Poly;

using Galbetro.Helpers;
using Galbetro.Helpers.Constants;
using Galbetro.Helpers.Enums;

namespace Galbetro.Components.UI
{	
	public class OptionsOverlay : BaseComponent
	{
		#region static properties

		/// <summary>
		/// The only event this panel subscribes to, and the only case OnEvent handles.
		/// </summary>
		private const int LocalizationChanged = EventType.Local.SET_LANGUAGE;

		private static int[] EventTypes = new int[]
		{
			LocalizationChanged,
		};

		#endregion

		#region interface properties

		public AudioMixerGroup Mixer;

		public Text OptionsLabel;
		public Text SoundOption;
		public Text LevelLabel;
		public Text LevelText;
		public Text LanguageLabel;
		public Text LanguageText;
		public Text RestoreText;
		public Text SaveText;

		#endregion

		#region state properties

		protected OverlayGroup Overlay;

		#endregion

		#region base implementation

		public override void SubscribeEvents()
		{
			EventManager.Global.Subscribe(this, EventTypes);
		}

		/// <summary>
		/// Besides the fixed labels, the sound and level texts are rebuilt here because their
		/// wording also comes from the current localization.
		/// </summary>
		public override void OnEvent(int eventName, object data)
		{
			switch (eventName)
			{
				case LocalizationChanged:
					OptionsLabel.text = LocalizationManager.Instance.CurrentLocalization.Options;
					LevelLabel.text = LocalizationManager.Instance.CurrentLocalization.LevelSelect;
					LanguageLabel.text = LocalizationManager.Instance.CurrentLocalization.LanguageSelect;
					LanguageText.text = LocalizationManager.Instance.CurrentLocalization.LocalizationName;
					RestoreText.text = LocalizationManager.Instance.CurrentLocalization.RestorePurchases;
					SaveText.text = LocalizationManager.Instance.CurrentLocalization.Save;

					UpdateOptions();
					UpdateLevelText();
				break;
			}
		}

		protected override void Awake()
		{
			// Cached here because Show and Close use the OverlayGroup's CanvasGroup and Fade.
			Overlay = GetComponent<OverlayGroup>();

			base.Awake();
		}

		protected override void Start()
		{
			// Applies the stored sound setting to the mixer at startup, not only when the player
			// toggles it.
			UpdateOptions();

			base.Start();
		}

		#endregion

		#region private implementation

		private void UpdateOptions()
		{
			// The label names the action the button will take, so with sound on it shows the
			// disable option.
			SoundOption.text = LocalDataHelper.Sound ? LocalizationManager.Instance.CurrentLocalization.DisableSound : LocalizationManager.Instance.CurrentLocalization.EnableSound;

			// 0 dB leaves the master group at full level, while -80 dB is the bottom of a mixer's
			// volume range and silences it.
			Mixer.audioMixer.SetFloat("MasterVolume", LocalDataHelper.Sound ? 0f : -80f);
		}

		#endregion

		#region public interface

		public void ToggleSound()
		{
			LocalDataHelper.Sound = !LocalDataHelper.Sound;

			UpdateOptions();
		}

		public void RestorePurchases()
		{
			PurchaseOverlay.Instance.PurchaseManager.RestorePurchases();
		}

		public void Show()
		{
			UpdateLevelText();

			// Input is blocked at once, before the half-second fade-in ends; Close releases it
			// before its fade-out starts.
			Overlay.CanvasGroup.blocksRaycasts = true;
			StartCoroutine(Overlay.Fade(0f, 1f, 0.5f));
		}

		public void Close()
		{
			CachedPlayerPrefs.Flush();

			Overlay.CanvasGroup.blocksRaycasts = false;
			StartCoroutine(Overlay.Fade(1f, 0f, 0.5f));
		}

		/// <summary>
		/// Steps the selector one place back on a loop: with TopLevel 3 and Endless locked, 3 goes
		/// to 2, 2 to 1, and 1 wraps to 3. Once TopLevel reaches Polygon.EndlessUnlockLevel, 1 goes
		/// to Endless and Endless goes to TopLevel.
		/// </summary>
		public void LevelLeft()
		{
			if (LocalDataHelper.GameMode != GameMode.Endless)
			{
				if (Polyhedron.Instance.StartLevel > 1)
				{
					Polyhedron.Instance.StartLevel--;
				}
				else
				{
					// Switching to Endless leaves StartLevel as it was, which is 1 or less here;
					// only the mode changes.
					if (LocalDataHelper.TopLevel >= Polygon.EndlessUnlockLevel)
					{
						LocalDataHelper.GameMode = GameMode.Endless;
						CachedPlayerPrefs.Flush();
					}
					else
					{
						Polyhedron.Instance.StartLevel = LocalDataHelper.TopLevel;
					}
				}

				UpdateLevelText();
			}
			else
			{
				LocalDataHelper.GameMode = GameMode.Levels;
				CachedPlayerPrefs.Flush();

				Polyhedron.Instance.StartLevel = LocalDataHelper.TopLevel;

				UpdateLevelText();
			}
		}

		/// <summary>
		/// Mirror of LevelLeft: levels count up to TopLevel, then go to Endless if it is unlocked
		/// or wrap to 1, and Endless comes back in at level 1.
		/// </summary>
		public void LevelRight()
		{
			if (LocalDataHelper.GameMode == GameMode.Endless)
			{
				Polyhedron.Instance.StartLevel = 1;
				LocalDataHelper.GameMode = GameMode.Levels;
				CachedPlayerPrefs.Flush();

				UpdateLevelText();
			}
			else
			{
				if (Polyhedron.Instance.StartLevel < LocalDataHelper.TopLevel)
				{
					Polyhedron.Instance.StartLevel++;

					UpdateLevelText();
				}
				else
				{
					if (LocalDataHelper.TopLevel >= Polygon.EndlessUnlockLevel)
					{
						LocalDataHelper.GameMode = GameMode.Endless;
						CachedPlayerPrefs.Flush();
					}
					else
					{
						Polyhedron.Instance.StartLevel = 1;
					}

					UpdateLevelText();
				}
			}
		}

		protected void UpdateLevelText()
		{
			// The localized Level string is used as a format string, with StartLevel as its single
			// argument.
			LevelText.text = LocalDataHelper.GameMode == GameMode.Endless ? LocalizationManager.Instance.CurrentLocalization.Endless : string.Format(LocalizationManager.Instance.CurrentLocalization.Level, Polyhedron.Instance.StartLevel);
		}

		#endregion
	}
}
