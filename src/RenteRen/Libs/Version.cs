/*
 * Exposes the program's version as a fixed string through a static getter.
 */
using System;

namespace RenteRen.Libs
{
    public class Version
    {
        public static string VERSION
        {
            get => "0.1.0";
        }
    }
}
