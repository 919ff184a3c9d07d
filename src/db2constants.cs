using System;
using System.IO;

namespace IBM.Data.DB2
{
   /// <summary>
   /// Install-time names, registry keys and tool file names shared by the setup helper; it only
   /// holds constants and is never instantiated.
   /// </summary>
   internal sealed class DB2Constants
   {
      // native install dll name
      internal const string DB2_ASSEMBLY_FILE_NAME          = "IBM.Data.DB2.dll";
      // DB2 assembly name
      internal const string DB2_ASSEMBLY_NAME               = "IBM.Data.DB2";
      // DB2 assembly strong name
      internal const string PUBLIC_KEY_TOKEN                = "7c307b91aa13d208";
      // Assembly version for 8.1
      internal const string DB2_ASSEMBLY_VERSION10          = "8.1.2.0";
      // Assembly Version for 8.2
      internal const string DB2_ASSEMBLY_VERSION11          = "8.1.2.1";
      // 8.1 Policy file
      internal const string DB2_POLICY_FILE_NAME            = "policy.8.1.IBM.data.DB2.dll";
      // 8.1 Policy Assembly name
      internal const string DB2_POLICY_NAME                 = "policy.8.1.IBM.data.DB2";
      // Policy XML file
      internal const string DB2_POLICY_XML_FILE_NAME        = "nmpPolicy81.xml";
      // 8.1 policy assembly version
      internal const string DB2_POLICY_ASSEMBLY_VERSION11   = "0.0.0.0";

      // DB2 path key
      internal const string DB2_PATH_KEY                    = @"SOFTWARE\IBM\DB2\GLOBAL_PROFILE";
      // DB2 path value
      internal const string DB2_PATH_VALUE                  = "DB2PATH";

      // VSNET 2002 path key
      internal const string VSNET2002_PATH_KEY              = @"SOFTWARE\MICROSOFT\VisualStudio\7.0";
      // VSNET 2003 path key
      internal const string VSNET2003_PATH_KEY              = @"SOFTWARE\MICROSOFT\VisualStudio\7.1";
      // VSNET path key value
      internal const string VSNET_KEY_NAME                  = "InstallDir";
      // VSNET 2002 Version
      internal const string VSNET2002_VERSION               = "2002";
      // VSNET 2003 Version
      internal const string VSNET2003_VERSION               = "2003";
      // VSNET .NET provider 2002 Registry Key
      internal const string DB2_VS70_REGISTRY_KEY           = @"SOFTWARE\Microsoft\VisualStudio\7.0\AssemblyFolders\IBM DB2 .NET Data Provider\";
      // VSNET .NET provider 2003 Registry Key
      internal const string DB2_VS71_REGISTRY_KEY           = @"SOFTWARE\Microsoft\VisualStudio\7.1\AssemblyFolders\IBM DB2 .NET Data Provider\";

      // Empty key name to access default key value
      internal const string KEY_NAME                        = "";

      // .NET path key
      internal const string FRAMEWORK_PATH_KEY              = @"SOFTWARE\MICROSOFT\.NETFRAMEWORK";
      // .NET v1.0 path key
      internal const string FRAMEWORK_V10_KEY               = @"SOFTWARE\MICROSOFT\.NETFRAMEWORK\POLICY\v1.0";
      // .NET v1.1 path key
      internal const string FRAMEWORK_V11_KEY               = @"SOFTWARE\MICROSOFT\.NETFRAMEWORK\POLICY\v1.1";
      // .NET path key value
      internal const string FRAMEWORK_PATH_VALUE            = "InstallRoot";
      // .NET v1.0 SDK Directory
      internal const string FRAMEWORK_V10_DIR               = "v1.0.3705";
      // .NET v1.1 SDK Directory
      internal const string FRAMEWORK_V11_DIR               = "v1.1.4322";
      // .NET v1.0 sdk path key value
      internal const string SDK_V10_PATH_VALUE              = "sdkInstallRoot";
      // .NET v1.1 sdk path key value
      internal const string SDK_V11_PATH_VALUE              = "sdkInstallRootv1.1";

      // .NET v1.0 sdk dir
      internal const string NET_V10_DIRECTORY               = "netf10";
      // .NET v1.1 sdk dir
      internal const string NET_V11_DIRECTORY               = "netf11";

      // Global Assembly Cache utility
      internal const string GACUTIL                         = "gacutil.exe";

      // .NET tools reg file
      internal const string DB2_VSNET_TOOLS_REG             = "db2vsrgx.bat";
      // .NET tools unreg file
      internal const string DB2_VSNET_TOOLS_UREG            = "db2vsurgx.bat";
      // .NET help registration utility
      internal const string DB2_NET_HELP_REG                = "db2vshelpreg.exe";
      // .NET help registration file
      internal const string DB2_NET_HELP_REG_FILE           = "DB2DataProviderHelpReg.xml";
   }
}
