using UnityEngine;

namespace TalviNix.StatsAndAwards
{
	public class GameplayStat : ISerializableStat
	{
		[SerializeField] protected string _name;

		static GameplayStat s_Stats;

		/// <summary>
		/// Gets the name of the stat.
		/// </summary>
		/// <value>The name of the stat.</value>
		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="GameplayStat"/> is currently in use.
		/// </summary>
		/// <value><c>true</c> if is used; otherwise, <c>false</c>.</value>
		public bool IsUsed { get; set; }

		/// <summary>
		///  Initializes a new instance of the <see cref="GameplayStat"/> class.
		/// </summary>
		/// <param name="name">The name of the stat.</param>
		public GameplayStat(string name)
		{
			_name = name;
		}

		/// <summary>
		/// Copies an instance of <see cref="GameplayStat"/>.
		/// </summary>
		/// <param name="gameplayStat">A stat to copy.</param>
		public GameplayStat(GameplayStat gameplayStat)
		{
			// Only the name is copied, so the copy starts with IsUsed false.
			_name = gameplayStat.Name;
		}

		/// <summary>
		/// Combines the current instance with another one.
		/// </summary>
		/// <param name="other">Other.</param>
		public virtual void Combine(GameplayStat other)
		{
		}

		/// <summary>
		/// Returns the shared stat renamed to the given name, creating a new one if none exists or it is in use.
		/// </summary>
		/// <returns>The shared stat.</returns>
		/// <param name="name">Name.</param>
		public static GameplayStat Create(string name)
		{
			// Callers that keep the returned stat must set IsUsed; otherwise the next call renames
			// and hands out this same object.
			if (s_Stats == null || s_Stats.IsUsed)
			{
				s_Stats = new GameplayStat("");
			}

			// The name is overwritten even on a reused instance, so an earlier unused holder sees
			// its name change.
			s_Stats._name = name;

			return s_Stats;
		}

		/// <summary>
		/// Converts the stat to json.
		/// </summary>
		/// <returns>The json.</returns>
		/// <param name="prettyPaint">If set to <c>true</c> pretty paint.</param>
		public virtual string ToJson(bool prettyPaint)
		{
			// JsonUtility writes serialized fields such as _name, not the IsUsed property.
			return JsonUtility.ToJson(this, prettyPaint);
		}
	}
}
