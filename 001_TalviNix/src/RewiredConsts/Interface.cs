/*
 * Defines two groups of shared definitions and no executable logic. RewiredConsts holds integer
 * ids for Rewired actions, action categories, controller layouts and players, and most action and
 * player ids carry a Rewired dev attribute with a category and a friendly name. TalviNix holds the
 * enums, delegates and interfaces that match, room, character, event, AI and effect code use to
 * talk to one another. The delegates declared here are the signatures of events and callbacks on
 * those interfaces. For example, IGameRoomManager raises OnPlayerJoin as a PlayerJoinHandler,
 * IMatchManager raises OnStateChanged as a MatchStateChangeHandler, and ICharacterManager takes
 * CharacterChangeHandler callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Bolt;

using TalviNix.AI;
using TalviNix.CustomParameters;
using TalviNix.Input;
using TalviNix.Progression;

namespace RewiredConsts
{
	/// <summary>
	/// Action ids are plain ints that are neither contiguous nor sorted by declaration, and no two
	/// constants in this class share a value, so a new action needs an id not already listed.
	/// Inside the RewiredConsts namespace the bare name Action binds to this class, so
	/// System.Action has to be written in full there.
	/// </summary>
	public static class Action
	{
		//	PLAYER CONTROLS
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "StreamerGadget")]
		public const int StreamerGadget                   = 85;

		// Player links to UI controls
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIGlobalHorizontal")]
		public const int UIGlobalHorizontal               = 17;
		/// <summary>
		/// The Alt and Look variants are separate actions with their own ids, so reading
		/// UIGlobalHorizontal gives no input that is bound only to UIGlobalHorizontalAlt or
		/// UIGlobalHorizontalLook.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIGlobalHorizontalAlt")]
		public const int UIGlobalHorizontalAlt            = 43;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIGlobalHorizontalLook")]
		public const int UIGlobalHorizontalLook 		  = 58;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIGlobalVertical")]
		public const int UIGlobalVertical                 = 18;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIGlobalVerticalAlt")]
		public const int UIGlobalVerticalAlt              = 44;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIGlobalVerticalLook")]
		public const int UIGlobalVerticalLook 			  = 59;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIGlobalSubmit")]
		public const int UIGlobalSubmit                   = 2;
		
		/// <summary>
		/// UIGlobalSubmitEnter has its own id (56), separate from UIGlobalSubmit (2), so code must
		/// check each id to accept either.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIGlobalSubmitEnter")]
		public const int UIGlobalSubmitEnter              = 56;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIGlobalMenu")]
		public const int UIGlobalMenu                     = 24;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIGlobalBack")]
		public const int UIGlobalBack                     = 3;
		/// <summary>
		/// Player and Global direction actions form distinct pairs: UIPlayerLeft is 15 and
		/// UIGlobalLeft is 35. A query on one id does not see bindings made to the other.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIPlayerLeft")]
		public const int UIPlayerLeft                     = 15;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIGlobalLeft")]
		public const int UIGlobalLeft                     = 35;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIPlayerDown")]
		public const int UIPlayerDown                     = 26;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIPlayerRight")]
		public const int UIPlayerRight                    = 16;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIGlobalRight")]
		public const int UIGlobalRight                    = 36;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIPlayerUp")]
		public const int UIPlayerUp                       = 27;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIPlayerSubmit")]
		public const int UIPlayerSubmit                   = 19;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIPlayerBack")]
		public const int UIPlayerBack                     = 20;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIPlayerMenu")]
		public const int UIPlayerMenu                     = 21;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIGlobaJoinCouch")]
		public const int UIGlobaJoinCouch                 = 45;  
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIGlobalProgression")]
		public const int UIGlobalProgression              = 22;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIGlobalCustomization")]
		public const int UIGlobalCustomization            = 46;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIPlayerInfoBoss")]
		public const int UIPlayerInfoBoss                 = 52;

		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIPlayerEmote")]
		public const int UIPlayerEmote                    = 37;

		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIPlayerRespawn")]
		public const int UIPlayerRespawn                  = 54;

		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIGlobalInvite")]
		public const int UIGlobalInvite                   = 49;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIGlobalBots")]
		public const int UIGlobalBots                     = 51;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIGlobalSelectBoss")]
		public const int UIGlobalSelectBoss               = 31;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIGlobalShuffleBoss")]
		public const int UIGlobalShuffleBoss              = 48;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIGlobalSelectVikings")]
		public const int UIGlobalSelectVikings            = 32;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIGlobalShuffleVikings")]
		public const int UIGlobalShuffleVikings           = 47;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIGlobalTriggerLeft")]
		public const int UIGlobalTriggerLeft    		  = 33;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "User Interface", friendlyName = "UIGlobalTriggerRight")]
		public const int UIGlobalTriggerRight   		  = 34;
		/// <summary>
		/// JoinHero and JoinBoss hold the two lowest ids, 0 and 1, and are the only actions in the
		/// "Player Assignment" category.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Player Assignment", friendlyName = "JoinHero")]
		public const int JoinHero                         = 0;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Player Assignment", friendlyName = "JoinBoss")]
		public const int JoinBoss                         = 1;

		// Game Cotnrols
		// VIKING CONTROLS (2D skin and base set for 3D)
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_viking", friendlyName = "input_move_vertical")]
		public const int VikingVertical                   = 7;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_viking", friendlyName = "input_move_horizontal")]
		public const int VikingHorizontal                 = 6;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_viking", friendlyName = "input_aim_horizontal")]
		public const int VikingLookHorizontal             = 8;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_viking", friendlyName = "input_aim_vertical")]
		public const int VikingLookVertical               = 9;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_viking", friendlyName = "input_evade")]
		public const int VikingEvade                      = 13;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_viking", friendlyName = "input_viking_attack_basic")]
		public const int VikingAttack                     = 42;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_viking", friendlyName = "input_viking_attack_heavy")]
		public const int VikingHeavyAttack                = 60;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_viking", friendlyName = "input_attack_rage")]
		public const int VikingRageAttack                 = 12;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_viking", friendlyName = "input_viking_ability")]
		public const int VikingAbility                    = 28;

		// BOSS CONTROLS
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_boss", friendlyName = "input_move_horizontal")]
		public const int BossHorizontal                   = 83;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_boss", friendlyName = "input_move_vertical")]
		public const int BossVertical                     = 82;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_boss", friendlyName = "input_aim_horizontal")]
		public const int BossLookHorizontal               = 81;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_boss", friendlyName = "input_aim_vertical")]
		public const int BossLookVertical                 = 80;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_boss", friendlyName = "input_boss_attack_ranged")]
		public const int BossPrimaryAttack                = 79;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_boss", friendlyName = "input_boss_attack_melee")]
		public const int BossSecondaryAttack              = 78;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_boss", friendlyName = "input_boss_gadget_1")]
		public const int BossPrimaryGadget                = 72;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_boss", friendlyName = "input_boss_gadget_2")]
		public const int BossSecondaryGadget              = 71;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_boss", friendlyName = "input_attack_rage")]
		public const int BossRageAttack                   = 73;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_boss", friendlyName = "input_map_hazard")]
		public const int BossHazardsActivation            = 70; 

		// VIKING CONTROLS FOR 3RD PERSON (WEIRD SHIFT IN CONTROLS FROM 2D GAME)
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_viking_3rdp", friendlyName = "input_move_horizontal")]
		public const int VikingHorizontal3RDP             = 86;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_viking_3rdp", friendlyName = "input_move_vertical")]
		public const int VikingVeritcal3RDP               = 87;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_viking_3rdp", friendlyName = "input_aim_horizontal")]
		public const int VikingLookHorizontal3RDP         = 90;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_viking_3rdp", friendlyName = "input_aim_vertical")]
		public const int VikingLookVeritcal3RDP           = 88;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_viking_3rdp", friendlyName = "input_evade")]
		public const int VikingEvade3RDP                  = 91;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_viking_3rdp", friendlyName = "input_viking_attack_basic")]
		public const int VikingAttack3RDP                 = 61;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_viking_3rdp", friendlyName = "input_viking_attack_heavy")]
		public const int VikingHeavyAttack3RDP            = 62;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_viking_3rdp", friendlyName = "input_attack_rage")]
		public const int VikingRageAttack3RDP             = 92;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_viking_3rdp", friendlyName = "input_viking_ability")]
		public const int VikingAbility3RDP                = 63;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_viking_3rdp", friendlyName = "input_deploy")]
		public const int VikingDeploy3RDP                 = 64;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_viking_3rdp", friendlyName = "input_swap")]
		public const int VikingSwap3RDP                   = 65;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "input_category_viking_3rdp", friendlyName = "input_interact")]
		public const int VikingInteract3RDP               = 93;
	}

	/// <summary>
	/// Category ids run without gaps from 0 to 6, with Default at 0.
	/// </summary>
	public static class Category
	{
		// The following constants are category ids for use with the helper class.
		public const int Default           = 0;
		public const int Assignment        = 1;
		public const int GlobalUI    	   = 2;
		public const int PlayerUI    	   = 3;
		public const int GameBoss          = 4;
		public const int GameVikings       = 5;
		public const int GameVikings3RDP   = 6; 
	}

	/// <summary>
	/// Each controller type exposes only one layout id, Default, and all four of them equal 0.
	/// </summary>
	public static class Layout
	{
		public static class CustomController
		{
			public const int Default       = 0;
		}

		public static class Joystick
		{
			public const int Default       = 0;
		}

		public static class Keyboard
		{
			public const int Default       = 0;
		}

		public static class Mouse
		{
			public const int Default       = 0;
		}

	}

	/// <summary>
	/// Player ids 0 to 7 are contiguous, while System uses 9999999, well outside that range, so
	/// loops over 0 to 7 never include System. Player6's friendly name is "kbd and mouse", unlike
	/// the Player&lt;N&gt; pattern of the others.
	/// </summary>
	public static class Player
	{
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName = "System")]
		public const int System = 9999999;
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName = "Player0")]
		public const int Player0 = 0;
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName = "Player1")]
		public const int Player1 = 1;
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName = "Player2")]
		public const int Player2 = 2;
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName = "Player3")]
		public const int Player3 = 3;
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName = "Player4")]
		public const int Player4 = 4;
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName = "Player5")]
		public const int Player5 = 5;
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName = "kbd and mouse")]
		public const int Player6 = 6;
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName = "Player7")]
		public const int Player7 = 7;
	}
}

namespace TalviNix
{
	/// <summary>
	/// Members are single bits (1, 2, 4, 8, 16) and can be combined, so Minion | Attack is 10. Test
	/// membership with a bitwise AND instead of ==.
	/// </summary>
	[Flags]
	public enum ActorDesignation
	{
		Hazard    = (1 << 0),
		Minion    = (1 << 1),
		Heal      = (1 << 2),
		Attack    = (1 << 3),
		Consumable = (1 << 4)
	}

	/// <summary>
	/// The signature of the avatar and gadget change callbacks that ICharacterManager registers and
	/// unregisters.
	/// </summary>
	public delegate void CharacterChangeHandler(IPlayerCharacter playerCharacter);

	/// <summary>
	/// None is -1, so it sorts below Low (0), and priorities compare in the order None &lt; Low
	/// &lt; Medium &lt; High. default(DamagePriority) is Low, not None, so a field left unset reads
	/// as Low.
	/// </summary>
	public enum DamagePriority
    {
        None = -1,
        Low,
        Medium,
        High
    }

    /// <summary>
    /// No values are given, so OneShot is 0 and is the value of an uninitialised field.
    /// </summary>
    public enum DamageRate
    {
        OneShot,
        Continuous,
        Retrigger,
        Free
    }
    
	/// <summary>
	/// Unknown is pinned to 0, so an unset DamageType reads as Unknown, and the rest follow in
	/// order from PrimaryAttack (1) to REFLECTED (10).
	/// </summary>
	public enum DamageType
    {
        Unknown = 0,
        PrimaryAttack,
        SecondaryAttack,
        RageAttack,
        Minion,
        Environment,
        CriticalAttack,
        Debuff,
        Heal,
        AreaDamage,
        REFLECTED,
    }

	/// <summary>
	/// ClientLeaving is 0, and so it is the default value.
	/// </summary>
	public enum DisconnectReason
	{
		ClientLeaving,
		ServerShutdown
	}

	public enum FxTarget
	{
		Local,
		Everyone
	};

	/// <summary>
	/// GroupEventHandler takes (moniker, size, groupId), while IGameRoomManager.AddGroup takes (id,
	/// moniker, size), so the id moves from first to last place between the two.
	/// </summary>
	public delegate void GroupEventHandler(string moniker, int size, int groupId);
	public delegate void GroupIntegrationHandler(int groupId);


	/// <summary>
	/// range is 0, so an unset HeroClassType reads as range.
	/// </summary>
	public enum HeroClassType
	{
		range = 0,
		melee
	}

	/// <summary>
	/// Members equal their level number, so casting an int count gives the matching level, for
	/// example (HeroRageLevel)2 is Level2. A cast of 4 still compiles but matches no named member.
	/// </summary>
	public enum HeroRageLevel : int
	{
		None    =  0,
		Level1  = 1,
		Level2  = 2,
		Level3  = 3,
	}


	/// <summary>
	/// Properties are looked up by string name, so a misspelt name is not caught by the compiler.
	/// </summary>
	public interface IAIContext
	{
		IAIProperty GetProperty(string name);
	}

	/// <summary>
	/// NormalValue is read-only here, and CopyTo returns a bool to the caller instead of declaring
	/// any exception.
	/// </summary>
	public interface IAIProperty
	{
		float NormalValue { get; }
		bool CopyTo(IAIProperty target);
		void Reset();
	}

	
	public interface IAITarget
	{
		float HitPointsPercentage();
	}

	/// <summary>
	/// The distance query takes a world-space Vector3 supplied by the caller.
	/// </summary>
	public interface IAIThreat
	{
		bool IsActive();
		float GetDistanceToDamageTelegraph(Vector3 position);
	}

	/// <summary>
	/// Spawn is the only member with an optional parameter; leaving out actorCreatedCallback passes
	/// null. The owner is a Bolt EntityId.
	/// </summary>
	public interface IActorManager
	{
		void SetupSceneActors();
		void StopSceneActors();
		GameObject Spawn(EntityId ownerId, GameObject prefab, Vector3 position, Quaternion rotation, System.Action<GameObject> actorCreatedCallback = null);
		void Destroy(UnityEngine.GameObject actorObject);
		void DestroyAll();
	}

	/// <summary>
	/// Both multipliers have public setters, so any holder of the interface can change attack speed
	/// and damage.
	/// </summary>
	public interface IAttackingActor
	{
		float AttackSpeedMultiplier { get; set; }
		float AttackDamageMultiplier { get; set; }
	}

	public interface IBossActivable{
		void Play();
		void Stop();
		bool IsReadyToUse();
		float GetBossCooldown();
	}

	/// <summary>
	/// Every callback and receiver type has a matching Register/Unregister pair, and removal goes
	/// through the Unregister method for the same type. CreateDescription uses aiLevel 0 when the
	/// argument is left out.
	/// </summary>
	public interface ICharacterManager
	{
		CharacterDescription CreateDescription(PlayerFaction faction, int aiLevel = 0);
		/// <summary>
		/// extraPredicate defaults to null and filters on top of the faction and aiLevel arguments.
		/// </summary>
		PlayableCharacterDescription[] GetAllPlayableCharacters(PlayerFaction faction, int aiLevel, Predicate<PlayableCharacterDescription> extraPredicate = null);

		/// <summary>
		/// description and customization both default to null when left out.
		/// </summary>
		IPlayerCharacter AttachToPlayer(IGameRoomPlayer player, CharacterDescription description = null, CustomizationConfig customization=null);
		void DeatchFromPlayer(IGameRoomPlayer player);
		IPlayerCharacter GetPlayerCharacter(IGameRoomPlayer player);

		void PreloadAvatar(PlayerFaction faction, int avatarId);
		/// <summary>
		/// CustomizationProvider maps the chosen FactionAvatar to a CustomizationConfig, and it is
		/// null when left out.
		/// </summary>
		void ChangeAvatar(IGameRoomPlayer player, bool forward, Func<FactionAvatar, CustomizationConfig> CustomizationProvider=null);
		void ChangeGadget(IGameRoomPlayer player, bool forward);
		void SpawnCharacters();
		/// <summary>
		/// The callback is handed the PlayerEntity for the spawned character.
		/// </summary>
		void SpawnCharacter(IGameRoomPlayer player, AvatarConfigurationOverride configOverride, Action<PlayerEntity> callback);
		void DestroyCharacters();

		/// <summary>
		/// onReady takes no arguments, so the caller has to keep its own reference to the character
		/// it passed in.
		/// </summary>
		void LoadCharacter(IPlayerCharacter character, Action onReady);

		void RegisterAvatarChangeCallback(CharacterChangeHandler callback);
		void UnregisterAvatarChangeCallback(CharacterChangeHandler callback);

		void RegisterGadgetChangeCallback(CharacterChangeHandler callback);
		void UnregisterGadgetChangeCallback(CharacterChangeHandler callback);

		void RegisterPlayerCharactersSpawnedCallback(Action callback);
		void UnregisterPlayerCharactersSpawnedCallback(Action callback);

		void RegisterCharacterNotificationReceiver(ICharacterNotificationReceiver receiver);
		void UnregisterCharacterNotificationReceiver(ICharacterNotificationReceiver receiver);
	}

	public interface ICharacterNotificationReceiver
	{
		void PlayerEntityCreated(PlayerEntity entity);
		void PlayerEntityRemoved(PlayerEntity entity);
	}

	/// <summary>
	/// Only Initialize receives the IAIContext, so GetUtilityScore and GetWeight, which take no
	/// arguments, must get any context they need by other means.
	/// </summary>
	public interface IConsideration
	{
		void Initialize(IAIContext context);
		float GetUtilityScore();
		float GetWeight();
	}

	/// <summary>
	/// ParamsReady is the only readiness query the interface exposes, and AddContainer reports
	/// through its bool result.
	/// </summary>
	public interface ICustomParamsManager
	{
		// params are customisations that we can pass into network to any client
		bool ParamsReady { get; }
		List<TalviNix.CustomParameters.ISerialisedModifiableParam> SerialisedModifiables { get; }
		bool AddContainer(TalviNix.CustomParameters.IModifiableContainer container);
		void SeekParameters();
		void SyncParameters();
	}

	public interface IEventDataProtocolToken
	{
		IEventData GetData();
	}

	public interface IEventParameters
	{
		IEventData GetEventData(int eventId);
	}

	/// <summary>
	/// Channels are keyed by int id, and RemoveChannel returns a bool to its caller.
	/// </summary>
	public interface IEventsRelay
	{
		IEventsRelayChannel AddChannel(int id);
		IEventsRelayChannel GetChannel(int id);
		bool RemoveChannel(int id);
	}

	public interface IEventsRelayChannel
	{
		/// <summary>
		/// In C#, optional parameter defaults on an interface come from the static type at the call
		/// site. A call through this interface therefore passes eventData null and destinationGroup
		/// -1 when they are left out, whatever defaults an implementation declares.
		/// </summary>
		bool TriggerEvent(int eventId, IEventData eventData = null, int destinationGroup = -1);
		bool TriggerEvent(int eventId, int senderId, IEventData eventData = null, int destinationGroup = -1);
		/// <summary>
		/// SendToController takes a dataId next to the eventId, the same kind of int key that
		/// IDataSource.GetSource receives.
		/// </summary>
		bool SendToController(int eventId, int dataId, IEventData eventData = null, int destinationGroup = -1);

		/// <summary>
		/// Listeners come in two shapes, (eventId, data) and (eventId, senderId, data), and each
		/// shape has its own AddListener and RemoveListener overload.
		/// </summary>
		void AddListener(Action<int, IEventData> callback);
		void AddListener(Action<int, int, IEventData> callback);
		void RemoveListener(Action<int, IEventData> callback);
		void RemoveListener(Action<int, int, IEventData> callback);
	}

	/// <summary>
	/// MovementRootFlags is a raw int rather than a flags enum, so the compiler does not check its
	/// bit values.
	/// </summary>
	public interface IFeeingActor
	{
		float MovementSpeedMultiplier { get; set; }
		int MovementRootFlags { get; set; }
	}

	public interface IGameCam
	{
		Vector3 Position { get; }
		float Height { get; }
	}

	/// <summary>
	/// The request types are nested in GameFxManager, and each call returns a bool to its caller.
	/// </summary>
	public interface IGameFx
	{
		bool PlayFx(GameFxManager.PlayFxData data);
		bool StopFx(GameFxManager.StopFxData data);
		bool Command(GameFxManager.CommandFxData data);
    }

	/// <summary>
	/// Players, bots and groups are all managed through this one interface, and changes are
	/// reported through the events at its end.
	/// </summary>
	public interface IGameRoomManager
	{
		int  Identifier();
		void ConfigureSlots(GameRoom.RoomSlotInfo[] slotFactions);
		int  AvailableSlots { get; }
		int  LocallyJoinedCount{get;}
		void CreateGame();
		void Shutdown();
		
		bool IsReady();
		/// <summary>
		/// groupId defaults to -1, the same value that IEventsRelayChannel uses as its
		/// destinationGroup default, and both description arguments default to null.
		/// </summary>
		void PlayerJoin(PlayerDescription playerDescription, PlayerFaction faction, int groupId = -1,
						CharacterDescription characterDescription = null, CustomizationConfig customization=null);
		void PlayerLeave(IGameRoomPlayer player);
		
		/// <summary>
		/// Bots can be added by faction or by a specific character description, and lateJoiner
		/// defaults to false in both overloads.
		/// </summary>
		void AddBotPlayer(PlayerFaction faction, int level, bool lateJoiner = false);
		void AddBotPlayer(PlayableCharacterDescription character, int level, bool lateJoiner = false);
		/// <summary>
		/// Bots can be removed by faction, by name or by slot id. Only the faction overload takes
		/// excludeLocked, which defaults to false.
		/// </summary>
		void RemoveBotPlayer(PlayerFaction faction, bool excludeLocked = false);
		void RemoveBotPlayer(string botName);
		void RemoveBotPlayer(int slotId);
		
		void SetPlayerReady(IGameRoomPlayer player, bool ready);
		void SetPlayerVote(IGameRoomPlayer player, int option);
		void SetPlayerTeam(IGameRoomPlayer player, int teamId);
		void TriggerPlayerEmote(IGameRoomPlayer player, int emote);
		
		/// <summary>
		/// includeLateJoiners defaults to true, so late joiners are counted unless the caller
		/// passes false.
		/// </summary>
		int GetPlayerCount(bool includeLateJoiners = true);
		int GetBotPlayerCount();
		IGameRoomPlayer GetPlayer(int index);
		int GetReadyPlayersCount();
		bool AreHumanPlayersReady();
		bool IsLocal(IGameRoomPlayer player);
		int GetGroupCount();
		bool AreGroupsPresent();
		bool IsGroupReady(int groupId);
		int GetUnassignedPlayersCount();
		IGameRoomPlayer FindPlayer(Predicate<IGameRoomPlayer> predicate);
		List<IGameRoomPlayer> FindPlayers(Predicate<IGameRoomPlayer> predicate);
		IGameRoomPlayer FindLocalPlayer(Predicate<IGameRoomPlayer> predicate);
		/// <summary>
		/// The generic overload's predicate takes the player's description typed as T, which is
		/// constrained to PlayerDescription.
		/// </summary>
		IGameRoomPlayer FindPlayer<T>(Predicate<T> predicate)where T : PlayerDescription;
		int GetSlotsCount(Predicate<GameRoom.PlayerSlot> predicate);

		/// <summary>
		/// AddGroup returns an int, while IntegrateGroup and RemoveGroup take a group id.
		/// </summary>
		void IntegrateGroup(int groupId);
		int AddGroup(int id, string moniker, int size);
		void RemoveGroup(int id);

		/// <summary>
		/// Each event's signature is one of the delegates declared in this namespace.
		/// </summary>
		event PlayerJoinHandler OnPlayerJoin;
		event PlayerLeaveHandler OnPlayerLeave;
		event GroupEventHandler OnGroupJoin;
		event GroupEventHandler OnGroupLeave;

		event PlayerReadyChangeHandler OnPlayerReadyChange;
		event PlayerVoteChangeHandler OnPlayerVoteChange;
		event PlayerEmoteHandler OnPlayerEmote;
		event PlayerSlotSwapHandler OnSlotSwap;
		event PlayerReplaceHandler OnPlayerReplace;
	}

	/// <summary>
	/// Every member here is read-only, so changes to ready state, vote or team go through
	/// IGameRoomManager.
	/// </summary>
	public interface IGameRoomPlayer
	{
		PlayerDescription Description {get;}
		PlayerFaction Faction {get;}
		int TeamId {get;}
		bool IsBot();
		bool IsHuman();
		int GroupId {get;}
		int SlotId {get;}
		bool IsReady {get;}
		int Vote { get; }
		bool IsLateJoiner { get; }
	}

	/// <summary>
	/// Play and Stop return nothing, so IsPlaying is the only way to query the state.
	/// </summary>
	public interface IGameSequence
	{
		void Play();
		void Stop();
		bool IsPlaying ();
	}

	/// <summary>
	/// Match flow is a state machine over MatchManager.State: AddValidTransitions lists allowed
	/// next states through a params array, AddTransition adds a single edge, and OnStateChanged
	/// reports changes.
	/// </summary>
	public interface IMatchManager
	{
		MatchMode Mode { get; }
		GameTimer Timer { get; }

		bool IsMaster();
		void SetState(MatchManager.State state);
		MatchManager.State GetState();
		MatchManager.State GetStateServer();
		void AddValidTransitions(MatchManager.State state, params MatchManager.State[] nextStates);
		void AddTransition(MatchManager.State srcState, MatchManager.State dstState);
		void NextState();
		void AddValidJoinableState(MatchManager.State state, bool lateJoin);
		void RemoveValidJoinableState(MatchManager.State state);
		/// <summary>
		/// lateJoin is an out parameter, so it is assigned whether or not the method returns true.
		/// </summary>
		bool IsStateJoinable(MatchManager.State state, out bool lateJoin);
		/// <summary>
		/// Map selection callbacks receive an int, while SelectMap and GetMapSelectionIndex take
		/// and return an int index.
		/// </summary>
		void AddMapSelectCallback(System.Action<int> callback);
		void RemoveMapSelectCallback(System.Action<int> callback);
		void SelectMap(int index);
		bool IsMapSelected();
		string[] GetSelectedMapList();
		int GetMapSelectionIndex();
		GameMap GetSelectedMapData();

		event MatchStateChangeHandler OnStateChanged;

		int[] GetNextMapsList();
	}

	/// <summary>
	/// BossKiller has a setter as well as a getter, while UpgradedBoss can only be read.
	/// </summary>
	public interface IMatchVersusBoss
	{
		IGameRoomPlayer BossKiller { get; set; }
		bool UpgradedBoss { get; }
	}

	public interface IMatchWithMapVoting
	{
		int[] MapOptions { get; }
		int[] MapModifiers { get; }
	}

	/// <summary>
	/// OnPlayerScoreUpdated passes the player along with an int score.
	/// </summary>
	public interface IMatchWithPlayerScore
	{
		int GetPlayerScore(IGameRoomPlayer player);
		int GetHighestPlayerScore();

		event Action<IGameRoomPlayer, int> OnPlayerScoreUpdated;
	}

	/// <summary>
	/// OnTeamScoreUpdated passes two ints, while GetTeamScore takes the team as an int.
	/// </summary>
	public interface IMatchWithTeamScore
	{
		int GetTeamScore(int team);
		event Action<int,int> OnTeamScoreUpdated;
		int GetTeamsCount();
		bool ShowTeamBanners { get; }
	}

	/// <summary>
	/// StartedAsMaster can only be read, and JoinGame takes a PlatformNetwork.Lobby.
	/// </summary>
	public interface IOnlineGameRoomManager
	{
		void FindGame();
		void JoinGame(PlatformNetwork.Lobby lobby);
		void SetRoomDataDirty();
		void CreateGame();

		bool StartedAsMaster { get; }
	}

	/// <summary>
	/// UnityEngine.Object is written in full because the file imports both System and UnityEngine,
	/// which makes the bare name Object ambiguous.
	/// </summary>
	public interface IPlatformAssetTarget
	{
		void Set(string key, UnityEngine.Object data);
	}

	/// <summary>
	/// Every member can only be read, so a character's configuration cannot be replaced through
	/// this interface.
	/// </summary>
	public interface IPlayerCharacter
	{
		IGameRoomPlayer RoomPlayer {get;}
		CharacterDescription Description {get;}
		PlayerParameters Parameters {get;}

		AvatarLobbyConfiguration LobbyConfiguration {get;}
		AvatarConfiguration GameConfiguration {get;}
		AvatarConfigurationOverride ConfigurationOverride {get;}
		CustomizationConfig  Customization {get;}
		bool IsLoaded {get;}
	}

	/// <summary>
	/// ToEachDamageReceiver applies the given action to each DamageReceiver, and the receivers
	/// themselves are not exposed as a collection.
	/// </summary>
	public interface IShieldable
	{
		EntityId OwnerId { get; }
		bool IsShielded { get; }
		void ToEachDamageReceiver(Action<DamageReceiver> action);
		bool ShieldedBy(HeroModifier_Shield shieldholder);
	}
	

	public interface ISinglePlayerMode
	{
		IGameRoomPlayer GetProtagonist();
	}

	public interface ISurvivalMode
	{
		SurvivalParameters SurvivalParameters { get; }
		float CurrentSurvivalTime { get; }
	}

	public interface IThirdPersonViewMode
	{
		bool IsUsingThirdPersonView();
	}

	public interface ITouchable
	{
		void OnTouch();
	}

	/// <summary>
	/// Walls is 1 and Pumpkins is 2, so both together are 3. No member is 0, so an empty set prints
	/// as "0".
	/// </summary>
	[Flags]
	public enum MapModifiers
	{
		Walls = (1 << 0),
		Pumpkins = (1 << 1)
	}

	/// <summary>
	/// Match is 0, followed by Mode (1), Timer (2) and Announcer (3).
	/// </summary>
	public enum MatchEventCategories : int
	{
		Match,
		Mode,
		Timer,
		Announcer
	}

	/// <summary>
	/// The signature of IMatchManager.OnStateChanged.
	/// </summary>
	public delegate void MatchStateChangeHandler(MatchManager.State state);

	public enum MenuWheelAction
	{
		CAMPAIGN,
		PLAY_ONLINE,
		PLAY_LOCAL
	}

	/// <summary>
	/// Values are pinned, ranging from 0 to 8 and then NoSpecificReason at 255, so no value lies
	/// between 9 and 254.
	/// </summary>
	public enum NetworkDisconnectReason
	{
		NetworkDown			= 0,
		ServerShutdown		= 1,
		ConnectionLost		= 2,

		DMM_AuthFail		= 3,

		PS4_AgeRestricted 	= 4,
		PS4_UserNotSignedIn	= 5,
		DisconnectedFromNetwork = 6,

		Switch_UserAuthFail = 7,
		Switch_InvalidUser  = 8,

		NoSpecificReason	= 255
	}


	/// <summary>
	/// Values are pinned at 0 to 2, with Attack as the default.
	/// </summary>
	public enum ObjectiveDesignation
	{
		Attack = 0,
		Location = 1,
		Interaction = 2 ///< Open a door...etc
	}
	/// <summary>
	/// DONT_CARE is 0, so it is the value of an unset field.
	/// </summary>
	public enum OnlineMode
	{
		DONT_CARE,
		ONLINE_ONLY,
		LOCAL_ONLY,
	}

	public delegate void PlayerDescriptionChangeHandler(IGameRoomPlayer player);
	public delegate void PlayerEmoteHandler(IGameRoomPlayer player, int emote);

	/// <summary>
	/// BOSS is 0, so default(PlayerFaction) is BOSS, not NONE, and an uninitialised faction reads
	/// as a boss.
	/// </summary>
	public enum PlayerFaction : int
	{
		BOSS,
		HERO,
		NONE
	}

	/// <summary>
	/// The signature of IGameRoomManager.OnPlayerJoin, which passes the description alongside the
	/// room player.
	/// </summary>
	public delegate void PlayerJoinHandler(PlayerDescription desc, IGameRoomPlayer player);
	public delegate void PlayerLeaveHandler(IGameRoomPlayer player);
	/// <summary>
	/// Unlike PlayerLeaveHandler, this delegate also passes keepCharacter.
	/// </summary>
	public delegate void PlayerLeaveRoomHandler(IGameRoomPlayer player, bool keepCharacter);

	public delegate void PlayerReadyChangeHandler(IGameRoomPlayer player);
	/// <summary>
	/// Passes both the replaced player and the player overlapping it.
	/// </summary>
	public delegate void PlayerReplaceHandler(IGameRoomPlayer replacedPlayer, IGameRoomPlayer overlappingPlayer);
	/// <summary>
	/// Passes the source and destination GameRoom.PlayerSlot, matching IGameRoomManager.OnSlotSwap.
	/// </summary>
	public delegate void PlayerSlotSwapHandler(GameRoom.PlayerSlot fromSlot, GameRoom.PlayerSlot toSlot);
	public delegate void PlayerVoteChangeHandler(IGameRoomPlayer player);

	/// <summary>
	/// Single bits from 1 to 32 that can be combined, so BossArmy | BossPlayer is 5. A value of 0
	/// matches no named member.
	/// </summary>
	[Flags]
	public enum TargetAffiliation
	{
		BossArmy 		= (1 << 0),
		HeroArmy 		= (1 << 1),
		BossPlayer 		= (1 << 2),
		HeroPlayer 		= (1 << 3),
		Neutral 		= (1 << 4),
		KrampusShredder = (1 << 5) ///< destructible environment objects
	}
}
