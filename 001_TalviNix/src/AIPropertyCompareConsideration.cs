/*
 * Scores 1 when the comparison of A and B matches the chosen operation, and 0 otherwise, including
 * when either property is missing.
 */
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
    public class AIPropertyCompareConsideration: MonoBehaviour, IConsideration
    {
        public enum Operation
        {
            Equal,
            NotEqual,
        }
        
        public AIProperty A;
        public AIProperty B;

        public Operation operation;
        
        public float weight = 1.0f;

        public void Initialize(IAIContext context)
        {
        }

        public float GetUtilityScore()
        {
            if (A == null || B == null)
            {
                return 0.0f;
            }

            // The exclusive or is true when equality disagrees with the operation: equal values
            // under NotEqual and unequal values under Equal both score 0.
            if (A.EqualValue(B) ^ (operation == Operation.Equal))
            {
                return 0.0f;
            }

            return 1.0f;
        }

        public float GetWeight()
        {
            return weight;
        }
    }
}
