/*
 * Each global event class ends in a Dispatch that casts the listener to this type and calls
 * OnEvent(this), so the compiler picks the overload from the event's own type and each event
 * reaches the one method below for that type. Every overload has an empty body, so a subclass
 * overrides only the events it handles and the rest are dropped without error. A new global event
 * is routed by adding an overload here and calling it from that event's Dispatch.
 */
using TalviNix;

namespace Bolt
{
    /// <summary>
    /// Bolt's scene listener with one OnEvent overload per global event of the game.
    /// </summary>
    public abstract class GlobalEventListener : GlobalEventListenerBase
    {
        /// <summary>
        /// Like every overload here, it does nothing unless a subclass overrides it.
        /// </summary>
        public virtual void OnEvent(RoomPlayerJoinEvent evnt)
        {
        }

        public virtual void OnEvent(RoomPlayerJoinRejectEvent evnt)
        {
        }

        public virtual void OnEvent(RoomPlayerLeaveEvent evnt)
        {
        }

        public virtual void OnEvent(RoomPlayerReadyEvent evnt)
        {
        }

        public virtual void OnEvent(RoomPlayerVoteEvent evnt)
        {
        }

        public virtual void OnEvent(RoomPlayerEmoteEvent evnt)
        {
        }

        public virtual void OnEvent(RoomPlayerReadyUpdateEvent evnt)
        {
        }

        public virtual void OnEvent(RoomPlayerVoteUpdateEvent evnt)
        {
        }

        public virtual void OnEvent(RoomPlayerAddedEvent evnt)
        {
        }

        public virtual void OnEvent(RoomPlayerRemovedEvent evnt)
        {
        }

        public virtual void OnEvent(RoomGroupAddedEvent evnt)
        {
        }

        public virtual void OnEvent(RoomGroupRemovedEvent evnt)
        {
        }

        public virtual void OnEvent(GroupIntegrationEvent evnt)
        {
        }

        public virtual void OnEvent(MatchStateEvent evnt)
        {
        }

        public virtual void OnEvent(MatchStateReadyEvent evnt)
        {
        }

        public virtual void OnEvent(MatchSelectMapEvent evnt)
        {
        }

        public virtual void OnEvent(MatchClientMessageEvent evnt)
        {
        }

        public virtual void OnEvent(GameResyncRequestEvent evnt)
        {
        }

        /// <summary>
        /// Match-wide relay events arrive here; PlayerRelayEvent has the same fields but dispatches
        /// to Bolt.EntityEventListener, so it has no overload in this class.
        /// </summary>
        public virtual void OnEvent(MatchRelayEvent evnt)
        {
        }

        public virtual void OnEvent(PlayerActionEvent evnt)
        {
        }

        public virtual void OnEvent(CharacterChangeEvent evnt)
        {
        }

        public virtual void OnEvent(CharacterUpdateEvent evnt)
        {
        }

        public virtual void OnEvent(PlayFxEvent evnt)
        {
        }

        public virtual void OnEvent(StopFxEvent evnt)
        {
        }

        public virtual void OnEvent(CommandFxEvent evnt)
        {
        }

        public virtual void OnEvent(CustomParamsEvent evnt)
        {
        }

        public virtual void OnEvent(RoomPlayerScoreEvent evnt)
        {
        }

        /// <summary>
        /// Reached whether the event was sent to GlobalTargets or to one connection, because both
        /// Create overloads build the same type.
        /// </summary>
        public virtual void OnEvent(PlayfabEvent evnt)
        {
        }

        public virtual void OnEvent(RoomPlayerAwardEvent evnt)
        {
        }
    }
}
