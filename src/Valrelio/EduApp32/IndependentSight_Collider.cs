/*
 * Decides whether a piece may be placed and, after placement, clears any girders it lands on.
 * While isCurrent is set, it counts trigger overlaps with blocking colliders and with other
 * pieces, checks each frame that its bounds stay inside the floor, and switches the sibling hit
 * area between normal and warning as isOk changes. When isCurrent is off, it acts only during
 * IndependentSight's girder window, asking the Pin above each overlapped girder collider to remove
 * its girders.
 */
using UnityEngine;
using Valrelio.EduApp32.Sight.Define;

namespace Valrelio.EduApp32
{
	public class IndependentSight_Collider : MonoBehaviour {
		
		/// <summary>
		/// Counts overlaps with objects named "Collider", plus "WallCollider" on the rail; each
		/// enter must pair with an exit for the count to return to zero.
		/// </summary>
		private int triggerCount_Collider=0;
		private int triggerCount_IndependentSight_Collider=0;

		private bool outOfFloor = false;
		private bool outOfFloorPrev = false;

		/// <summary>
		/// Placement is allowed only with both counts at zero and the bounds inside the floor.
		/// </summary>
		public bool isOk {
			get{
				return 
					triggerCount_Collider==0 && 
					triggerCount_IndependentSight_Collider==0 && 
					outOfFloor==false;
			}
		}

		public bool isCurrent;
		public bool isGirderHitTest;
	    public bool isNewRail;

		// Use this for initialization
		void Start () 
		{
		}
		
		// Update is called once per frame
		void Update () 
		{
			if (isCurrent)
			{
				// The floor is centered on the origin, so the bounds must lie within plus or minus
				// half the floor size on X and Z; Y is not checked.
				if(this.GetComponent<Collider>().bounds.min.x>=-Define.FLOOR_SIZE_X*0.5f &&
				   this.GetComponent<Collider>().bounds.min.z>=-Define.FLOOR_SIZE_Z*0.5f &&
				   this.GetComponent<Collider>().bounds.max.x<=Define.FLOOR_SIZE_X*0.5f && 
				   this.GetComponent<Collider>().bounds.max.z<=Define.FLOOR_SIZE_Z*0.5f ){
					outOfFloor=false;
				}else{
					outOfFloor=true;
				}

				// Refreshes the hit area only when the floor state flips, not on every frame.
				if(outOfFloor != outOfFloorPrev){
					if(isOk){
						this.transform.parent.GetComponentInChildren<SightDispHitArea>().TurnOn();
					}else{
						this.transform.parent.GetComponentInChildren<SightDispHitArea>().TurnOnForWarning();
					}
				}
				outOfFloorPrev = outOfFloor;
			}
		}
		
		public void OnTriggerEnter(Collider  other)
		{
		    if (isCurrent)
		    {
		        // Objects with other names change no count but still refresh the hit area.
		        if (other.name == "Collider")
		        {
		            triggerCount_Collider++;
		        }
		        else if (isNewRail && other.name == "WallCollider")
		        {
		            triggerCount_Collider++;
		        }
		        else if (other.name == "IndependentSight_Collider")
		        {
		            triggerCount_IndependentSight_Collider++;
		        }

                if (isOk)
                {
                    this.transform.parent.GetComponentInChildren<SightDispHitArea>().TurnOn();
                }
                else
                {
                    this.transform.parent.GetComponentInChildren<SightDispHitArea>().TurnOnForWarning();
                }
		    }
		    else if(isGirderHitTest && other.name == "GirderCollider"){
				// Expects the girder collider's grandparent to carry a Pin.
				other.transform.parent.parent.GetComponent<Pin>().removeGirders();
			}

		}

		/// <summary>
		/// Girders the piece already overlapped while pending raise no new enter, so once the
		/// piece is placed an overlap that lasts goes through the enter's girder branch too.
		/// </summary>
		public void OnTriggerStay(Collider other)
		{
			if(!isCurrent){
				OnTriggerEnter(other);
			}
		}

		public void OnTriggerExit(Collider  other)
		{
			// Counts change only while the piece is current, so an overlap that began while
			// pending and ends after placement keeps its count.
			if(isCurrent){
				if (other.name=="Collider"){
					triggerCount_Collider--;
				}
			    else if (isNewRail && other.name == "WallCollider")
			    {
			        triggerCount_Collider--;
			    }
			    else if(other.name=="IndependentSight_Collider"){
				    triggerCount_IndependentSight_Collider--;
			    }

				if(isOk){
					this.transform.parent.GetComponentInChildren<SightDispHitArea>().TurnOn();
				}else{
					this.transform.parent.GetComponentInChildren<SightDispHitArea>().TurnOnForWarning();
				}
			}
		}
		
	}
}
