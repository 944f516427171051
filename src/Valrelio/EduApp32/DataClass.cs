/*
 * Holds the serializable data for one world: WorldMeta carries its id, version, title and summary
 * values, and WorldData groups the lists of rails, pins, independent sights and trains. Records
 * link to each other by integer id rather than by reference: TipData entries inside a pin name a
 * rail by rail_id, and each wagon names the rail whose spline it sits on. Each class is marked
 * [Serializable] so Unity can serialize its public fields, including Vector3 positions and enum
 * fields, which are stored as their integer values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valrelio.EduApp32
{
	[Serializable]
	public class WorldMeta
	{
		public string world_id;
        public int version;
		public string  user_title;
        public int play_sec;
        public int first_target_pin_id;
        public int stage_size;
        public bool show_attention;

		/// <summary>
		/// Only the id, version and title are set here; play_sec, first_target_pin_id, stage_size
		/// and show_attention start at 0 or false.
		/// </summary>
		public WorldMeta(string _world_id, int _version, string _user_title) {
			world_id = _world_id;
            version =  _version;
			user_title = _user_title;
        }
	}

    [Serializable]
	public class WorldData
	{
        public List<RailData> rails;
        public List<PinData> pins;
        public List<IndependentSightData> independent_sights;
        public List<TrainData> trains;

        /// <summary>
        /// Creates all four lists empty, so callers can add to them without null checks.
        /// </summary>
        public WorldData () {
            rails = new List<RailData>();
            pins = new List<PinData>();
            independent_sights = new List<IndependentSightData>();
            trains = new List<TrainData>();
        }
	}

    [Serializable]
	public class RailData
	{
        public int rail_id;

        // スタート位置 ( Global )
        public Vector3 start_pos;

        // スタート地点からの方向
        public DIRECTION from;
        // 目的地上げ下げ
        public DESTINATION dest;


        /// <summary>
        /// Neither this nor end_tip_pin_id or is_short_stright is set by the constructor, so each
        /// starts at 0 or false until assigned.
        /// </summary>
        public int start_tip_pin_id;

        public int end_tip_pin_id;
        

        public string rail_attachment_id;

        public bool is_short_stright;

        public RailData (int _rail_id, Vector3 _start_pos, DIRECTION _from, DESTINATION _dest, string _rail_attachment_id)
        {
            rail_id = _rail_id;
            start_pos = _start_pos;
            from = _from;
            dest = _dest;
            rail_attachment_id = _rail_attachment_id;
        }
	}
    

    [Serializable]
	public class PinData
	{
        public int pin_id;

        public Vector3 position; // ピンの位置
        
        public int level; // プロパティのlevelになる

        public bool hasGirder;

        public float girderDegree;

        public bool switch_state_left;

        // ピン上の線路の端数
        public List<TipData> tips;

        /// <summary>
        /// tips starts empty; hasGirder, girderDegree and switch_state_left keep their defaults
        /// until assigned.
        /// </summary>
        public PinData (int _pin_id, Vector3 _position, int _level) {
            pin_id = _pin_id;
            position = _position;
            level = _level;
            tips = new List<TipData>();
        }
	}
	
	[Serializable]
	public class TipData
	{
        public int rail_id; // 線路番号 RailData.rail_id と対応する

        public bool is_start_tip; // 線路の始点か終点か

        public TipData (int _rail_id, bool _is_start_tip) {
            rail_id = _rail_id;
            is_start_tip = _is_start_tip;
        }
	}

    [Serializable]
	public class IndependentSightData
    {
        public int sight_id;
        public string sight_string_id;
        public Vector3 position;
        public float degree;

        /// <summary>
        /// degree is not set here and starts at 0.
        /// </summary>
        public IndependentSightData(int _sight_id, string _sight_string_id, Vector3 _position)
        {
            sight_id = _sight_id;
            sight_string_id = _sight_string_id;
            position = _position;
        }
    }

    [Serializable]
	public class TrainData
	{
        public string train_id; // TrainData.train_id

        public float direction; // 列車の初期方向

        public List<WagonData> wagons;
        
        public bool not_run_at_start;

        /// <summary>
        /// wagons starts empty, and not_run_at_start stays false unless set afterwards.
        /// </summary>
        public TrainData (string _train_id, float _direction) {
            train_id = _train_id;
            direction = _direction;

            wagons = new List<WagonData>();
        }
	}
	
	[Serializable]
	public class WagonData
	{
        /// <summary>
        /// Places a wagon by the rail whose spline it rides and a position along that spline;
        /// is_reverse flags which way it faces.
        /// </summary>
        public int rail_id_for_target_spline;
        public float target_spline_position;
        
        public bool is_reverse;

        public WagonData (int _rail_id_for_target_spline, float _target_spline_position, bool _is_reverse) {
            rail_id_for_target_spline = _rail_id_for_target_spline;
            target_spline_position = _target_spline_position;
            is_reverse = _is_reverse;
        }
	}

}
