/*
 * Projectile effect whose trails stand in for a rope behind it. Each Command spawns a separate
 * local rope effect from the current pivot, passing along the command id and data. It then moves
 * the pivot to the projectile's position and clears the trails. On stop, the trail time is
 * switched to ropeDisappearTime.
 */
using UnityEngine;

namespace TalviNix
{
    public class RopeProjectileFx : ProjectileFx
    {
        [Header("Rope")]
        public float ropeDisappearTime = 0.8f;
        public GameFxAssetReference rope;
        
        protected ModifierEffect _modifier;

        protected Vector3 _pivot;

        /// <summary>
        /// Trail lifetime captured from the first trail on the first play and restored on every
        /// later play, since _OnStop overwrites it.
        /// </summary>
        private float _ropeTime = 0f;

        protected override void _OnPlay(GameFxManager.PlayFxData fxData)
        {
            base._OnPlay(fxData);

            _pivot = fxData.data[0];

            if (trails.Length > 0 && _ropeTime == 0f)
            {
                _ropeTime = trails[0].time;
            }

            for (var i = 0; i < trails.Length; i++)
            {
                trails[i].time = _ropeTime;
            }
        }

        public override bool Command(GameFxManager.CommandFxData data)
        {
            base.Command(data);

            // The pivot goes in data[0] and the command id and data in data[1], the layout
            // RopeFx.PlayFx reads: x as the modifier effect id and y as the entity id.
            var datas = new Vector3[] {_pivot, new Vector3(data.commandId, data.commandData)};

            GameManagers.Fx.Play(FxTarget.Local, (int) rope, new GameFxManager.PlayFxData(EntityId.Invalid, datas),
                out var fxId);

            // The next rope starts where this one ended.
            _pivot = transform.position;

            for (int i = 0; i < trails.Length; i++)
            {
                trails[i].Clear();
            }

            return true;
        }

        protected override void _OnStop(GameFxManager.StopFxData fxData)
        {
            base._OnStop(fxData);

            for (var i = 0; i < trails.Length; i++)
            {
                trails[i].time = ropeDisappearTime;
            }
        }
    }
}
