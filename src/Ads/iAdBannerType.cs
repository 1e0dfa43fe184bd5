/*
 * Lists the two ad banner formats: a strip or a medium rectangle.
 */
namespace Ads
{
	public enum iAdBannerType
	{
		Banner = 0,
		MediumRectangle = 1
	}
}
