using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;

namespace Kissle
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Kissle.UIs = new List<KissleComponentInfo>();
            Kissle.Plugins = new List<KissleComponentInfo>();

            // Expect100Continue is turned off for all web requests made by this process.
            ServicePointManager.Expect100Continue = false;

            //Verify all the assembly in the application's own folder
            foreach (string file in Directory.GetFiles(
                AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                // Any failure while loading or scanning a file is swallowed, so components added
                // before the failure stay and the next file is tried.
                try
                {
                    Assembly assembly = Assembly.LoadFrom(file);
                    // An assembly is scanned only if it carries KissleAttribute and does not carry
                    // KissleSkipAssemblyAttribute.
                    if (!assembly.IsDefined(typeof(KissleSkipAssemblyAttribute), false) &&
                        assembly.IsDefined(typeof(KissleAttribute), false))
                    {
                        // Only exported classes that are not abstract are registered; a type that
                        // implements both interfaces is registered as a UI only.
                        foreach (Type type in assembly.GetExportedTypes())
                        {
                            //Add the available user interface classes
                            if (type.IsClass && !type.IsAbstract && typeof(IKissleUI).IsAssignableFrom(type))
                            {
#pragma warning disable 618
                                // Each component is built with its parameterless constructor; a
                                // type without one throws and ends the scan of that assembly.
                                Kissle.UIs.Add(new KissleComponentInfo(
                                    Activator.CreateInstance(type)));
#pragma warning restore 618
                            }

                            //Add the available Kissle Plugin classes
                            else if (type.IsClass && !type.IsAbstract && typeof(IKisslePlugin).IsAssignableFrom(type))
                            {
#pragma warning disable 618
                                Kissle.Plugins.Add(new KissleComponentInfo(
                                    Activator.CreateInstance(type)));
#pragma warning restore 618
                            }
                        }
                    }
                }
                catch(Exception) { }
            }

            //Start the Login dialog
            Application.EnableVisualStyles();
            // Must run before any window is created, so the Login form comes after all component
            // scanning.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Login());
        }
    }
}
