using ZalreTix.Remote.Dto;
using ZalreTix.Remote.Server;

namespace ZalreTix.Remote.Server
{
    /// <summary>
    /// Manage the user custom configurations.
    /// </summary>
    public interface IXAppConfigManager 
	{
		/// <summary>
		/// Sets the custom value.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		void SetCustomValue(string key, string value);

		/// <summary>
		/// Determines whether the specified key should ask.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns>
		/// 	<c>true</c> if the specified key should ask; otherwise, <c>false</c>.
		/// </returns>
		bool ShouldAsk(string key);

		/// <summary>
		/// Gets the custom value.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns></returns>
		string GetCustomValue(string key);
    }
}
