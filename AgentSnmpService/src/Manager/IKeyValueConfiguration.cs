/*
 * String-keyed settings, read as text or as a typed value with an optional default; callers here
 * follow their changes with Save.
 */
namespace Agent.SnmpService.Manager
{
	public interface IKeyValueConfiguration
	{
		void Set<TValueType>(string key, TValueType value);
		string Get(string key);
		TValueType Get<TValueType>(string key);
		TValueType Get<TValueType>(string key, TValueType defaultValue);
		void Remove(string key);
		void Save();
	}
}
