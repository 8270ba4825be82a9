/*
 * Gives each plant a random size from 0.75 to 1.25 and a random yaw, and divides its Animator
 * speed by that size so larger plants sway slower.
 */
using UnityEngine;

namespace UnderwaterShaderExample
{
    public class Plant : MonoBehaviour
    {

        void Start()
        {
            float scale = Random.Range(0.75f, 1.25f);
            transform.localScale = transform.localScale * scale;
            transform.localEulerAngles = new Vector3(0, Random.Range(0f, 360f), 0);

            GetComponent<Animator>().speed = Random.Range(0.1f, 0.3f) / scale;
        }
    }
}
