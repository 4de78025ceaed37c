/*
 * Unit tests of ElriNex parts that need neither engine nor backend: tamper-checked values,
 * high-score lists, local score filters and two serializers. Bump writes a private field by
 * reflection to imitate a change made in memory.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ElriNex;
using Xunit;

public class ElriNexTests
{
	/// <summary>
	/// Type.GetField finds only fields declared on the object's own type. A field of a base class
	/// would give null here, and SetValue would throw.
	/// </summary>
	static void Bump(object o, string field, object value)
	{
		o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);
	}

	[Fact]
	public void AntiXiitValuesDetectTampering()
	{
		AntiXiitInt i = new AntiXiitInt(1234);
		AntiXiitFloat f = new AntiXiitFloat(56.5f);
		Assert.Equal(1234, i.ReadValue());
		Assert.Equal(56.5f, f.ReadValue(), 3);

		// Adds 7 to the AntiXiitInt's private long field "a" (the float's field "b" is a double).
		// After this, ReadValue must throw. The casts require these exact field types.
		Bump(i, "a", 7L + (long) i.GetType().GetField("a", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(i));
		Bump(f, "b", 1.0 + (double) f.GetType().GetField("b", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f));
		Assert.Throws<XiitException>(() => i.ReadValue());
		Assert.Throws<XiitException>(() => f.ReadValue());
		Assert.True(new AntiXiitInt(5, "key").Hacked("other"));
	}

	[Fact]
	public void HighScoreListRanksAndTrims()
	{
		HighScoreList list = new HighScoreList("HEL_alltime2", HighScoreListType.HighScoresList, 3);
		Assert.Equal(0, list.Add("p1", "A", "HEL", 50f));
		Assert.Equal(0, list.Add("p2", "B", "HEL", 80f));
		Assert.Equal(2, list.Add("p3", "C", "HEL", 20f));
		// A repeated player with an equal score is added again, below the existing 50: the list
		// becomes 80, 50, 50, 20 and is trimmed to three. A lower score on a full list returns
		// null.
		Assert.Equal(2, list.Add("p1", "A", "HEL", 50f));
		Assert.Null(list.Add("p4", "D", "HEL", 10f));
		Assert.Equal(3, list.Count);
		Assert.Equal(new float?[] { 80f, 50f, 50f }, new float?[] { list.GetScore(0), list.GetScore(1), list.GetScore(2) });
		Assert.Equal(1, list.GetRank("p1"));
		Assert.Null(list.Add(null, "X", "HEL", 99f));

		HighScoreList ranking = new HighScoreList("LWT", HighScoreListType.RankingList, 0);
		ranking.Add("p1", "A", "HEL", 50f);
		ranking.Add("p2", "B", "HEL", 60f);
		// A ranking list keeps one entry per player: a lower score for p1 is refused, a higher one
		// replaces the old entry and moves to index 0.
		Assert.Null(ranking.Add("p1", "A", "HEL", 40f));
		Assert.Equal(0, ranking.Add("p1", "A", "HEL", 70f));
		Assert.Equal(2, ranking.Count);
		Assert.Equal(70f, ranking.GetBestScore("p1"));
	}

	[Fact]
	public void WebScoresFilterMatchesLocally()
	{
		WebScore s = new WebScore { playerId = "p1", playerName = "A", scoreType = "LCOMP_HEL_2026w50_3", score = 55f, performTime = new DateTime(2026, 12, 10) };
		WebScoresFilter filter = new WebScoresFilter();
		Assert.True(filter.Matches(s));
		filter.AddScoreTypeLikeConstraint("LCOMP_HEL_%");
		filter.AddPlayerIdConstraint("p1");
		filter.minScore = 50f;
		filter.minPTime = new DateTime(2026, 12, 1);
		Assert.True(filter.Matches(s));

		filter.AddExcludedPlayerIdConstraint("p1");
		Assert.False(filter.Matches(s));
		filter.excludedPlayerIds = null;
		filter.maxScore = 54f;
		Assert.False(filter.Matches(s));
		filter.maxScore = null;
		// "COMP_%" does not match "LCOMP_…", so the pattern is anchored at the start of the type.
		filter.scoreTypesLike = new List<string> { "COMP_%" };
		Assert.False(filter.Matches(s));
	}

	class Saved
	{
		public string name;
		public Dictionary<string, object> data;
		[FullSerializer.fsProperty] int secret;
		[NonSerialized] public int transient;
		public AntiXiitInt coins;

		public int Secret { get { return secret; } set { secret = value; } }
	}

	[Fact]
	public void SerializationsRoundTrip()
	{
		Dictionary<string, object> data = new Dictionary<string, object> {
			{ "n", 3 }, { "f", 1.5 }, { "s", "ä" }, { "l", new List<object> { 1, "x" } }, { "d", new Dictionary<string, object> { { "k", true } } }
		};
		string json = Serializations.SerMJ(data);
		Assert.DoesNotContain("ä", json);
		Dictionary<string, object> back = (Dictionary<string, object>) Serializations.DesMJ(json);
		// Whole numbers come back as long and decimals as double, in nested lists and dictionaries
		// too.
		Assert.Equal(3L, back["n"]);
		Assert.Equal(1.5, back["f"]);
		Assert.Equal("ä", back["s"]);
		Assert.Equal(new List<object> { 1L, "x" }, back["l"]);
		Assert.Equal(true, ((Dictionary<string, object>) back["d"])["k"]);

		Saved saved = new Saved { name = "Guest 1", data = data, Secret = 77, transient = 5, coins = new AntiXiitInt(250) };
		Saved loaded = (Saved) Serializations.DesFS(typeof(Saved), Serializations.SerFS(typeof(Saved), saved));
		Assert.Equal("Guest 1", loaded.name);
		Assert.Equal(77, loaded.Secret);
		// NonSerialized fields are skipped and read back at their default.
		Assert.Equal(0, loaded.transient);
		Assert.Equal(250, loaded.coins.ReadValue());
		Assert.Equal(new List<object> { 1L, "x" }, loaded.data["l"]);
	}
}
