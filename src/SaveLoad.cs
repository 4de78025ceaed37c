using UnityEngine;
using System;
using System.IO;
using System.Threading.Tasks;
using ElriNex;

/// <summary>
/// Local saves under Application.persistentDataPath: the player with the current level and launch
/// count (conf), the server's own account (server conf), and the score lists (tops/, one file per
/// list). Data is serialized with FullSerializer on the calling thread and written to disk in the
/// background, one write after another.
/// </summary>
public class SaveLoad : MonoBehaviour
{
	const string confFile = "conf.json";
	const string serverConfFile = "serverconf.json";
	const string topsFolder = "tops";

	// What the conf file holds.
	class Conf
	{
		public string levelId;
		public int gameStartCount;
		public bool ratingAsked;
		public OurPlayerAccount player;
	}

	private Task lastWrite = Task.FromResult(true);

	static string PathOf(string fileName)
	{
		return Path.Combine(Application.persistentDataPath, fileName);
	}

	/// <summary>
	/// Loads the saved player into Dir.acco, with the saved level and the score lists. False when
	/// there is no save (first launch) or it can't be read.
	/// </summary>
	public bool Load()
	{
		Conf conf = (Conf)Read(typeof(Conf), confFile);
		if(conf == null || conf.player == null)
			return false;

		conf.player.OnDeserialized();
		Dir.acco = conf.player;
		Dir.gm.GameStartCount = conf.gameStartCount;
		Dir.gm.RatingAsked = conf.ratingAsked;

		string topsPath = PathOf(topsFolder);
		if(Directory.Exists(topsPath))
			foreach(string file in Directory.GetFiles(topsPath))
			{
				OurHighScoreList list = (OurHighScoreList)Read(typeof(OurHighScoreList), Path.Combine(topsFolder, Path.GetFileName(file)));
				if(list == null)
					continue;
				for(int i = 0; i < list.Entries.Count; i++)
					if(!(list.Entries[i] is OurWebScore))
						list.Entries[i] = new OurWebScore(list.Entries[i]);
				Dir.hsm.OnListLoaded(list);
			}

		Dir.gm.SetLevel(conf.levelId ?? Dir.gm.levels[0].levelId);
		return true;
	}

	// Saves the player, the current level and the launch count.
	public void SaveConf()
	{
		Conf conf = new Conf();
		conf.levelId = Dir.lev != null ? Dir.lev.levelId : null;
		conf.gameStartCount = Dir.gm.GameStartCount;
		conf.ratingAsked = Dir.gm.RatingAsked;
		conf.player = Dir.acco;
		Write(confFile, Serializations.SerFS(typeof(Conf), conf));
	}

	// Saves the score lists that changed.
	public void SaveTops()
	{
		foreach(OurHighScoreList list in Dir.hsm.RelevantTops)
			if(list.NeedsSave && list.fileName != null)
			{
				Write(Path.Combine(topsFolder, list.fileName), Serializations.SerFS(typeof(OurHighScoreList), list));
				list.NeedsSave = false;
			}
	}

	// The dedicated server keeps its own account in its own file.
	public bool LoadServerConf()
	{
		OurPlayerAccount acco = (OurPlayerAccount)Read(typeof(OurPlayerAccount), serverConfFile);
		if(acco == null)
			return false;
		acco.OnDeserialized();
		Dir.acco = acco;
		return true;
	}

	public void SaveServerConf()
	{
		Write(serverConfFile, Serializations.SerFS(typeof(OurPlayerAccount), Dir.acco));
	}

	public bool IsSaveInProgress()
	{
		return !lastWrite.IsCompleted;
	}

	public void WaitForSaveToFinish()
	{
		lastWrite.Wait();
	}

	object Read(Type type, string fileName)
	{
		string path = PathOf(fileName);
		if(!File.Exists(path))
			return null;
		try
		{
			return Serializations.DesFS(type, File.ReadAllText(path));
		}
		catch(Exception e)
		{
			SLog.e("SaveLoad::Read - reading '" + path + "' failed: " + e.Message);
			return null;
		}
	}

	void Write(string fileName, string data)
	{
		string path = PathOf(fileName);
		lastWrite = lastWrite.ContinueWith(t =>
		{
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, data);
			}
			catch(Exception e)
			{
				SLog.e("SaveLoad::Write - writing '" + path + "' failed: " + e.Message);
			}
		});
	}
}
