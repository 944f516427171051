/*
 * Trigger handler on a rail's collider child. In girder mode it asks the Pin two levels above a
 * touched GirderCollider to remove its girders. Otherwise, while its own collider is a trigger, it
 * reports hits on objects named Collider or IndependentSight_Collider to the Rail three levels up.
 */
using UnityEngine;

namespace Valrelio.EduApp32
{
	public class RailCollider : MonoBehaviour
	{
	    // Use this for initialization
	    void Start()
	    {
	
	    }

	    // Update is called once per frame
	    void Update()
	    {
	
	    }

	    public bool isGirderHitTest;
	    void OnTriggerEnter(Collider other)
	    {

	        if (isGirderHitTest)
	        {
	            if (other.name == "GirderCollider")
	            {
	                other.transform.parent.parent.GetComponent<Pin>().removeGirders();
	            }
	            return;
	        }

	        if (!GetComponent<Collider>().isTrigger)
	        {
	            return;
	        }

	        if (other.name == "Collider"|| other.name == "IndependentSight_Collider")
	        {
	            transform.parent.parent.parent.GetComponent<Rail>().railTriggerHit(gameObject, other.gameObject);
	        }

	    }
	}
}
