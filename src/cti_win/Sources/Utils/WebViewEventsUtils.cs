using cti_win.Sources.Datas;
using cti_win.Sources.Logic;
using Newtonsoft.Json;

namespace cti_win.Sources.Utils;

/// <summary>
/// The JSON of the messages exchanged with the CTI page. A message that can't be read gives null.
/// </summary>
public static class WebViewEventsUtils
{
    public static UserInfosEvent? JSONToUserInfosEvent(string json)
    {
        return FromJson<UserInfosEvent>(json);
    }

    public static CallControlEvent? JSONToCallControlEvent(string json)
    {
        return FromJson<CallControlEvent>(json);
    }

    public static string PostMessageDataToJSON(PostMessageData postMessageData)
    {
        return JsonConvert.SerializeObject(postMessageData);
    }

    private static T? FromJson<T>(string json) where T : class
    {
        try
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
        catch (Exception e)
        {
            Logger.Instance.Error("WebViewEventsUtils", $"FromJson<{typeof(T).Name}>", e);
        }
        return null;
    }
}
