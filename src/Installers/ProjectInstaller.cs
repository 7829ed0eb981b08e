/*
 * Registers the game's project-wide dependencies with the Zenject container in one InstallBindings
 * pass. Private fields set in Unity's inspector supply existing objects and assets, and the rest
 * are registered by type through the inherited Bind helpers. BindScriptableObjects,
 * BindGameService and BindSocialServices group related registrations.
 */
using Advertisement;
using Campaign;
using com.calroRix.VkUnityPlugin;
using Data;
using UnityEngine;
using Utils.Localization;
using Zenject;
using Leagues;
using Utils.GamesService;
using IO;
using SpecialOffers;
using UI;
using UI.Popup;
using Data.Fetchers;
using Utils.Wrappers;
using PushNotification;
using MobileNative.Popups;
using Services;
using Purchases;
using FreeOffers;
using Utils;
using Battle;
using Utils.SocialService;
using Audio;
using GalaxyExploration;
using Friends;

namespace Installers
{
	public class ProjectInstaller : ExtendedInstaller
	{
		#region SERIALIZABLE_FIELDS
#pragma warning disable CS0649
		/// <summary>
		/// CS0649 is suppressed because Unity's serializer fills these private fields from the
		/// inspector, not the code.
		/// </summary>
		[SerializeField] private GlobalErrorHandler _vkErrors;
		[SerializeField] private VkApi _vkApi;
		[SerializeField] private ServerManager _serverManager;
		[SerializeField] private Localizer _localizer;
		[SerializeField] private PopupManager _popupManager;
		[SerializeField] private Biller _biller;
		[SerializeField] private BattleManager _battleManager;
		[SerializeField] private Shipyard _shipyard;
		[SerializeField] private PushNotificationController _notificationController;
		[SerializeField] private FirstTimeFlow _firstTimeFlow;
		[SerializeField] private GalaxyRenderer _galaxyRenderer;
		/// <summary>
		/// Each asset here is bound in BindScriptableObjects under its own runtime type. A null
		/// entry would make GetType throw there.
		/// </summary>
		[SerializeField] private ScriptableObject[] _scriptableObjects;
		/// <summary>
		/// Only this asset's Value is bound, as VisualSettings, not the asset object itself.
		/// </summary>
		[SerializeField] private VisualSettingsAsset _visualSettings;
		[SerializeField] private AudioManager _audioManager;
		[SerializeField] private Tutorial.TutorialManager _tutorialManager;
#pragma warning restore CS0649
		#endregion

		public override void InstallBindings()
		{
			BindMonoSelf<UIManager>();

			Bind<IInput>(new InputAdapter());

			BindScriptableObjects();

			Bind<IRandom>(new UnityRandom());

			Bind<Services.TimeService>();

			BindSelf<UnityAdsWrapper>();

			BindSocialServices();

			// Passes the shared PlayerData.Instance object, just as IInput and IRandom are given
			// ready-made instances.
			BindSelf<PlayerData>(PlayerData.Instance);

			BindMonoSelf<TimerUpdater>();

			BindMonoSelf<BackButtonController>();

			// These bindings take inspector-assigned objects rather than only a type, so each
			// field has to be set on the installer.
			BindMonoPrefabSelf(_firstTimeFlow);
			BindMonoPrefabSelf(_localizer);
			BindMonoPrefabSelf(_popupManager);
			BindMonoPrefabSelf(_notificationController);
			BindMonoPrefabSelf(_vkApi);
			BindMonoPrefabSelf(_vkErrors);
			BindMonoPrefabSelf(_audioManager);
			Bind<BattleSpeedController>();
			Bind<Tournament.TournamentService>();
			BindMono<AdvertisingManager>();

			BindSelf<MatchmakingService>();

			BindSelf<ExchangeService>();

			BindSelf<DailyQuests.DailyQuestService>();

			BindSelf<PlayerService>();

			BindSelf<BoosterService>();

			BindSelf<SchemeService>();

			BindSelf<AdService>();

			BindSelf<ShipService>();

			BindMonoPrefab<ServerManager>(_serverManager);

			BindSelf<PurchasesService>();
			BindSelf<FreeOffersService>();
			BindMonoPrefab<Biller>(_biller);

			BindSelf<Services.ShipTrialService>();

			BindMonoPrefabSelf(_shipyard);

			Bind<CampaignService>();

			BindSelf<SpecialOfferService>();

			BindSelf<ModuleService>();
			BindSelf<Advertisement.PlacementService>();

			BindSelf<LeagueService>();

			BindSelf<GameResourceService>();

			BindMonoPrefabSelf(_battleManager);

			BindGameService();

			BindMonoSelf<MobileNativePopupsManager>();

			BindSelf<GameResourceFetcher>();

			BindSelf<GalaxyExplorationService>();
			BindMonoPrefabSelf(_galaxyRenderer);

			BindSelf<FriendService>();
			BindSelf<RateGameService>();

			BindMonoPrefabSelf(_tutorialManager);
		}

		private void BindScriptableObjects()
		{
			foreach (var scriptableObject in _scriptableObjects)
			{
				// BindInterfacesAndSelfTo uses the runtime type, so every asset resolves as its
				// concrete class and as each interface it implements. AsSingle shares one
				// instance, and NonLazy creates it when the container is built rather than on
				// first request.
				Container.BindInterfacesAndSelfTo(scriptableObject.GetType())
					.FromScriptableObject(scriptableObject).AsSingle().NonLazy();
			}

			Bind<VisualSettings>(_visualSettings.Value);
		}

		private void BindGameService()
		{
			// The provider is registered with IGamesService as a second type argument, ahead of
			// the manager and controller.
			BindSelf<Utils.GamesService.Providers.GPGSProvider, IGamesService>();
			BindSelf<GamesServiceManager>();
			// The controller is loaded by the resource name "GamesService" rather than from an
			// inspector field.
			BindMonoResourceSelf<GamesServiceController>("GamesService");
		}

		private void BindSocialServices()
		{
			BindMonoSelf<FBWrapper>();
			BindMonoSelf<VKWrapper>();
			BindSelf<SocialManager>();
		}
	}
}
