using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TabTale.Zenmenia
{
	public class BibAssetData
	{
		public string mIconPath;
		public string mTexturePath;
	}

	public class ItemConfigModel { }

	/// <summary>
	/// The player's progress, kept in PlayerPrefs so it outlives the run: the first-flow steps, the
	/// daily invitation, dress-up firsts, the painted bibs and the clothes each role wears.
	/// </summary>
	public class GameRecordStateModel
	{
		const string Prefix = "Record_";

		bool GetFlag(string pKey, bool pDefault) { return PlayerPrefs.GetInt(Prefix + pKey, pDefault ? 1 : 0) == 1; }
		void SetFlag(string pKey, bool pValue) { PlayerPrefs.SetInt(Prefix + pKey, pValue ? 1 : 0); }

		public bool FirstFlow { get { return GetFlag("FirstFlow", true); } set { SetFlag("FirstFlow", value); } }
		public bool FirstFlowPart1 { get { return GetFlag("FirstFlowPart1", true); } set { SetFlag("FirstFlowPart1", value); } }
		public bool FirstFlowPart2 { get { return GetFlag("FirstFlowPart2", true); } set { SetFlag("FirstFlowPart2", value); } }
		public bool firstPlayDressup { get { return GetFlag("firstPlayDressup", true); } set { SetFlag("firstPlayDressup", value); } }
		public bool FirstOpenBib { get { return GetFlag("FirstOpenBib", true); } set { SetFlag("FirstOpenBib", value); } }

		public int teachStepIndex
		{
			get { return PlayerPrefs.GetInt(Prefix + "teachStepIndex", 0); }
			set { PlayerPrefs.SetInt(Prefix + "teachStepIndex", value); }
		}

		public int dailyInvitationCount
		{
			get { return PlayerPrefs.GetInt(Prefix + "dailyInvitationCount", 0); }
			set { PlayerPrefs.SetInt(Prefix + "dailyInvitationCount", value); }
		}

		/// <summary>The next daily reset; before the first invitation is shown it has passed already.</summary>
		public DateTime dailyResetTime
		{
			get { return new DateTime(long.Parse(PlayerPrefs.GetString(Prefix + "dailyResetTime", "0"))); }
			set { PlayerPrefs.SetString(Prefix + "dailyResetTime", value.Ticks.ToString()); }
		}

		/// <summary>One invitation a day: showing it sets the next reset to the coming midnight.</summary>
		public bool dailyInvitationShowed
		{
			get { return GetFlag("dailyInvitationShowed", false); }
			set
			{
				SetFlag("dailyInvitationShowed", value);
				if (value) dailyResetTime = DateTime.Today.AddDays(1);
			}
		}

		public List<BibAssetData> getBibModels()
		{
			return JsonUtility.FromJson<List<BibAssetData>>(PlayerPrefs.GetString(Prefix + "Bibs", "[]"));
		}

		/// <summary>The painter has one kind of bib, so pKind is always 1 and not kept.</summary>
		public BibAssetData addBib(string pIconPath, string pTexturePath, int pKind)
		{
			BibAssetData tBib = new BibAssetData { mIconPath = pIconPath, mTexturePath = pTexturePath };
			List<BibAssetData> tBibs = getBibModels();
			tBibs.Add(tBib);
			PlayerPrefs.SetString(Prefix + "Bibs", JsonUtility.ToJson(tBibs));
			return tBib;
		}

		/// <summary>Bibs are matched by icon path.</summary>
		public void removeBib(BibAssetData pBib)
		{
			List<BibAssetData> tBibs = getBibModels().Where(b => b.mIconPath != pBib.mIconPath).ToList();
			PlayerPrefs.SetString(Prefix + "Bibs", JsonUtility.ToJson(tBibs));
		}

		public BibAssetData CurBibAssetData
		{
			get { return JsonUtility.FromJson<BibAssetData>(PlayerPrefs.GetString(Prefix + "CurBib", "null")); }
			set { PlayerPrefs.SetString(Prefix + "CurBib", value == null ? "null" : JsonUtility.ToJson(value)); }
		}

		public List<string> GetRoleClothes(GameCharacterTypes pRole)
		{
			return JsonUtility.FromJson<List<string>>(PlayerPrefs.GetString(Prefix + "Clothes_" + pRole, "[]"));
		}

		public void SetRoleClothes(GameCharacterTypes pRole, List<string> pAssetIds)
		{
			PlayerPrefs.SetString(Prefix + "Clothes_" + pRole, JsonUtility.ToJson(pAssetIds));
		}
	}
}
