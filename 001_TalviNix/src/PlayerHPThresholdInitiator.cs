/*
 * When the match enters PLAY, this looks up the named character in the mode's character collection
 * and polls its hit points every frame. It calls Run once the ratio of hit points to maximum hit
 * points falls to targetHpRatio or below.
 */
using System.Collections;
using UnityEngine;
using TalviNix.Gameplay;

namespace TalviNix
{
	public class PlayerHPThresholdInitiator : ActionInitiator
	{
		public string characterName;
		public float targetHpRatio = 1f;

		AvatarState _characterState;


		void Start()
		{
			GameManagers.Match.OnStateChanged += _OnMatchStateChanged;
		}

		void OnDestroy()
		{
            if (GameManagers.Match != null)
            {
                GameManagers.Match.OnStateChanged -= _OnMatchStateChanged;
            }
		}

		IEnumerator _CheckCharacter()
		{
			var _ratioHit = false;
			while (!_ratioHit)
			{
				if (_characterState.HitPoints / _characterState.MaxHitPoints <= targetHpRatio)
				{
					_ratioHit = true;
					Run();
				}
				// After it triggers, the coroutine ends, so Run fires at most once per PLAY
				// transition that found the character.
				yield return null;
			}
		}

		void _OnMatchStateChanged(MatchManager.State state)
		{
			if (state == MatchManager.State.PLAY)
			{
				var cc = GameManagers.Match.Mode.GetComponent<CharacterCollection>();
				if (cc)
				{
					var c = cc.GetCharacter(characterName);
					if (c != null && c.PlayerEntity != null)
					{
						// The avatar state is captured once, when PLAY begins, and that same state
						// is polled afterwards.
						_characterState = c.PlayerEntity.AvatarState;
						StartCoroutine(_CheckCharacter());
					}
				}
			}
		}
	}
}
