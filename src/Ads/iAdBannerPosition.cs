/*
 * Names the two screen edges where an ad banner can be placed.
 */
namespace Ads
{
	public enum iAdBannerPosition
	{
		Top = 0,
		Bottom = 1,
	}
}
