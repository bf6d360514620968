/*
 * Attaches a stage identifier string to a GameObject and has no behavior.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StageItem : MonoBehaviour
{
    public string stageID;
}
