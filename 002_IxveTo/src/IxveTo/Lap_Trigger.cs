using UnityEngine;

namespace IxveTo
{

	public class Lap_Trigger : MonoBehaviour
	{

		public string PlayerTag = "Player";
		public string RacerTag = "Racer";

		void OnTriggerExit(Collider col)
		{
			if (col.transform.tag == PlayerTag || col.transform.tag == RacerTag)
			{
				// A lap counts only when the checkpoints have set canPassLap since the last one, as
				// Checkpoint_Trigger counts it, so backing out over the line and driving through again
				// adds nothing.
				if (!col.GetComponent<Car_Position>().canPassLap) return;
				col.GetComponent<Car_Position>().currentLap = col.GetComponent<Car_Position>().currentLap + 1;
				col.GetComponent<Car_Position>().canPassLap = false;

			}
		}

	}

}
