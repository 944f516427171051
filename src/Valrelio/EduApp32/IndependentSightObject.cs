using UnityEngine;

namespace Valrelio.EduApp32
{
	/// <summary>
	/// Moving part of a scenery piece (windmill sails, a ferris wheel). It turns while trains run:
	/// GameController calls Play on entering play and Stop on leaving it. When stopped it keeps
	/// the pose it reached.
	/// </summary>
	public class IndependentSightObject : MonoBehaviour
	{
		/// <summary>
		/// Degrees per second about each local axis.
		/// </summary>
		public Vector3 rotateSpeed = new Vector3(0f, 0f, 30f);

		bool isPlaying;

		void Update()
		{
			if (isPlaying) {
				transform.Rotate(rotateSpeed * Time.deltaTime);
			}
		}

		public void Play()
		{
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}
}
