using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using StandIns;
using UnityEngine;

namespace TabTale.Zenmenia
{
	/// <summary>Files in the data folder and the analytics events.</summary>
	public class GamePluginManager
	{
		public string GetTexturePersistentDataPath(string pImageName)
		{
			return Path.Combine(Application.persistentDataPath, pImageName);
		}

		public void SaveTextureToPersistentDataPath(Texture2D pTex, string pImageName)
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllBytes(GetTexturePersistentDataPath(pImageName), pTex.EncodeToPNG());
		}

		/// <summary>Reads the image through WWW and hands on its texture, or null when it did not load.</summary>
		public IEnumerator ProcessDownloadImage(string pPath, Action<Texture2D> pCallback)
		{
			WWW tWWW = new WWW("file://" + pPath);
			yield return tWWW;
			pCallback(tWWW.error == null ? tWWW.texture : null);
		}

		public void LogEvent(string pEventName)
		{
			Analytics.LogEvent(pEventName);
		}

		public void SceneBackToMapFlurry(GameSceneID pSceneId, string pInfo)
		{
			LogEvent(pSceneId + "_Back_To_Map" + pInfo);
		}
	}

	/// <summary>Plays the clips named from Resources/Sounds, one audio source a layer.</summary>
	public class GameSoundManager
	{
		private Transform mRoot;
		private Dictionary<SoundLayer, AudioSource> mSources = new Dictionary<SoundLayer, AudioSource>();

		public GameSoundManager(Transform pRoot)
		{
			mRoot = pRoot;
		}

		public void PlaySound(List<string> pSoundNames, SoundLayer pLayer)
		{
			AudioSource tSource;
			if (!mSources.TryGetValue(pLayer, out tSource))
			{
				GameObject tObj = new GameObject("Sound_" + pLayer);
				tObj.transform.SetParent(mRoot, false);
				tSource = mSources[pLayer] = tObj.AddComponent<AudioSource>();
			}
			foreach (string tName in pSoundNames)
			{
				tSource.PlayOneShot(Resources.Load<AudioClip>("Sounds/" + tName));
			}
		}
	}
}
