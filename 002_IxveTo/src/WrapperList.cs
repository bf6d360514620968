using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Created to be able to serialize/deserialize through Unity that otherwise does not allow lists of lists
/// </summary>
[System.Serializable]
public class WrapperList
{
    /// <summary>
    /// Unity cannot serialize a list of lists, so each inner list is wrapped in this class.
    /// </summary>
    public List<string> list;

}
