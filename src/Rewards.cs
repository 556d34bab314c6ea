/*
 * Holds fixed rewarded-video payouts as mutable static fields, without logic.
 */
using UnityEngine;

public class Rewards {

	public static int qtyGemRewardedVideo = 2;
	public static int qtyWorkshopTicketsRewardedVideo = 3;
}
