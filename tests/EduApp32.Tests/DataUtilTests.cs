using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.Purchasing;
using Valrelio.EduApp32;
using Xunit;

namespace EduApp32.Tests
{
	/// <summary>
	/// Save titles (DataUtil, as UIScript's save menu and TitleScript's copy use them) and the
	/// store rule that a purchase unlocks nothing without a valid receipt.
	/// </summary>
	public class DataUtilTests : IDisposable
	{
		readonly string oldDataPath;
		readonly string dataDir;

		public DataUtilTests()
		{
			oldDataPath = EngineHost.PersistentDataPath;
			dataDir = Path.Combine(Path.GetTempPath(), "eduapp32-datautil-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dataDir);
			EngineHost.PersistentDataPath = dataDir;
		}

		public void Dispose()
		{
			EngineHost.PersistentDataPath = oldDataPath;
			try
			{
				Directory.Delete(dataDir, true);
			}
			catch (IOException)
			{
			}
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
			Assert.True(Directory.Exists(Define.path_save_data_dir));
			Assert.Equal(1, DataUtil.getDefaultUserTitleNumber());

			SaveMeta("20240101000000001", Define.defaultUserTitle_en + "1");
			SaveMeta("20240101000000002", Define.defaultUserTitle_ja + "7");
			SaveMeta("20240101000000003", "My line 99");
			SaveMeta("20240101000000004", Define.defaultUserTitle_en + "3 (2)");
			Assert.Equal(8, DataUtil.getDefaultUserTitleNumber());

			// Every language's default title, with the largest number, still fits the limit.
			foreach (string prefix in new[] { Define.defaultUserTitle_ja, Define.defaultUserTitle_en, Define.defaultUserTitle_zh_TW })
			{
				Assert.True((prefix + "9999").Length <= 15);
			}
		}

		[Fact]
		public void CopyTitleIsNewShortAndWithoutCommas()
		{
			SaveMeta("20240101000000001", "Layout1");
			Assert.Equal("Layout1 (2)", DataUtil.getCopyUserTitle("Layout1"));
			// The menu shows the copy title, then saves under a second call: both agree.
			Assert.Equal(DataUtil.getCopyUserTitle("Layout1"), DataUtil.getCopyUserTitle("Layout1"));

			SaveMeta("20240101000000002", "Layout1 (2)");
			Assert.Equal("Layout1 (3)", DataUtil.getCopyUserTitle("Layout1"));
			Assert.Equal("Layout1 (3)", DataUtil.getCopyUserTitle("Layout1 (2)"));

			string longCopy = DataUtil.getCopyUserTitle("ABCDEFGHIJKLMNO");
			Assert.Equal("ABCDEFGHIJK (2)", longCopy);
			Assert.Equal(15, longCopy.Length);
			Assert.Equal("Myline (2)", DataUtil.getCopyUserTitle("My,line"));
			Assert.Equal("(2)", DataUtil.getCopyUserTitle(null));
		}

		[Fact]
		public void StorePurchaseIsRefusedAndUnlocksNothing()
		{
			FieldInfo controller = typeof(Purchaser).GetField("m_StoreController", BindingFlags.NonPublic | BindingFlags.Static);
			FieldInfo extensions = typeof(Purchaser).GetField("m_StoreExtensionProvider", BindingFlags.NonPublic | BindingFlags.Static);
			Action<string> oldSink = EngineHost.LogSink;
			NetworkReachability oldReachability = EngineHost.Reachability;
			List<string> log = new List<string>();
			try
			{
				EngineHost.Reset();
				controller.SetValue(null, null);
				extensions.SetValue(null, null);
				EngineHost.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
				EngineHost.LogSink = line => log.Add(line);

				Purchaser purchaser = new GameObject("Purchaser").AddComponent<Purchaser>();
				EngineHost.Step();
				Assert.True(purchaser.IsInitialized());

				// Unpaid: the store answers a failure.
				purchaser.BuyProductID(Purchaser.kProductIDTrainPack1);
				Assert.Contains(log, line => line.Contains("OnPurchaseFailed"));

				// Paid by the test: the receipt reaches ProcessPurchase and validation refuses it.
				UnityPurchasing.TestMarkPaid(Purchaser.kProductIDTrainPack1);
				purchaser.BuyProductID(Purchaser.kProductIDTrainPack1);
				Assert.Contains(log, line => line.Contains("Invalid receipt"));
				Assert.DoesNotContain(log, line => line.Contains("ProcessPurchase: PASS"));

				Assert.NotEqual(Define.prefValueUnlockInt, PlayerPrefs.GetInt(Purchaser.kProductIDTrainPack1, 0));
				TrainDefine.Instance.updateDefine();
				Assert.Null(TrainDefine.Instance.getParam("Type08", false));
			}
			finally
			{
				EngineHost.LogSink = oldSink;
				EngineHost.Reachability = oldReachability;
				EngineHost.Reset();
				controller.SetValue(null, null);
				extensions.SetValue(null, null);
			}
		}
	}
}
