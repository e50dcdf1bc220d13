// The game's challenge table, re-created in the shape of a Google2u static database (not the original source).
using System.Collections.Generic;

namespace Google2u
{
	/// <summary>
	/// One row per challenge, in challenge-id order: rowIds, rowNames and Rows share the same index.
	/// rowNames are also the localisation keys of the level names.
	/// </summary>
	public class Challenges
	{
		public enum rowIds
		{
		}

		public string[] rowNames = {
		};

		public List<ChallengesRow> Rows = new List<ChallengesRow>();

		static Challenges instance;

		public static Challenges Instance
		{
			get
			{
				if (instance == null) instance = new Challenges();
				return instance;
			}
		}

		Challenges()
		{
			// Each row: new ChallengesRow(rowName, Id, RaceFormat, SceneName, Gravity, PassTime,
			// PassTime2, PassTime3, LapsRequired, Leaderboard, RogueMode, GhostData,
			// SupressObjectiveUIOnIntro, UIConfig, Theme, Coins, Playlist).
		}

		public ChallengesRow GetRow(rowIds id)
		{
			int i = (int)id;
			return i >= 0 && i < Rows.Count ? Rows[i] : null;
		}
	}
}
