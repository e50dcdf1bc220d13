/*
 * Holds one row of challenge settings that is built from raw cell strings and can read its fields
 * back out as text. The constructor converts each column with the invariant culture. A cell that
 * fails to convert is logged, and its field keeps the type's default value instead of throwing.
 * GetStringDataByIndex and GetStringData map a column position or a column name to the same
 * sixteen fields. ToString joins all the fields into one line for debug output.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Google2u
{
	[Serializable]
	public class ChallengesRow : IGoogle2uRow
	{
		public int _Id;

		public int _RaceFormat;

		public string _SceneName;

		public float _Gravity;

		public float _PassTime;

		public float _PassTime2;

		public float _PassTime3;

		public int _LapsRequired;

		public int _Leaderboard;

		public int _RogueMode;

		/// <summary>
		/// Filled from one cell that is split on '|'. Empty pieces are dropped and each remaining
		/// piece is trimmed.
		/// </summary>
		public List<string> _GhostData;

		public bool _SupressObjectiveUIOnIntro;

		public int _UIConfig;

		public string _Theme;

		public int _Coins;

		/// <summary>
		/// Filled from one cell that is split on ','. A piece that is not an integer is stored as
		/// 0.
		/// </summary>
		public List<int> _Playlist;

		/// <summary>
		/// This count matches the column positions 0 to 15 that GetStringDataByIndex handles.
		/// </summary>
		public int Length => 16;

		/// <summary>
		/// Reads by column position. An index outside 0 to 15 gives an empty string.
		/// </summary>
		public string this[int i] => GetStringDataByIndex(i);

		/// <summary>
		/// The arguments are raw cell text in column order. Both lists are created first so that
		/// the split loops further down can add to them.
		/// </summary>
		public ChallengesRow(string __GOOGLEFU_ID, string __Id, string __RaceFormat, string __SceneName, string __Gravity, string __PassTime, string __PassTime2, string __PassTime3, string __LapsRequired, string __Leaderboard, string __RogueMode, string __GhostData, string __SupressObjectiveUIOnIntro, string __UIConfig, string __Theme, string __Coins, string __Playlist)
		{
			_GhostData = new List<string>();
			_Playlist = new List<int>();
			// The invariant culture makes the result the same on every device locale.
			if (int.TryParse(__Id, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id))
			{
				_Id = id;
			}
			else
			{
				Debug.LogError("Failed To Convert _Id string: " + __Id + " to int");
			}
			if (int.TryParse(__RaceFormat, NumberStyles.Integer, CultureInfo.InvariantCulture, out var raceFormat))
			{
				_RaceFormat = raceFormat;
			}
			else
			{
				Debug.LogError("Failed To Convert _RaceFormat string: " + __RaceFormat + " to int");
			}
			// Text columns are only trimmed and are not checked, so an empty cell gives an empty
			// string.
			_SceneName = __SceneName.Trim();
			// NumberStyles.Float accepts a sign, a decimal point and an exponent, as in "-9.81" or
			// "1e2". A comma decimal such as "1,5" fails, which logs an error and leaves 0.
			if (float.TryParse(__Gravity, NumberStyles.Float, CultureInfo.InvariantCulture, out var gravity))
			{
				_Gravity = gravity;
			}
			else
			{
				Debug.LogError("Failed To Convert _Gravity string: " + __Gravity + " to float");
			}
			if (float.TryParse(__PassTime, NumberStyles.Float, CultureInfo.InvariantCulture, out var passTime))
			{
				_PassTime = passTime;
			}
			else
			{
				Debug.LogError("Failed To Convert _PassTime string: " + __PassTime + " to float");
			}
			if (float.TryParse(__PassTime2, NumberStyles.Float, CultureInfo.InvariantCulture, out var passTime2))
			{
				_PassTime2 = passTime2;
			}
			else
			{
				Debug.LogError("Failed To Convert _PassTime2 string: " + __PassTime2 + " to float");
			}
			if (float.TryParse(__PassTime3, NumberStyles.Float, CultureInfo.InvariantCulture, out var passTime3))
			{
				_PassTime3 = passTime3;
			}
			else
			{
				Debug.LogError("Failed To Convert _PassTime3 string: " + __PassTime3 + " to float");
			}
			if (int.TryParse(__LapsRequired, NumberStyles.Integer, CultureInfo.InvariantCulture, out var lapsRequired))
			{
				_LapsRequired = lapsRequired;
			}
			else
			{
				Debug.LogError("Failed To Convert _LapsRequired string: " + __LapsRequired + " to int");
			}
			if (int.TryParse(__Leaderboard, NumberStyles.Integer, CultureInfo.InvariantCulture, out var leaderboard))
			{
				_Leaderboard = leaderboard;
			}
			else
			{
				Debug.LogError("Failed To Convert _Leaderboard string: " + __Leaderboard + " to int");
			}
			if (int.TryParse(__RogueMode, NumberStyles.Integer, CultureInfo.InvariantCulture, out var rogueMode))
			{
				_RogueMode = rogueMode;
			}
			else
			{
				Debug.LogError("Failed To Convert _RogueMode string: " + __RogueMode + " to int");
			}
			// Example: " a | |b " splits into " a ", " " and "b ", which trim to "a", "" and "b".
			// Whitespace-only pieces are not removed and end up as empty strings.
			string[] ghostEntries = __GhostData.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < ghostEntries.Length; i++)
			{
				_GhostData.Add(ghostEntries[i].Trim());
			}
			// Only "true" or "false" text is accepted, in any letter case. Values such as "1", "0"
			// or an empty cell log an error and leave false.
			if (bool.TryParse(__SupressObjectiveUIOnIntro, out var suppressObjectiveUI))
			{
				_SupressObjectiveUIOnIntro = suppressObjectiveUI;
			}
			else
			{
				Debug.LogError("Failed To Convert _SupressObjectiveUIOnIntro string: " + __SupressObjectiveUIOnIntro + " to bool");
			}
			if (int.TryParse(__UIConfig, NumberStyles.Integer, CultureInfo.InvariantCulture, out var uiConfig))
			{
				_UIConfig = uiConfig;
			}
			else
			{
				Debug.LogError("Failed To Convert _UIConfig string: " + __UIConfig + " to int");
			}
			_Theme = __Theme.Trim();
			if (int.TryParse(__Coins, NumberStyles.Integer, CultureInfo.InvariantCulture, out var coins))
			{
				_Coins = coins;
			}
			else
			{
				Debug.LogError("Failed To Convert _Coins string: " + __Coins + " to int");
			}
			int playlistEntry;
			// Example: "3,,x,7" gives [3, 0, 7]. The empty piece is dropped, "x" is stored as 0,
			// and the list keeps one entry for each non-empty piece.
			foreach (string entry in __Playlist.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
			{
				if (int.TryParse(entry, NumberStyles.Integer, CultureInfo.InvariantCulture, out playlistEntry))
				{
					_Playlist.Add(playlistEntry);
					continue;
				}
				_Playlist.Add(0);
				Debug.LogError("Failed To Convert _Playlist string: " + entry + " to int");
			}
		}

		/// <summary>
		/// Returns the field at the given column position as text, in the same order as the
		/// constructor's arguments after the first one. Any other index returns an empty string.
		/// </summary>
		public string GetStringDataByIndex(int index)
		{
			string result = string.Empty;
			switch (index)
			{
			case 0:
				result = _Id.ToString();
				break;
			case 1:
				result = _RaceFormat.ToString();
				break;
			case 2:
				result = _SceneName.ToString();
				break;
			case 3:
				// ToString without a culture argument formats the number with the current culture,
				// not the invariant culture used for parsing.
				result = _Gravity.ToString();
				break;
			case 4:
				result = _PassTime.ToString();
				break;
			case 5:
				result = _PassTime2.ToString();
				break;
			case 6:
				result = _PassTime3.ToString();
				break;
			case 7:
				result = _LapsRequired.ToString();
				break;
			case 8:
				result = _Leaderboard.ToString();
				break;
			case 9:
				result = _RogueMode.ToString();
				break;
			case 10:
				result = _GhostData.ToString();
				break;
			case 11:
				result = _SupressObjectiveUIOnIntro.ToString();
				break;
			case 12:
				result = _UIConfig.ToString();
				break;
			case 13:
				result = _Theme.ToString();
				break;
			case 14:
				result = _Coins.ToString();
				break;
			case 15:
				result = _Playlist.ToString();
				break;
			}
			return result;
		}

		/// <summary>
		/// Does the same lookup keyed by column name. Names are case-sensitive, and a null or
		/// unknown name returns an empty string.
		/// </summary>
		public string GetStringData(string colID)
		{
			string result = string.Empty;
			if (colID != null)
			{
				switch (colID)
				{
				case "Id":
					result = _Id.ToString();
					break;
				case "RaceFormat":
					result = _RaceFormat.ToString();
					break;
				case "SceneName":
					result = _SceneName.ToString();
					break;
				case "Gravity":
					result = _Gravity.ToString();
					break;
				case "PassTime":
					result = _PassTime.ToString();
					break;
				case "PassTime2":
					result = _PassTime2.ToString();
					break;
				case "PassTime3":
					result = _PassTime3.ToString();
					break;
				case "LapsRequired":
					result = _LapsRequired.ToString();
					break;
				case "Leaderboard":
					result = _Leaderboard.ToString();
					break;
				case "RogueMode":
					result = _RogueMode.ToString();
					break;
				case "GhostData":
					result = _GhostData.ToString();
					break;
				case "SupressObjectiveUIOnIntro":
					result = _SupressObjectiveUIOnIntro.ToString();
					break;
				case "UIConfig":
					result = _UIConfig.ToString();
					break;
				case "Theme":
					result = _Theme.ToString();
					break;
				case "Coins":
					result = _Coins.ToString();
					break;
				case "Playlist":
					result = _Playlist.ToString();
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Writes one "{Name : value} " pair per field, and numbers use the current culture.
		/// </summary>
		public override string ToString()
		{
			string text = string.Empty;
			text = text + "{Id : " + _Id + "} ";
			text = text + "{RaceFormat : " + _RaceFormat + "} ";
			text = text + "{SceneName : " + _SceneName + "} ";
			text = text + "{Gravity : " + _Gravity + "} ";
			text = text + "{PassTime : " + _PassTime + "} ";
			text = text + "{PassTime2 : " + _PassTime2 + "} ";
			text = text + "{PassTime3 : " + _PassTime3 + "} ";
			text = text + "{LapsRequired : " + _LapsRequired + "} ";
			text = text + "{Leaderboard : " + _Leaderboard + "} ";
			text = text + "{RogueMode : " + _RogueMode + "} ";
			text = text + "{GhostData : " + _GhostData + "} ";
			text = text + "{SupressObjectiveUIOnIntro : " + _SupressObjectiveUIOnIntro + "} ";
			text = text + "{UIConfig : " + _UIConfig + "} ";
			text = text + "{Theme : " + _Theme + "} ";
			text = text + "{Coins : " + _Coins + "} ";
			return text + "{Playlist : " + _Playlist + "} ";
		}
	}
}
