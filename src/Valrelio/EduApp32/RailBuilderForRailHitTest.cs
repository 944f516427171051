/*
 * Runs the same trial placement as RailBuilder, as its own component. It builds a rail from the
 * shared prefab under PrefabHolder's hitTest parent, hands it excludeRails, waits for its
 * railTriggerTest coroutine and stores the outcome in usableRail.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Valrelio.EduApp32
{
	public class RailBuilderForRailHitTest : MonoBehaviour {
	
	    public List<Rail> excludeRails;
	    /// <summary>
	    /// Holds the result of the last finished test; read it only after the started coroutine has
	    /// completed.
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
	      tran.parent = PrefabHolder.Instance.hitTest.transform;
	      tran.position = _startPos;
	      tran.localRotation = Quaternion.identity;
	      tran.localScale = Vector3.one;
	
	      self.createRail();
	
	      self.excludeRails = excludeRails;
	      yield return StartCoroutine(self.railTriggerTest());
	      usableRail = self.usableRail;
	    }
	}
}
