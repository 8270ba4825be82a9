/*
 * On play, reads a side index from the y of the first fx data vector and has the fortress boss
 * geometry track this transform for that side. On stop, it clears tracking for the same side.
 */
namespace TalviNix
{
    public class FortressRageProjectileFx : ProjectileFx
    {
        int _side;

        protected override void _OnPlay(GameFxManager.PlayFxData fxData)
        {
            base._OnPlay(fxData);
            // Stored because stop receives no data vector but must clear the same side.
            _side = (int)fxData.data[0].y;
            if (BossAvatar.instance)
                (BossAvatar.instance.Geometry as BossGeometry_Fortress).TrackRageFx(_side, true, transform);
        }

        protected override void _OnStop(GameFxManager.StopFxData fxData)
        {
            base._OnStop(fxData);
            if (BossAvatar.instance)
                (BossAvatar.instance.Geometry as BossGeometry_Fortress).TrackRageFx(_side, false, null);
        }
    }
}
