using System;
using System.Collections.Generic;

/// <summary>
/// Reply of the news-event list (v21 player/news-event/list): one page of records and the
/// total the server holds.
/// </summary>
[Serializable]
public class GetNewsResponse
{
    public string response_code;
    public NewsPage data;

    [Serializable]
    public class NewsPage
    {
        public int total_records;
        public List<GameData.NewsListData> records = new List<GameData.NewsListData>();
    }
}
