/*
 * Holds the parameter table for each placeable sight, keyed by id, and serves it through a static
 * instance built when the class is first used. updateDefine rebuilds the table from scratch. It
 * adds two blocks of entries only when their PlayerPrefs keys hold Define.prefValueUnlockInt, so
 * it must be called again before a change in those values takes effect. IndependentSight reads
 * rotateUnit, seType, ignoreGirder and isHalfShifting from the entry matching its name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Valrelio.EduApp32
{
    /// <summary>
    /// Settings for one sight id. rotateUnit is the number of degrees per SightRotate, and
    /// isHalfShifting makes SightMove snap to cell centers instead of grid lines.
    /// </summary>
    public class SightParam
    {
        public string id;
        public float rotateUnit;
        public bool canStacking;
        public bool hasEffect;
        public bool ignoreGirder;
        public SIGHT_SE_TYPE seType;
        public SIGHT_FX_TYPE fxType;
        public bool isHalfShifting;

        /// <summary>
        /// The defaults give a 45° turn, normal sound and effect, no stacking, girder removal and
        /// whole-grid snapping. For example, new SightParam("Block5x5",90f,true,true) gives a 90°
        /// turn, stacking and ignored girders, with the rest left at the defaults.
        /// </summary>
        public SightParam(string id, float rotateUnit = 45f, bool canStacking = false, bool ignoreGirder = false, SIGHT_SE_TYPE seType = SIGHT_SE_TYPE.NORMAL, SIGHT_FX_TYPE fxType = SIGHT_FX_TYPE.NORMAL, bool isHalfShifting = false)
        {
            this.id = id;
            this.rotateUnit = rotateUnit;
            this.canStacking = canStacking;
            this.ignoreGirder = ignoreGirder;
            this.seType = seType;
            this.fxType = fxType;
            this.isHalfShifting = isHalfShifting;
        }
    }

    public class SightDefine
    {
        public List<SightParam> sightParams;

        /// <summary>
        /// Because this is a static field initializer, the table is built, and PlayerPrefs read, on
        /// the first use of SightDefine.
        /// </summary>
        static SightDefine _singleInstance = new SightDefine();

        public SightDefine()
        {
            updateDefine();
        }

        public static SightDefine Instance
        {
            get { return _singleInstance; }
        }

        public void updateDefine()
        {
            // A new list replaces the old one, so repeated calls don't duplicate entries.
            sightParams = new List<SightParam>();
            sightParams.Add(new SightParam("House1"));
            sightParams.Add(new SightParam("House2"));
            sightParams.Add(new SightParam("House3"));
            sightParams.Add(new SightParam("House4"));
            sightParams.Add(new SightParam("Shop1"));
            sightParams.Add(new SightParam("Shop2"));
            sightParams.Add(new SightParam("Shop3"));
            sightParams.Add(new SightParam("Shop4"));
            sightParams.Add(new SightParam("Shop5"));
            sightParams.Add(new SightParam("Shop6"));
            // Blocks turn 90° and may stack; ignoreGirder skips the girder window, so girders
            // under them stay.
            sightParams.Add(new SightParam("Block5x5",90f,true,true));
            sightParams.Add(new SightParam("Block10x10",90f,true,true));
            sightParams.Add(new SightParam("Block20x20",90f,true,true));
            sightParams.Add(new SightParam("Block5x5_slope1",90f,true,true));
            sightParams.Add(new SightParam("Block5x5_slope2",90f,true,true));
            // The two 2.5 × 2.5 entries are the only ones that set isHalfShifting, so they snap to
            // cell centers such as 3.75.
            sightParams.Add(new SightParam("Block2.5x2.5", 90f, true, true,SIGHT_SE_TYPE.NORMAL, SIGHT_FX_TYPE.NORMAL,true));
            // Water pieces turn 90° and ignore girders but can't stack.
            sightParams.Add(new SightParam("WaterSquare5x5",90f,false,true));
            sightParams.Add(new SightParam("WaterSquare10x10",90f,false,true));
            sightParams.Add(new SightParam("WaterSquare20x20",90f,false,true));
            sightParams.Add(new SightParam("WaterRound_0",90f,false,true));
            sightParams.Add(new SightParam("WaterRound_1",90f,false,true));
            sightParams.Add(new SightParam("WaterSquare2.5x2.5", 90f, false, true, SIGHT_SE_TYPE.NORMAL, SIGHT_FX_TYPE.NORMAL, true));
            sightParams.Add(new SightParam("Tree1"));
            sightParams.Add(new SightParam("Tree2"));
            sightParams.Add(new SightParam("Tree3"));
            sightParams.Add(new SightParam("Tree4"));
            sightParams.Add(new SightParam("Tree5"));
            sightParams.Add(new SightParam("Tree6"));
            sightParams.Add(new SightParam("Tree7"));
            sightParams.Add(new SightParam("Tree8"));
            sightParams.Add(new SightParam("Tree9"));
            sightParams.Add(new SightParam("Tree10"));
            sightParams.Add(new SightParam("Tree11"));
            sightParams.Add(new SightParam("Tree12"));
            sightParams.Add(new SightParam("Apartment1"));
            sightParams.Add(new SightParam("Apartment2"));
            sightParams.Add(new SightParam("Apartment3"));
            sightParams.Add(new SightParam("Apartment4"));
            sightParams.Add(new SightParam("Apartment5"));
            sightParams.Add(new SightParam("Apartment6"));
            sightParams.Add(new SightParam("Building1"));
            sightParams.Add(new SightParam("Building2"));
            sightParams.Add(new SightParam("Building3"));
            sightParams.Add(new SightParam("Building4"));
            sightParams.Add(new SightParam("Building5"));
            sightParams.Add(new SightParam("Building6"));
            sightParams.Add(new SightParam("Construction1"));
            sightParams.Add(new SightParam("Construction2"));
            sightParams.Add(new SightParam("Construction3"));
            sightParams.Add(new SightParam("Construction4"));
            sightParams.Add(new SightParam("Factory1"));
            sightParams.Add(new SightParam("FactoryTower"));
            // The entries in this block exist only when this key's stored value equals the unlock
            // value; otherwise GetSightParam returns null for their ids.
            if (PlayerPrefs.GetInt(Purchaser.kProductIDTenSightPack1, 0) == Define.prefValueUnlockInt)
            {
                sightParams.Add(new SightParam("Church1"));
                sightParams.Add(new SightParam("Museum1"));
                sightParams.Add(new SightParam("Windmill1"));
                // CHEER makes SightOk play the cheer sound after the OK sound when effects are on.
                sightParams.Add(new SightParam("BigBuilding1", 45f, false, false, SIGHT_SE_TYPE.CHEER));
                sightParams.Add(new SightParam("FerrisWheel1", 45f, false, false, SIGHT_SE_TYPE.CHEER));
                sightParams.Add(new SightParam("Stadium1", 45f, false, false, SIGHT_SE_TYPE.CHEER));
                sightParams.Add(new SightParam("Statue1", 45f, false, false, SIGHT_SE_TYPE.CHEER));
                sightParams.Add(new SightParam("Tower1", 45f, false, false, SIGHT_SE_TYPE.CHEER));
                sightParams.Add(new SightParam("Tower2", 45f, false, false, SIGHT_SE_TYPE.CHEER));
                sightParams.Add(new SightParam("Tower3", 45f, false, false, SIGHT_SE_TYPE.CHEER));
            }
            // Farm pieces differ from the defaults only in their 90° turn.
            sightParams.Add(new SightParam("Farm1", 90f));
            sightParams.Add(new SightParam("Farm2", 90f));
            sightParams.Add(new SightParam("Farm3", 90f));
            sightParams.Add(new SightParam("Farm4", 90f));
            // The same unlock rule applies to the second block, under its own key.
            if (PlayerPrefs.GetInt(Purchaser.kProductIDTenSightPack2, 0) == Define.prefValueUnlockInt)
            {
                sightParams.Add(new SightParam("ChinatownEntrance"));
                sightParams.Add(new SightParam("FarmWindmill"));
                sightParams.Add(new SightParam("AbenoHarukasu"));
                sightParams.Add(new SightParam("TreeSakura1"));
                sightParams.Add(new SightParam("TreeSakura2"));
                sightParams.Add(new SightParam("TreeSakura3"));
                sightParams.Add(new SightParam("TreeSakura4"));
                sightParams.Add(new SightParam("Torii"));
                sightParams.Add(new SightParam("Tsutenkaku"));
                sightParams.Add(new SightParam("BigSight"));
                sightParams.Add(new SightParam("JapCastle"));
                sightParams.Add(new SightParam("TokyoTower"));
                sightParams.Add(new SightParam("SanjyuTower"));
            }
        }

        /// <summary>
        /// Scans the list in order and returns the first entry with an equal id, or null when none
        /// matches; every id in the table is distinct.
        /// </summary>
        public SightParam GetSightParam(string sightName)
        {
            return sightParams.Find(item => item.id == sightName);
        }
    }
}
