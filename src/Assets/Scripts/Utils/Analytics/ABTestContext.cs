/*
 * Identifies A/B test contexts; its single member has value zero.
 */
namespace Assets.Scripts.Utils.Analytics
{
	public enum ABTestContext
	{
		difficulty_ABC_1611_2017
	}
}
