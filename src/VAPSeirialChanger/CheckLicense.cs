/*
 * Check returns the constant 1 and reads no state.
 */
using System.Windows.Forms;
using System.Security.Cryptography;

namespace VAPSeirialChanger
{
    class CheckLicense
    {
        public int Check()
        {
            return 1;
        }
    }
}
