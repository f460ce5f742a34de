/*
 * Pairs a version string with a data object that holds only a formatDate string.
 */
namespace lanlaLia.OAM
{
    public class UserInfoOfWebUser
    {
        public UserDataOfWebUser data { get; set; }
        public string version { get; set; }
    }

    public class UserDataOfWebUser
    {
        public string formatDate { get; set; }
    }
}
