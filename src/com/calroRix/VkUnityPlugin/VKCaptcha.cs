/*
 * Holds a captcha's id, image url and the key entered for it.
 */
namespace com.calroRix.VkUnityPlugin
{
	public struct VKCaptcha
	{
		public string id;
		public string url;
		public string key;
	}
}
