// Stand-in for the FISCA.Authentication library: ILoginScreenFactory, a customization that supplies
// the sign-in screen in place of the kernel's built-in one. The screen signs in through DSAServices.Login.
using System.Windows.Forms;

namespace FISCA.Authentication
{
    public interface ILoginScreenFactory
    {
        Form Create();
    }
}
