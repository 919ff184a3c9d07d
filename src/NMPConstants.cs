/*
 * Keeps assembly file version strings as internal constants, which C# copies into each use when
 * compiling.
 */
using EnvDTE;

namespace IBM.Data.DB2 {
    internal sealed class NMPConstants {
        internal const string ASSEMBLY_FILE_VERSION10 = "8.1.1.0";
        internal const string ASSEMBLY_FILE_VERSION11 = "8.1.1.1";
        internal const string ASSEMBLY_FILE_VERSION20 = "9.1.0.0";
    }
}
