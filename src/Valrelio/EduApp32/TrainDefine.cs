/*
 * Builds the catalogue of train types as TrainParam entries and splits it into two lists.
 * trainParams holds the base entries plus every pack whose PlayerPrefs key is stored as
 * Define.prefValueUnlockInt, and lockTrainParams holds the entries of every other pack. The shared
 * instance fills both lists when it is created, and updateDefine rebuilds them from scratch
 * whenever it is called again. getParam looks an id up in the unlocked list and, on request, in
 * the locked one. leftLockId and getRamdomLockId let callers pick a random still-locked id, and
 * the second needs the first to be true.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Valrelio.EduApp32{
	public class TrainDefine{
		/// <summary>
		/// Created by the static field initializer, so the constructor and its first PlayerPrefs
		/// read run during type initialization, before Instance can return it. The constructor
		/// stays public, so a separately created instance holds its own lists, which Instance does
		/// not return.
		/// </summary>
		private static TrainDefine _singleInstance = new TrainDefine();
		/// <summary>
		/// Entries available for play, in build order: the fifteen base entries, then each unlocked
		/// five-pack in pack order, then the final ten-entry group if its key is unlocked.
		/// </summary>
		public List<TrainParam> trainParams;
		/// <summary>
		/// Entries of every group whose key did not read as unlocked. Each group lands whole in
		/// exactly one of the two lists.
		/// </summary>
		public List<TrainParam> lockTrainParams;
		
		/// <summary>
		/// Fills both lists at once, so neither is null once an instance exists.
		/// </summary>
		public TrainDefine(){
			updateDefine ();
		}

        //トレインリストの取得
        public static TrainDefine Instance
		{
			get{return _singleInstance;}
		}
		

		/// <summary>
		/// Each group is decided by one PlayerPrefs.GetInt read with default 0, so a key that was
		/// never written reads as 0. Example: with only the third five-pack key unlocked,
		/// trainParams ends with 15 + 5 = 20 entries and lockTrainParams with 16 × 5 + 10 = 90,
		/// since seventeen five-packs plus the ten-entry final group are built.
		/// </summary>
		public void updateDefine(){
			// New list objects are assigned rather than cleared, so a caller that kept a reference
			// to the old lists keeps seeing the previous split after a rebuild.
			trainParams = new List<TrainParam> ();
			lockTrainParams = new List<TrainParam> ();
            //ベースパック
			trainParams.Add (new TrainParam ("Type01", 5f, 2, 10, 0.03f));
			trainParams.Add (new TrainParam ("Type02", 5f, 2, 10, 0.03f));
			trainParams.Add (new TrainParam ("Type03", 5f, 2, 10, 0.03f));
			trainParams.Add (new TrainParam ("Type04", 5f, 2, 10, 0.03f));
			trainParams.Add (new TrainParam ("Type12", 5f, 2, 10, 0.03f));
			trainParams.Add (new TrainParam ("Type13", 5f, 2, 10, 0.03f));
			trainParams.Add (new TrainParam ("Type14", 5f, 2, 10, 0.03f));
			trainParams.Add (new TrainParam ("Type36", 5f, 2, 10, 0.03f));
			trainParams.Add (new TrainParam ("Type37", 5f, 2, 10, 0.03f));
			trainParams.Add (new TrainParam ("Type38", 5f, 2, 10, 0.03f));
			trainParams.Add (new TrainParam ("Type39", 5f, 2, 10, 0.03f));
			// These four use 6.4f and 0.05f where the eleven above use 5f and 0.03f.
			trainParams.Add (new TrainParam ("Type05", 6.4f, 2, 10, 0.05f));
			trainParams.Add (new TrainParam ("Type06", 6.4f, 2, 10, 0.05f));
			trainParams.Add (new TrainParam ("Type07", 6.4f, 2, 10, 0.05f));
			trainParams.Add (new TrainParam ("Type11", 6.4f, 2, 10, 0.05f));

            //パック毎にトレイン列車を追加
			List<TrainParam> trainPack;
			//zip番号:1
			trainPack = new List<TrainParam> ();
			// Every pack block follows the same steps: build a fresh five-entry list, read that
			// pack's own Purchaser key, then add the whole list to either trainParams or
			// lockTrainParams. To add a pack, repeat the block with its own key.
			trainPack.Add (new TrainParam ("Type22", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type23", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type24", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type25", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type26", 5f, 2, 10, 0.03f));
			// Exact equality test: any stored value other than Define.prefValueUnlockInt,
			// including the default 0, sends the pack to the locked list.
			if (PlayerPrefs.GetInt (Purchaser.kProductIDFiveTrainPack1, 0) == Define.prefValueUnlockInt) {
				foreach(TrainParam item in trainPack){
					trainParams.Add(item);
				}
			}else{
				foreach(TrainParam item in trainPack){
					lockTrainParams.Add(item);
				}
			}
			//zip番号:2
			trainPack = new List<TrainParam> ();
			trainPack.Add (new TrainParam ("Type21", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type27", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type28", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type29", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type30", 5f, 2, 10, 0.03f));
			if (PlayerPrefs.GetInt (Purchaser.kProductIDFiveTrainPack2, 0) == Define.prefValueUnlockInt) {
				foreach(TrainParam item in trainPack){
					trainParams.Add(item);
				}
			}else{
				foreach(TrainParam item in trainPack){
					lockTrainParams.Add(item);
				}
			}
			//zip番号:3
			trainPack = new List<TrainParam> ();
			trainPack.Add (new TrainParam ("Type31", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type32", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type33", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type34", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type35", 5f, 2, 10, 0.03f));
			if (PlayerPrefs.GetInt (Purchaser.kProductIDFiveTrainPack3, 0) == Define.prefValueUnlockInt) {
				foreach(TrainParam item in trainPack){
					trainParams.Add(item);
				}
			}else{
				foreach(TrainParam item in trainPack){
					lockTrainParams.Add(item);
				}
			}
			//zip番号:4
			trainPack = new List<TrainParam> ();
			trainPack.Add (new TrainParam ("Type40", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type41", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type42", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type43", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type44", 5f, 2, 10, 0.03f));
			if (PlayerPrefs.GetInt (Purchaser.kProductIDFiveTrainPack4, 0) == Define.prefValueUnlockInt) {
				foreach(TrainParam item in trainPack){
					trainParams.Add(item);
				}
			}else{
				foreach(TrainParam item in trainPack){
					lockTrainParams.Add(item);
				}
			}
			//zip番号:5
			trainPack = new List<TrainParam> ();
			trainPack.Add (new TrainParam ("Type45", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type46", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type47", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type48", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type49", 5f, 2, 10, 0.03f));
			if (PlayerPrefs.GetInt (Purchaser.kProductIDFiveTrainPack5, 0) == Define.prefValueUnlockInt) {
				foreach(TrainParam item in trainPack){
					trainParams.Add(item);
				}
			}else{
				foreach(TrainParam item in trainPack){
					lockTrainParams.Add(item);
				}
			}
			//zip番号:6
			trainPack = new List<TrainParam> ();
			trainPack.Add (new TrainParam ("Type20", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type50", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type51", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type52", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type53", 5f, 2, 10, 0.03f));
			if (PlayerPrefs.GetInt (Purchaser.kProductIDFiveTrainPack6, 0) == Define.prefValueUnlockInt) {
				foreach(TrainParam item in trainPack){
					trainParams.Add(item);
				}
			}else{
				foreach(TrainParam item in trainPack){
					lockTrainParams.Add(item);
				}
			}
			//zip番号:7
			trainPack = new List<TrainParam> ();
			trainPack.Add (new TrainParam ("Type54", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type55", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type56", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type57", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type58", 5f, 2, 10, 0.03f));
			if (PlayerPrefs.GetInt (Purchaser.kProductIDFiveTrainPack7, 0) == Define.prefValueUnlockInt) {
				foreach(TrainParam item in trainPack){
					trainParams.Add(item);
				}
			}else{
				foreach(TrainParam item in trainPack){
					lockTrainParams.Add(item);
				}
			}
			//zip番号:8
			trainPack = new List<TrainParam> ();
			trainPack.Add (new TrainParam ("Type59", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type60", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type61", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type62", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type63", 5f, 2, 10, 0.03f));
			if (PlayerPrefs.GetInt (Purchaser.kProductIDFiveTrainPack8, 0) == Define.prefValueUnlockInt) {
				foreach(TrainParam item in trainPack){
					trainParams.Add(item);
				}
			}else{
				foreach(TrainParam item in trainPack){
					lockTrainParams.Add(item);
				}
			}
			//zip番号:9
			trainPack = new List<TrainParam> ();
			trainPack.Add (new TrainParam ("Type64", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type65", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type66", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type67", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type68", 5f, 2, 10, 0.03f));
			if (PlayerPrefs.GetInt (Purchaser.kProductIDFiveTrainPack9, 0) == Define.prefValueUnlockInt) {
				foreach(TrainParam item in trainPack){
					trainParams.Add(item);
				}
			}else{
				foreach(TrainParam item in trainPack){
					lockTrainParams.Add(item);
				}
			}
			//zip番号:10
			trainPack = new List<TrainParam> ();
			trainPack.Add (new TrainParam ("Type69", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type70", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type71", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type72", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type73", 5f, 2, 10, 0.03f));
			if (PlayerPrefs.GetInt (Purchaser.kProductIDFiveTrainPack10, 0) == Define.prefValueUnlockInt) {
				foreach(TrainParam item in trainPack){
					trainParams.Add(item);
				}
			}else{
				foreach(TrainParam item in trainPack){
					lockTrainParams.Add(item);
				}
			}
			//zip番号:11
			trainPack = new List<TrainParam> ();
			trainPack.Add (new TrainParam ("Type74", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type75", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type76", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type77", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type78", 5f, 2, 10, 0.03f));
			if (PlayerPrefs.GetInt (Purchaser.kProductIDFiveTrainPack11, 0) == Define.prefValueUnlockInt) {
				foreach(TrainParam item in trainPack){
					trainParams.Add(item);
				}
			}else{
				foreach(TrainParam item in trainPack){
					lockTrainParams.Add(item);
				}
			}
			//zip番号:12
			trainPack = new List<TrainParam> ();
			trainPack.Add (new TrainParam ("Type79", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type80", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type81", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type82", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type83", 5f, 2, 10, 0.03f));
			if (PlayerPrefs.GetInt (Purchaser.kProductIDFiveTrainPack12, 0) == Define.prefValueUnlockInt) {
				foreach(TrainParam item in trainPack){
					trainParams.Add(item);
				}
			}else{
				foreach(TrainParam item in trainPack){
					lockTrainParams.Add(item);
				}
			}
			//zip番号:13
			trainPack = new List<TrainParam> ();
			trainPack.Add (new TrainParam ("Type84", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type85", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type86", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type87", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type88", 5f, 2, 10, 0.03f));
			if (PlayerPrefs.GetInt (Purchaser.kProductIDFiveTrainPack13, 0) == Define.prefValueUnlockInt) {
				foreach(TrainParam item in trainPack){
					trainParams.Add(item);
				}
			}else{
				foreach(TrainParam item in trainPack){
					lockTrainParams.Add(item);
				}
			}
			//zip番号:14
			trainPack = new List<TrainParam> ();
			// Unlike the packs before it, this pack uses the 6.4f and 0.05f values of the later
			// base entries.
			trainPack.Add (new TrainParam ("Type89", 6.4f, 2, 10, 0.05f));
			trainPack.Add (new TrainParam ("Type90", 6.4f, 2, 10, 0.05f));
			trainPack.Add (new TrainParam ("Type91", 6.4f, 2, 10, 0.05f));
			trainPack.Add (new TrainParam ("Type92", 6.4f, 2, 10, 0.05f));
			trainPack.Add (new TrainParam ("Type93", 6.4f, 2, 10, 0.05f));
			if (PlayerPrefs.GetInt (Purchaser.kProductIDFiveTrainPack14, 0) == Define.prefValueUnlockInt) {
				foreach(TrainParam item in trainPack){
					trainParams.Add(item);
				}
			}else{
				foreach(TrainParam item in trainPack){
					lockTrainParams.Add(item);
				}
			}
			//zip番号:15
			trainPack = new List<TrainParam> ();
			// From this pack through the seventeenth, entries keep 5f but take 0.05f as the fifth
			// argument.
			trainPack.Add (new TrainParam ("Type94", 5f, 2, 10, 0.05f));
			trainPack.Add (new TrainParam ("Type95", 5f, 2, 10, 0.05f));
			trainPack.Add (new TrainParam ("Type96", 5f, 2, 10, 0.05f));
			trainPack.Add (new TrainParam ("Type97", 5f, 2, 10, 0.05f));
			trainPack.Add (new TrainParam ("Type98", 5f, 2, 10, 0.05f));
			if (PlayerPrefs.GetInt (Purchaser.kProductIDFiveTrainPack15, 0) == Define.prefValueUnlockInt) {
				foreach(TrainParam item in trainPack){
					trainParams.Add(item);
				}
			}else{
				foreach(TrainParam item in trainPack){
					lockTrainParams.Add(item);
				}
			}
			//zip番号:16
			trainPack = new List<TrainParam> ();
			trainPack.Add (new TrainParam ("Type99", 5f, 2, 10, 0.05f));
			trainPack.Add (new TrainParam ("Type100", 5f, 2, 10, 0.05f));
			trainPack.Add (new TrainParam ("Type101", 5f, 2, 10, 0.05f));
			trainPack.Add (new TrainParam ("Type102", 5f, 2, 10, 0.05f));
			trainPack.Add (new TrainParam ("Type103", 5f, 2, 10, 0.05f));
			if (PlayerPrefs.GetInt (Purchaser.kProductIDFiveTrainPack16, 0) == Define.prefValueUnlockInt) {
				foreach(TrainParam item in trainPack){
					trainParams.Add(item);
				}
			}else{
				foreach(TrainParam item in trainPack){
					lockTrainParams.Add(item);
				}
			}
			//zip番号:17
			trainPack = new List<TrainParam> ();
			trainPack.Add (new TrainParam ("Type104", 5f, 2, 10, 0.05f));
			trainPack.Add (new TrainParam ("Type105", 5f, 2, 10, 0.05f));
			trainPack.Add (new TrainParam ("Type106", 5f, 2, 10, 0.05f));
			trainPack.Add (new TrainParam ("Type107", 5f, 2, 10, 0.05f));
			trainPack.Add (new TrainParam ("Type108", 5f, 2, 10, 0.05f));
			if (PlayerPrefs.GetInt (Purchaser.kProductIDFiveTrainPack17, 0) == Define.prefValueUnlockInt) {
				foreach(TrainParam item in trainPack){
					trainParams.Add(item);
				}
			}else{
				foreach(TrainParam item in trainPack){
					lockTrainParams.Add(item);
				}
			}
			

			//トレインパックにいれなかったもの
			trainPack = new List<TrainParam> ();
			// This ten-entry group is gated by kProductIDTrainPack1 rather than a five-pack key,
			// and it is added last, so when unlocked its entries follow all unlocked packs in
			// trainParams. Its ids Type20 and Type21 also appear in the sixth and second
			// five-packs, so the same id can sit in both lists at once.
			trainPack.Add (new TrainParam ("Type15", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type16", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type17", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type18", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type19", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type20", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type21", 5f, 2, 10, 0.03f));
			trainPack.Add (new TrainParam ("Type08", 6.4f, 2, 10, 0.05f));
			trainPack.Add (new TrainParam ("Type09", 6.4f, 2, 10, 0.05f));
			trainPack.Add (new TrainParam ("Type10", 6.4f, 2, 10, 0.05f));
			if (PlayerPrefs.GetInt (Purchaser.kProductIDTrainPack1, 0) == Define.prefValueUnlockInt) {
				foreach(TrainParam item in trainPack){
					trainParams.Add(item);
				}
			}else{
				foreach(TrainParam item in trainPack){
					lockTrainParams.Add(item);
				}
			}

		}

		//列車情報のIDを指定しパラメータを取得
		public TrainParam getParam(string searchid, bool includeLock){
			// Find returns the first entry whose id matches by ordinal, case-sensitive string
			// equality, or null if none does.
			TrainParam param =  trainParams.Find (delegate(TrainParam item) {
				return (item.id == searchid);
			});
			// The locked list is searched only when the unlocked one has no match and includeLock
			// is true. An id present in both lists therefore resolves to the unlocked entry, and
			// with includeLock false a locked id yields null.
			if (param == null && includeLock) {
				param =  lockTrainParams.Find (delegate(TrainParam item) {
					return (item.id == searchid);
				});
			}
			return param;
		}
		//ロック列車情報が残っているかどうか
		public bool leftLockId(){
			// True while at least one entry is still locked; check it before calling
			// getRamdomLockId.
			return lockTrainParams.Count > 0;
		}
		//ランダムに列車情報を取得
		public string getRamdomLockId(){
			// Random.Range with int arguments excludes the maximum, so index runs from 0 to Count
			// − 1 with equal chance; with 90 locked entries it is one of 0..89. With an empty
			// list, Range(0, 0) returns 0 and the indexer below throws
			// ArgumentOutOfRangeException.
			int index = UnityEngine.Random.Range(0, lockTrainParams.Count);
			return lockTrainParams [index].id;
		}
	}
}
