/*
 * Spins this object each frame by dir times speed degrees per second around its local axes.
 */
using UnityEngine;

namespace IxveTo
{
	public class Rotator : MonoBehaviour
	{
		public float speed = 100f;
		private Transform target;
		public Vector3 dir;

		private void Start()
		{
			this.target = base.GetComponent<Transform>();
		}

		private void Update()
		{
			this.target.Rotate((this.dir * this.speed) * Time.deltaTime);
		}
	}
}
