/*
 * Declares a lookup that hands back a value getter for a numeric data id.
 */
using TalviNix.CustomParameters;

using System;

namespace TalviNix
{
	namespace AI
	{
		public interface IDataSource
		{
			Func<T> GetSource<T>(int dataId);
		}
	}
}
