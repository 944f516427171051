/*
 * Connection point on a rail, holding a belongPin reference and a direction relative to it. It
 * finds its Rail four parents up and forwards trigger hits to it while its collider is a trigger.
 * Callers can switch its collider and its trigger flag on and off.
 */
using UnityEngine;

namespace Valrelio.EduApp32
{
	public class Tip : MonoBehaviour
	{
	
	    public Pin belongPin;  // Tipを持っているPin
	
	    public DIRECTION localDirection; // Tipに左がっている方向。Pinに対して
	
	
	    // Use this for initialization
	    void Start()
	    {
	
	    }
	
	    // Update is called once per frame
	    void Update()
	    {
	
	    }
	
	    public Rail getRail(){
	        return transform.parent.parent.parent.parent.GetComponent<Rail>();
	    }
	
	    public void setColliderOnOFF(bool val){
	        GetComponent<Collider>().enabled = val;
	    }
	
	    public void setTrigerOnOff(bool val){
	        GetComponent<Collider>().isTrigger = val;
	    }
	    
	    void OnTriggerEnter(Collider other)
	    {
	        
	        if (!GetComponent<Collider>().isTrigger)
	        {
	            return;
	        }
	        
	        transform.parent.parent.parent.parent.GetComponent<Rail>().tipTriggerHit(gameObject, other.gameObject);
	
	    }
	
	    public DIRECTION getWorldDirection(){
	        // Adds the Rail's direction to the local direction and wraps at 8, so 6 + 3 gives 1.
	        return (DIRECTION)(((int)transform.parent.parent.parent.parent.GetComponent<Rail>().direction + (int)localDirection) % 8);
	    }
	}
}
