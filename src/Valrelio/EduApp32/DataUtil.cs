using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Valrelio.EduApp32
{
	/// <summary>
	/// Titles of saved layouts. A title is at most 15 characters and holds no comma, the same
	/// rules the save and rename screens apply to what the player types.
	/// </summary>
	public static class DataUtil
	{
		public const int TITLE_MAX_LENGTH = 15;

		/// <summary>
		/// The number after Define.defaultUserTitle_* for a new layout: one more than the highest
		/// such number among the saved titles (in any of the three languages), 1 when there is
		/// none. So a new default title never repeats a saved one, even after deletes.
		/// </summary>
		public static int getDefaultUserTitleNumber()
		{
			int highest = 0;
			foreach (string title in getSavedUserTitles())
			{
				int number = getDefaultTitleNumber(title);
				if (number > highest)
				{
					highest = number;
				}
			}
			return highest + 1;
		}

		/// <summary>
		/// The title of a copy of a layout titled `title`: the title with " (n)" after it, n the
		/// lowest number from 2 that no saved title uses yet. A title that already ends in such a
		/// number is counted on from its stem ("Layout1 (2)" gives "Layout1 (3)"). The stem is cut
		/// so that the whole stays within 15 characters; commas are removed.
		/// </summary>
		public static string getCopyUserTitle(string title)
		{
			string stem = removeCopyNumber(cleanTitle(title));
			List<string> savedTitles = getSavedUserTitles();
			string copyTitle = null;
			for (int n = 2; n < 1000; n++)
			{
				copyTitle = fitTitle(stem, " (" + n + ")");
				if (!savedTitles.Contains(copyTitle))
				{
					break;
				}
			}
			return copyTitle;
		}

		static string cleanTitle(string title)
		{
			if (title == null)
			{
				return string.Empty;
			}
			title = title.Replace(",", string.Empty);
			if (title.Length > TITLE_MAX_LENGTH)
			{
				title = title.Substring(0, TITLE_MAX_LENGTH);
			}
			return title;
		}

		static string removeCopyNumber(string title)
		{
			// "<stem> (<digits>)"
			if (title.EndsWith(")"))
			{
				int open = title.LastIndexOf(" (", StringComparison.Ordinal);
				if (open >= 0 && isDigits(title.Substring(open + 2, title.Length - open - 3)))
				{
					return title.Substring(0, open);
				}
			}
			return title;
		}

		static string fitTitle(string stem, string suffix)
		{
			int room = TITLE_MAX_LENGTH - suffix.Length;
			if (stem.Length > room)
			{
				stem = stem.Substring(0, room);
			}
			return (stem.TrimEnd() + suffix).Trim();
		}

		/// <summary>
		/// The number of a default title ("Layout12" is 12), 0 for any other title.
		/// </summary>
		static int getDefaultTitleNumber(string title)
		{
			string[] prefixes = { Define.defaultUserTitle_ja, Define.defaultUserTitle_en, Define.defaultUserTitle_zh_TW };
			foreach (string prefix in prefixes)
			{
				if (title.StartsWith(prefix, StringComparison.Ordinal))
				{
					string rest = title.Substring(prefix.Length);
					int number;
					if (isDigits(rest) && int.TryParse(rest, out number))
					{
						return number;
					}
				}
			}
			return 0;
		}

		static bool isDigits(string s)
		{
			if (s.Length == 0)
			{
				return false;
			}
			foreach (char c in s)
			{
				if (c < '0' || c > '9')
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The titles in the saves' .metadata files; unreadable files are skipped.
		/// </summary>
		static List<string> getSavedUserTitles()
		{
			List<string> titles = new List<string>();
			foreach (string path in Directory.GetFiles(Define.path_save_data_dir, "*.metadata", SearchOption.TopDirectoryOnly))
			{
				try
				{
					WorldMeta meta = JsonUtility.FromJson<WorldMeta>(File.ReadAllText(path, Encoding.UTF8));
					if (meta != null && meta.user_title != null)
					{
						titles.Add(meta.user_title);
					}
				}
				catch (Exception e)
				{
					MyDebug.Log("DataUtil|skipped " + path + ": " + e.Message);
				}
			}
			return titles;
		}
	}
}
