/*
 * Declares an empty internal class whose constructor does nothing.
 */
using System.IO.Compression;

namespace vc.cppcli.modopts
{
    class ThisPointer
    {
        public ThisPointer()
        {

        }
    }
}
