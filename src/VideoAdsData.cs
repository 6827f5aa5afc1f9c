/*
 * Holds one video ad's settings by id; the constructor starts it disabled with every number at
 * zero, leaving Type at its default, freeCoin.
 */
using UnityEngine;
using System;

public class VideoAdsData
{
	public enum VideoAdsType
	{
		freeCoin = 0,
		lifeRefill = 1
	}

	public int ID;
	public VideoAdsType Type;
	public bool IsEnabled;
	public int Prize;
	public int Chance;
	public int DailyMax;
	public int MinDay;
	public int TimeFromLast;



	public VideoAdsData(int id)
	{
		ID = id;
		IsEnabled = false;
		Prize = 0;
		Chance = 0;
		DailyMax = 0;
		MinDay = 0;
		TimeFromLast = 0;
	}
	
}
