/*
 * Each test builds a throwaway machine directory and runs the registration tool with Mono's
 * registry and the system root redirected into it. It then checks the registry value files, GAC
 * folders, calls.log and captured output that the run leaves behind. The constructor and Dispose
 * create and remove that directory around every test. The helpers must run in a fixed order:
 * Script stubs are written before Tool runs, and Calls or _output are read afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace IBM.Data.DB2.Tests
{
   // Each test lays out a fresh sample machine with stubs/machine.sh and runs the built
   // db2nmpreg.exe under mono against it, then reads the registry and GAC folders it left.
   public class DB2NmpRegTests : IDisposable
   {
      /// <summary>
      /// The GUID gives each test instance its own root, so tests never share files or registry
      /// state.
      /// </summary>
      private readonly string _m = Path.Combine(Path.GetTempPath(), "db2nmpreg-" + Guid.NewGuid().ToString("N"));
      /// <summary>
      /// Holds stdout of the most recent Run. A later Run, including the chmod inside Script,
      /// overwrites it, so read it straight after Tool.
      /// </summary>
      private string _output;

      public DB2NmpRegTests()
      {
         Run("sh", Path.Combine(RepoRoot(), "stubs", "machine.sh") + " " + _m);
      }

      public void Dispose()
      {
         // Deletes recursively, so everything the tool and the stub scripts wrote goes with it.
         Directory.Delete(_m, true);
      }

      private static string RepoRoot()
      {
         // Walks up from the test binary's folder until it finds the stubs script, so tests work
         // from any build output depth.
         string dir = AppDomain.CurrentDomain.BaseDirectory;
         while (!File.Exists(Path.Combine(dir, "stubs", "machine.sh")))
            dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
         return dir;
      }

      private int Run(string file, string args)
      {
         ProcessStartInfo info = new ProcessStartInfo(file, args);
         info.UseShellExecute = false;
         info.RedirectStandardOutput = true;
         // Mono keeps its registry as folders with values.xml files. Pointing it at _m/registry
         // lets the tests read and seed keys as plain files.
         info.EnvironmentVariables["MONO_REGISTRY_PATH"] = _m + "/registry";
         info.EnvironmentVariables["SYSTEMROOT"] = _m + "/Windows";
         using (Process p = Process.Start(info))
         {
            // Reads all of stdout before waiting for exit, so the child never blocks on a full
            // pipe. Stderr is not captured.
            _output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return p.ExitCode;
         }
      }

      private int Tool(string args)
      {
         return Run("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db2nmpreg.exe") + " " + args);
      }

      // A script that logs its name and arguments to calls.log and exits with the given code.
      private void Script(string path, int exitCode)
      {
         // The path is appended to _m, so it must start with "/". Using >> makes calls.log collect
         // every stub call from all Tool runs in one test. With no arguments, "$*" is empty and
         // leaves a trailing space after the name.
         File.WriteAllText(_m + path, "#!/bin/sh\necho \"$(basename \"$0\") $*\" >> " + _m + "/calls.log\nexit " + exitCode + "\n");
         Run("chmod", "+x " + _m + path);
      }

      private string Calls()
      {
         // Returns "" when no stub ran, which the tests compare against to prove nothing was
         // called.
         return File.Exists(_m + "/calls.log") ? File.ReadAllText(_m + "/calls.log") : "";
      }

      private string Key(string version)
      {
         return _m + "/registry/LocalMachine/software/microsoft/visualstudio/" + version + "/assemblyfolders/ibm db2 .net data provider";
      }

      private const string Gac = "/Windows/Assembly/GAC/";
      /// <summary>
      /// Indexes 0 and 1 hold the assemblies copied from netf10 and netf11. Indexes 2 and 3 hold
      /// the policy files.
      /// </summary>
      private static readonly string[] GacFiles =
      {
         "IBM.Data.DB2/8.1.2.0__7c307b91aa13d208/IBM.Data.DB2.dll",
         "IBM.Data.DB2/8.1.2.1__7c307b91aa13d208/IBM.Data.DB2.dll",
         "policy.8.1.IBM.data.DB2/0.0.0.0__7c307b91aa13d208/policy.8.1.IBM.data.DB2.dll",
         "policy.8.1.IBM.data.DB2/0.0.0.0__7c307b91aa13d208/nmpPolicy81.xml"
      };

      [Fact]
      public void Register_WithoutGacutil_WritesKeysAndCopiesIntoGac()
      {
         // Seeding an InstallDir under 7.0 makes the tool register the 7.0 entry as well as 7.1.
         Directory.CreateDirectory(_m + "/registry/LocalMachine/software/microsoft/visualstudio/7.0");
         File.WriteAllText(_m + "/registry/LocalMachine/software/microsoft/visualstudio/7.0/values.xml",
            "<values><value name=\"InstallDir\" type=\"string\">" + _m + "/VS70</value></values>");

         Assert.Equal(0, Tool("-v"));

         // Each version's key must name its own folder: 7.0 maps to netf10 and 7.1 maps to netf11.
         Assert.Contains(">" + _m + "/sqllib/Bin/netf10/<", File.ReadAllText(Key("7.0") + "/values.xml"));
         Assert.Contains(">" + _m + "/sqllib/Bin/netf11/<", File.ReadAllText(Key("7.1") + "/values.xml"));
         Assert.Equal("v1.0 provider\n", File.ReadAllText(_m + Gac + GacFiles[0]));
         Assert.Equal("v1.1 provider\n", File.ReadAllText(_m + Gac + GacFiles[1]));
         Assert.True(File.Exists(_m + Gac + GacFiles[2]));
         Assert.True(File.Exists(_m + Gac + GacFiles[3]));
      }

      [Fact]
      public void Unregister_AfterRegister_RemovesKeyAndGacFolders()
      {
         Assert.Equal(0, Tool(""));
         Assert.True(Directory.Exists(Key("7.1")));

         Assert.Equal(0, Tool("-u"));

         Assert.False(Directory.Exists(Key("7.1")));
         Assert.False(Directory.Exists(_m + Gac + "IBM.Data.DB2"));
         Assert.False(Directory.Exists(_m + Gac + "policy.8.1.IBM.data.DB2"));
      }

      [Fact]
      public void Register_ThroughGacutil_InstallsEachAssemblyAndStopsOnFailure()
      {
         // A gacutil stub that succeeds makes the tool install through it instead of copying
         // files.
         Script("/SDK/bin/gacutil.exe", 0);

         Assert.Equal(0, Tool(""));

         string dlls = _m + "/sqllib/Bin/";
         Assert.Equal("gacutil.exe /if " + dlls + "netf10/IBM.Data.DB2.dll /nologo /silent\n" +
                      "gacutil.exe /if " + dlls + "netf11/IBM.Data.DB2.dll /nologo /silent\n" +
                      "gacutil.exe /if " + dlls + "netf11/policy.8.1.IBM.data.DB2.dll /nologo /silent\n", Calls());
         // On the gacutil path, nothing is copied into the GAC folder.
         Assert.False(Directory.Exists(_m + Gac));

         // Replaces the stub with one that exits 3. A failing install must make the tool fail with
         // 255.
         Script("/SDK/bin/gacutil.exe", 3);
         Assert.Equal(255, Tool(""));
         Assert.Contains("Error:  Installation failed", _output);
      }

      [Theory]
      [InlineData("-x", "Error: Invalid option: -x")]
      [InlineData("-v extra", "Error: Invalid argument: extra")]
      public void CommandLine_BadOptionOrArgument_PrintsUsageAndFails(string args, string error)
      {
         // A bad option and an unexpected extra argument are both rejected before any key is
         // written.
         Assert.Equal(255, Tool(args));
         Assert.Contains(error, _output);
         Assert.Contains("db2nmpreg [options]", _output);
         Assert.False(Directory.Exists(Key("7.1")));
      }

      [Fact]
      public void MissingInstallPath_FailsAndWritesNothing()
      {
         // Removes the value file the tool reads its install path from.
         File.Delete(_m + "/registry/LocalMachine/software/ibm/db2/global_profile/values.xml");

         Assert.Equal(255, Tool(""));

         Assert.Contains("Unable to find registry key value", _output);
         Assert.False(Directory.Exists(Key("7.1")));
         Assert.False(Directory.Exists(_m + Gac));
      }

      [Fact]
      public void NoFrameworkFolder_IsUnsupported()
      {
         // With neither framework folder present, no version matches.
         Directory.Delete(_m + "/Framework/v1.0.3705");
         Directory.Delete(_m + "/Framework/v1.1.4322");

         Assert.Equal(255, Tool(""));

         Assert.Contains("Unsupported version", _output);
         Assert.False(Directory.Exists(Key("7.1")));
      }

      [Fact]
      public void NoGacutilOption_CopiesEvenWithGacutilPresent()
      {
         Script("/SDK/bin/gacutil.exe", 0);

         // -nogacutil forces the copy path even though a gacutil stub exists.
         Assert.Equal(0, Tool("-nogacutil"));

         Assert.Equal("", Calls());
         Assert.True(File.Exists(_m + Gac + GacFiles[1]));
      }

      [Fact]
      public void ToolScriptAndHelpTool_RunWithVerboseWhenPresent()
      {
         Script("/sqllib/Bin/db2vsrgx.bat", 0);
         Script("/sqllib/Bin/db2vshelpreg.exe", 0);

         Assert.Equal(0, Tool("-v"));

         // -v is passed to both tools. The help tool also gets the help XML path and -r.
         Assert.Equal("db2vsrgx.bat -v\n" +
                      "db2vshelpreg.exe " + _m + "/sqllib/tools/vsnet/help/DB2DataProviderHelpReg.xml -r -v\n", Calls());
      }

      [Fact]
      public void Unregister_RunsDeregistrationScriptOnlyWhenKeyWasDeleted()
      {
         Script("/sqllib/Bin/db2vsurgx.bat", 0);

         // On a machine that was never registered, there is no key to delete, so the
         // deregistration script is skipped.
         Assert.Equal(0, Tool("-u"));
         Assert.Equal("", Calls());

         Assert.Equal(0, Tool(""));
         Assert.Equal(0, Tool("-u"));
         // The trailing space is the stub echoing an empty argument list.
         Assert.Equal("db2vsurgx.bat \n", Calls());
      }
   }
}
