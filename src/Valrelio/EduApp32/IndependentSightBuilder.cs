/*
 * Creates sight pieces from prefabs. A shared container prefab carries the behaviour and collider,
 * and the visual prefab named "Sight_" plus the sight id is attached under it at the local origin.
 * InstantiateSight sets up a new piece for placement, while RestoreSight rebuilds one that is
 * already placed. The first instance to wake becomes the static Instance.
 */
using UnityEngine;


namespace Valrelio.EduApp32
{
	public class IndependentSightBuilder : MonoBehaviour {	
		static IndependentSightBuilder instance = null;

		public static IndependentSightBuilder Instance
		{
			get {
				return instance;
			}
		}
		
		void Awake () {
			if(instance == null)
			{
				instance = this;
			}
			else
			{
				// Destroys only this component, not its game object.
				Destroy(this);
			}
		}

		/// <summary>
		/// Prepare runs before the hit area is shown and before SightMove, because it marks the
		/// collider current and caches the isHalfShifting flag that the snap reads. The start
		/// position is then snapped, e.g. (3.7, y, 3.8) becomes (2.5, y, 5) for an ordinary piece.
		/// </summary>
		public IndependentSight InstantiateSight(Vector3 _startPos,string _sightId, float degree)
		{
			IndependentSight ans=null;

			GameObject sightObject = Instantiate(PrefabHolder.Instance.sightPrefab) ;
			// Copying the prefab's name keeps Unity's "(Clone)" suffix off the instance.
			sightObject.name = PrefabHolder.Instance.sightPrefab.name;
			sightObject.transform.parent=PrefabHolder.Instance.sightParent.transform;
			// The rotation is local, so it is relative to the sight parent; degree turns the piece
			// around Y.
			sightObject.transform.localRotation=Quaternion.Euler(new Vector3(0f,degree,0f));
			ans=sightObject.GetComponent<IndependentSight>();
			ans.sightName = _sightId;

			// Find returns null when no prefab has that name, and Instantiate then fails on null.
			GameObject visiblePrefab = PrefabHolder.Instance.sightPrefabs.Find(delegate(GameObject item){
				return item.name == "Sight_"+_sightId;
			});
			GameObject visibleObject = Instantiate(visiblePrefab);
			visibleObject.name = visiblePrefab.name;
			visibleObject.transform.parent=sightObject.transform;
            visibleObject.transform.localPosition = Vector3.zero;
			visibleObject.transform.localRotation=Quaternion.identity;
			ans.Prepare();
		
		    if (ans.sightDispHitArea != null)
		    {
                ans.sightDispHitArea.TurnOn();
                ans.sightDispHitArea.TurnOnArrows();
		    }

			ans.SightMove(_startPos);
			return ans;
		}

		/// <summary>
		/// Skips Prepare, so the collider is not made current and no overlap count or floor check
		/// runs. The position is used as given, without snapping, and the hit area is not turned
		/// on.
		/// </summary>
		public IndependentSight RestoreSight(Vector3 _startPos, string _sightId, float degree)
		{
			IndependentSight ans=null;
			
			GameObject sightObject = Instantiate(PrefabHolder.Instance.sightPrefab) ;
			sightObject.name = PrefabHolder.Instance.sightPrefab.name;
			sightObject.transform.parent=PrefabHolder.Instance.sightParent.transform;
			sightObject.transform.localRotation=Quaternion.Euler(new Vector3(0f,degree,0f));
			ans=sightObject.GetComponent<IndependentSight>();
			ans.sightName = _sightId;
			ans.isPending = false;
			
			GameObject visiblePrefab = PrefabHolder.Instance.sightPrefabs.Find(delegate(GameObject item){
				return item.name == "Sight_"+_sightId;
			});
			GameObject visibleObject = Instantiate(visiblePrefab);
			visibleObject.name = visiblePrefab.name;
			visibleObject.transform.parent=sightObject.transform;
			visibleObject.transform.localPosition = Vector3.zero;
			visibleObject.transform.localRotation=Quaternion.identity;
			sightObject.transform.position = _startPos;
			return ans;
		}
	}
}
