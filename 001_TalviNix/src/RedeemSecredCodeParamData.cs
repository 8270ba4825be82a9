using System;

namespace TalviNix
{
    /// <summary>
    /// Argument of the redeem_secret_code cloud script: the code the player typed.
    /// </summary>
    [Serializable]
    public class RedeemSecredCodeParamData
    {
        public string secretCode;
    }
}
