/*
 * Shows an error through a new Internal.ErrorForm on each call, built from either an exception or
 * a detail string. Only the overloads that take an owner set the form TopMost and pass the owner
 * on to Display.
 */
using System;
using System.Windows.Forms;

namespace FISCA
{
    public static class ErrorBox
    {
        public static void Show(string message, Exception ex)
        {
            Internal.ErrorForm show = new Internal.ErrorForm();
            show.Display(message, ex);
        }


        public static void Show(IWin32Window owner, string message, Exception ex)
        {
            // 錯誤視窗強制最前端
            Internal.ErrorForm show = new Internal.ErrorForm();
            show.TopMost = true;
            show.Display(owner, message, ex);
        }

        public static void Show(string message, string detail)
        {
            Internal.ErrorForm show = new Internal.ErrorForm();
            show.Display(message, detail);
        }

        public static void Show(IWin32Window owner, string message, string detail)
        {
            // 錯誤視窗強制最前端
            Internal.ErrorForm show = new Internal.ErrorForm();
            show.TopMost = true;
            show.Display(owner, message, detail);
        }
    }
}
