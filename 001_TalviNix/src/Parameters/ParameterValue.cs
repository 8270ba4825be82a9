/*
 * Typed parameter base whose default GetValue returns the base value unchanged.
 */
namespace TalviNix.Parameters
{
	public class ParameterValue<T> : ParameterObject
	{
		public virtual T GetValue(T baseValue)
		{
			return baseValue;
		}
	}
}
