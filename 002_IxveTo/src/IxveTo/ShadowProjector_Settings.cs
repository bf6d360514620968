/*
 * Disables this object at start when the saved Reflection setting is 2.
 */
using UnityEngine;

namespace IxveTo
{
	public class ShadowProjector_Settings : MonoBehaviour
	{
		void Start ()
		{
			if  ( PlayerPrefs.GetInt( "Reflection" ) == 2 )
			{
				this.gameObject.SetActive( false );
			}
		}
	}
}
