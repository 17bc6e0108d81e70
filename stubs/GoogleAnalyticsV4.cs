// Stand-in for the analytics plugin: prints each social hit.
using System;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour {
	/// <summary>
	/// Only prints the hit; the plugin sends it to Google Analytics.
	/// </summary>
	public void LogSocial(SocialHitBuilder hit) {
		Console.WriteLine("Analytics social hit: " + hit.socialNetwork + ", " + hit.campaignName);
	}
}

public class SocialHitBuilder {
	public string socialNetwork, campaignName;

	public SocialHitBuilder SetSocialNetwork(string socialNetwork) {
		this.socialNetwork = socialNetwork;
		return this;
	}

	public SocialHitBuilder SetCampaignName(string campaignName) {
		this.campaignName = campaignName;
		return this;
	}
}
