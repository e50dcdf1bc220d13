// The game's challenge table, re-created in the shape of a Google2u static database (not the original source).
// One row per challenge in id order (rowIds, rowNames and Rows share the index); rowNames are also
// the string keys of the level names. Chapters (see StoryManager.ChapterBounds): Tutorial 0-5,
// Intro 6-16, Expansion 17-38 (rogue rows 27, 29, 32, 33, 37; 29, 32, 33 and 37 have RogueMode 1-4:
// playable once hack quiz BinaryUIController.Mode RogueMode + 3 is solved), Quarantine 39,
// SystemFailure 40, Epilogue 41. Row 10 has leaderboard 0. Scene names are "Level_<id>".
using System.Collections.Generic;

namespace Google2u
{
	public class Challenges
	{
		/// <summary>
		/// GetRow uses an id's position, 0 to 41, as the index into Rows. A new id must be appended
		/// at the end, with its row added at the same position in the constructor and its name at
		/// the same position in rowNames.
		/// </summary>
		public enum rowIds
		{
			Challenge_00,
			Challenge_01,
			Challenge_02,
			Challenge_03,
			Challenge_04,
			Challenge_05,
			Challenge_06,
			Challenge_07,
			Challenge_08,
			Challenge_09,
			Challenge_10,
			Challenge_11,
			Challenge_12,
			Challenge_13,
			Challenge_14,
			Challenge_15,
			Challenge_16,
			Challenge_17,
			Challenge_18,
			Challenge_19,
			Challenge_20,
			Challenge_21,
			Challenge_22,
			Challenge_23,
			Challenge_24,
			Challenge_25,
			Challenge_26,
			Challenge_27,
			Challenge_28,
			Challenge_29,
			Challenge_30,
			Challenge_31,
			Challenge_32,
			Challenge_33,
			Challenge_34,
			Challenge_35,
			Challenge_36,
			Challenge_37,
			Challenge_38,
			Challenge_39,
			Challenge_40,
			Challenge_41
		}

		/// <summary>
		/// Each name spells the rowIds member at the same index. The second argument of each row
		/// repeats that index as a string, so all three must move together.
		/// </summary>
		public string[] rowNames = {
			"Challenge_00",
			"Challenge_01",
			"Challenge_02",
			"Challenge_03",
			"Challenge_04",
			"Challenge_05",
			"Challenge_06",
			"Challenge_07",
			"Challenge_08",
			"Challenge_09",
			"Challenge_10",
			"Challenge_11",
			"Challenge_12",
			"Challenge_13",
			"Challenge_14",
			"Challenge_15",
			"Challenge_16",
			"Challenge_17",
			"Challenge_18",
			"Challenge_19",
			"Challenge_20",
			"Challenge_21",
			"Challenge_22",
			"Challenge_23",
			"Challenge_24",
			"Challenge_25",
			"Challenge_26",
			"Challenge_27",
			"Challenge_28",
			"Challenge_29",
			"Challenge_30",
			"Challenge_31",
			"Challenge_32",
			"Challenge_33",
			"Challenge_34",
			"Challenge_35",
			"Challenge_36",
			"Challenge_37",
			"Challenge_38",
			"Challenge_39",
			"Challenge_40",
			"Challenge_41"
		};

		/// <summary>
		/// The constructor fills this list with one row per id, so it holds 42 rows once Instance
		/// has returned.
		/// </summary>
		public List<ChallengesRow> Rows = new List<ChallengesRow>();

		static Challenges instance;

		public static Challenges Instance
		{
			get
			{
				// The table is built on first access and kept in the static field. The constructor
				// is private, so every caller shares this one table.
				if (instance == null) instance = new Challenges();
				return instance;
			}
		}

		// Columns: row name, Id, RaceFormat, SceneName, Gravity, PassTime, PassTime2, PassTime3,
		// LapsRequired, Leaderboard, RogueMode, GhostData, SupressObjectiveUIOnIntro, UIConfig, Theme,
		// Coins, Playlist.
		Challenges()
		{
			// Gravity, UIConfig and Playlist are 0 in every row. Row 0 alone has race format 3,
			// and it is the only row with 0 coins; the others have 10 or 50.
			Rows.Add(new ChallengesRow("Challenge_00", "0", "3", "Level_0", "0", "0", "0", "0", "1", "-1", "-1", "", "False", "0", "tut", "0", "0"));
			Rows.Add(new ChallengesRow("Challenge_01", "1", "0", "Level_1", "0", "40", "30", "22", "0", "-1", "-1", "", "False", "0", "tut", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_02", "2", "1", "Level_2", "0", "40", "30", "22", "1", "-1", "-1", "", "False", "0", "tut", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_03", "3", "7", "Level_3", "0", "0", "0", "0", "3", "-1", "-1", "", "False", "0", "tut", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_04", "4", "2", "Level_4", "0", "40", "0", "0", "2", "-1", "-1", "", "False", "0", "tut", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_05", "5", "5", "Level_5", "0", "0", "0", "0", "1", "-1", "-1", "", "False", "0", "tut", "10", "0"));
			// From row 6 to row 37 RaceFormat runs through the cycle 0, 1, 7, 2, 4, 6, 8, 5, with
			// rows 6 to 8 taking its last three. In every row of the table each format keeps the
			// same pass times and laps: 0 gives 40/30/22 and 0 laps, 1 gives 40/30/22 and 1, 2
			// gives 40/0/0 and 2, 4 gives 90/0/0 and 1, 5 gives 0/0/0 and 1, 6 gives 150/120/90
			// and 3, 7 gives 0/0/0 and 3, 8 gives 40/30/22 and 1.
			Rows.Add(new ChallengesRow("Challenge_06", "6", "6", "Level_6", "0", "150", "120", "90", "3", "-1", "-1", "", "False", "0", "_default", "10", "0"));
			// GhostData is empty except in the format-8 rows 7, 15, 23 and 31, each of which names
			// Ghost_ followed by its own id.
			Rows.Add(new ChallengesRow("Challenge_07", "7", "8", "Level_7", "0", "40", "30", "22", "1", "-1", "-1", "Ghost_7", "False", "0", "_default", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_08", "8", "5", "Level_8", "0", "0", "0", "0", "1", "-1", "-1", "", "False", "0", "_default", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_09", "9", "0", "Level_9", "0", "40", "30", "22", "0", "-1", "-1", "", "False", "0", "_default", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_10", "10", "1", "Level_10", "0", "40", "30", "22", "1", "0", "-1", "", "False", "0", "_default", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_11", "11", "7", "Level_11", "0", "0", "0", "0", "3", "-1", "-1", "", "False", "0", "_default", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_12", "12", "2", "Level_12", "0", "40", "0", "0", "2", "-1", "-1", "", "False", "0", "_default", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_13", "13", "4", "Level_13", "0", "90", "0", "0", "1", "-1", "-1", "", "False", "0", "_default", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_14", "14", "6", "Level_14", "0", "150", "120", "90", "3", "-1", "-1", "", "False", "0", "_default", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_15", "15", "8", "Level_15", "0", "40", "30", "22", "1", "-1", "-1", "Ghost_15", "False", "0", "_default", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_16", "16", "5", "Level_16", "0", "0", "0", "0", "1", "-1", "-1", "", "False", "0", "_default", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_17", "17", "0", "Level_17", "0", "40", "30", "22", "0", "-1", "-1", "", "False", "0", "amber", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_18", "18", "1", "Level_18", "0", "40", "30", "22", "1", "-1", "-1", "", "False", "0", "amber", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_19", "19", "7", "Level_19", "0", "0", "0", "0", "3", "-1", "-1", "", "False", "0", "amber", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_20", "20", "2", "Level_20", "0", "40", "0", "0", "2", "-1", "-1", "", "False", "0", "amber", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_21", "21", "4", "Level_21", "0", "90", "0", "0", "1", "-1", "-1", "", "False", "0", "amber", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_22", "22", "6", "Level_22", "0", "150", "120", "90", "3", "-1", "-1", "", "False", "0", "amber", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_23", "23", "8", "Level_23", "0", "40", "30", "22", "1", "-1", "-1", "Ghost_23", "False", "0", "amber", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_24", "24", "5", "Level_24", "0", "0", "0", "0", "1", "-1", "-1", "", "False", "0", "amber", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_25", "25", "0", "Level_25", "0", "40", "30", "22", "0", "-1", "-1", "", "False", "0", "amber", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_26", "26", "1", "Level_26", "0", "40", "30", "22", "1", "-1", "-1", "", "False", "0", "amber", "10", "0"));
			// Coins is 50 exactly on the five rows whose RogueMode is 0 or more (27, 29, 32, 33,
			// 37); every other row has 10, except row 0.
			Rows.Add(new ChallengesRow("Challenge_27", "27", "7", "Level_27", "0", "0", "0", "0", "3", "-1", "0", "", "False", "0", "amber", "50", "0"));
			Rows.Add(new ChallengesRow("Challenge_28", "28", "2", "Level_28", "0", "40", "0", "0", "2", "-1", "-1", "", "False", "0", "amber", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_29", "29", "4", "Level_29", "0", "90", "0", "0", "1", "-1", "1", "", "False", "0", "amber", "50", "0"));
			Rows.Add(new ChallengesRow("Challenge_30", "30", "6", "Level_30", "0", "150", "120", "90", "3", "-1", "-1", "", "False", "0", "amber", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_31", "31", "8", "Level_31", "0", "40", "30", "22", "1", "-1", "-1", "Ghost_31", "False", "0", "amber", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_32", "32", "5", "Level_32", "0", "0", "0", "0", "1", "-1", "2", "", "False", "0", "amber", "50", "0"));
			Rows.Add(new ChallengesRow("Challenge_33", "33", "0", "Level_33", "0", "40", "30", "22", "0", "-1", "3", "", "False", "0", "amber", "50", "0"));
			Rows.Add(new ChallengesRow("Challenge_34", "34", "1", "Level_34", "0", "40", "30", "22", "1", "-1", "-1", "", "False", "0", "amber", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_35", "35", "7", "Level_35", "0", "0", "0", "0", "3", "-1", "-1", "", "False", "0", "amber", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_36", "36", "2", "Level_36", "0", "40", "0", "0", "2", "-1", "-1", "", "False", "0", "amber", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_37", "37", "4", "Level_37", "0", "90", "0", "0", "1", "-1", "4", "", "False", "0", "amber", "50", "0"));
			// SupressObjectiveUIOnIntro is "True" only in rows 38 and 40, the two rows with
			// RaceFormat 9; their pass times are all 0 and they have 1 lap.
			Rows.Add(new ChallengesRow("Challenge_38", "38", "9", "Level_38", "0", "0", "0", "0", "1", "-1", "-1", "", "True", "0", "amber", "10", "0"));
			// Theme is tut for rows 0 to 5, _default for 6 to 16 and 41, amber for 17 to 38,
			// magenta for 39 and lime for 40.
			Rows.Add(new ChallengesRow("Challenge_39", "39", "5", "Level_39", "0", "0", "0", "0", "1", "-1", "-1", "", "False", "0", "magenta", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_40", "40", "9", "Level_40", "0", "0", "0", "0", "1", "-1", "-1", "", "True", "0", "lime", "10", "0"));
			Rows.Add(new ChallengesRow("Challenge_41", "41", "0", "Level_41", "0", "40", "30", "22", "0", "-1", "-1", "", "False", "0", "_default", "10", "0"));
		}

		/// <summary>
		/// Because an enum cast accepts any int, ids such as (rowIds)42 or (rowIds)(-1) can reach
		/// this method; they get null instead of an exception.
		/// </summary>
		public ChallengesRow GetRow(rowIds id)
		{
			int i = (int)id;
			return i >= 0 && i < Rows.Count ? Rows[i] : null;
		}
	}
}
