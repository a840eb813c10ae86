/*
 * Polls the screen's aspect ratio on a coroutine started in Start, yielding Wait.Tenth between
 * polls. Whenever the ratio differs from the last one seen, it fires OrientationChanged through
 * the global event manager and passes the new ratio as data.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Galbetro.Components.Managers;

using Galbetro.Helpers;
using Galbetro.Helpers.Constants;
using Galbetro.Helpers.Enums;

namespace Galbetro.Components.UI
{
	using EventManager = Managers.EventManager;

	public class OrientationTracker : BaseComponent
	{
		#region private properties

		private const int OrientationChanged = 30001;

		/// <summary>
		/// Starts at 0, so a first poll with a nonzero ratio fires the event.
		/// </summary>
		private float _lastAspect;

		#endregion

		#region base implementation

		protected override void Awake()
		{
			base.Awake();
		}

		protected override void Start()
		{
			base.Start();

			StartCoroutine(TrackOrientation());
		}

		private IEnumerator TrackOrientation()
		{
			while (true)
			{
				float aspect = (float)Screen.width / Screen.height;

				if (_lastAspect != aspect)
				{
					_lastAspect = aspect;

					EventManager.Global.Fire(OrientationChanged, _lastAspect);
				}

				yield return Wait.Tenth;
			}
		}
		#endregion


	}
}
