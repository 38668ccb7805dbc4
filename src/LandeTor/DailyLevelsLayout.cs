using System.Collections.Generic;
using UnityEngine;

namespace LandeTor
{
	/// <summary>
	/// Builds the daily challenge tiles in a row, DAILY_WIDTH apart, later pages to the left.
	/// Page 0 is the "tomorrow" tile, pages 1 onwards are the days from today backwards, and the
	/// last page, when there are days, is the time-travel tile. The returned list holds the days
	/// first, then the time-travel tile, then the tomorrow tile, so the tile on page p is list entry
	/// p - 1 and the tomorrow tile is the last entry.
	/// </summary>
	public class DailyLevelsLayout
	{
		public const float DAILY_WIDTH = 700f;

		private GameObject _prefab;
		private Transform _parent;
		private Photobooth _photobooth;
		private Camera _camera;

		public void Init(AbstractLevelList levelList, GameObject prefab, Transform parent, Photobooth photobooth)
		{
			_prefab = prefab;
			_parent = parent;
			_photobooth = photobooth;

			AllRendering rendering = Object.FindObjectOfType<AllRendering>();
			_camera = rendering != null ? rendering.MenuCamera : null;
		}

		public List<DailyLevel> CreateLevels(MonoBehaviour requester, LevelInfo[] levelInfos, bool addTomorrow)
		{
			List<DailyLevel> levels = new List<DailyLevel>();

			AddDays(levels, requester, levelInfos);

			if (levels.Count > 0)
			{
				DailyLevel timeTravel = CreateTile("TimeTravel");
				timeTravel.InitTimeTravel(levels.Count + 1);
				levels.Add(timeTravel);
			}

			if (addTomorrow)
			{
				DailyLevel tomorrow = CreateTile("Tomorrow");
				tomorrow.InitTomorrow(0);
				levels.Add(tomorrow);
			}

			PlaceAll(levels);
			return levels;
		}

		/// <summary>
		/// Adds older days after the ones already shown and moves the time-travel tile behind them.
		/// When no older day comes back, the time-travel tile is removed.
		/// </summary>
		public List<DailyLevel> AddLevels(List<DailyLevel> levels, MonoBehaviour requester, LevelInfo[] levelInfos)
		{
			List<DailyLevel> days = new List<DailyLevel>();
			DailyLevel timeTravel = null;
			DailyLevel tomorrow = null;

			for (int i = 0; i < levels.Count; i++)
			{
				if (levels[i].TimeTravel)
				{
					timeTravel = levels[i];
				}
				else if (levels[i].Tomorrow)
				{
					tomorrow = levels[i];
				}
				else
				{
					days.Add(levels[i]);
				}
			}

			int before = days.Count;
			AddDays(days, requester, levelInfos);

			if (timeTravel != null)
			{
				if (days.Count == before)
				{
					Object.Destroy(timeTravel.gameObject);
				}
				else
				{
					timeTravel.SetPage(days.Count + 1);
					days.Add(timeTravel);
				}
			}

			if (tomorrow != null)
			{
				days.Add(tomorrow);
			}

			PlaceAll(days);
			return days;
		}

		private void AddDays(List<DailyLevel> days, MonoBehaviour requester, LevelInfo[] levelInfos)
		{
			if (levelInfos == null)
			{
				return;
			}

			for (int i = 0; i < levelInfos.Length; i++)
			{
				if (levelInfos[i] == null)
				{
					continue;
				}

				DailyLevel level = CreateTile("Day " + (days.Count + 1));
				level.InitDay(days.Count + 1, levelInfos[i], _camera, _photobooth, requester);
				days.Add(level);
			}
		}

		private DailyLevel CreateTile(string name)
		{
			GameObject go = _prefab != null ? Object.Instantiate(_prefab) : new GameObject();
			go.name = name;
			go.SetActive(true);
			go.transform.SetParent(_parent, false);
			go.transform.localScale = Vector3.one;

			DailyLevel level = go.GetComponent<DailyLevel>();
			if (level == null)
			{
				level = go.AddComponent<DailyLevel>();
			}

			if (go.GetComponent<Collider2D>() == null)
			{
				BoxCollider2D box = go.AddComponent<BoxCollider2D>();
				box.size = new Vector2(DAILY_WIDTH * 0.9f, DAILY_WIDTH * 0.9f);
			}

			return level;
		}

		private void PlaceAll(List<DailyLevel> levels)
		{
			for (int i = 0; i < levels.Count; i++)
			{
				Transform t = levels[i].transform;
				t.localPosition = new Vector3(-levels[i].Page * DAILY_WIDTH, 0f, 0f);
			}
		}
	}
}
