/*
 * Maps readable names to one-character strings, each written as an escaped code point, for any
 * view that needs one of these characters as its text. The fields are static and not readonly, so
 * any code can reassign one, and every later reader sees the new value.
 */
namespace lordaLix.Forms.Library
{
    //http://fortawesome.github.io/Font-Awesome/icons/#new&slide2
    public class FontAwesomeHelper
    {
        /// <summary>
        /// Every member is static, so an instance carries no state of its own.
        /// </summary>
        public FontAwesomeHelper() { }
        public static string User = "\ue600";
        public static string Password = "\ue601";
        public static string Logout = "\ue602";
        public static string Edit = "\ue609";
        public static string Bug = "\ue60a";
        public static string Menu = "\ue603";
        public static string Star = "\ue605";
        public static string Settings_Cog = "\ue604";
        public static string Camera = "\ue606";
        public static string Start = "\ue608";
        public static string Stop = "\ue607";
        public static string Plus = "\ue60b";
        public static string Minus = "\ue60c";
        public static string Pen = "\ue60d";
        public static string OK_sign = "\ue60f";
        public static string Empty_Sign = "\uf1db";
        public static string Notification = "\ue626";
        public static string Floating_button = "\ue62c"; 
        public static string Trash = "\ue611";
        public static string Redo = "\ue612";
        public static string Undo = "\ue613";
        public static string Mail = "\ue614";
        public static string Close = "\ue615";
        /// <summary>
        /// Name holds the same character as Close, so the two render the same.
        /// </summary>
        public static string Name = "\ue615";
        public static string Url = "\ue610";
        public static string Save = "\ue621";
        public static string Print = "\ue622";
        public static string Back = "\ue623";
        public static string Share = "\ue624";
        /// <summary>
        /// Delete holds the same character as Trash.
        /// </summary>
        public static string Delete = "\ue611";
        public static string Cloud = "\ue62a";
        public static string Web = "\ue62b";
        public static string Upload = "\ue659";
    }
}
