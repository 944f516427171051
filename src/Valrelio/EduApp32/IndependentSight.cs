/*
 * Places one piece on the floor grid. The builder creates it and calls Prepare, SightMove snaps it
 * to the grid while it follows input, SightRotate turns it, and SightOk fixes it in place. The
 * piece shares state with its child collider component, whose isCurrent flag decides how overlaps
 * are used. While the piece is pending they are counted for the placement check; once it is placed
 * they are used to remove girders during a short window that SightOk starts. A piece named
 * "TestRail2" follows a separate rail path with a coarser grid, a fixed 90° turn and no parameter
 * lookup in Prepare.
 */
using UnityEngine;
using System.Collections;


namespace Valrelio.EduApp32
{
	public class IndependentSight : MonoBehaviour {
		public const float GRID_UNIT=2.5f;
		public const float GRID_UNIT_RAIL=5f;
		public string sightName;
		public bool isPending;
	    public bool isSightRailRotate;
		public bool loadFromTemplate;
		/// <summary>
		/// Prepare caches this from the sight's parameters and SightMove reads it, so Prepare must
		/// run before the first move.
		/// </summary>
		private bool isHalfShifting;
		IndependentSight_Collider _sightCollider;
		SightDispHitArea _sightDispHitArea;
		/// <summary>
		/// How long girderHitTest keeps the collider's girder flag on, in seconds.
		/// </summary>
		const float waitSecond = 0.03f;
	    public Vector3 reSelectFirstPos = Vector3.zero;

	    /// <summary>
	    /// True only for the exact name "TestRail2"; every rail branch in this class, and the flag
	    /// copied to the collider, depends on it.
	    /// </summary>
	    public bool isNewRail()
        {
            if (sightName == "TestRail2")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

		public IndependentSight_Collider sightCollider
	    {
			get{
				// Unity's overloaded null test also treats a destroyed component as null, so the
				// lookup is redone then; if no child has one, the search repeats on every access.
				if(_sightCollider==null){
					_sightCollider = GetComponentInChildren<IndependentSight_Collider>();
				}
				return _sightCollider; 
			}
		}

		public SightDispHitArea sightDispHitArea
		{
			get{
				if(_sightDispHitArea==null){
					_sightDispHitArea=GetComponentInChildren<SightDispHitArea>();
				}
				return _sightDispHitArea; 
			}
		}

		/// <summary>
		/// Marks the piece pending and makes its collider count overlaps and check floor bounds.
		/// </summary>
		public void Prepare()
		{
			isPending=true;
            sightCollider.isNewRail = isNewRail();
            sightCollider.isCurrent = true;
            isSightRailRotate = false;
		    if (false == isNewRail())
		    {
                isHalfShifting = SightDefine.Instance.GetSightParam(sightName).isHalfShifting;
		    }
		}

		/// <summary>
		/// Rail: add 2.5 and floor to multiples of 5, e.g. x 7.4 → 9.9 → 5 and 7.6 → 10.1 → 10,
		/// with y forced to 0. Half-shifting: floor to 2.5 and add 1.25, e.g. 3.7 → 2.5 → 3.75, a
		/// cell center. Otherwise: add 1.25 and floor to 2.5, which rounds to the nearest multiple,
		/// e.g. 3.7 → 4.95 → 2.5 and 3.8 → 5.05 → 5; y is kept.
		/// </summary>
		public void SightMove(Vector3 pos) {
			// Re-enables overlap counting even on a piece that was already placed.
			sightCollider.isCurrent = true;
		    if (isNewRail())
		    {
					pos = new Vector3(pos.x + GRID_UNIT, 0.0f, pos.z + GRID_UNIT);
	           		pos = new Vector3(Mathf.Floor(pos.x / GRID_UNIT_RAIL) * GRID_UNIT_RAIL, 0.0f, Mathf.Floor(pos.z / GRID_UNIT_RAIL) * GRID_UNIT_RAIL);
		    }else{
				if(isHalfShifting){
					pos = new Vector3(Mathf.Floor(pos.x / GRID_UNIT) * GRID_UNIT+1.25f, pos.y, Mathf.Floor(pos.z / GRID_UNIT) * GRID_UNIT+1.25f);
			   }else{
					pos = new Vector3(pos.x + 1.25f, pos.y, pos.z + 1.25f);
					pos = new Vector3(Mathf.Floor(pos.x / GRID_UNIT) * GRID_UNIT, pos.y, Mathf.Floor(pos.z / GRID_UNIT) * GRID_UNIT);
				}
		    }
			transform.position = pos;
		}

		/// <summary>
		/// The order matters: isCurrent is turned off before the girder test, so OnTriggerEnter
		/// takes the girder branch and stops counting collisions, and OnTriggerStay removes
		/// girders the piece already overlaps.
		/// </summary>
		public void SightOk(bool hasEffect)
		{
			if(hasEffect){
				SoundManager.Instance.playSE(SoundManager.Instance.se_SightButtonOK);
				// The cheer plays in addition to the OK sound, not instead of it.
				if(SightDefine.Instance.GetSightParam(sightName).seType==SIGHT_SE_TYPE.CHEER){
					SoundManager.Instance.playSE(SoundManager.Instance.se_Cheer);
				}
			}

			isPending=false;
			sightDispHitArea.TurnOff();
			sightDispHitArea.TurnOffArrows();
			sightCollider.isCurrent = false;
			StartCoroutine(girderHitTest());
		}

	    /// <summary>
	    /// For ordinary pieces, rotateUnit comes from the argument, not from this piece's sightName
	    /// field. The rail turns a fixed 90° and toggles isSightRailRotate, so two turns bring it
	    /// back to false.
	    /// </summary>
	    public void SightRotate(string sightName)
	    {
	        if (isNewRail())
	        {
	            transform.Rotate(new Vector3(0.0f, 90f, 0.0f));
                isSightRailRotate = !isSightRailRotate;
	        }
	        else
	        {
	            var rotateUnit = SightDefine.Instance.GetSightParam(sightName).rotateUnit;
	            transform.Rotate(new Vector3(0.0f, rotateUnit, 0.0f));
        }
        }

        /// <summary>
        /// Opens the girder window only when ignoreGirder is false; while the flag is on, the
        /// collider's trigger callbacks remove the girders it overlaps.
        /// </summary>
        public IEnumerator girderHitTest()
        {
            if (false == SightDefine.Instance.GetSightParam(sightName).ignoreGirder)
            {
                sightCollider.isGirderHitTest = true;
                yield return new WaitForSeconds(waitSecond);
                sightCollider.isGirderHitTest = false;
            }
        }

		public void SightDelete()
		{
		    Destroy(gameObject);
		}

		/// <summary>
		/// True only while the collider counts no overlaps and lies inside the floor.
		/// </summary>
		public bool SightColliderIsOk()
		{
			return sightCollider.isOk;
		}
	}
}
