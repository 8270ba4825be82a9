/*
 * Turns a Rewired button-down on one or several players into a UI submit on this object, plus a
 * sound. Input players come from SetInputPlayer, SetInputPlayers, or the system player in Awake.
 * Each player that presses fires _Execute separately.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Rewired;
using UnityEngine.UI;
using TalviNix.UI;
using System.Collections.Generic;

namespace TalviNix
{
	public class UIButton : MonoBehaviour
	{
		public string submitAction; //The Rewired action id to test
		public SoundManager.UIEvent soundEvent;
		public bool systemPlayer;
		protected Player _inputPlayer;
		protected List<Player> _inputPlayersList;

		protected virtual void Awake()
		{
			if(systemPlayer)
			{
				SetInputPlayer(ReInput.players.SystemPlayer);
			}
		}

		/// <summary>
		/// The single player and the list are both checked, so two players pressing in the same
		/// frame submit twice.
		/// </summary>
		protected virtual void Update()
		{
			if(_inputPlayer != null && _inputPlayer.GetButtonDown(submitAction))
			{
				_Execute();
			}
			if(_inputPlayersList != null)
			{
				for(int i = _inputPlayersList.Count - 1; i >= 0; --i)
				{
					if(_inputPlayersList[i].GetButtonDown(submitAction))
					{
						_Execute();
					}
				}
			}
		}

		/// <summary>
		/// Sends a submit event to this object's handlers, then plays the configured UI sound.
		/// </summary>
		protected virtual void _Execute()
		{
			ExecuteEvents.Execute(gameObject, null, ExecuteEvents.submitHandler);
			SoundManager.Play(soundEvent);
		}

		public virtual void SetInputPlayer(Player inputPlayer)
		{
			_inputPlayer = inputPlayer;
		}

		public virtual void SetInputPlayers(List<Player> inputPlayer)
		{
			_inputPlayersList = inputPlayer;
		}
	}
}
