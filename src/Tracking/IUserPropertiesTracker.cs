/*
 * Records analytics properties for a user: id, current level, single or batched key-value pairs,
 * and counters bumped by a step that defaults to 1.
 */
using System.Collections.Generic;

namespace Tracking
{
	public interface IUserPropertiesTracker
	{
		void SetUserId(string userId);
		void SetCurrentLevel(int level);
		void SetProperty(Dictionary<string, object> data);
		void SetProperty(string key, object value);
		void IncreaseProperty(string key, int value = 1);
	}
}
