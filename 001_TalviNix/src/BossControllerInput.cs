/*
 * Adapts a Rewired player's button actions to the BossController on the same object. SetCharacter
 * attaches the player for the character's local id and enables its mouse maps; _SetInputCallbacks
 * then clears all delegates, releases every attack and gadget flag on the controller, and
 * registers handlers by action name, either all six or only those the filter allows. Most handlers
 * mirror the button's held state into a controller property, whose setter sends an event on
 * change.
 */
using UnityEngine;
using Rewired;

namespace TalviNix
{
	/// <summary>
	/// Boss Character input adapter.
	/// </summary>
	public class BossControllerInput : MonoBehaviour
	{
		[Header("Input")]
		public string primaryAttack = "BossPrimaryAttack";
		public string secondaryAttack = "BossSecondaryAttack";
		public string bossRageActivation = "BossRageAttack";
		public string mapHazardsActivation = "BossHazardsActivation";
		public string primaryGadgetUse = "BossPrimaryGadget";
		public string secondaryGadgetUse = "BossSecondaryGadget";

		protected Player _player;
		public Player InputPlayer { get { return _player; } }
		private BossInputFilter _filter;
		/// <summary>
		/// Assigning re-registers callbacks at once; a value that is not a BossInputFilter becomes
		/// null, which registers every action.
		/// </summary>
		public InputFilter Filter { 
			get { return _filter; }
			set {
				_filter = value as BossInputFilter;
				_SetInputCallbacks();
			}
		}
		protected BossController _controller;

		private void Awake()
		{
			_controller = GetComponent<BossController>();
		}

		/// <summary>
		/// Private; reachable by name through Unity messaging such as SendMessage.
		/// </summary>
		private void SetCharacter( IPlayerCharacter character )
		{
			AttachRewired(character.RoomPlayer.Description.localId);
		}

		private void AttachRewired(int id)
		{
			_player = Rewired.ReInput.players.GetPlayer(id);
			// Turns on the player's mouse maps for category 0 before the callbacks are added.
			_player.controllers.maps.SetMapsEnabled(true, ControllerType.Mouse, 0);
			_SetInputCallbacks();
		}

		private void _SetInputCallbacks()
		{
			if (_player == null) return;
			// Clearing first keeps repeated calls, one per Filter assignment, from registering
			// handlers twice; resetting the flags means an action dropped by the new filter cannot
			// stay held.
			_player.ClearInputEventDelegates();
			_controller.PrimaryAttack = false;
			_controller.SecondaryAttack = false;
			_controller.SpecialAttack = false;
			_controller.PrimaryGadget = false;
			_controller.SecondaryGadget = false;
			_controller.HazardActivation = false;
			if (_filter != null)
			{
				if (_filter.primaryAttack)
				{
					_player.AddInputEventDelegate(_OnPrimaryAttack, UpdateLoopType.Update, primaryAttack);
				}
				if (_filter.secondaryAttack)
				{
					_player.AddInputEventDelegate(_OnSecondaryAttack, UpdateLoopType.Update, secondaryAttack);
				}
				if (_filter.rageAbility)
				{
					_player.AddInputEventDelegate(_OnSpecialAttack, UpdateLoopType.Update,
						bossRageActivation);
				}
				if (_filter.primaryGadget)
				{
					_player.AddInputEventDelegate(_OnPrimaryGadget, UpdateLoopType.Update, primaryGadgetUse);
				}
				if (_filter.secondaryGadget)
				{
					_player.AddInputEventDelegate(_OnSecondaryGadget, UpdateLoopType.Update, secondaryGadgetUse);
				}
				if (_filter.hazardGadget)
				{
					_player.AddInputEventDelegate(_OnHazardActivation, UpdateLoopType.Update, mapHazardsActivation);
				}
			}
			else
			{
				// Primary Attack
				_player.AddInputEventDelegate(_OnPrimaryAttack, UpdateLoopType.Update, primaryAttack);

				// Secondary Attacks
				_player.AddInputEventDelegate(_OnSecondaryAttack, UpdateLoopType.Update, secondaryAttack);

				// Special Attacks
				_player.AddInputEventDelegate(_OnSpecialAttack, UpdateLoopType.Update, bossRageActivation);
				_player.AddInputEventDelegate(_OnHazardActivation, UpdateLoopType.Update, mapHazardsActivation);

				// Boss Gadgets
				_player.AddInputEventDelegate(_OnSecondaryGadget, UpdateLoopType.Update, secondaryGadgetUse);
				_player.AddInputEventDelegate(_OnPrimaryGadget, UpdateLoopType.Update, primaryGadgetUse);
			}
		}

		private void OnEnable()
		{
			
		}

		private void OnDisable()
		{
			
		}

		private void OnDestroy()
		{
			// Unhooks the handlers, which point at this component, when it is destroyed.
			if (_player != null)
			{
				_player.ClearInputEventDelegates();
			}
		}

		private void _OnPrimaryAttack( InputActionEventData data )
		{
			// Held state follows the button each time the delegate runs; the press edge also fires
			// the primary special trigger, which the controller sends only when its toggle allows.
			_controller.PrimaryAttack = data.GetButton();
			if (data.GetButtonDown())
			{
				_controller.SpecialAttackPrimaryTrigger();
			}
		}

		private void _OnHazardActivation(InputActionEventData data)
		{
			_controller.HazardActivation = data.GetButton();
		}

		private void _OnPrimaryGadget( InputActionEventData data )
		{
			_controller.PrimaryGadget = data.GetButton();
		}

		private void _OnSecondaryGadget( InputActionEventData data )
		{
			_controller.SecondaryGadget = data.GetButton();
		}

		private void _OnSecondaryAttack( InputActionEventData data )
		{
			_controller.SecondaryAttack = data.GetButton();
		}
		
		private void _OnSpecialAttack( InputActionEventData data )
		{
			// Only press and release edges change SpecialAttack; the press also fires the
			// secondary special trigger.
			if (data.GetButtonDown())
			{
				_controller.SpecialAttack = true;
				_controller.SpecialAttackSecondaryTrigger();
			}
			if (data.GetButtonUp())
			{
				_controller.SpecialAttack = false;
			}
		}
	}
}
