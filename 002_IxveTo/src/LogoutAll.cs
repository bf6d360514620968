/*
 * Serializable shapes for a logout call: user id and device token sent, code and message returned.
 */
using System;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using IxveTo;
using Newtonsoft.Json;

[System.Serializable]
public class LogoutPayload
{
    public string user_id;
    public string device_token;
}

[System.Serializable]
public class LogoutResponse
{
    public string response_code;
    public string message;
}
