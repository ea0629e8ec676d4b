// Stand-in for the update agent library FNCClient11Lib (the COM library of the update agent,
// not served): the codes that the Updater's Controller passes to it.
namespace FNCClient11Lib
{
    /// <summary>
    /// Language of a registration. Each value is the Windows language id (LCID) of its language;
    /// the agent sends that number to the update server.
    /// </summary>
    public enum LanguageCode
    {
        lcBas = 1069,
        lcBgBg = 1026,
        lcCaES = 1027,
        lcCsCZ = 1029,
        lcDaDK = 1030,
        lcDeDE = 1031,
        lcElGR = 1032,
        lcEngUS = 1033,
        lcEsES = 1034,
        lcFiFI = 1035,
        lcFrCA = 3084,
        lcFrFR = 1036,
        lcHrHR = 1050,
        lcHuHU = 1038,
        lcIdID = 1057,
        lcItIT = 1040,
        lcJaJP = 1041,
        lcKoKR = 1042,
        lcNbNO = 1044,
        lcNlNL = 1043,
        lcPlPL = 1045,
        lcPtBR = 1046,
        lcPtPT = 2070,
        lcRoRO = 1048,
        lcRuRU = 1049,
        lcSkSK = 1051,
        lcSlSI = 1060,
        lcSrLatnCS = 2074,
        lcSvSE = 1053,
        lcThTH = 1054,
        lcTrTR = 1055,
        lcZhtCN = 2052,
        lcZhtTW = 1028
    }

    /// <summary>
    /// A property of a notification.
    /// </summary>
    public enum NotificationProperty
    {
        /// <summary>Status: "0" when the notification is pending (downloaded, not yet shown).</summary>
        npNS_STATUS
    }

}

/// <summary>
/// How notifications are shown. In the global namespace: the Controller names it beside
/// System.Windows.Forms, whose ApplicationContext would make the name ambiguous in FNCClient11Lib.
/// </summary>
public enum ApplicationContext
{
    acVisible
}
