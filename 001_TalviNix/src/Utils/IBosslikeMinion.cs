/*
 * Exposes a settable callback that receives a minion's hit-point ratio when it changes.
 */
using System;

namespace TalviNix.Utils
{
    public interface IBosslikeMinion
    {
        Action<float> OnHpRatioChanged { get; set; }
    }
}
