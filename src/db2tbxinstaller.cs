/*
 * Registers the DB2 connection, command and data adapter components in the Visual Studio "Data"
 * toolbox tab through the EnvDTE automation object, and can remove them again. CompInfo holds each
 * component's display name, type name, assembly file and a flag saying whether the tab already
 * lists it. The TBXInstaller constructor starts a Visual Studio automation instance and keeps its
 * toolbox. DoInstall or DoUninstall then works on that toolbox, and Close quits the instance. Both
 * operations can first refuse to run while a devenv window is open.
 */
using System;
using System.Linq;

namespace IBM.Data.DB2
{
   /// <summary>
   /// Describes one toolbox component. _toolboxItem starts false and is set by ResetToolBoxTab when
   /// the tab already lists the name, which makes DoInstall skip that component.
   /// </summary>
   internal sealed class CompInfo
   {
      internal CompInfo( string name, string className, string assemblyName )
      {
         _name          = name;
         _className     = className;
         _assemblyName  = assemblyName;
         _toolboxItem   = false;
      }
      public String  _name;
      public String  _className;
      public String  _assemblyName;
      public Boolean _toolboxItem;
   }

   // This class attempts to install components to the toolbox
   // tab specified in DB2_TOOLTAB_NAME.
   internal sealed class TBXInstaller
   {
      /// <summary>
      /// Name of the toolbox tab that is looked up, created when absent, and cleaned on uninstall.
      /// </summary>
      private const String DB2_TOOLTAB_NAME = "Data";
      /// <summary>
      /// Compared with lower-cased process names in CheckVSRunning.
      /// </summary>
      private const String VSNET_PROC_NAME  = "devenv";

      private EnvDTE.DTE       _dte  = null;
      private EnvDTE.Window    _win  = null;
      private EnvDTE.ToolBox   _tbx  = null;

      /// <summary>
      /// Directory prefix joined directly to each assembly file name, with no separator added, so
      /// it needs a trailing one.
      /// </summary>
      private String _path = null;

      /// <summary>
      /// Order matters here: ResetToolBoxTab and DeleteToolBoxTab test indices 0 to 2 by hand, so a
      /// new entry in this array also needs matching branches in both methods.
      /// </summary>
      private readonly CompInfo[] _comps =
      {
                        new CompInfo( "DB2Connection",
                                      "IBM.Data.DB2.DB2Connection",
                                      DB2Constants.DB2_ASSEMBLY_FILE_NAME ),
                        new CompInfo( "DB2Command",
                                      "IBM.Data.DB2.DB2Command",
                                      DB2Constants.DB2_ASSEMBLY_FILE_NAME ),
                        new CompInfo( "DB2DataAdapter",
                                      "IBM.Data.DB2.DB2DataAdapter",
                                      DB2Constants.DB2_ASSEMBLY_FILE_NAME )
      };

      public TBXInstaller( String path )
      {
         // The 7.1 ProgID is tried first, then 7. If neither is registered, the constructor throws
         // before any field is assigned.
         Type type = Type.GetTypeFromProgID("VisualStudio.DTE.7.1");
         if (type == null)
         {
            type = Type.GetTypeFromProgID("VisualStudio.DTE.7");
            if (type == null)
            {
               throw new Exception("Visual Studio 7 not installed");
            }
         }
         // Starts a new automation instance, which stays alive until Close calls Quit. Callers
         // should therefore call Close once they have installed or uninstalled.
         _dte = (EnvDTE.DTE) Activator.CreateInstance(type,true);
         _win = _dte.Windows.Item( EnvDTE.Constants.vsWindowKindToolbox );
         _tbx = (EnvDTE.ToolBox) _win.Object;
         _dte.ExecuteCommand( "View.PropertiesWindow", "" );
         _path = path;
      }

      public void Close()
      {
         _dte.Quit();
      }

      /// <summary>
      /// Only marks components as present and never sets a flag back to false, so flags set by one
      /// call carry over into later calls on the same instance.
      /// </summary>
      private void ResetToolBoxTab( EnvDTE.ToolBoxTab tab )
      {
         // iterate through the tab collection
         foreach ( EnvDTE.ToolBoxItem tbitem in tab.ToolBoxItems )
         {
            if ( tbitem.Name.Equals( _comps[0]._name ) )
               _comps[0]._toolboxItem = true;
            else if ( tbitem.Name.Equals( _comps[1]._name ) )
               _comps[1]._toolboxItem = true;
            else if ( tbitem.Name.Equals( _comps[2]._name ) )
               _comps[2]._toolboxItem = true;
               
         }
      }

      /// <summary>
      /// Removes only items whose names match the three components, leaving other items and the tab
      /// itself in place. isDebug just adds one console line per deletion.
      /// </summary>
      private void DeleteToolBoxTab( EnvDTE.ToolBoxTab tab, bool isDebug )
      {
         // A copy of the items is walked, as each Delete changes the tab's live collection.
         foreach ( EnvDTE.ToolBoxItem tbitem in tab.ToolBoxItems.Cast<EnvDTE.ToolBoxItem>().ToList() )
         {
            if ( tbitem.Name.Equals( _comps[0]._name ) )
            {
               tbitem.Delete();
               if ( isDebug == true )
               {
                  Console.WriteLine("DB2Connection deleted");
               }
            }
            else if ( tbitem.Name.Equals( _comps[1]._name ) )
            {
               tbitem.Delete();
               if ( isDebug == true )
               {
                  Console.WriteLine("DB2Command deleted");
               }
            }
            else if ( tbitem.Name.Equals( _comps[2]._name ) )
            {
               tbitem.Delete();
               if ( isDebug == true )
               {
                  Console.WriteLine("DB2DataAdapter deleted");
               }
            }
         }
      }

      public void DoInstall( bool isDebug, bool DoVSCheck )
      {
         if (isDebug == true)
         {
            Console.WriteLine("   check vs");
         }
         // With DoVSCheck false the process scan is skipped. When the scan runs and finds Visual
         // Studio, nothing in the toolbox is touched.
         if ( DoVSCheck && CheckVSRunning( isDebug ) == true )
         {
            Console.WriteLine("Please exit Visual Studio.NET before proceeding...");
            return;
         }
         else
         {
             if (isDebug == true)
             {
                Console.WriteLine("   no vs");
             }
         }

         EnvDTE.ToolBoxTabs tabs = _tbx.ToolBoxTabs;

         EnvDTE.ToolBoxTab mytab = null;

         try
         {
            if (isDebug == true)
            {
               Console.WriteLine("   reset tooltab");
            }
            // An ArgumentException from Item is treated as a missing tab. The tab is then created
            // empty, so every flag stays false and all three components get added.
            mytab = tabs.Item(TBXInstaller.DB2_TOOLTAB_NAME);
            ResetToolBoxTab( mytab );
         }
         catch (ArgumentException)
         {
            mytab = tabs.Add(TBXInstaller.DB2_TOOLTAB_NAME);
         }

         if (isDebug == true)
         {
            Console.WriteLine("   activate");
         }
         mytab.Activate();

         int arrayLength = _comps.Length;
         string str = string.Empty;
         if (isDebug == true)
         {
            Console.WriteLine("   adding");
         }
         for (int i = 0; i < arrayLength; i++)
         {
            if ( _comps[i]._toolboxItem == false )
            {
               // For example, a _path of "C:\bin\" gives item data
               // "IBM.Data.DB2.DB2Connection,C:\bin\IBM.Data.DB2.dll", which is the type name, a
               // comma, then the assembly path.
               str = _path + _comps[i]._assemblyName;
               mytab.ToolBoxItems.Add( _comps[i]._name, _comps[i]._className + "," + str,
                                       EnvDTE.vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent );
               if (isDebug == true)
               {
                  Console.WriteLine("Adding {0} to toolbox",_comps[i]._name);
               }
            }

            int i1 = tabs.Item( TBXInstaller.DB2_TOOLTAB_NAME ).ToolBoxItems.Count;
         }
      }

      /// <summary>
      /// Returns true if any process that has a main window is named devenv, and ignores processes
      /// without a window. Any exception during the scan also yields true, so install and uninstall
      /// stop whenever the check cannot be completed.
      /// </summary>
      private bool CheckVSRunning( bool isDebug )
      {
         bool VSRunning = false;
         if (isDebug == true)
         {
            Console.WriteLine("      check processes");
         }
         try
         {
            // iterate through the processes currently running...
            foreach ( System.Diagnostics.Process p in System.Diagnostics.Process.GetProcesses() )
            {
               // Execute test for a main window handle being present.
               // This is required so can focus on the parent process
               // not the child in cases where an app does something
               // like spawn exe
               if ( p.MainWindowHandle != IntPtr.Zero )
               {
                  if (isDebug == true)
                  {
                     Console.WriteLine("      process " + p.ProcessName );
                  }
                  if ( p.ProcessName.ToLower().Equals( TBXInstaller.VSNET_PROC_NAME ) )
                  {
                     VSRunning = true;
                     break;
                  }
               }
            }
         }
         catch ( Exception e )
         {
            Console.WriteLine("Exception thrown when checking processes {0}. Unable to determine if Visual Studio is running.", e );
            VSRunning = true;
         }

         return VSRunning;
      }

      public void DoUninstall( bool isDebug, bool DoVSCheck )
      {
         // check if VS is running - if so no update
         if ( DoVSCheck && CheckVSRunning( isDebug ) == true )
         {
            Console.WriteLine("Please exit Visual Studio.NET before proceeding...");
            return;
         }

         EnvDTE.ToolBoxTabs tabs = _tbx.ToolBoxTabs;

         EnvDTE.ToolBoxTab mytab = null;

         try
         {
            // If the tab does not exist, the ArgumentException is swallowed and uninstall ends
            // with nothing removed.
            mytab = tabs.Item(TBXInstaller.DB2_TOOLTAB_NAME);
            DeleteToolBoxTab( mytab, isDebug );

         }
         catch (ArgumentException)
         {
         }
      }
   }
}
