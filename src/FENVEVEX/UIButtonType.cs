/*
 * Assigns a fixed number from 0 to 40 to each button kind across the login, menu, match and other
 * screens, grouped by the screen named in the comment above each group.
 */
namespace FENVEVEX
{
    public enum UIButtonType
    {
        //json数据里面这个枚举的值
        bt_UpdateAsset = 0,
        bt_Connect = 1,

        //Loging按钮
        bt_Register = 2,
        bt_Login = 3,
        bt_DisConnect = 4,

        //菜单界面按钮
        bt_menu = 5,
        bt_room = 6,
        bt_fastStart = 7,

        bt_userInfo = 8,
        bt_option = 9,
        bt_help = 10,
        bt_moreGame = 11,

        bt_ChangePassword = 12,
        bt_ChangeAccount = 13,
        bt_AccountProtection = 14,
        bt_PhoneAsk = 15,
        bt_EmailAsk = 16,
        bt_Emails = 17,

        bt_Task = 18,
        bt_store = 19,
        bt_activity = 20,

        bt_payType = 21,
        bt_needPay = 22,

        //GundongMain
        bt_gundong = 23,
        bt_list = 24,
        bt_pop = 25,

        //SummaryReport
        bt_timescale = 26,

        //Index
        bt_download = 27,

        //SpecialSoldierInfo
        bt_soldierItem = 28,

        //MacthMain
        bt_map = 29,
        bt_mapleft = 30,
        bt_mapright = 31,
        bt_mapback = 32,

        //MatchControl
        bt_pause = 33,
        bt_Continue = 34,
        bt_BackMain = 35,
        bt_Win = 36,
        bt_failed = 37,
        bt_battle = 38,
        bt_ownSoldier = 39,
        /// <summary>
        /// The highest value is 40, so a new member should take 41 to keep numbers unique, since C#
        /// allows two enum members to share a value.
        /// </summary>
        bt_message = 40
    }
}
