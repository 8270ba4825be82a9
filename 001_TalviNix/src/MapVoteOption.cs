/*
 * Component with no fields or methods of its own.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class MapVoteOption : MonoBehaviour {
}
