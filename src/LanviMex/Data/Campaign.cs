/*
 * Holds one campaign record read from JSON: its ID, campaign_req value, board, art names, asset
 * bundle and ordered mission IDs. Name and location text stay private and reach callers only
 * through the localized Name and LocationName properties.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using DorvaDex;
using UnityEngine;
using LanviMex.Utils;

namespace LanviMex.Data
{
	public class Campaign
	{
		[JsonProperty("id")]
		public int ID { get; private set; }
		
		[JsonProperty("campaign_req")]
		public int CampaignReq { get; private set; }

		[JsonProperty("name")]
		private readonly string _name;
		
		[JsonProperty("location")]
		private readonly string _location;
		
		[JsonProperty("board_id")]
		public int BoardID { get; private set; }

		[JsonProperty("terrain")]
		public string TerrainImage { get; private set; }

		[JsonProperty("frame")]
		public string FrameImage { get; private set; }

		[JsonProperty("background")]
		public string BackgroundImage { get; private set; }

		[JsonProperty("sky")]
		public string SkyImage { get; private set; }
		
		[JsonProperty("missions")]
		public readonly List<int> Missions = new List<int>();

		[JsonProperty("asset_bundle")]
		public int BundleID { get; private set; }

		/// <summary>
		/// Looks up key Strings/campaign_{ID}_name, e.g. Strings/campaign_3_name for ID 3, and
		/// passes the raw JSON name along with it; LocationName does the same with _location.
		/// </summary>
		public string Name
		{
			get
			{
				return LocalizationUtil.getLocalizedString("Strings/campaign_" + ID + "_name", _name);
			}
		}

		public string LocationName
		{
			get
			{
				return LocalizationUtil.getLocalizedString("Strings/campaign_" + ID + "_location", _location);
			}
		}
	}
}
