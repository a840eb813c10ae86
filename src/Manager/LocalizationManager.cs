using System.Collections.Generic;
using Galbetro.Components.Managers;
using Galbetro.Data.Assets;
using Galbetro.Helpers;
using Galbetro.Helpers.Enums;

namespace Galbetro.Components.Manager
{
    /// <summary>
    /// Picks the texts of the stored language in Awake and tells the UI to apply them in Start.
    /// </summary>
    public class LocalizationManager : BaseComponent
    {
        public static LocalizationManager Instance { get; private set; }

        public List<Localization> Localizations;

        public Localization CurrentLocalization { get; private set; }

        protected override void Awake()
        {
            Instance = this;

            base.Awake();

            var language = LocalDataHelper.Localization;

            CurrentLocalization = Localizations.QFind(l => l.Language == language) ?? Localizations.QFirst();
        }

        protected override void Start()
        {
            base.Start();

            EventManager.Global.Fire(EventType.Local.SET_LANGUAGE);
        }
    }
}
