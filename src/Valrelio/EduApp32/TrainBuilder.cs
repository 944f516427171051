/*
 * Singleton MonoBehaviour that creates Train objects from the train prefab under the shared train
 * parent. A new train goes through calculate, which applies its parameters and plans wagon slots.
 * A restored train gets only setParam and then receives wagons one at a time through restoreWagon,
 * with the display refreshed after each.
 */
using UnityEngine;

namespace Valrelio.EduApp32
{
    public class TrainBuilder : MonoBehaviour
    {
        private static TrainBuilder instance = null;

        public static TrainBuilder Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The first instance wins; a later one destroys only this component, not its GameObject.
        /// </summary>
        private void Awake()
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

        public GameObject InstantiateTrainObject(GameObject _rail, string trainId)
        {
            GameObject trainObj = Instantiate(PrefabHolder.Instance.trainPrefab);
            trainObj.name = PrefabHolder.Instance.trainPrefab.name;
            Train train = trainObj.GetComponent<Train>();
            Transform trainTransform = trainObj.transform;
            trainTransform.parent = PrefabHolder.Instance.trainParent.transform;
            train.calculate(_rail, trainId);
            return trainObj;
        }

        public GameObject InstantiateRestoreTrainObject(string trainId){
            GameObject trainObj = Instantiate(PrefabHolder.Instance.trainPrefab);
            trainObj.name = PrefabHolder.Instance.trainPrefab.name;
            Train train = trainObj.GetComponent<Train>();
            Transform trainTransform = trainObj.transform;
            trainTransform.parent = PrefabHolder.Instance.trainParent.transform;
            train.setParam(trainId);
            return trainObj;
        }

        /// <summary>
        /// Refreshing after each wagon keeps the lead and rear displays right as the list grows.
        /// </summary>
        public GameObject InstantiateRestoreWagonObject(GameObject trainGO, RailPath targetRailPath, float targetPosition, bool isReverse)
        {
            GameObject wagonObj = trainGO.GetComponent<Train>().restoreWagon(targetRailPath, targetPosition, isReverse);
            trainGO.GetComponent<Train>().setWagonsDisp();
            trainGO.GetComponent<Train>().setDirectionArrowShow();
            return wagonObj;
        }
    }

}
