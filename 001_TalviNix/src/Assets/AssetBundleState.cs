/*
 * Names the four load states of an asset bundle, from pending to error.
 */
using UnityEngine;

namespace TalviNix.Assets
{
	public enum AssetBundleState
	{
		PENDING,
		LOADING,
		LOADED,
		ERROR
	}
}
