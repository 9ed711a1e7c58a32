// The start's scene code for the moderator centre (see Scenes.cs). The canvas sits at the screen's
// centre, so its children's positions are offsets from (400, 300).
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static GameObject ModCenter()
    {
        GameObject root = N(null, "ModCanvas", 400, 300, 800, 600);
        Transform c = root.transform;
        ModUI ui = root.AddComponent<ModUI>();
        ui.conText = Add<Text>(c, "ConText", 0, 0, 400, 40);

        Transform logon = Hidden(N(c, "LogonPanel", 0, 0, 300, 200)).transform;
        N(logon, "LogonTitle");
        ui.logonPass = Add<InputField>(logon, "Password");
        ui.logonButton = Add<Button>(logon, "LogonButton");
        Add<Text>(logon, "LogonStatus");

        ui.reportMenu = (RectTransform)Hidden(N(c, "ReportMenu", 0, 10, 800, 500)).transform;
        N(ui.reportMenu, "ReportTitle");
        Add<Text>(N(ui.reportMenu, "ReportHeader").transform, "HeaderTitle");
        Add<Text>(ui.reportMenu.GetChild(1), "LoggedInAs");
        Transform list = N(ui.reportMenu, "ReportList", 0, 150, 700, 10).transform;
        ui.reportTemplate = Hidden(N(list, "ReportRow", 0, -5, 700, 50));
        Add<Text>(ui.reportTemplate.transform, "ReportDate", -300, 0, 90, 50);
        Add<Text>(ui.reportTemplate.transform, "ReportTitle", 0, 0, 400, 50);
        Add<Image>(ui.reportTemplate.transform, "Button", 300, 0, 80, 40).gameObject.AddComponent<Button>().onClick.AddPersistentListener(ui.openReport);

        ui.reportView = (RectTransform)Hidden(N(c, "ReportView", 0, 0, 800, 500)).transform;
        Transform view = N(ui.reportView, "ReportViewPanel").transform;
        N(view, "ReportViewTitle");
        N(view, "DeleteButton");
        Hidden(N(view, "ReportDeleted"));
        Hidden(N(view, "DeleteConfirm"));
        ui.reportContent = (RectTransform)N(ui.reportView, "ReportContent").transform;
        // Each side's join, ban and message buttons: (500, 600, 700) by y = 450 (reporter) or 400.
        for (int side = 0; side < 2; side++)
        {
            Transform row = N(ui.reportContent, side == 0 ? "Reporter" : "Reported", 0, 150 - 50 * side).transform;
            Add<Text>(row, "Name" + side);
            Add<Text>(row, "Extra" + side);
            Add<Image>(row, "Join" + side, 100, 0, 80, 40).gameObject.AddComponent<Button>();
            Add<Image>(row, "Ban" + side, 200, 0, 80, 40).gameObject.AddComponent<Button>();
            Add<Image>(row, "Message" + side, 300, 0, 80, 40).gameObject.AddComponent<Button>();
        }
        Transform reasonRow = N(ui.reportContent, "ReasonRow").transform;
        N(reasonRow, "ReasonLabel");
        Add<Text>(reasonRow, "ReasonLine");
        ui.reason = Add<Text>(ui.reportView, "Reason");
        ui.logs = Add<Text>(ui.reportView, "Logs");
        Transform map = N(ui.reportView, "MinimapView").transform;
        Add<RawImage>(N(map, "MinimapScroll").AddComponent<ScrollRect>().transform, "ReportMinimap");
        ui.mmapslider = Add<Slider>(map, "MinimapZoom");
        ui.mmapslider.value = 1;

        ui.modLogs = (RectTransform)Hidden(N(c, "ModLogs", 800, 10, 800, 500)).transform;
        ui.modlog = Add<Text>(N(ui.modLogs, "ModLogContent").transform, "ModLog");
        N(N(ui.modLogs, "ModLogBar").transform, "ModLogTitle");
        Add<Button>(ui.modLogs.GetChild(1), "Refresh");

        ui.banmenu = Menu(c, "BanMenu", 8);
        Transform ban = ui.banmenu.GetChild(0);
        Add<InputField>(ban, "BanReason");
        Add<InputField>(ban, "BanLength");
        Add<Dropdown>(ban, "BanUnit");
        Add<Button>(ban, "BanConfirm").interactable = false;
        Hidden(N(ban, "BanConfirmView"));
        ui.bant1 = Add<Text>(Hidden(N(ban, "BanResult")).transform, "BanResult1");
        ui.bant2 = Add<Text>(ban.GetChild(6), "BanResult2");
        Hidden(N(ban, "BanSending"));
        ui.msgmenu = Menu(c, "MsgMenu", 6);
        Transform msg = ui.msgmenu.GetChild(0);
        Add<InputField>(msg, "StaffMessage");
        Add<Button>(msg, "MsgConfirm").interactable = false;
        Hidden(N(msg, "MsgConfirmView"));
        ui.msgt1 = Add<Text>(Hidden(N(msg, "MsgResult")).transform, "MsgResult1");
        ui.msgt2 = Add<Text>(msg.GetChild(4), "MsgResult2");
        Hidden(N(msg, "MsgSending"));
        ui.delmenu = Menu(c, "DelMenu", 1);
        ui.delt = Add<Text>(ui.delmenu.GetChild(0), "DeletedBy");
        return root;
    }

    /// <summary>A hidden pop-up: a backdrop Image with its panel as child 0 and a header (title
    /// text at child 1) as the panel's child 0.</summary>
    static RectTransform Menu(Transform c, string name, int n)
    {
        var menu = (RectTransform)Hidden(N(c, name, 0, 0, 800, 600)).transform;
        menu.gameObject.AddComponent<Image>();
        Transform panel = N(menu, name + "Panel", 0, 0, 400, 300).transform;
        panel.localScale = new Vector3(0, 0, 1);
        Transform header = N(panel, name + "Header").transform;
        N(header, name + "Icon");
        Add<Text>(header, name + "Title");
        return menu;
    }
}
