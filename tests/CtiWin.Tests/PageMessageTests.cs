using cti_win.Sources.Datas;
using cti_win.Sources.Logic;
using cti_win.Sources.Utils;
using Newtonsoft.Json.Linq;

namespace CtiWin.Tests;

/// <summary>
/// Messages from the CTI page, as the stub page posts them, and the results posted back.
/// </summary>
public class PageMessageTests
{
    [Fact]
    public void GetUserInfos_SetsTheLoggedUser()
    {
        UserInfosEvent? logged = WebViewEventsUtils.JSONToUserInfosEvent(
            "{\"Event\":\"getUserInfos\",\"Object\":{\"Success\":true,\"UserData\":{\"Extension\":\"101\",\"PhysicalPhone\":false,\"Version\":\"20.0.1072.0\"}}}");
        UserInfos_Singleton.Instance.SetUserInfosEvent(logged);

        Assert.True(UserInfos_Singleton.Instance.IsUserLogged());
        UserInfosEvent user = UserInfos_Singleton.Instance.GetUserInfosEvent()!;
        Assert.Equal("101", user.Object!.UserData!.Extension);
        Assert.False(user.Object.UserData.PhysicalPhone);
        Assert.True(user.is3CXV20());

        UserInfos_Singleton.Instance.SetUserInfosEvent(WebViewEventsUtils.JSONToUserInfosEvent(
            "{\"Event\":\"getUserInfos\",\"Object\":{\"Success\":false,\"UserData\":null}}"));
        Assert.False(UserInfos_Singleton.Instance.IsUserLogged());
        Assert.False(UserInfos_Singleton.Instance.GetUserInfosEvent()!.is3CXV20());
    }

    [Fact]
    public void CallControlRequests_AreParsed()
    {
        CallControlEvent makeCall = WebViewEventsUtils.JSONToCallControlEvent(
            "{\"Event\":\"makeCall\",\"CtiEvent\":\"makeCall\",\"CtiCallId\":\"7\",\"MakeCallObject\":{\"Ext\":\"101\",\"Number\":\"0612345678\"}}")!;
        Assert.Equal(("makeCall", "7", "101", "0612345678"), (makeCall.Event, makeCall.CtiCallId, makeCall.MakeCallObject!.Ext, makeCall.MakeCallObject.Number));

        CallControlEvent shortcut = WebViewEventsUtils.JSONToCallControlEvent(
            "{\"Event\":\"shortcut\",\"CtiEvent\":\"shortcut\",\"CtiCallId\":\"8\",\"ShortcutData\":{\"Id\":\"copyFromClipBoard\",\"StrToPaste\":\"0612\"}}")!;
        Assert.Equal(("shortcut", "copyFromClipBoard", "0612"), (shortcut.Event, shortcut.ShortcutData!.Id, shortcut.ShortcutData.StrToPaste));

        Assert.Null(WebViewEventsUtils.JSONToCallControlEvent("makeCall, not JSON"));
    }

    [Fact]
    public void PostMessageData_IsTheJsonThePageReads()
    {
        JObject json = JObject.Parse(WebViewEventsUtils.PostMessageDataToJSON(new PostMessageData
        {
            EventFrom = "makeCall", CtiEvent = "makeCall", CtiCallId = "7", Ext = "101", Number = "0612345678", Success = false, Message = "not registered",
        }));

        Assert.Equal("makeCall", (string?)json["EventFrom"]);
        Assert.Equal("7", (string?)json["CtiCallId"]);
        Assert.Equal("0612345678", (string?)json["Number"]);
        Assert.False((bool)json["Success"]!);
        Assert.Equal("not registered", (string?)json["Message"]);
    }
}
