/*
 * Creates rail objects from the shared rail prefab in three modes. Placed rails go under
 * nodeParent and get a spline and pins. Trial rails go under hitTest, run a trigger-test coroutine
 * and report usableRail. Restored rails get a spline but no tween or pin setup. Each mode fills
 * the Rail's destination, fromto, direction and railType through RailHelper before calling
 * createRail, and each depends on PrefabHolder.Instance having been set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Valrelio.EduApp32
{
	public class RailBuilder : MonoBehaviour
	{
	    static RailBuilder instance = null;
	
	    public static RailBuilder Instance
	    {
	        get
	        {
	            return instance;
	        }
	    }
	
	    void Awake()
	    {
	        if (instance == null)
	        {
	            instance = this;
	        }
	        else
	        {
	            Destroy(this);
	        }
	    }
	    
	    public GameObject InstantiateRailObject(Vector3 _startPos, DIRECTION _from, DESTINATION _dest, bool isFirst)
	    {
	        return InstantiateRailObject(_startPos, _from, _dest, isFirst, false);
	    }
	    /// <summary>
	    /// In this method the Rail fields and the transform are set before createRail. The tween
	    /// runs only for rails that are not first, and createSpline and then pinSetting come last.
	    /// </summary>
	    public GameObject InstantiateRailObject(Vector3 _startPos, DIRECTION _from, DESTINATION _dest, bool isFirst, bool isShort){
	        GameObject gameObj = Instantiate(PrefabHolder.Instance.railPrefab);
	        gameObj.name = PrefabHolder.Instance.railPrefab.name;
	        Rail self = gameObj.GetComponent<Rail>();
	
	        self.destination = _dest;
	        self.fromto = RailHelper.getFromTo(_from, _dest);
	        // direction is the opposite of _from, while fromto keeps _from itself together with
	        // the exit computed from _dest.
	        self.direction = RailHelper.getInverseDirection(_from);
	        self.railType = RailHelper.getRailType (_from, _dest, _startPos, isShort);
	
	        Transform tran = gameObj.transform;
	        tran.parent = PrefabHolder.Instance.nodeParent.transform;
	        tran.position = _startPos;
	        tran.localRotation = Quaternion.identity;
	        tran.localScale = Vector3.one;
	
	        self.createRail();
	
	        // The first rail skips the RailSetTween animation; later rails play it, found on a
	        // child object.
	        if (!isFirst)
	        {
	            RailSetTween tween = gameObj.GetComponentInChildren<RailSetTween>();
	            tween.RailTween();
	        }
	
	        self.createSpline();
	        self.pinSetting();
	
	        return gameObj;
	    }
	    
	    /// <summary>
	    /// Rails that the trial placement should ignore; this list reference is handed to the trial
	    /// Rail before its test runs.
	    /// </summary>
	    public List<Rail> excludeRails;
	    /// <summary>
	    /// Result of the last trial placement, valid only once the test coroutine has finished.
	    /// </summary>
	    public bool usableRail;
	    public IEnumerator InstantiateTestRailObject(Vector3 _startPos, DIRECTION _from, DESTINATION _dest)
	    {
	        yield return StartCoroutine(InstantiateTestRailObject(_startPos, _from, _dest, false));
	    }
	    public IEnumerator InstantiateTestRailObject(Vector3 _startPos, DIRECTION _from, DESTINATION _dest, bool isShort)
	    {
	      GameObject gameObj = Instantiate(PrefabHolder.Instance.railPrefab);
	      gameObj.name = PrefabHolder.Instance.railPrefab.name;
	      Rail self = gameObj.GetComponent<Rail>();
	
	      self.destination = _dest;
	      self.fromto = RailHelper.getFromTo(_from, _dest);
	      self.direction = RailHelper.getInverseDirection(_from);
	      self.railType = RailHelper.getRailType (_from, _dest, _startPos, isShort);
	
	      Transform tran = gameObj.transform;
	      // Trial rails hang under hitTest rather than nodeParent, and no spline or pins are
	      // created for them.
	      tran.parent = PrefabHolder.Instance.hitTest.transform;
	      tran.position = _startPos;
	      tran.localRotation = Quaternion.identity;
	      tran.localScale = Vector3.one;
	
	      self.createRail();
	
	      self.excludeRails = excludeRails;
	      yield return StartCoroutine(self.railTriggerTest());
	      // Set only after railTriggerTest completes, so a caller must yield on this coroutine
	      // before reading usableRail.
	      usableRail = self.usableRail;
	    }
	    
	    public GameObject InstantiateRestoreRailObject(Vector3 _startPos, DIRECTION _from, DESTINATION _dest)
	    {
	        return InstantiateRestoreRailObject(_startPos, _from, _dest, false);
	    }
	    /// <summary>
	    /// Same setup as a placed rail, but without the tween or the pinSetting call.
	    /// </summary>
	    public GameObject InstantiateRestoreRailObject(Vector3 _startPos, DIRECTION _from, DESTINATION _dest, bool isShort)
	    {
	        GameObject gameObj = Instantiate(PrefabHolder.Instance.railPrefab);
	        gameObj.name = PrefabHolder.Instance.railPrefab.name;
	        Rail self = gameObj.GetComponent<Rail>();
	
	        self.destination = _dest;
	        self.fromto = RailHelper.getFromTo(_from, _dest);
	        self.direction = RailHelper.getInverseDirection(_from);
	        self.railType = RailHelper.getRailType (_from, _dest, _startPos, isShort);
	
	        Transform tran = gameObj.transform;
	        tran.parent = PrefabHolder.Instance.nodeParent.transform;
	        tran.position = _startPos;
	        tran.localRotation = Quaternion.identity;
	        tran.localScale = Vector3.one;
	
	        self.createRail();
	
	        self.createSpline();
	
	        return gameObj;
	    }
	}
}
