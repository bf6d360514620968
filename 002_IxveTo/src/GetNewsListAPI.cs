/*
 * Loads pages of news items for the current user by POST to the v21 news-event list and feeds them
 * to NewsListManager. APIforGetNewsList sends the start index, the page length and the type
 * "news". ResponseForGetNewsList parses the reply; on a success code, SetDataToNewsListScrollView
 * records the total, moves the scroll position and creates one list item per record. Every path
 * except an exception while building the request ends in StopMissionLoaderScrollLock, which
 * releases the loader and lock for the next page. Failures after sending also show
 * NewsListManager's no-response screen.
 */
using Best.HTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;
using static GameData;

/// <summary>
/// Request body; the field names are the JSON keys the server receives.
/// </summary>
[System.Serializable]
public class NewsListPayload
{
    public string user_id;
    public int start_index;
    public int length;
    public string type;
}

public partial class GetNewsListAPI : BaseApiManager
{
    public void APIforGetNewsList(int startIndex,int length)
    {
        // When offline, the scroll-loading state, loader and lock are released and no popup is shown.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            StopMissionLoaderScrollLock();
            Debug.LogError($"{TAG} No Internet Connection");
            return;
        }

        try
        {
            string url = GetApiUrl("v21/", "player/news-event/list");
            Debug.Log($"{TAG} URL : {url}");

            string userId = GameSessionManager.Instance.userID;

            // The request is built with the plain constructor and an explicit Post method; the
            // payload below becomes its body.
            HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Post, ResponseForGetNewsList);

            NewsListPayload payload = new NewsListPayload
            {
                user_id = userId,
                start_index = startIndex,
                length = length,
                type = "news",
            };

            Debug.Log($"{TAG} Payload : {JsonConvert.SerializeObject(payload, Formatting.Indented)}");

            request.UploadSettings.UploadStream = new Best.HTTP.Request.Upload.JSonDataStream<NewsListPayload>(payload);

            request.Send();
        }
        catch (Exception e)
        {
            Debug.LogError($"{TAG} Exception : {e}");
            NewsListManager.Instance.StopMissionUpdateScroll();
        }
    }

    private void ResponseForGetNewsList(HTTPRequest request, HTTPResponse response)
    {
        if (response == null)
        {
            StopMissionLoaderScrollLock();
            HandleNoNewsListResponse();
            return;
        }

        Debug.Log($"{TAG} Request State : {request.State}");

        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                {
                    Debug.Log($"{TAG} Response : {response.DataAsText}");

                    // An HTTP failure shows the no-response screen and releases the loader and
                    // lock without parsing the body.
                    if (!response.IsSuccess)
                    {
                        HandleNoNewsListResponse();
                        StopMissionLoaderScrollLock();
                        return;
                    }

                    JObject jsonObj = JObject.Parse(response.DataAsText);
                    string responseCode = jsonObj["response_code"]?.ToString();

                    Debug.Log($"{TAG} Response Code : {responseCode}");

                    if (responseCode == APIResponseCode.SUCCESS)
                    {
                        var parsedData = jsonObj.ToObject<GetNewsResponse>();

                        // A body that deserializes to null releases the loader and lock but shows
                        // no no-response screen.
                        if (parsedData == null)
                        {
                            Debug.LogError($"{TAG} Parsed data is NULL");
                            StopMissionLoaderScrollLock();
                            return;
                        }
                        SetDataToNewsListScrollView(parsedData);
                    }
                    else
                    {
                        HandleNoNewsListResponse();
                        StopMissionLoaderScrollLock();
                    }
                    break;
                }

            // All four failure states share one handler that shows the no-response screen and
            // releases the loader and lock.
            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                Debug.LogError($"{TAG} Request failed : {request.State}");
                HandleNoNewsListResponse();
                StopMissionLoaderScrollLock();
                break;
        }
    }
    void SetDataToNewsListScrollView(GetNewsResponse response)
    {
        // An empty reply releases the loader and lock too, so the next page can still be requested.
        if (response == null || response.data == null)
        {
            Debug.LogError($"{TAG} Response or response.data is NULL");
            StopMissionLoaderScrollLock();
            return;
        }

        Debug.Log($"{TAG} Total Missions Received : {response.data.total_records}");
        // The total is set first, then the scroll moves to CurrentMissionIndex + 5 (for example,
        // index 10 gives 15) before this page's items are added.
        NewsListManager.Instance.SetTotalData(response.data.total_records);

        // Update scroll position
        NewsListManager.Instance.UpdateScrollPosition(NewsListManager.Instance.CurrentMissionIndex + 5);

        var missions = response.data.records;

        // Create a new item for each mission
        for (int i = 0; i < missions.Count; i++)
        {
            // One item per record in order; an empty records list creates nothing but still
            // releases the loader and lock below.
            NewsListManager.Instance.CreateNewsListItem(missions[i]);
        }
        StopMissionLoaderScrollLock();
    }


    void HandleNoNewsListResponse()
    {
        NewsListManager.Instance.ShowNoResponseScreen();
    }

    /// <summary>
    /// Stops the scroll update, then resets the loader's overlay and lock, so the next page request
    /// can start.
    /// </summary>
    void StopMissionLoaderScrollLock()
    {
        NewsListManager.Instance.StopMissionUpdateScroll();
        NewsListManager.Instance.missionLoader.ResetOverlay();
        NewsListManager.Instance.missionLoader.ResetLock();
    }
}
