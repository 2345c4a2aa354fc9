// Stand-in for KDKWIN, the maker's registration component (a COM library that checks licence keys
// and shows the registration dialog). It stands for a licence server and always refuses: no key
// is ever accepted and no registration ever succeeds, so the program stays unregistered.
namespace KDKWIN
{
    public interface ClsInfo
    {
        string CheckKey(string key, string systemID, ref string productName);
        string ShowRegistration(string product, string systemID, string productName);
    }

    public class ClsInfoClass : ClsInfo
    {
        public string CheckKey(string key, string systemID, ref string productName)
        {
            return "False";
        }

        public string ShowRegistration(string product, string systemID, string productName)
        {
            return "False";
        }
    }
}
