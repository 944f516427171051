/*
 * Scene-wide holder of prefab and parent-object references, reached through the static Instance
 * set in Awake. Builders such as RailBuilder read railPrefab, nodeParent and hitTest from it, so
 * it must have awoken before they run.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Valrelio.EduApp32
{
	public class PrefabHolder : MonoBehaviour
	{
	   static PrefabHolder instance = null;

	    public static PrefabHolder Instance
	    {
	        get
	        {
	            return instance;
	        }
	    }

	    void Awake()
	    {
	        // The first instance to wake becomes the shared one; a later duplicate removes only
	        // this component and leaves its GameObject in place.
	        if (instance == null)
	        {
	            instance = this;
	        }
	        else
	        {
	            Destroy(this);
	        }
	    }

	    [Header("Rail")]
	    [SerializeField]
	    public GameObject nodeParent;

	    /// <summary>
	    /// Parent for trial rails placed by the hit-test builders, kept apart from nodeParent,
	    /// where placed and restored rails go.
	    /// </summary>
	    public GameObject hitTest;

	    // NotSetting
	    public GameObject railPrefab;

	    // S0, S1, U0, U1, D0, D1, C0, C1
	    public GameObject[] prefabRails;

	    public GameObject[] prefabSplines;

	    [Header("Pin")]
	    [SerializeField]
	    public GameObject pinPrefab;
	    public GameObject innerPinPrefab;
	    public GameObject pointPrefab;
	    public GameObject girderPrefab;

	    [Header("Arrows")]
	    [SerializeField]
	    public GameObject arrowsPrefab;
	    public GameObject arrowPrefab;

	    [Header("Trains")]
	    [SerializeField]
	    public GameObject trainParent;
	    public GameObject trainPrefab;
	    public GameObject wagonPrefab;
	    public List<GameObject> wagonTypePrefabs;
	    public GameObject trainSoundPrefab;

	    [Header("Sights")]
	    [SerializeField]
	    public GameObject sightParent;
	    public GameObject sightPrefab;
	    public List<GameObject> sightPrefabs;

	    [Header("Rail Attachments")]
	    [SerializeField]
	    public List<GameObject> railAttachmentPrefabs;
	}
}
