/*
 * Loading window whose only action, Do_StopLoading, closes it.
 */
namespace SELTAVEL
{
    public class Window_Menu_Login_Loading : Window
    {
        public void Do_StopLoading()
        {
            do_Close();
        }
    }
}
