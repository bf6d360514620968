/*
 * Copies one CombinedUserResult into the card's TextMeshPro fields and logs each value; SetData
 * needs every field reference assigned in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FinalSummaryCardUI : MonoBehaviour
{
	public TextMeshProUGUI playerName, rank, finishTime, status, points, cleanRace, penalty, fastestLap, totalPoints,penaltyPercentage,damagePercentage; 

	public void SetData(IxveTo.Race_Manager.CombinedUserResult data)
	{
		Debug.Log("SetData");
		
		playerName.text = data.playerName;
		rank.text = data.position.ToString();
		finishTime.text = data.finishTime;
		status.text = data.status;
		points.text = data.points;
		cleanRace.text = data.cleanRace;
		// Only the two percentage fields get extra text: a penaltyPercentage of 15 shows as
		// "(15%)" and a damagePercentage of 40 as "(Damage - 40%)". All other fields are shown as
		// received.
		penaltyPercentage.text ="("+ data.penaltyPercentage+"%)";
		damagePercentage.text ="(Damage - "+ data.damagePercentage+"%)";
		penalty.text = data.penaltyPoints;
		fastestLap.text = data.fastestLap;
		totalPoints.text = data.totalPoints;
		
		
		Debug.Log("  playerName.text"+data.playerName);
		Debug.Log("  rank.text"+data.position.ToString());
		Debug.Log("   finishTime.text"+data.finishTime);
		Debug.Log("   status.text"+data.status);
		Debug.Log("   points.text"+data.points);
		Debug.Log("   cleanRace.text"+data.cleanRace);
		Debug.Log("   penalty.text"+data.penaltyPoints);
		Debug.Log("   penaltyPercentage.text"+data.penaltyPercentage);
		Debug.Log("   damagePercentage.text"+data.damagePercentage);
		Debug.Log("    fastestLap.text"+data.fastestLap);
		Debug.Log("   totalPoints.text"+data.totalPoints);
	}
}
