/*
 * Mirrors visual effects across the Bolt session. Effects the local Fx manager plays, stops or
 * commands for everyone are sent as events to the other peers, and each peer replays received
 * events locally. The handlers are hooked into the Fx manager whenever the match enters INIT or
 * RESYNC_INIT.
 */
using UdpKit;
using Bolt;
using UnityEngine;

namespace TalviNix
{
	public class PhotonFxManager : Bolt.GlobalEventListener
	{
		void Start()
		{
			GameManagers.Match.OnStateChanged += _OnMatchStateChanged;
		}

		private void _OnMatchStateChanged(MatchManager.State state)
		{
			if(state == MatchManager.State.INIT ||
				state == MatchManager.State.RESYNC_INIT)
			{
				// Removing before adding leaves exactly one subscription per handler, even when
				// these states recur.
				GameManagers.Fx.OnPlayFx -= _OnPlayFx;
				GameManagers.Fx.OnStopFx -= _OnStopFx;
				GameManagers.Fx.OnCommandFx -= _OnCommandFx;
				GameManagers.Fx.OnPlayFx += _OnPlayFx;
				GameManagers.Fx.OnStopFx += _OnStopFx;
				GameManagers.Fx.OnCommandFx += _OnCommandFx;
			}
		}

		private void _OnPlayFx(FxTarget target, int fxId, int type, GameFxManager.PlayFxData data)
		{
			// Only effects aimed at everyone are forwarded, and only to the other peers, since the
			// sender has already played them.
			if(target == FxTarget.Everyone)
			{
				PlayFxEvent evnt = PlayFxEvent.Create(GlobalTargets.Others);
				if(evnt != null)
				{
					evnt.Id = fxId;
					evnt.Type = type;
					// Null data stays null on the wire; otherwise the token factory wraps it.
					evnt.Data = data != null ? EventProtocolTokenFactory.GetToken(data) : null;
					evnt.Send();
				}
			}
		}

		private void _OnStopFx(FxTarget target, int fxId, GameFxManager.StopFxData data)
		{
			if(target == FxTarget.Everyone)
			{
				StopFxEvent evnt = StopFxEvent.Create(GlobalTargets.Others);
				if(evnt != null)
				{
					evnt.Id = fxId;
					evnt.Data = data != null ? EventProtocolTokenFactory.GetToken(data) : null;
					evnt.Send();
				}
			}
		}

		private void _OnCommandFx(FxTarget target, int fxId, GameFxManager.CommandFxData data)
		{
			if(target == FxTarget.Everyone)
			{
				CommandFxEvent evnt = CommandFxEvent.Create(GlobalTargets.Others);
				if (evnt != null)
				{
					evnt.Id = fxId;
					evnt.Data = data != null ? EventProtocolTokenFactory.GetToken(data) : null;
					evnt.Send();
				}
			}
		}

		public override void OnEvent(PlayFxEvent evnt)
		{
			base.OnEvent(evnt);

			// Events arriving while no Fx manager exists are dropped.
			if(GameManagers.Fx == null)
			{
				return;
			}

			GameFxManager.PlayFxData data = null;
			if(evnt.Data != null)
			{
				data = (evnt.Data as IEventDataProtocolToken).GetData() as GameFxManager.PlayFxData;
			}

			// Replayed with FxTarget.Local, which the forwarding handlers ignore, so a received
			// effect is never sent on again.
			GameManagers.Fx.Play(FxTarget.Local, evnt.Id, evnt.Type, data, null);
		}

		public override void OnEvent(StopFxEvent evnt)
		{
			base.OnEvent(evnt);

			if(GameManagers.Fx == null)
			{
				return;
			}

			GameFxManager.StopFxData data = null;
			if(evnt.Data != null)
			{
				data = (evnt.Data as IEventDataProtocolToken).GetData() as GameFxManager.StopFxData;
			}

			GameManagers.Fx.Stop(FxTarget.Local, evnt.Id, data);
		}

		public override void OnEvent(CommandFxEvent evnt)
		{
			base.OnEvent(evnt);

			if(GameManagers.Fx == null)
			{
				return;
			}

			GameFxManager.CommandFxData data = null;
			if(evnt.Data != null)
			{
				data = (evnt.Data as IEventDataProtocolToken).GetData() as GameFxManager.CommandFxData;
			}

			GameManagers.Fx.Command(FxTarget.Local, evnt.Id, data);
		}
	}
}
