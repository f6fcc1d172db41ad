namespace AlvoRo
{
	/// <summary>
	/// Kind of a rewarded video counted by VideoAds. No value is named anywhere: the placements
	/// actually shown are UnityAdsController.Placements.
	/// </summary>
	public enum VideoAdType
	{
	}
}
