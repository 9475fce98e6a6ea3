// Stands in for the maker's ControlLibrary: the taskbar jump list.
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Shell;

namespace ControlLibrary
{
    public static class JumpAPI
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SetCurrentProcessExplicitAppUserModelID(string appId);

        /// <summary>
        /// Gives the process the taskbar identity appId and a jump list that shows the recent files.
        /// </summary>
        public static void CreateJumpList(string appId)
        {
            SetCurrentProcessExplicitAppUserModelID(appId);

            var list = new JumpList { ShowRecentCategory = true };
            JumpList.SetJumpList(Application.Current, list);
            list.Apply();
        }
    }
}
