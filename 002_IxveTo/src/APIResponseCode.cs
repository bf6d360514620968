/*
 * Names the response codes that API callbacks compare with the response_code field of a decoded
 * server reply.
 */
using UnityEngine;
using Best.HTTP;
using UnityEngine.UI;
using Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal class APIResponseCode
{
    public static string SUCCESS = "SUCCESS";
    /// <summary>
    /// Same text as INTERNAL_SERVER_ERROR, so both names match one reply.
    /// </summary>
    public static string SERVER_ERROR = "INTERNAL_SERVER_ERROR";
    public static string DB_ERROR = "INVALID";
    public static string NOT_FOUND = "NOT_FOUND";
    public static string ALREADY_EXISTS = "ALREADY_EXISTS";
    public const string MATCH_LOCKED = "MATCH_LOCKED";
    public const string USER_NOT_FOUND = "USER_NOT_FOUND";
    public const string INPUT_VALIDATION_ERROR = "INPUT_VALIDATION_ERROR";
    public const string INTERNAL_SERVER_ERROR = "INTERNAL_SERVER_ERROR";
}
