// ===========================================================================
// File: db2nmpreg.cs
//
// IBM.Data.DB2 namespace
//
// 
// Visual Studio.NET integration to register/unregister the managed provider
// as well as its provider.net help and design time experience 
// (Resource assemblies)
// [db2nmpreg -u -v]
// ============================================================================

using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.Security.Policy;
using IBM.Data.DB2;

namespace IBM.Data.DB2 {
	internal sealed class DB2NmpReg
	{
		/// <summary>
		/// Set by the -D option. It turns on the diagnostic output in every method. It also makes
		/// RunExecutable check exit codes and stop the process on failure, even when its caller
		/// passed checkErrors as false.
		/// </summary>
		public static bool isDebug = false;
		/// <summary>
		/// Starts true. GetSDKPath clears it when only the v1.1 SDK value is found, and Main clears
		/// it when gacutil is taken from the v1.1 framework directory. Main reads it to choose the
		/// working directory for each gacutil run, so GetSDKPath must run before the gacutil search
		/// in Main.
		/// </summary>
		public static bool gacutilv10 = true;

		/// <summary>
		/// Opens the HKEY_LOCAL_MACHINE subkey and reads the named value as a string. Any failure
		/// (missing key, missing value, bad name, no permission) is swallowed and gives null. A
		/// non-empty result always ends with a separator, so callers can append file or folder
		/// names directly: a stored "C:\SQLLIB" comes back as "C:\SQLLIB\".
		/// </summary>
		public string GetInstallPath (string subkey, string keyname)
		{
			Microsoft.Win32.RegistryKey root = Microsoft.Win32.Registry.LocalMachine;
			Microsoft.Win32.RegistryKey subKey = null;
			string value = null;
			try
			{
				subKey = root.OpenSubKey (subkey);
			}
			catch (ArgumentNullException ane)
			{
				if (DB2NmpReg.isDebug)
					Console.WriteLine ("Name of the specified subkey to open is null");
			}
			catch (ArgumentException ae)
			{
				if (DB2NmpReg.isDebug)
					Console.WriteLine ("The length of the specified subkey is longer than the maximum length allowed (255 characters).");
			}
			catch (IOException ioe)
			{
				if (DB2NmpReg.isDebug)
					Console.WriteLine ("The RegistryKey on which this method is being called, is closed (closed keys cannot be accessed.");
			}
			catch (System.Security.SecurityException se)
			{
				if (DB2NmpReg.isDebug)
					Console.WriteLine ("The user does not have RegistryPermission.SetInclude(delete, currentKey) access.");
			}
			catch (Exception e)
			{
				if (DB2NmpReg.isDebug)
					Console.WriteLine ("Exception thrown when opening registry key: {0}", e);
			}
			if (subKey != null)
			{
				try
				{
					// A missing value comes back as null, which the cast accepts. A value of
					// another registry type throws, and the catch below turns that into a null
					// result.
					value = (string) subKey.GetValue (keyname);
					subKey.Close ();
				}
				catch (Exception e)
				{
					if (DB2NmpReg.isDebug)
						Console.WriteLine ("Exception thrown when accessing registry key value: {0}\n", e);
				}
			}
			// An empty string is returned unchanged, so callers must test for both null and empty.
			if ((value != null) && (value != String.Empty) && !value.EndsWith ("\\"))
				value = value + Path.DirectorySeparatorChar;
			return value;
		}

		/// <summary>
		/// Deletes the key first, with throwOnMissing false, so values already under it are
		/// discarded and a key that was never there is no error. It then recreates the key and
		/// writes one value named by DB2Constants.KEY_NAME. Errors are always printed but never
		/// rethrown, so Main goes on with the rest of the install. If the key has child subkeys,
		/// DeleteSubKey throws and nothing is created.
		/// </summary>
		public void RegisterKey (string subKey, string subKeyValue)
		{
			Microsoft.Win32.RegistryKey root = Microsoft.Win32.Registry.LocalMachine;
			Microsoft.Win32.RegistryKey newsubKey = null;
			try
			{
				root.DeleteSubKey (subKey, false);
				newsubKey = root.CreateSubKey (subKey);
				newsubKey.SetValue (DB2Constants.KEY_NAME, subKeyValue);
				newsubKey.Close ();
			}
			catch (System.Security.SecurityException se)
			{
				Console.WriteLine ("The user does not have permission to create a registry key.");
			}
			catch (System.IO.IOException ioe)
			{
				Console.WriteLine ("The Registry Key on which this method is being invoked is closed.");
			}
			catch (System.UnauthorizedAccessException uae)
			{
				Console.WriteLine ("The Registry key cannot be written to.");
			}
			catch (Exception e)
			{
				Console.WriteLine ("Exception thrown when creating registry key: {0}", e);
			}
		}

		/// <summary>
		/// Returns true only when DeleteSubKey completes without throwing. Because throwOnMissing
		/// is true, an absent key counts as a failure and returns false. Main uses this result to
		/// decide whether the tools unregistration step runs.
		/// </summary>
		public bool DeleteKey (string subKey)
		{
			Microsoft.Win32.RegistryKey root = Microsoft.Win32.Registry.LocalMachine;
			bool keyDeleted = true;
			try
			{
				root.DeleteSubKey (subKey, true);
			}
			catch (InvalidOperationException ioe)
			{
				if (DB2NmpReg.isDebug)
					Console.WriteLine ("The subkey being deleted has child subkeys. \n");
				keyDeleted = false;
			}
			catch (ArgumentNullException ane)
			{
				if (DB2NmpReg.isDebug)
					Console.WriteLine ("The subkey being deleted is a null reference. \n");
				keyDeleted = false;
			}
			catch (System.Security.SecurityException se)
			{
				if (DB2NmpReg.isDebug)
					Console.WriteLine ("The user does not have RegistryPermission.SetInclude(delete, currentKey) access.\n");
				keyDeleted = false;
			}
			catch (Exception e)
			{
				if (DB2NmpReg.isDebug)
					Console.WriteLine ("Exception thrown when deleting registry key: {0}\n", e);
				keyDeleted = false;
			}
			return keyDeleted;
		}

		/// <summary>
		/// Existence test for an HKEY_LOCAL_MACHINE subkey. Any exception while opening is treated
		/// as "not present". The key is opened read-only and closed at once, because only its
		/// presence matters.
		/// </summary>
		public bool CheckKey (string subkey)
		{
			Microsoft.Win32.RegistryKey root = Microsoft.Win32.Registry.LocalMachine;
			Microsoft.Win32.RegistryKey key = null;
			try
			{
				key = root.OpenSubKey (subkey);
			}
			catch (ArgumentNullException ane)
			{
				if (DB2NmpReg.isDebug)
					Console.WriteLine ("Name of the specified subkey to open is null");
			}
			catch (ArgumentException ae)
			{
				if (DB2NmpReg.isDebug)
					Console.WriteLine ("The length of the specified subkey is longer than the maximum length allowed (255 characters).");
			}
			catch (IOException ioe)
			{
				if (DB2NmpReg.isDebug)
					Console.WriteLine ("The RegistryKey on which this method is being called, is closed (closed keys cannot be accessed.");
			}
			catch (System.Security.SecurityException se)
			{
				if (DB2NmpReg.isDebug)
					Console.WriteLine ("The user does not have RegistryPermission.SetInclude(delete, currentKey) access.");
			}
			catch (Exception e)
			{
				if (DB2NmpReg.isDebug)
					Console.WriteLine ("Exception thrown when opening registry key: {0}", e);
			}
			if (key != null)
			{
				key.Close ();
				return true;
			}
			else return false;
		}

		/// <summary>
		/// Starts directoryPath+fileName directly, without the shell, and blocks until it exits.
		/// The two strings are joined with no separator, so directoryPath must already end in one;
		/// every caller in Main passes such a path.
		/// </summary>
		public void RunExecutable(string fileName, string directoryPath, string workingDirectory, string psArgs, bool checkErrors, bool checkFile) 
		{
			ProcessStartInfo info = new ProcessStartInfo();
			info.WorkingDirectory = workingDirectory;
			info.UseShellExecute = false;
			info.RedirectStandardError = true;
			if (psArgs != null && psArgs != String.Empty)
				info.Arguments = psArgs;
			info.FileName =  directoryPath+fileName;
			
			if(isDebug)
				Console.WriteLine("filename: {0}, directoryPath: {1}, workingDirectory: {2}, psArgs: {3}", fileName, directoryPath, workingDirectory, psArgs);
			// With checkFile set, a missing executable makes the step a silent no-op. Main uses
			// this for the tools and help registration programs, which it treats as optional.
			if (checkFile)
			{
				if(File.Exists(directoryPath + Path.DirectorySeparatorChar + fileName))
				{
					if(isDebug)
						Console.WriteLine("{0} in directory: {1} exists", fileName, directoryPath);
				}
				else
				{
					if(isDebug)
						Console.WriteLine("{0} in directory: {1} not found", fileName, directoryPath);
					return;
				}
			}
			Process process;
			try
			{
				process = Process.Start(info);
				
				process.WaitForExit();
				// A nonzero exit code ends the whole installer with -1, but only when checkErrors
				// or debug is on. Otherwise the exit code is ignored and the next step runs.
				if(checkErrors || isDebug)
					if(process.ExitCode != 0)
					{
						Console.WriteLine("Error:  Installation failed");
						Console.WriteLine("Process exit code: {0}", process.ExitCode);
						Console.WriteLine("Unable to execute '{0} {1}'", fileName, psArgs);
						Environment.Exit(-1);
					}
			}
			catch(Exception e)
			{
				// Failures to start the process are printed at most, never fatal, so a missing
				// gacutil does not stop the run here.
				if(checkErrors || isDebug)
					Console.WriteLine("Exception caught when running {0}: {1}", fileName, e);
			}
		}

		/// <summary>
		/// The install root is required: a missing or empty value ends the process with -1. The
		/// message prints the DB2_PATH constants rather than the arguments; Main passes those same
		/// constants. The returned path ends with a separator, added by GetInstallPath.
		/// </summary>
		public string GetDB2Path(string subkey, string keyname)
		{
			string db2installPath = null;
			db2installPath = GetInstallPath (subkey, keyname);
			if (db2installPath == null || db2installPath == string.Empty)
			{
				Console.WriteLine ("Error:  Installation failed - Unable to find registry key value {0} : {1}. \n",
					DB2Constants.DB2_PATH_KEY, DB2Constants.DB2_PATH_VALUE);
				Environment.Exit (-1);
			}
			if(isDebug)
				Console.WriteLine ("DB2 Path taken from registry key {0}: value {1} is {2}", 
					DB2Constants.DB2_PATH_KEY, DB2Constants.DB2_PATH_VALUE, db2installPath);
			return db2installPath;
		}
		
		/// <summary>
		/// Reads the framework root, which is required, then appends each version's directory
		/// constant. A version counts as installed only if both its registry key and its directory
		/// exist. Only then does its path get a trailing separator and its flag get set. The flags
		/// are only ever set to true here, so the caller must start them at false. If neither
		/// version qualifies, the process exits with -1.
		/// </summary>
		public void GetFrameworkPaths(ref string v10frameworkPath, ref bool frameworkv10, 
			ref string v11frameworkPath, ref bool frameworkv11)
		{
			string frameworkPath = null;
			frameworkPath = GetInstallPath (DB2Constants.FRAMEWORK_PATH_KEY, DB2Constants.FRAMEWORK_PATH_VALUE);
			if ((frameworkPath == null) || (frameworkPath == String.Empty))
			{
				Console.WriteLine("Error:  Installation failed - Unable to find registry key value {0}: {1}. " +
					"Please install the .NET Framework.\n",
					DB2Constants.FRAMEWORK_PATH_KEY, DB2Constants.FRAMEWORK_PATH_VALUE);
				Environment.Exit(-1);
			}
			if(isDebug)
				Console.WriteLine("frameworkPath:" + frameworkPath + "\n");
			// Example: root "R\" gives "R\" + FRAMEWORK_V10_DIR without a trailing separator. If
			// that version is not detected it stays that way, but its flag stays false, so Main
			// never uses the path for gacutil.
			v10frameworkPath = frameworkPath + DB2Constants.FRAMEWORK_V10_DIR;
			v11frameworkPath = frameworkPath + DB2Constants.FRAMEWORK_V11_DIR;
			if (CheckKey(DB2Constants.FRAMEWORK_V10_KEY) && Directory.Exists(v10frameworkPath))
			{
				v10frameworkPath = v10frameworkPath + Path.DirectorySeparatorChar;
				frameworkv10 = true;
				if(isDebug)
					Console.WriteLine(".NET v1.0 Framework is installed");
			}
			if (CheckKey(DB2Constants.FRAMEWORK_V11_KEY) && Directory.Exists(v11frameworkPath))
			{
				v11frameworkPath = v11frameworkPath + Path.DirectorySeparatorChar;
				frameworkv11 = true;
				if(isDebug)
					Console.WriteLine(".NET v1.1 Framework is installed");
			}
			if (!frameworkv10 && !frameworkv11)
			{
				Console.WriteLine("Unsupported version of .NET framework installed on system. " + 
						"Exiting without registering assembly.");
				Environment.Exit (-1);
			}
		}
		/// <summary>
		/// Looks for the v1.0 SDK value first and falls back to the v1.1 SDK value. Finding only
		/// v1.1 clears gacutilv10. Callers must go by the returned flag, not by sdkPath.
		/// </summary>
		public bool GetSDKPath (ref string sdkPath)
		{
			bool sdkInstalled = false;
			sdkPath = GetInstallPath (DB2Constants.FRAMEWORK_PATH_KEY, DB2Constants.SDK_V10_PATH_VALUE);
			if ((sdkPath == null) || (sdkPath == String.Empty))
			{
				sdkPath = GetInstallPath (DB2Constants.FRAMEWORK_PATH_KEY, DB2Constants.SDK_V11_PATH_VALUE);
				if ((sdkPath == null) || (sdkPath == String.Empty))
				{
					if(isDebug)
						Console.WriteLine("Neither SDK v.10 or SDK v1.1 is installed.");
					sdkInstalled = false;
				}
				else
				{
					gacutilv10 = false;
					sdkInstalled = true;
				}
			}
			else sdkInstalled = true;
			// "bin" plus a separator is appended in every case, including when neither value was
			// found.
			sdkPath = sdkPath + "bin" + Path.DirectorySeparatorChar;
			if(isDebug)
				Console.WriteLine("sdkpath:" + sdkPath + "\n");
			return sdkInstalled;
		}
		/// <summary>
		/// Only the presence of a non-empty install value matters. The path itself is used only for
		/// debug output, and version is only a label in the messages.
		/// </summary>
		public bool GetVSNetPath(string subkey, string keyname, string version)
		{
			bool vsnet = true;
			string vsnetPath = null;
			vsnetPath = GetInstallPath(subkey, keyname);
			if ((vsnetPath == null) || (vsnetPath == String.Empty))
			{
				vsnet = false;
			}
			if (isDebug)
			{
				if (vsnet)
					Console.WriteLine("Visual Studio {0} .NET Path: {1} ", version, vsnetPath);
				else Console.WriteLine("Visual Studio .NET {0} not installed on this machine", version);
			}
			return vsnet;
		}

		public void RegisterAssembly (bool frameworkv10, bool frameworkv11, 
				string v10dllPath, string v11dllPath, bool register)
		{
			string systemRoot = null;
			try
			{
				systemRoot = Environment.GetEnvironmentVariable("SYSTEMROOT");
			}
			catch (ArgumentNullException ane)
			{
				Console.WriteLine ("SYSTEMROOT is not defined. gacutil.exe " +
					"is needed to register IBM.Data.DB2 provider.");
				Environment.Exit(-1);
			}
			catch (System.Security.SecurityException se)
			{
				Console.WriteLine ("The caller does not have environment permission " +
					"with read access to the SYSTEMROOT variable.");
				Environment.Exit(-1);
			}
			// Both framework versions share this assembly-name directory and differ only by their
			// version subfolder. The policy files live under a separate directory.
			string v10gacDllDirectory = systemRoot + Path.DirectorySeparatorChar + 
				"Assembly" + Path.DirectorySeparatorChar + "GAC" + Path.DirectorySeparatorChar + 
				DB2Constants.DB2_ASSEMBLY_NAME + Path.DirectorySeparatorChar;
			string v10gacDllFullPath = null;
			string v11gacDllFile = null;
			string v10gacDllFile = null;
			string v11gacDllFullPath = null;
			string v10dllFile = null;
			string v11dllFile = null;
			string v11gacPolicyDllDirectory = systemRoot + Path.DirectorySeparatorChar + 
				"Assembly" + Path.DirectorySeparatorChar + "GAC" + Path.DirectorySeparatorChar + 
				DB2Constants.DB2_POLICY_NAME + Path.DirectorySeparatorChar;
			string v11gacPolicyDllFullPath = null;
			string v11gacNmpPolicyFile = null;
			string v11policyDllPath = null;
			string v11configFile = null;
			DirectoryInfo v10dinfo = null;
			DirectoryInfo v11dinfo = null;
			
			
			if (register)
			{
				if (frameworkv10)
				{
					// The version subfolder is created before copying because File.Copy does not
					// create directories. Overwrite is true, so an existing copy is replaced.
					v10gacDllFullPath = v10gacDllDirectory + "8.1.2.0__7c307b91aa13d208" + Path.DirectorySeparatorChar;
					v10gacDllFile = v10gacDllFullPath + DB2Constants.DB2_ASSEMBLY_FILE_NAME;
					v10dllFile = v10dllPath + DB2Constants.DB2_ASSEMBLY_FILE_NAME;
					v10dinfo = new DirectoryInfo(v10gacDllFullPath);
					if(isDebug)
						Console.WriteLine("Provider dll will be copied from  {0} to {1}", v10dllFile, v10gacDllFile);
					if (!v10dinfo.Exists)
					{
						if(isDebug)
							Console.WriteLine("Creating v1.0 assembly directory");
						v10dinfo.Create();
					}
					try
					{
						File.Copy(v10dllFile, v10gacDllFile, true);
					}
					catch (Exception e)
					{
						Console.WriteLine("Exception caught when copying assembly File {0}", e);
					}
				}
				if (frameworkv11)
				{
					// The v1.1 assembly goes under the same assembly-name directory as v1.0, in
					// its own version subfolder. The v10dinfo variable is reused here for that
					// v1.1 folder.
					v11gacDllFullPath = v10gacDllDirectory + "8.1.2.1__7c307b91aa13d208" + Path.DirectorySeparatorChar;
					v11gacDllFile = v11gacDllFullPath + DB2Constants.DB2_ASSEMBLY_FILE_NAME;
					v10dinfo = new DirectoryInfo(v11gacDllFullPath);
					// The policy directory gets its own subfolder, which receives both the policy
					// dll and its XML config file.
					v11gacPolicyDllDirectory = v11gacPolicyDllDirectory + "0.0.0.0__7c307b91aa13d208" + Path.DirectorySeparatorChar;
					v11gacPolicyDllFullPath = v11gacPolicyDllDirectory + DB2Constants.DB2_POLICY_FILE_NAME;
					v11gacNmpPolicyFile = v11gacPolicyDllDirectory + DB2Constants.DB2_POLICY_XML_FILE_NAME;
					v11dinfo = new DirectoryInfo(v11gacPolicyDllDirectory);
					v11dllFile = v11dllPath + DB2Constants.DB2_ASSEMBLY_FILE_NAME;
					v11policyDllPath = v11dllPath + DB2Constants.DB2_POLICY_FILE_NAME;
					v11configFile = v11dllPath + DB2Constants.DB2_POLICY_XML_FILE_NAME;
					if (isDebug)
					{
						Console.WriteLine("Provider dll will be copied from  {0} to {1}", v11dllFile, v11gacDllFile);
						Console.WriteLine("Policy dll will be copied from {0} to {1}", v11policyDllPath, v11gacPolicyDllDirectory);
					}
					if (!v10dinfo.Exists)
					{
						if(isDebug)
							Console.WriteLine("Creating v1.1 assembly directory");
						v10dinfo.Create();
					}
					if (!v11dinfo.Exists)
					{
						if(isDebug)
							Console.WriteLine("Creating v1.1 policy assembly directory");
						v11dinfo.Create();
					}
					try
					{
						// All three copies share one try block, so the first failed copy skips the
						// ones after it.
						File.Copy(v11dllFile, v11gacDllFile, true);
						File.Copy(v11policyDllPath, v11gacPolicyDllFullPath, true);
						File.Copy(v11configFile, v11gacNmpPolicyFile, true);
					}
					catch (Exception e)
					{
						Console.WriteLine("Exception caught when copying assembly File {0}", e);
					}
				}
			}
			else
			{
				// The recursive delete of the assembly-name directory removes every version
				// subfolder at once. The policy directory is deleted only when v1.1 was detected.
				// If the first delete throws (for example because the directory is absent), the
				// policy delete is skipped as well.
				try
				{
					v10dinfo = new DirectoryInfo(v10gacDllDirectory);
					v10dinfo.Delete(true);
					if (frameworkv11)
					{
						v11dinfo = new DirectoryInfo(v11gacPolicyDllDirectory);
						v11dinfo.Delete(true);
					}
				}
				catch (Exception e)
				{
					Console.WriteLine("Exception thrown when removing provider dll from GAC: {0}", e);
				}
			}
		}

		/// <summary>
		/// Parses the options, finds the install, framework, SDK and IDE paths, picks a gacutil,
		/// then runs either the register or the unregister sequence. The detection calls must come
		/// before the gacutil search, because they set the version flags and gacutilv10 that it
		/// reads.
		/// </summary>
		[STAThread]
		static void Main(string[] rgArgs) 
		{
			DB2NmpReg db2nmpreg = new DB2NmpReg();
			string db2Path = null;
			string db2InstPath = null;
			string gacutilPath = null;
			string sdkPath = null;
			string v10frameworkPath = null;
			string v11frameworkPath = null;
			string psArgs = null;
			string aspArgs = null;
			string v10dllPath = null;
			string v11dllPath = null;
			bool verbose = false;
			bool uninstall = false;
			bool sdkInstalled = false;
			bool frameworkv10 = false;
			bool frameworkv11 = false;
			bool env = true;
			bool gacutilNotFound = false;
			bool vsnetv10 = false;
			bool vsnetv11 = false;
			bool vsnet = true;
			bool keyDeletedv10 = false;
			bool keyDeletedv11 = false;
			bool noGacUtil = false;
			bool bBreak = false;
			int iError  = 0;
			int i = 0;
			string currentArg = null;
			string usage = "db2nmpreg [options]\nOptions:\n" +
						   "  -v                              Turn the verbose option on.\n" +
						   "  -u                              Turn the uninstall option on.\n";

			try
			{
				// Options are compared without case after the leading dash is removed. The first
				// unknown option or non-dash argument stops parsing, prints the usage text and
				// exits with -1. Example: "-v -x" sets verbose and then fails on "x". The usage
				// text lists only -v and -u, but -d, -nocheckvs, -nogacutil and -break are
				// accepted too.
				for (i = 0; i < rgArgs.Length; i++)
				{
					if (rgArgs[i].StartsWith("-"))
					{
						currentArg = rgArgs[i].Substring(1);
						if (String.Compare(currentArg, "V", true) == 0)
							verbose = true;                                     // Verbose
						else if (String.Compare(currentArg, "U", true) == 0)
							uninstall = true;
						else if (String.Compare(currentArg, "D", true) == 0)
							DB2NmpReg.isDebug = true;
						else if (String.Compare(currentArg, "NOCHECKVS", true) == 0)
							env = false;
						else if (String.Compare(currentArg, "NOGACUTIL", true) == 0)
							noGacUtil = true;
						else if (String.Compare(currentArg, "BREAK", true) == 0)
							bBreak = true;
						else
						{
							Console.WriteLine("Error: Invalid option: -{0}", currentArg);
							iError = -1;
							break;
						}
					}
					else
					{
						Console.WriteLine("Error: Invalid argument: {0}", rgArgs[i]);
						iError = -1;
						break;
					}
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Error: Invalid or missing value: -{0}", currentArg);
				iError = -1;
			}
			if (iError != 0)
			{
				Console.WriteLine("{0}", usage);
				Environment.Exit(iError);
			}
			if(isDebug)
				Console.WriteLine("Running on CLR {0}", Environment.Version);
			// With -break the process stops at Debugger.Break, so a debugger can attach before any
			// registry or file work starts.
			if (bBreak)
				Debugger.Break();

			// db2InstPath keeps the install root for building the help file path. db2Path moves
			// into its Bin subfolder, where the tool programs and the per-version provider
			// directories are looked up.
			db2Path = db2nmpreg.GetDB2Path (DB2Constants.DB2_PATH_KEY, DB2Constants.DB2_PATH_VALUE);
			db2InstPath = db2Path;
			db2Path = db2Path + "Bin" + Path.DirectorySeparatorChar;
			db2nmpreg.GetFrameworkPaths (ref v10frameworkPath, ref frameworkv10, ref v11frameworkPath, ref frameworkv11);
			sdkInstalled = db2nmpreg.GetSDKPath (ref sdkPath);
			vsnetv10 = db2nmpreg.GetVSNetPath(DB2Constants.VSNET2002_PATH_KEY, DB2Constants.VSNET_KEY_NAME, DB2Constants.VSNET2002_VERSION);
			vsnetv11 = db2nmpreg.GetVSNetPath(DB2Constants.VSNET2003_PATH_KEY, DB2Constants.VSNET_KEY_NAME, DB2Constants.VSNET2003_VERSION);
			// vsnet is false only when neither IDE version was detected. It gates the tools
			// registration and unregistration steps.
			if (!vsnetv11 && !vsnetv10)
				vsnet = false;
			
			try
			{
				// gacutil search order: SDK bin, then the v1.0 framework directory, then the v1.1
				// one. Choosing v1.1 clears gacutilv10. Each accepted candidate ends with a
				// separator, as RunExecutable needs. If none has the tool, the files are copied by
				// RegisterAssembly instead.
				if ((sdkInstalled) && File.Exists(sdkPath + DB2Constants.GACUTIL))
				{
					if (isDebug)
						Console.WriteLine("use  gac in " + sdkPath);
					gacutilPath = sdkPath;
				}
				else if (frameworkv10 && File.Exists(v10frameworkPath + DB2Constants.GACUTIL))
				{
					if (DB2NmpReg.isDebug)
						Console.WriteLine("use gac in "+v10frameworkPath);
					gacutilPath = v10frameworkPath;
				}
				else if (frameworkv11 && File.Exists(v11frameworkPath + DB2Constants.GACUTIL))
				{
					if (DB2NmpReg.isDebug)
						Console.WriteLine("use gac in "+v11frameworkPath);
					gacutilPath = v11frameworkPath;
					gacutilv10 = false;
				}
				else
				{
					gacutilNotFound = true;
					if (isDebug)
						Console.WriteLine("Gacutil cannot be found in the sdk or framework path. Dll will be copied over manually");
				}
				if(isDebug)
					Console.WriteLine("gacutil path:" + gacutilPath);
			}
			catch (Exception e)
			{
				Console.WriteLine ("Exception raised when locating gacutil. Please check that it exists on your system. " +
					"Exiting without registering assembly. {0}\n", e);
				return;
			}
			// A dll path is built only for a detected framework version and stays null otherwise.
			if (frameworkv10)
			{
				v10dllPath = db2Path + DB2Constants.NET_V10_DIRECTORY + Path.DirectorySeparatorChar;
				if (isDebug)
					Console.WriteLine("v1.0 dllpath: {0}", v10dllPath);
			}
			if (frameworkv11)
			{
				 v11dllPath = db2Path + DB2Constants.NET_V11_DIRECTORY + Path.DirectorySeparatorChar;
				if (isDebug)
					Console.WriteLine("v1.1 dllpath: {0}", v11dllPath);
			}
			// With a null dll path, the format gives just the quoted file name. Such a string is
			// only passed to gacutil when the matching version flag is set.
			String v10filename = String.Format("\"{0}{1}\"", v10dllPath, DB2Constants.DB2_ASSEMBLY_FILE_NAME);
			String v11filename = String.Format("\"{0}{1}\"", v11dllPath, DB2Constants.DB2_ASSEMBLY_FILE_NAME);
			String v11policyName = String.Format("\"{0}{1}\"", v11dllPath, DB2Constants.DB2_POLICY_FILE_NAME);
			if (!uninstall)
			{
				// REGISTER
				if (vsnetv10)
				{
					if (isDebug)
						Console.WriteLine("Create Registry key for VS NET 2002");
					// Each detected IDE version gets its own registry key, whose value is the
					// provider directory for the matching framework version.
					db2nmpreg.RegisterKey(DB2Constants.DB2_VS70_REGISTRY_KEY, v10dllPath);
				}
				if (vsnetv11)
				{
					if (isDebug)
						Console.WriteLine ("Create Registry key for VS NET 2003");
					db2nmpreg.RegisterKey(DB2Constants.DB2_VS71_REGISTRY_KEY, v11dllPath);
				}
				if(isDebug)
					Console.WriteLine("Register assembly in gac");
				if (!gacutilNotFound && !noGacUtil)
				{
					// gacutil /if installs the file into the cache, and /silent is added unless -v
					// was given. Every run has checkErrors true, so a failing gacutil ends the
					// install with -1.
					psArgs = "/if "+v10filename+" /nologo" + (verbose ? "" : " /silent");
					aspArgs = "/if "+v11filename+" /nologo" + (verbose ? "" : " /silent");
					String policyArgs = "/if "+v11policyName+" /nologo" + (verbose ? "" : " /silent");
					if (frameworkv10)
						db2nmpreg.RunExecutable(DB2Constants.GACUTIL, gacutilPath, (gacutilv10 ? v10frameworkPath : v11frameworkPath), 
							psArgs, true, false);
					if (frameworkv11)
					{
						db2nmpreg.RunExecutable(DB2Constants.GACUTIL, gacutilPath, (gacutilv10 ? v10frameworkPath : v11frameworkPath), 
							aspArgs, true, false);
						db2nmpreg.RunExecutable(DB2Constants.GACUTIL, gacutilPath, (gacutilv10 ? v10frameworkPath : v11frameworkPath), 
							policyArgs, true, false);
					}
				}
				else
					db2nmpreg.RegisterAssembly (frameworkv10, frameworkv11, v10dllPath, v11dllPath, true);
				// aspArgs is reused here as the tool's verbose flag. The tools registration
				// program is optional (checkFile true) and its exit code is ignored (checkErrors
				// false).
				if (vsnet)
				{
					if (verbose)
						aspArgs = "-v";
					else aspArgs = null;
					db2nmpreg.RunExecutable(DB2Constants.DB2_VSNET_TOOLS_REG, db2Path, db2Path, aspArgs, false, true);
					
					// Install tools
					try
					{
						if (vsnetv10)
						{
							// Each detected IDE version gets its own installer, built with that
							// version's provider directory. The env flag is false only under
							// -nocheckvs. An exception from the first installer skips the second
							// and is printed only under -v.
							TBXInstaller nsIns1 = new TBXInstaller(v10dllPath);
							if(isDebug)
								Console.WriteLine("installing toolbox for VS NET 2002");
							nsIns1.DoInstall(isDebug, env);
							if(isDebug)
								Console.WriteLine("Closing devenv process");
							nsIns1.Close();
						}
						if (vsnetv11)
						{
							TBXInstaller nsIns2 = new TBXInstaller(v11dllPath);
							if(isDebug)
								Console.WriteLine("installing toolbox for VS NET 2003");
							nsIns2.DoInstall(isDebug, env);
							if(isDebug)
								Console.WriteLine("Closing devenv process");
							nsIns2.Close();
						}
					}
					catch (Exception e)
					{
						if (verbose)
							Console.WriteLine("Exception thrown when installing toolbox components for Visual Studio.net, {0}", e);
					}
			
				}
				// Help registration runs only when an SDK was detected. The help file path is
				// quoted so spaces survive, and -r is passed as the program's register option. A
				// failure there ends the install.
				if (sdkInstalled)
				{
					psArgs = db2InstPath + @"tools" + Path.DirectorySeparatorChar 
						+ @"vsnet" + Path.DirectorySeparatorChar + @"help" + Path.DirectorySeparatorChar
						+ DB2Constants.DB2_NET_HELP_REG_FILE;
					psArgs = String.Format("\"{0}\"", psArgs) + " -r";
					if (verbose)
						psArgs = psArgs + " -v";
					db2nmpreg.RunExecutable(DB2Constants.DB2_NET_HELP_REG, db2Path, db2Path, psArgs, true, true);
				}
			}
			else
			{
				// UNREGISTER
				if (vsnetv10)
					keyDeletedv10 = db2nmpreg.DeleteKey (DB2Constants.DB2_VS70_REGISTRY_KEY);
				// Each DeleteKey result is kept so that the tools unregistration further down runs
				// only if a key was actually removed.
				if (vsnetv11)
					keyDeletedv11 = db2nmpreg.DeleteKey (DB2Constants.DB2_VS71_REGISTRY_KEY);
				if (DB2NmpReg.isDebug)
					Console.WriteLine("keyDeletedv10: {0}, keyDeletedv11: {1}", keyDeletedv10, keyDeletedv11);
				// The help unregistration, the same program with -u instead of -r, is reached only
				// when an SDK was detected.
				if (sdkInstalled)
				{
					psArgs = "/i "+v10filename+" /nologo" + (verbose ? "" : " /silent");
					aspArgs = "/i "+v11filename+" /nologo" + (verbose ? "" : " /silent");
					String policyArgs = "/i "+v11policyName+" /nologo" + (verbose ? "" : " /silent");
					if (!gacutilNotFound && !noGacUtil)
					{
						if (frameworkv10)
							db2nmpreg.RunExecutable(DB2Constants.GACUTIL, gacutilPath, (gacutilv10 ? v10frameworkPath : v11frameworkPath), 
								psArgs, true, false);
						if (frameworkv11)
						{
							db2nmpreg.RunExecutable(DB2Constants.GACUTIL, gacutilPath, (gacutilv10 ? v10frameworkPath : v11frameworkPath), 
								aspArgs, true, false);
							db2nmpreg.RunExecutable(DB2Constants.GACUTIL, gacutilPath, (gacutilv10 ? v10frameworkPath : v11frameworkPath), 
								policyArgs, true, false);
						}
					}
					else
						db2nmpreg.RegisterAssembly (frameworkv10, frameworkv11, v10dllPath, v11dllPath, true);
					psArgs = db2InstPath + @"tools" + Path.DirectorySeparatorChar 
						+ @"vsnet" + Path.DirectorySeparatorChar + @"help" + Path.DirectorySeparatorChar
						+ DB2Constants.DB2_NET_HELP_REG_FILE;
					psArgs = String.Format("\"{0}\"", psArgs) + " -u";
					if (verbose)
						psArgs = psArgs + " -v";
					db2nmpreg.RunExecutable(DB2Constants.DB2_NET_HELP_REG, db2Path, db2Path, psArgs, true, true);
				}
				if (vsnet)
				{
					// The tools unregistration runs only if at least one IDE key was removed. If
					// both keys were already absent, the step is skipped.
					if ((keyDeletedv10) || (keyDeletedv11))
					{
						if (verbose)
							aspArgs = "-v";
						else aspArgs = null;
						try
						{
							db2nmpreg.RunExecutable(DB2Constants.DB2_VSNET_TOOLS_UREG, db2Path, db2Path, aspArgs, false, true);
						}
						catch (Exception e)
						{
							if(isDebug)
								Console.WriteLine("Exception caught when deregistering VS.NET tools : {0}", e);
						}
					}
				}

				// Uninstall Tools
				if (!gacutilNotFound && !noGacUtil)
				{
					if (frameworkv10)
					{
						// gacutil /uf removes the assembly by name and version. For v1.1 the
						// policy assembly is also removed by name.
						aspArgs = "/uf IBM.Data.DB2,Version=8.1.2.0 /nologo"+(verbose ? "" : " /silent");
						db2nmpreg.RunExecutable(DB2Constants.GACUTIL, gacutilPath, (gacutilv10 ? v10frameworkPath : v11frameworkPath), 
							aspArgs, true, false);
					}
					if (frameworkv11)
					{
						aspArgs = "/uf IBM.Data.DB2,Version=8.1.2.1 /nologo"+(verbose ? "" : " /silent");
						String policyArgs = "/uf policy.8.1.IBM.data.DB2 /nologo"+(verbose ? "" : " /silent");
						db2nmpreg.RunExecutable(DB2Constants.GACUTIL, gacutilPath, (gacutilv10 ? v10frameworkPath : v11frameworkPath), 
							aspArgs, true, false);
						db2nmpreg.RunExecutable(DB2Constants.GACUTIL, gacutilPath, (gacutilv10 ? v10frameworkPath : v11frameworkPath), 
							policyArgs, true, false);
					}
				}
				else
					db2nmpreg.RegisterAssembly (frameworkv10, frameworkv11, v10dllPath, v11dllPath, false);
				
				// Mirrors the toolbox install loop using DoUninstall. Errors are caught for both
				// versions together and printed only under -v.
				try
				{
					if (vsnetv10)
					{
						TBXInstaller nsIns1 = new TBXInstaller(v10dllPath);
						if(isDebug)
							Console.WriteLine(" Uninstalling toolbox for VS NET 2002");
						nsIns1.DoUninstall(isDebug, env);
						if(isDebug)
							Console.WriteLine("Closing devenv process");
						nsIns1.Close();
					}
					if (vsnetv11)
					{
						TBXInstaller nsIns2 = new TBXInstaller(v11dllPath);
						if(isDebug)
							Console.WriteLine(" Uninstalling toolbox for VS NET 2003");
						nsIns2.DoUninstall(isDebug, env);
						if(isDebug)
							Console.WriteLine("Closing devenv process");
						nsIns2.Close();
					}
				}
				catch (Exception e)
				{
					if (verbose)
						Console.WriteLine("Exception thrown when uninstalling toolbox components for Visual Studio.net, {0}", e);
				}
			}
		}
	}
}
