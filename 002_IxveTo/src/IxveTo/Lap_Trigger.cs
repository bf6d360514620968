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
				// Adds a lap on every exit by a tagged car, without checking checkpoint order.
				col.GetComponent<Car_Position>().currentLap = col.GetComponent<Car_Position>().currentLap + 1;

			}
		}

	}

}
