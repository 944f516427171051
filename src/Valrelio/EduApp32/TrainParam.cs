/*
 * Holds one train type's speed, wagon-count limits and station braking rate, which Train.setParam
 * copies.
 */
using System;

namespace Valrelio.EduApp32
{
    public class TrainParam
    {
        public string id;

        public float maxSpeed;
        public int minWagonCountPerTrain;
        public int maxWagonCountPerTrain;
        public float stationStopDecel;

        public TrainParam(string id, float maxSpeed, int minWCPT, int maxWCPT, float SSD)
        {
            this.id = id;
            this.maxSpeed = maxSpeed;
            minWagonCountPerTrain = minWCPT;
            maxWagonCountPerTrain = maxWCPT;
            stationStopDecel = SSD;
        }

        /// <summary>
        /// Two parameters are equal when they have the same exact runtime type and the same id; the
        /// other fields are ignored.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null || (obj.GetType() != this.GetType()))
            {
                return false;
            }
            return id == ((TrainParam)obj).id;
        }
    }
}
