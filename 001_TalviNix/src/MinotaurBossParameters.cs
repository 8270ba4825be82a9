namespace TalviNix
{
    /// <summary>
    /// Parameters of the minotaur boss; it has no gadget of its own, so its default gadget is 0.
    /// </summary>
    public class MinotaurBossParameters : BossParameters
    {
    }
}
