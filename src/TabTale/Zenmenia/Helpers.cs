using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TabTale.Zenmenia
{
	public static class CCTool
	{
		/// <summary>A time stamp for file names, to the millisecond.</summary>
		public static string GetTime()
		{
			return DateTime.Now.ToString("yyyyMMddHHmmssfff");
		}
	}

	public static class CCCollider
	{
		/// <summary>The components T on the colliders under a screen point, nearest first.</summary>
		public static List<T> GetComponents<T>(Camera pCamera, Vector3 pScreenPos)
		{
			return Physics.RaycastAll(pCamera.ScreenPointToRay(pScreenPos))
				.Select(hit => hit.transform.GetComponent<T>())
				.Where(item => item != null).ToList();
		}
	}

	public static class GameExtensions
	{
		public static IEnumerable<Transform> GetChildren(this Transform pTrans)
		{
			return pTrans.Cast<Transform>();
		}

		public static T GetRandomItem<T>(this List<T> pList)
		{
			return pList.Count == 0 ? default(T) : pList[UnityEngine.Random.Range(0, pList.Count)];
		}
	}

	/// <summary>Tells what game item a collider belongs to.</summary>
	public class GameItemIDColliderObject : MonoBehaviour
	{
		public GameItemID m_GameItemID;
	}

	/// <summary>The hint shown while the diaper waits to be dragged off.</summary>
	public class GameDressupCommonLogicTip : MonoBehaviour
	{
		public GameObject tip;

		public void showTip()
		{
			tip.SetActive(true);
		}

		public void hideTip()
		{
			tip.SetActive(false);
		}
	}
}
