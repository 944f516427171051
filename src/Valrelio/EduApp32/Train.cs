/*
 * Drives a chain of Wagon objects along the rail network with a five-state speed machine that
 * Update evaluates each frame, sending every change of speed to all wagons. Placement first runs
 * calculate, which walks the rails in WAGONINTERVAL steps and records one slot per wagon. The
 * incrementWagon and createMinWagons coroutines then spawn wagons into those slots and discard any
 * wagon that reports a hit. prepare attaches the TrainSound used by the drive methods and links
 * the wagons. play, stop, tapTrain, goForward and goBack change driveState, while
 * wagonOnEndReached and SetOnStation react to track ends and stations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Valrelio.EduApp32
{
    public class Train : MonoBehaviour
    {
        /// <summary>
        /// Shared with every wagon through setSpeed; only Update and the minimum-speed bump in
        /// wagonOnEndReached assign it.
        /// </summary>
        float speed = 0;

        /// <summary>
        /// With +1 the last entry of wagons is the front (see setPathControllerChain and
        /// getCurrentForwardFirstTip); with -1 wagons[0] is the front.
        /// </summary>
        [SerializeField] private int direction = +1;

        /// <summary>
        /// When true, play accelerates at once and the arrows show direction; when false, play
        /// shows the forward/back buttons instead and the arrows show 0.
        /// </summary>
        public bool runAtStart = true;

        float MAX_SPEED = 8;
        /// <summary>
        /// DECEL2 removes stationStopDecel * 60 per second, so at 0.03 the train loses 1.8 per
        /// second and needs about 4.4 s to stop from 8; setParam overwrites this value and
        /// MAX_SPEED.
        /// </summary>
        float stationStopDecel = 0.03f;

        /// <summary>
        /// ACCEL adds 6 per second up to MAX_SPEED and then switches to UNIFORM; DECEL removes 12
        /// per second; DECEL2 is the station stop; both braking states end in STOP.
        /// </summary>
        public enum DRIVE_STATE
        {
            STOP, ACCEL, UNIFORM, DECEL, DECEL2
        }

        private DRIVE_STATE driveState = DRIVE_STATE.STOP;

        /// <summary>
        /// BLINK is set when the direction buttons appear and BLINK_FOR_WARNING by
        /// startBlinkForWarning; each stop method acts only from its own state, so clearing one
        /// never undoes the other.
        /// </summary>
        public enum LIGHT_STATE
        {
            OFF, BLINK, BLINK_FOR_WARNING
        }
        LIGHT_STATE lightState = LIGHT_STATE.OFF;

        /// <summary>
        /// Set by play and cleared by stop; while false, accelerate and accelerate2 do nothing and
        /// Update skips the actions that follow a stop.
        /// </summary>
        bool canPlay = false;

        int minWagonCount = 2;
        /// <summary>
        /// calculate lowers this to the number of slots it could place on the rails.
        /// </summary>
        int maxWagonCount;
        public string trainId;
        /// <summary>
        /// Distance along the rail path between consecutive wagon slots, used by calc.
        /// </summary>
        float WAGONINTERVAL = 3;
        /// <summary>
        /// Length of each wait around the hit-test window in incrementWagon.
        /// </summary>
        float waitSecond = 0.03f;

        public int Direction
        {
            get { return direction; }
        }

        /// <summary>
        /// Once set, stop destroys the whole train object instead of leaving it on the rails.
        /// </summary>
        bool isDerailment = false;

        /// <summary>
        /// Kept in slot order: index 0 is the slot found first by calculate; setWagonsDisp and the
        /// direction logic use this order for the ends.
        /// </summary>
        public List<Wagon> wagons;
        private int wagonLength;

        public bool stationMode;
        /// <summary>
        /// Copied from the station rail; when true, the DECEL2 stop turns the train around before
        /// it restarts.
        /// </summary>
        bool isEndPoint;
        private Rail stationTargetRail;
        /// <summary>
        /// Time.time when the current station stop began; stopStation reads it.
        /// </summary>
        private float stationStopTime;

        public TrainSound trainSound;

        public bool loadFromTemplate;

        private void Awake()
        {
            // Created in Awake so incrementWagon and restoreWagon can add wagons before Start has
            // run.
            wagons = new List<Wagon>();
        }

        void Start()
        {
        }
        /// <summary>
        /// Rates are multiplied by Time.deltaTime, so they are per second: at 60 fps ACCEL adds 0.1
        /// per frame and reaches 8 from 0 in about 1.33 s.
        /// </summary>
        private void Update()
        {
            float tempSpeed = 0;

            switch (driveState)
            {
                case DRIVE_STATE.STOP:
                    tempSpeed = 0;
                    break;
                case DRIVE_STATE.ACCEL:
                    tempSpeed = speed + 6 * Time.deltaTime;
                    if (tempSpeed >= MAX_SPEED)
                    {
                        tempSpeed = MAX_SPEED;
                        driveState = DRIVE_STATE.UNIFORM;
                    }
                    break;
                case DRIVE_STATE.UNIFORM:
                    tempSpeed = speed;
                    break;
                case DRIVE_STATE.DECEL:
                    tempSpeed = speed - 12 * Time.deltaTime;
                    if (tempSpeed < 0)
                    {
                        tempSpeed = 0;
                        driveState = DRIVE_STATE.STOP;
                        // While still playing, a stop from DECEL waits for the player: runAtStart
                        // is cleared and the forward/back buttons appear; after stop, canPlay is
                        // false and nothing is shown.
                        if (canPlay)
                        {
                            runAtStart = false;
                            showDirectionButton();
                        }
                    }
                    break;
                case DRIVE_STATE.DECEL2:
                    tempSpeed = speed - stationStopDecel * 60 * Time.deltaTime;
                    if (tempSpeed < 0)
                    {
                        tempSpeed = 0;
                        driveState = DRIVE_STATE.STOP;
                        if (canPlay)
                        {
                            // At an end-point station the direction, each wagon and the forwardCon
                            // links are all flipped before the restart, so the train leaves the
                            // way it came.
                            if (isEndPoint)
                            {
                                direction *= -1;
                                for (int i = 0; i < wagons.Count; i++)
                                {
                                    wagons[i].setOppositeDirection();
                                }
                                setPathControllerChain();
                                isEndPoint = false;
                            }

                            // Restarts after 5 s; Invoke finds accelerate2 by its name, so the
                            // string must match the method.
                            Invoke("accelerate2", 5);
                        }
                    }
                    break;
            }
            // Wagons are updated only on change, so STOP and UNIFORM send nothing once speed has
            // settled.
            if (speed != tempSpeed)
            {
                speed = tempSpeed;
                for (int i = 0; i < wagons.Count; i++)
                {
                    wagons[i].setSpeed(speed);
                }
            }
        }
        private void accelerate()
        {
            if (canPlay)
            {
                trainSound.trainStart();
                driveState = DRIVE_STATE.ACCEL;
            }
        }
        private void accelerate2()
        {
            if (canPlay)
            {
                // Unlike accelerate, the restart after a station stop also points the camera at
                // this train.
                GameController.Instance.setCameraTargetLeadWagon(this);
                trainSound.trainStart();
                driveState = DRIVE_STATE.ACCEL;
            }
        }
        private void decelerate()
        {
            driveState = DRIVE_STATE.DECEL;
        }

        private void decelerate2()
        {
            driveState = DRIVE_STATE.DECEL2;
        }

        /// <summary>
        /// Called with the wagon that reached the end of its track. A fast train on a high enough
        /// level derails that wagon; any other moving train turns around and brakes. A stopped
        /// train is ignored.
        /// </summary>
        public void wagonOnEndReached(Wagon w, int level)
        {
            MyDebug.Log("wagonOnEndReached");
            if (driveState != DRIVE_STATE.STOP)
            {
                // level is an int, so 1.8f <= level holds from 2 upward; at MAX_SPEED 8 the speed
                // must be above 6.4.
                if (1.8f <= level && speed > MAX_SPEED * 0.8f)
                {
                    //derailment
                    if (!isDerailment)
                    {
                        isDerailment = true;
                    }

                    // The order matters: rail following is turned off first, then the collider
                    // becomes solid and the body non-kinematic, so that the force below moves it
                    // by physics.
                    w.GetComponent<RailPathController>().enabled = false;
                    w.transform.Find("AxisOfRotation/Body/WagonCollider").GetComponent<Collider>().isTrigger = false;
                    w.transform.Find("AxisOfRotation/Body").GetComponent<Rigidbody>().isKinematic = false;

                    // The push follows the wagon's facing (back when it runs reversed), turned by
                    // a random angle between -5 and 5 degrees about the vertical axis, with a
                    // velocity change of 1.3 × speed.
                    Vector3 dir = Quaternion.AngleAxis(UnityEngine.Random.Range(-5f, 5f), Vector3.up) * (w.currentReverse ? Vector3.back : Vector3.forward);
                    w.transform.Find("AxisOfRotation/Body").GetComponent<Rigidbody>().AddRelativeForce(dir * speed * 1.3f, ForceMode.VelocityChange);

                }
                else
                {
                    direction *= -1;
                    for (int i = 0; i < wagons.Count; i++)
                    {
                        wagons[i].setOppositeDirection();
                    }

                    setPathControllerChain();

                    // A speed of at least 2 lets DECEL move the turned train a short way before it
                    // stops: at 12 per second it stops after about 0.17 s and about 0.17 units.
                    if (speed < 2)
                    {
                        speed = 2;
                        for (int i = 0; i < wagons.Count; i++)
                        {
                            wagons[i].setSpeed(speed);
                        }
                    }

                    trainSound.trainStop();

                    driveState = DRIVE_STATE.DECEL;

                    // Clearing stationMode lets SetOnStation start a new station stop later.
                    stationMode = false;
                }
            }
        }

        public void setParam(string trainId)
        {
            this.trainId = trainId;
            TrainParam tp = TrainDefine.Instance.getParam(trainId, true);

            MAX_SPEED = tp.maxSpeed;
            stationStopDecel = tp.stationStopDecel;

            minWagonCount = tp.minWagonCountPerTrain;
            maxWagonCount = tp.maxWagonCountPerTrain;
        }

        private List<GameObject> targetRails;
        private List<float> targetRailPathPositions;
        private List<bool> targetRailIsReverses;

        /// <summary>
        /// Each loop adds one slot, even when calc fails, so the lists hold up to maxWagonCount + 1
        /// entries. Example: with max 4, if calc fails at count 3, entries 0 to 3 exist, count ends
        /// at 4 and max becomes 3. incrementWagon then uses only slots 0 to 2, so the failed entry
        /// is never reached.
        /// </summary>
        public void calculate(GameObject _rail, string trainId)
        {
            setParam(trainId);

            int count = 0;
            GameObject targetRail = _rail;
            float targetRailPathPosition = 0;
            bool targetRailIsReverse = false;

            bool isValid = true;
            targetRails = new List<GameObject>();
            targetRailPathPositions = new List<float>();
            targetRailIsReverses = new List<bool>();
            while (isValid && count <= maxWagonCount)
            {
                MyDebug.Log("calculate count:" + count);
                isValid = calc(count, ref targetRail, ref targetRailPathPosition, ref targetRailIsReverse);

                targetRails.Add(targetRail);
                targetRailPathPositions.Add(targetRailPathPosition);
                targetRailIsReverses.Add(targetRailIsReverse);

                count++;
            }

            maxWagonCount = Mathf.Min(maxWagonCount, count - 1);
        }

        /// <summary>
        /// Slot 0 sits in the middle of the start rail. Each later slot moves WAGONINTERVAL
        /// further, and calc follows joints while the position runs past the current rail's length.
        /// Position counts from the end the walk entered by; incrementWagon converts it for
        /// reversed rails. Example: a rail of length 4 with slot 0 at 2 puts slot 1 at 5, which is
        /// past 4, so slot 1 sits at 1 on the next rail.
        /// </summary>
        bool calc(int count, ref GameObject targetRail, ref float targetRailPathPosition, ref bool targetRailIsReverse)
        {
            RailPath path = targetRail.transform.Find("AxisOfRotation/RailPath").GetComponent<RailPath>();
            if (count == 0)
            {
                targetRailPathPosition = RailPathDefine.length[path.railTypeI] * 0.5f;
                targetRailIsReverse = false;
            }
            else
            {
                targetRailPathPosition += WAGONINTERVAL;

                int wagonCalcDead = 10;
                float targetRailLength = RailPathDefine.length[path.railTypeI];
                while (targetRailLength <= targetRailPathPosition)
                {
                    Tip oppositeTip = null;
                    // The walk leaves a reversed rail through its start tip and any other rail
                    // through its end tip.
                    if (targetRailIsReverse)
                    {
                        oppositeTip = targetRail.GetComponent<Rail>().getStartTip();
                    }
                    else
                    {
                        oppositeTip = targetRail.GetComponent<Rail>().getEndTip();
                    }

                    // A pin with one tip is a dead end, so the walk fails and calculate stops
                    // adding wagons.
                    if (oppositeTip.belongPin.tips.Count < 2)
                    {
                        MyDebug.Log("oppositeTip.belongPin.tips.Count < 2");
                        return false;
                    }

                    Tip tip = oppositeTip.belongPin.getConnectTip(oppositeTip);
                    if (tip == null)
                    {
                        MyDebug.Log("oppositeTip == null");
                        return false;
                    }

                    Rail nextRail = tip.getRail();
                    // When RailHelper.isOppositeDirection holds for the ends that meet, the walk
                    // keeps its sense on the next rail; otherwise the reverse flag flips.
                    if (targetRailIsReverse)
                    {
                        if (RailHelper.isOppositeDirection(targetRail.GetComponent<Rail>().fromto.from, nextRail.fromto.to))
                        {
                            targetRailIsReverse = targetRailIsReverse;
                        }
                        else
                        {
                            targetRailIsReverse = !targetRailIsReverse;
                        }
                    }
                    else
                    {
                        if (RailHelper.isOppositeDirection(targetRail.GetComponent<Rail>().fromto.to, nextRail.fromto.from))
                        {
                            targetRailIsReverse = targetRailIsReverse;
                        }
                        else
                        {
                            targetRailIsReverse = !targetRailIsReverse;
                        }
                    }
                    MyDebug.Log("targetRailIsReverse:" + targetRailIsReverse);

                    targetRail = nextRail.gameObject;

                    targetRailPathPosition -= targetRailLength;
                    targetRailLength = RailPathDefine.length[nextRail.railPath.railTypeI];
                    // A position exactly at the rail's length is not below it, so the loop still
                    // hops and the position becomes 0; it is raised to 0.001, just inside the new
                    // rail.
                    if (targetRailPathPosition < 0.001f)
                    {
                        targetRailPathPosition = 0.001f;
                    }

                    // After 11 hops within one step the walk gives up and reports failure.
                    wagonCalcDead--;
                    if (wagonCalcDead < 0)
                    {
                        MyDebug.Log("dead < 0");
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Coroutine that spawns exactly two wagons through incrementWagon. If the second one
        /// fails, the first is removed and destroyed so no half train remains. The result is left
        /// in createMinWagonsSucceed, which the caller reads after yielding on it.
        /// </summary>
        public IEnumerator createMinWagons()
        {
            createMinWagonsSucceed = false;

            GameObject firstWagon = null;
            yield return StartCoroutine(incrementWagon());
            if (incrementWagonSucceed)
            {
                firstWagon = targetWagon;
                yield return StartCoroutine(incrementWagon());

                if (incrementWagonSucceed)
                {
                    createMinWagonsSucceed = true;
                }
                else
                {
                    wagons.Remove(firstWagon.GetComponent<Wagon>());
                    Destroy(firstWagon);
                    createMinWagonsSucceed = false;
                }
            }
            else
            {
                createMinWagonsSucceed = false;
            }
        }

        /// <summary>
        /// Coroutines cannot return values, so the outcomes of createMinWagons and incrementWagon
        /// are left in these public fields.
        /// </summary>
        public bool createMinWagonsSucceed;
        public bool incrementWagonSucceed;

        public GameObject targetWagon;
        /// <summary>
        /// Set from outside during the hit-test window of incrementWagon; a true value there
        /// discards the new wagon.
        /// </summary>
        public bool wagonHit=false;

        public IEnumerator incrementWagon()
        {
            incrementWagonSucceed = false;
            targetWagon = null;
            wagonHit = false;
            // Fails at once when the slots that calculate found are all used.
            if (maxWagonCount <= wagons.Count)
            {
                targetWagon = null;
                incrementWagonSucceed = false;
                yield break;
            }

            float targetSplinePosition = 0;

            // The next slot is always the one after the existing wagons, so wagons must only grow
            // through this method after calculate.
            int next = wagons.Count;
            RailPath targetRailPath = targetRails[next].transform.Find("AxisOfRotation/RailPath").GetComponent<RailPath>();
            if (targetRailIsReverses[next])
            {
                // On a reversed rail the spline position counts from the other end: length 4 with
                // a recorded position of 1 gives 3.
                targetSplinePosition = RailPathDefine.length[targetRailPath.railTypeI] - targetRailPathPositions[next];
            }
            else
            {
                targetSplinePosition = targetRailPathPositions[next];
            }
            wagonHit = false;
            bool isLeadWagon = (next == 0);
            GameObject wagon = Instantiate(PrefabHolder.Instance.wagonPrefab, new Vector3(0, -10, 0), Quaternion.identity);
            wagon.name = PrefabHolder.Instance.wagonPrefab.name;
            wagon.transform.parent = transform;
            wagon.GetComponent<Wagon>().setup(targetRailPath, targetSplinePosition, trainId, targetRailIsReverses[next], isLeadWagon);
            if (targetRailIsReverses[next])
            {
                wagon.transform.Find("AxisOfRotation").Rotate(new Vector3(0, 180f, 0));
            }

            wagons.Add(wagon.GetComponent<Wagon>());
            // The wagon is added first and then tested for collision for one waitSecond window
            // between two waits; if wagonHit was raised during the window, it is taken out again.
            yield return new WaitForSeconds(waitSecond);
            wagon.GetComponent<Wagon>().hitTesting = true;
            yield return new WaitForSeconds(waitSecond);
            wagon.GetComponent<Wagon>().hitTesting = false;

            if (wagonHit)
            {
                MyDebug.Log("wagonHit");
                wagons.Remove(wagon.GetComponent<Wagon>());
                Destroy(wagon);
                targetWagon = null;
                incrementWagonSucceed = false;
            }
            else
            {
                targetWagon = wagon;
                incrementWagonSucceed = true;

                // The lead/rear display and arrows are refreshed only when a wagon is kept.
                setWagonsDisp();
                setDirectionArrowShow();
            }
        }

        public GameObject decrementWagon()
        {
            // Never goes below minWagonCount; returns null when it refuses, otherwise the new last
            // wagon.
            if (wagons.Count <= minWagonCount)
            {
                return null;
            }
            Wagon lastWagon = wagons[wagons.Count - 1];

            wagons.Remove(lastWagon);
            Destroy(lastWagon.gameObject);

            setWagonsDisp();
            setDirectionArrowShow();

            return wagons[wagons.Count - 1].gameObject;
        }

        /// <summary>
        /// Repeated calls cycle through direction d running, d not running, -d running, -d not
        /// running and back to the start. The direction flips only when the train moves from not
        /// running to running.
        /// </summary>
        public void changeDirection()
        {
            if (runAtStart)
            {
                runAtStart = false;
            }
            else
            {
                direction = -direction;
                setPathControllerChain();
                runAtStart = true;
            }
            setWagonsDisp();
            setDirectionArrowShow();
        }

        /// <summary>
        /// Used when restoring: flips only when asked and leaves runAtStart alone.
        /// </summary>
        public void changeDirectionForRestore(bool turnOver)
        {
            if (turnOver)
            {
                direction = -direction;
                setPathControllerChain();
            }
            setWagonsDisp();
            setDirectionArrowShow();
        }

        public void rechangeDirection()
        {
            // changeDirection does not tell the wagons their direction, so it is pushed to each
            // wagon here.
            changeDirection();
            for (int i = 0; i < wagons.Count; i++)
            {
                wagons[i].setDirection(direction);
            }
        }

        /// <summary>
        /// Wagons that are not on a path are skipped; true if any wagon's current rail is railGO.
        /// </summary>
        public bool isOnRail(GameObject railGO)
        {
            foreach (var wagon in wagons)
            {
                RailPath path = wagon.railPathController.targetPath;
                if (path == null)
                {
                    continue;
                }
                if (path.cachedRail.gameObject == railGO)
                {
                    return true;
                }
            }
            return false;
        }

        public void prepare()
        {
            for (int i = 0; i < wagons.Count; i++)
            {
                wagons[i].setWagonDirection(direction == -1);
                // The sound is attached to the middle wagon, index Count / 2: with 5 wagons index
                // 2, with 4 wagons also index 2.
                if (i == wagons.Count / 2)
                {
                    GameObject gameObj = Instantiate(PrefabHolder.Instance.trainSoundPrefab);
                    gameObj.name = PrefabHolder.Instance.trainSoundPrefab.name;
                    Transform gameObjTransform = gameObj.transform;
                    gameObjTransform.parent = wagons[i].transform;
                    gameObjTransform.localPosition = Vector3.zero;
                    gameObjTransform.localRotation = Quaternion.identity;
                    trainSound = gameObjTransform.GetComponent<TrainSound>();
                }
            }

            setPathControllerChain();
        }

        /// <summary>
        /// Points each wagon's forwardCon at the wagon ahead of it in travel: with +1 wagon i links
        /// to i + 1, with -1 to i - 1, and the front wagon gets null. Every direction flip in this
        /// class is followed by a call here.
        /// </summary>
        private void setPathControllerChain()
        {
            if (direction == +1)
            {
                for (int i = 0; i < wagons.Count; i++)
                {
                    if (i >= wagons.Count - 1)
                    {
                        wagons[i].railPathController.forwardCon = null;
                    }
                    else
                    {
                        wagons[i].railPathController.forwardCon = wagons[i + 1].railPathController;
                    }
                }
            }
            else
            {
                for (int i = 0; i < wagons.Count; i++)
                {
                    if (i == 0)
                    {
                        wagons[i].railPathController.forwardCon = null;
                    }
                    else
                    {
                        wagons[i].railPathController.forwardCon = wagons[i - 1].railPathController;
                    }
                }
            }
        }

        public GameObject restoreWagon(RailPath targetRailPath, float targetPosition, bool isReverse){
            GameObject wagon = Instantiate(PrefabHolder.Instance.wagonPrefab);
            wagon.name = PrefabHolder.Instance.wagonPrefab.name;
            wagon.transform.parent = transform;

            bool isLeadWagon = false;
            // The position is kept between 0.001 and length - 0.001. The wagon is never lead and
            // is not hit-tested. It is appended in call order, which decides its end display and
            // chain position.
            if (targetPosition < 0.001f)
            {
                targetPosition = 0.001f;
            }
            else if (RailPathDefine.length[targetRailPath.railTypeI] - 0.001f < targetPosition)
            {
                targetPosition = RailPathDefine.length[targetRailPath.railTypeI] - 0.001f;
            }

            wagon.GetComponent<Wagon>().setup(targetRailPath, targetPosition, trainId, isReverse, isLeadWagon);
            if (isReverse)
            {
                wagon.transform.Find("AxisOfRotation").Rotate(new Vector3(0, 180, 0));
            }

            wagons.Add(wagon.GetComponent<Wagon>());
            wagon.GetComponent<Wagon>().hitTesting = false;

            return wagon;
        }

        public void setWagonsDisp(){
            // With a single wagon, only dispLead is called.
            for (int i = 0; i < wagons.Count; i++){
                if (i == 0)
                {
                    wagons[i].GetComponent<Wagon>().dispLead();
                }
                else if (i == wagons.Count - 1)
                {
                    wagons[i].GetComponent<Wagon>().dispRear();
                }
                else
                {
                    wagons[i].GetComponent<Wagon>().dispMiddle();
                }
            }
        }

        public void setWagonsHide()
        {
            for (int i = 0; i < wagons.Count; i++)
            {
                wagons[i].GetComponent<Wagon>().hideLeadMiddleRear();
            }
        }

        public void setDirectionArrowShow(){
            for (int i = 0; i < wagons.Count; i++){
                if (runAtStart){
                    wagons[i].setDirectionArrow(direction);
                }
                else{
                    wagons[i].setDirectionArrow(0);
                }
            }
        }
        private void setDirectionArrowHide(){
            for (int i = 0; i < wagons.Count; i++){
                wagons[i].hideDirectionArrow();
            }
        }

        private void showDirectionButton(){
            // With two wagons, wagons[0] gets only the back button and the last wagon only the
            // forward button, which fits goBack returning wagons[0] and goForward the last wagon.
            // Longer trains get both buttons at each end.
            if (2 == wagons.Count)
            {
                wagons[0].ShowBackButton();
                wagons[wagons.Count - 1].ShowForwardButton();
            }
            else
            {
                wagons[0].ShowForwardButton();
                wagons[0].ShowBackButton();
                wagons[wagons.Count - 1].ShowForwardButton();
                wagons[wagons.Count - 1].ShowBackButton();
            }
            lightState = LIGHT_STATE.BLINK;
        }

        public void play(){
            canPlay = true;
            foreach (var wagon in wagons)
            {
                wagon.canPlay = true;
            }
            setDirectionArrowHide();
            if (runAtStart)
            {
                accelerate();
            }
            else{
                showDirectionButton();
            }

            // Clearing stationTargetRail lets the train stop at any station, including the one it
            // was at.
            stationTargetRail = null;
        }

        public void stop(){
            canPlay = false;
            foreach (var wagon in wagons)
            {
                wagon.canPlay = false;
            }
            // canPlay is already false here, so a DECEL that reaches 0 only stops the train and
            // shows no buttons.
            decelerate();
            trainSound.soundStop();
            setDirectionArrowShow();
            if (isDerailment)
            {
                Destroy(gameObject);
            }
            stationTargetRail = null;
        }

        public Wagon tapTrain(){
            MyDebug.Log("tapTrain");
            // Brakes only from ACCEL, UNIFORM or DECEL2; it returns null in every case.
            if (driveState == DRIVE_STATE.STOP || driveState == DRIVE_STATE.DECEL){
                return null;
            }
            else{
                decelerate();
                trainSound.trainStop();
                return null;
            }
        }

        /// <summary>
        /// Shares its steps with goBack: clear the button blink, set direction, push it to each
        /// wagon, relink, accelerate, then return the wagon now at the front.
        /// </summary>
        public Wagon goForward(){
            stopBlink();
            runAtStart = true;
            MyDebug.Log("Train goForward");
            direction = 1;
            for (int i = 0; i < wagons.Count; i++){
                wagons[i].setDirection(direction);
            }
            setPathControllerChain();
            accelerate();

            return wagons[wagons.Count - 1];
        }

        public Wagon goBack(){
            stopBlink();
            runAtStart = true;
            MyDebug.Log("Train goBack");
            direction = -1;
            for (int i = 0; i < wagons.Count; i++){
                wagons[i].setDirection(direction);
            }
            setPathControllerChain();
            accelerate();

            return wagons[0];
        }

        public void startBlinkForWarning()
        {
            for (int i = 0; i < wagons.Count; i++)
            {
                wagons[i].transform.Find("AxisOfRotation/DispHitArea").GetComponent<DispHitArea>().Blink();
            }
            lightState = LIGHT_STATE.BLINK_FOR_WARNING;

        }

        public void stopBlink()
        {
            // Only acts from BLINK, so a warning blink stays until stopBlinkForWarning clears it.
            if (lightState != LIGHT_STATE.BLINK)
            {
                return;
            }
            for (int i = 0; i < wagons.Count; i++)
            {
                wagons[i].HideButton();
            }
            lightState = LIGHT_STATE.OFF;
        }

        public void stopBlinkForWarning()
        {
            if (lightState != LIGHT_STATE.BLINK_FOR_WARNING)
            {
                return;
            }
            for (int i = 0; i < wagons.Count; i++)
            {
                wagons[i].transform.Find("AxisOfRotation/DispHitArea").GetComponent<DispHitArea>().TurnOff();
            }
            lightState = LIGHT_STATE.OFF;
        }

        /// <summary>
        /// Finds the front wagon from direction, then returns the tip of its rail that it is
        /// heading toward, judged from that wagon's own direction. Returns null when the front
        /// wagon is not on a path.
        /// </summary>
        public Tip getCurrentForwardFirstTip()
        {
            Wagon firstWagon = null;
            if (direction == 1)
            {
                firstWagon = wagons[wagons.Count - 1];
            }
            else
            {
                firstWagon = wagons[0];
            }
            RailPath path = firstWagon.railPathController.targetPath;
            if (path == null)
            {
                return null;
            }
            if (firstWagon.getDirection() == 1)
            {
                return path.cachedRail.getEndTip();
            }
            else
            {
                return path.cachedRail.getStartTip();
            }
        }

        public Rail getCurrentForwardRail()
        {
            Wagon firstWagon = null;
            if (direction == 1)
            {
                firstWagon = wagons[wagons.Count - 1];
            }
            else
            {
                firstWagon = wagons[0];
            }
            RailPath path = firstWagon.railPathController.targetPath;
            if (path == null)
            {
                return null;
            }

            return path.cachedRail;
        }

        public void SetOnStation(Rail rail)
        {
            // A stop starts only at cruising speed, when the train is not already in station mode,
            // on a station rail, and when stopStation allows it. While in station mode, reaching a
            // non-station rail at cruising speed ends station mode.
            if (driveState == DRIVE_STATE.UNIFORM && !stationMode && stopStation(rail)
                && rail.isStation)
            {
                isEndPoint = rail.isEndPoint;
                stationMode = true;
                stationTargetRail = rail;
                stationStopTime = Time.time;
                decelerate2();
                trainSound.trainStop2();
            }else if (driveState == DRIVE_STATE.UNIFORM && stationMode && !rail.isStation)
            {
                isEndPoint = false;
                stationMode = false;
            }
        }

        /// <summary>
        /// A different rail always allows a stop; the same rail allows one only 12 s after the last
        /// stop began, so a train that has just left is not stopped again by the rail it is still
        /// on.
        /// </summary>
        public bool stopStation(Rail rail)
        {
            if (rail != this.stationTargetRail)
                return true;
            if (Time.time - stationStopTime >= 12)
                return true;
            return false;
        }

        public void checkCrossing()
        {
            // Closes the bars on every crossing that any wagon is on.
            for(int i = 0; i < wagons.Count; i++)
            {
                if (wagons[i].railPathController.targetPath != null)
                {
                    Rail currentRail = wagons[i].railPathController.targetPath.cachedRail;
                    if (currentRail.isCrossing)
                    {
                        currentRail.crossing.BarClose();
                    }
                }
            }


            Tip tip = getCurrentForwardFirstTip();
            // Then looks one rail ahead of the front tip: at a three-tip pin it follows the branch
            // chosen by switchState, and at a two-tip pin the opposite tip.
            if (tip.belongPin.tips.Count == 3)
            {
                tip = tip.belongPin.switchState == Pin.SWITCH_STATE.L ? tip.belongPin.pointTipBranchL : tip.belongPin.pointTipBranchR;
                if (tip.getRail().isCrossing)
                {
                    tip.getRail().crossing.BarClose();
                }
            }
            else if (tip.belongPin.tips.Count == 2)
            {
                tip = tip.belongPin.getOppositeTip(tip);
                if (tip.getRail().isCrossing)
                {
                    tip.getRail().crossing.BarClose();
                }
            }
        }
    }
}
