/*
 * Tests how DataUtil numbers new default save titles and names copies, by writing save metadata
 * files to disk and reading back the titles DataUtil picks.
 */
using System.IO;
using System.Text;
using UnityEngine;
using Valrelio.EduApp32;
using Xunit;

namespace EduApp32.Tests
{
	/// <summary>
	/// Save titles: DataUtil, as UIScript's save menu and TitleScript's copy use them.
	/// </summary>
	public class DataUtilTests : TestHost
	{
		/// <summary>
		/// Each test gets an empty data folder as the engine's persistent data path before any
		/// metadata is written.
		/// </summary>
		public DataUtilTests()
		{
			Directory.CreateDirectory(Data);
			EngineHost.PersistentDataPath = Data;
		}

		/// <summary>
		/// A save's metadata as GameController.saveWorld writes it.
		/// </summary>
		static void SaveMeta(string worldId, string title)
		{
			WorldMeta meta = new WorldMeta(worldId, 5, title);
			File.WriteAllText(Define.path_save_data_dir + worldId + ".metadata", JsonUtility.ToJson(meta), Encoding.UTF8);
		}

		[Fact]
		public void NewLayoutTitleNumberFollowsTheHighestDefaultTitle()
		{
			// With no saves, numbering starts at 1.
			Assert.Equal(1, DataUtil.getDefaultUserTitleNumber());

			SaveMeta("20240101000000001", Define.defaultUserTitle_en + "1");
			SaveMeta("20240101000000002", Define.defaultUserTitle_ja + "7");
			SaveMeta("20240101000000003", "My line 99");
			SaveMeta("20240101000000004", Define.defaultUserTitle_en + "3 (2)");
			// Only plain default titles in either language count, so the highest, 7, gives 8.
			Assert.Equal(8, DataUtil.getDefaultUserTitleNumber());
		}

		[Fact]
		public void CopyTitleIsNewShortAndWithoutCommas()
		{
			SaveMeta("20240101000000001", "Layout1");
			Assert.Equal("Layout1 (2)", DataUtil.getCopyUserTitle("Layout1"));

			SaveMeta("20240101000000002", "Layout1 (2)");
			// The next free copy number is used, and copying a copy strips its suffix first.
			Assert.Equal("Layout1 (3)", DataUtil.getCopyUserTitle("Layout1"));
			Assert.Equal("Layout1 (3)", DataUtil.getCopyUserTitle("Layout1 (2)"));

			string longCopy = DataUtil.getCopyUserTitle("ABCDEFGHIJKLMNO");
			// The base is cut so the copy title fits 15 characters: 11 letters plus " (2)".
			Assert.Equal("ABCDEFGHIJK (2)", longCopy);
			Assert.Equal(15, longCopy.Length);
			Assert.Equal("Myline (2)", DataUtil.getCopyUserTitle("My,line"));
			Assert.Equal("(2)", DataUtil.getCopyUserTitle(null));
		}
	}
}
