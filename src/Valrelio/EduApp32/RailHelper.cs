/*
 * Static helpers for rail geometry on an eight-direction compass. They choose a rail variant for a
 * placement, invert directions and destinations, turn a direction into degrees in 45-degree steps,
 * and compute the exit direction for a given entry and destination. RailBuilder fills each Rail's
 * fromto, direction and railType from these. FROMTO pairs the entry direction with the exit
 * direction, and the direction arithmetic treats DIRECTION as integers 0 to 7 wrapped with modulo
 * 8.
 */
using UnityEngine;

public struct FROMTO
{
    public DIRECTION from; // 方向指示表を向かされている方向
    public DIRECTION to; // レールの出口の方向
	
    /// <summary>
    /// Stores the two directions as given, with no check that they differ.
    /// </summary>
    public FROMTO(DIRECTION d1, DIRECTION d2){
        from = d1;
        to = d2;
    }
}

namespace Valrelio.EduApp32
{
	public class RailHelper : MonoBehaviour
	{
	    // ************************************** 
	    //
	    //        call getRailType() statically
	    //
	    // **************************************
	    //
	    // GetComponent<Rail>().fromto->from とかってやると指定していることになるよ。
	    // メンバ変数に値当てるときの方式に慣れると勘違いするよ。
	
	    public static RAIL_TYPE getRailType (DIRECTION _from, DESTINATION _dest, Vector3 _fromPosition)
	    {
	        // Overload that picks the normal-length straight rail.
	        return getRailType(_from, _dest, _fromPosition, false);
	    }
	    /// <summary>
	    /// Straight, up and down rails pick the 0 variant for E, N, W and S entries and the 1
	    /// variant for diagonal entries; isShort only changes the axis-aligned straight case, to
	    /// S2. Curves choose between C0 and C1 by where the curve ends relative to the 5-unit grid,
	    /// and any other destination falls back to S0.
	    /// </summary>
	    public static RAIL_TYPE getRailType (DIRECTION _from, DESTINATION _dest, Vector3 _fromPosition, bool isShort)
	    {
	        // カーブは無視
	        switch (_dest) {
	        case DESTINATION.STRAIGHT:
	            if (_from == DIRECTION.E || _from == DIRECTION.N || _from == DIRECTION.W || _from == DIRECTION.S) // y = x
	            {
	                return isShort ? RAIL_TYPE.S2 : RAIL_TYPE.S0;
	            } else {
	                return RAIL_TYPE.S1;
	            }
	        case DESTINATION.UP:
	            if (_from == DIRECTION.E || _from == DIRECTION.N || _from == DIRECTION.W || _from == DIRECTION.S)
	            {
	                return RAIL_TYPE.U0;
	            } else {
	                return RAIL_TYPE.U1;
	            }
	        case DESTINATION.DOWN:
	            if (_from == DIRECTION.E || _from == DIRECTION.N || _from == DIRECTION.W || _from == DIRECTION.S)
	            {
	                return RAIL_TYPE.D0;
	            } else {
	                return RAIL_TYPE.D1;
	            }
	        default:
	            // カーブ
	            if (_dest == DESTINATION.TURNLEFT) {
	              // The fixed offset from rail start to curve end is rotated about the downward
	              // axis by the inverse of _from, in 45-degree steps, which gives the end point in
	              // world space.
	              Vector3 direction = new Vector3(7.0717f, 0, 4.1415f);
	              Vector3 transformDir = Quaternion.AngleAxis(getDegree(getInverseDirection(_from)), Vector3.down) * direction;
	              Vector3 endPos = _fromPosition + transformDir;
	
	              // min and max bound the 5-unit grid cell holding endPos; FloorToInt rounds
	              // negative values down, so x = -2.5 gives min_x = -1 and max_x = 0.
	              int min_x = Mathf.FloorToInt (endPos.x / 5.0f);
	              int max_x = min_x + 1;
	              int min_z = Mathf.FloorToInt (endPos.z / 5.0f);
	              int max_z = min_z + 1;
	              
	              // C1 is chosen when any corner of that cell lies within squared distance 0.4
	              // (about 0.63 units) of endPos in the horizontal plane, since each corner takes
	              // endPos.y. Example: endPos (9.9, 0, 5.2) lies in the cell 5..10 by 5..10, and
	              // corner (10, 5) is 0.01 + 0.04 = 0.05 away, so C1_L is returned.
	              if ((Vector3.SqrMagnitude(new Vector3(min_x * 5.0f, endPos.y, min_z * 5.0f) - endPos) <= 0.4f) ||
	              (Vector3.SqrMagnitude(new Vector3(min_x * 5.0f, endPos.y, max_z * 5.0f) - endPos) <= 0.4f) ||
	              (Vector3.SqrMagnitude(new Vector3(max_x * 5.0f, endPos.y, min_z * 5.0f) - endPos) <= 0.4f) ||
	              (Vector3.SqrMagnitude(new Vector3(max_x * 5.0f, endPos.y, max_z * 5.0f) - endPos) <= 0.4f)) {
	                  MyDebug.Log("USE C1_L");
	                return RAIL_TYPE.C1_L;
	              } else {
	                  MyDebug.Log("USE C0_L");
	                return RAIL_TYPE.C0_L;
	              }
	            } else if (_dest == DESTINATION.TURNRIGHT) {
	                // Mirror of the left curve, with the z offset negated.
	                Vector3 direction = new Vector3(7.0717f, 0, -4.1415f);
	                Vector3 transformDir = Quaternion.AngleAxis(getDegree(getInverseDirection(_from)), Vector3.down) * direction;
	                Vector3 endPos = _fromPosition + transformDir;
	
	                int min_x = Mathf.FloorToInt (endPos.x / 5.0f);
	                int max_x = min_x + 1;
	                int min_z = Mathf.FloorToInt (endPos.z / 5.0f);
	                int max_z = min_z + 1;
	
	                if ((Vector3.SqrMagnitude(new Vector3(min_x * 5.0f, endPos.y, min_z * 5.0f) - endPos) <= 0.4f) ||
	                    (Vector3.SqrMagnitude(new Vector3(min_x * 5.0f, endPos.y, max_z * 5.0f) - endPos) <= 0.4f) ||
	                    (Vector3.SqrMagnitude(new Vector3(max_x * 5.0f, endPos.y, min_z * 5.0f) - endPos) <= 0.4f) ||
	                    (Vector3.SqrMagnitude(new Vector3(max_x * 5.0f, endPos.y, max_z * 5.0f) - endPos) <= 0.4f)) {
	                    MyDebug.Log("USE C1_R");
	                    return RAIL_TYPE.C1_R;
	                } else {
	                    MyDebug.Log("USE C0_R");
	                    return RAIL_TYPE.C0_R;
	                }
	            }
	
	            // Block話のは無視
	            return RAIL_TYPE.S0;
	        }
	    }
	
	    public static DIRECTION getInverseDirection (DIRECTION direction)
	    {
	        // Adds half a turn of four steps and wraps at 8: index 6 becomes (6 + 4) % 8 = 2.
	        return (DIRECTION)(((int)direction + 4) % 8);
	    }
	    
	    public static DESTINATION getInverseDestination (DESTINATION destination)
	    {
	        // STRAIGHT and any value not listed map to STRAIGHT.
	        DESTINATION result = DESTINATION.STRAIGHT;
	        switch (destination){
	            case DESTINATION.DOWN :
	                result = DESTINATION.UP;
	                break;
	            case DESTINATION.UP :
	                result = DESTINATION.DOWN;
	                break;
	            case DESTINATION.TURNLEFT :
	                result = DESTINATION.TURNRIGHT;
	                break;
	            case DESTINATION.TURNRIGHT :
	                result = DESTINATION.TURNLEFT;
	                break;
	        }
	        return result;
	    }
	
	    public static float getDegree (DIRECTION direction)
	    {
	        // Each compass step is 45 degrees, so index 3 gives 135.
	        return ((int)direction) * 45.0f;
	    }
	    
	    /// <summary>
	    /// Returns _from together with the exit direction. In the case order used here (E, NE, N,
	    /// NW, W, SW, S, SE), straight, up and down exit opposite the entry. TURNLEFT exits one
	    /// step after that opposite and TURNRIGHT one step before, so E with TURNLEFT gives SW and
	    /// with TURNRIGHT gives NW.
	    /// </summary>
	    public static FROMTO getFromTo(DIRECTION _from, DESTINATION _dest){
	        // E is kept as the exit when no case matches the given direction or destination.
	        DIRECTION to = DIRECTION.E;
	        switch (_from) {
	            case DIRECTION.E :
	            switch(_dest){
	                case DESTINATION.STRAIGHT:
	                case DESTINATION.UP:
	                case DESTINATION.DOWN:
	                to = DIRECTION.W;
	                break;
	                case DESTINATION.TURNLEFT:
	                to = DIRECTION.SW;
	                break;
	                case DESTINATION.TURNRIGHT:
	                to = DIRECTION.NW;
	                break;
	            }
	            break;
	            case DIRECTION.NE :
	            switch(_dest){
	                case DESTINATION.STRAIGHT:
	                case DESTINATION.UP:
	                case DESTINATION.DOWN:
	                to = DIRECTION.SW;
	                break;
	                case DESTINATION.TURNLEFT:
	                to = DIRECTION.S;
	                break;
	                case DESTINATION.TURNRIGHT:
	                to = DIRECTION.W;
	                break;
	            }
	            break;
	            case DIRECTION.N :
	            switch(_dest){
	                case DESTINATION.STRAIGHT:
	                case DESTINATION.UP:
	                case DESTINATION.DOWN:
	                to = DIRECTION.S;
	                break;
	                case DESTINATION.TURNLEFT:
	                to = DIRECTION.SE;
	                break;
	                case DESTINATION.TURNRIGHT:
	                to = DIRECTION.SW;
	                break;
	            }
	            break;
	            case DIRECTION.NW :
	            switch(_dest){
	                case DESTINATION.STRAIGHT:
	                case DESTINATION.UP:
	                case DESTINATION.DOWN:
	                to = DIRECTION.SE;
	                break;
	                case DESTINATION.TURNLEFT:
	                to = DIRECTION.E;
	                break;
	                case DESTINATION.TURNRIGHT:
	                to = DIRECTION.S;
	                break;
	            }
	            break;
	            case DIRECTION.W :
	            switch(_dest){
	                case DESTINATION.STRAIGHT:
	                case DESTINATION.UP:
	                case DESTINATION.DOWN:
	                to = DIRECTION.E;
	                break;
	                case DESTINATION.TURNLEFT:
	                to = DIRECTION.NE;
	                break;
	                case DESTINATION.TURNRIGHT:
	                to = DIRECTION.SE;
	                break;
	            }
	            break;
	            case DIRECTION.SW :
	            switch(_dest){
	                case DESTINATION.STRAIGHT:
	                case DESTINATION.UP:
	                case DESTINATION.DOWN:
	                to = DIRECTION.NE;
	                break;
	                case DESTINATION.TURNLEFT:
	                to = DIRECTION.N;
	                break;
	                case DESTINATION.TURNRIGHT:
	                to = DIRECTION.E;
	                break;
	            }
	            break;
	            case DIRECTION.S :
	            switch(_dest){
	                case DESTINATION.STRAIGHT:
	                case DESTINATION.UP:
	                case DESTINATION.DOWN:
	                to = DIRECTION.N;
	                break;
	                case DESTINATION.TURNLEFT:
	                to = DIRECTION.NW;
	                break;
	                case DESTINATION.TURNRIGHT:
	                to = DIRECTION.NE;
	                break;
	            }
	            break;
	            case DIRECTION.SE :
	            switch(_dest){
	                case DESTINATION.STRAIGHT:
	                case DESTINATION.UP:
	                case DESTINATION.DOWN:
	                to = DIRECTION.NW;
	                break;
	                case DESTINATION.TURNLEFT:
	                to = DIRECTION.W;
	                break;
	                case DESTINATION.TURNRIGHT:
	                to = DIRECTION.N;
	                break;
	            }
	            break;
	        }
	        return new FROMTO(_from, to);
	    }
	
	    public static bool isOppositeDirection(DIRECTION _dir1, DIRECTION _dir2){
	        // True only for a difference of exactly four steps, which matches getInverseDirection
	        // for indexes 0 to 7: 1 and 5 are opposite, 1 and 6 are not.
	        return (Mathf.Abs((int)_dir1 - (int)_dir2) == 4);
	    }
	}
}
