/*
 * Declares a callback delegate that receives only the sender and passes no other values.
 */
using System.Windows.Threading;

namespace DorveDor
{
    public delegate void ErrorCompensatValueUpdate(object sender);
}
