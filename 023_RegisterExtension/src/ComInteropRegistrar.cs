/*
 * Registers or unregisters .NET assemblies for COM interop from the command line. Main first hooks
 * an assembly resolver, then parses flags and paths into shared static fields. It then builds the
 * directory list that the resolver searches. Each file is then checked, optionally remapped from
 * an obj output path to bin, and passed to RegistrationServices. Outcomes and exceptions are only
 * written to the console.
 */
using System;

using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Specialized;

using Microsoft.Win32;

using System.Windows.Forms;
using System.Reflection;


namespace RegisterExtension
{
	class ComInteropRegistrar
	{
		/// <summary>
		/// Paths to process: bare file names are rooted at the startup directory, and other
		/// arguments are kept as typed.
		/// </summary>
		private static StringCollection files = new StringCollection();
		/// <summary>
		/// Directories searched by MyResolveEventHandler, without duplicates: first the directories
		/// of the argument files, then up to two install directories read from the registry.
		/// </summary>
		private static StringCollection codeBases = new StringCollection();
		
		/// <summary>
		/// Lowercase file names; Main skips any argument whose file name matches one of them.
		/// </summary>
		private static StringCollection knownFiles = new StringCollection();

		private static bool install;
		private static bool useCodeBase;
		private static bool noFixup;

		private static void RegasmAssembly(string assembly)
		{
			try
			{
				RegistrationServices objRegAsm = new RegistrationServices();

				Assembly asm = Assembly.LoadFrom(assembly);

				// SetCodeBase records the assembly's file location in the registration, so COM can
				// load it from that path.
				AssemblyRegistrationFlags flags = useCodeBase ?
					AssemblyRegistrationFlags.SetCodeBase : 
					AssemblyRegistrationFlags.None;
					
				bool result =	objRegAsm.RegisterAssembly(asm, flags);

				if (result)
					Console.WriteLine("Assembly registered for COM Interop");
				else
					Console.WriteLine("COM Interop registeration of assembly failed!");
			}
			catch (Exception ex)
			{
				// Load and registration exceptions end up here, so one bad file does not stop the
				// loop in Main.
				Console.WriteLine("COM Interop registeration of assembly failed!" + ex.ToString());
			}
		}
		
		private static void UnRegasmAssembly(string assembly)
		{
			try
			{
				RegistrationServices objRegAsm = new RegistrationServices();

				Assembly asm = Assembly.LoadFrom(assembly);

				bool result = objRegAsm.UnregisterAssembly(asm);

				if (result)
					Console.WriteLine("Assembly unregistered from COM Interop");
				else
					Console.WriteLine("COM Interop unregisteration of assembly failed!");
			}
			catch (Exception ex)
			{
				Console.WriteLine("COM Interop unregisteration of assembly failed!" + ex.ToString());
			}
		}

		private static Assembly MyResolveEventHandler(object sender, ResolveEventArgs e)
		{
			// the convention full assembly name is
			// {name}, Version={version}, Culture={locale}, PublicKeyToken={publicKeyToken}
			// split the name to get the actual dll name

			Assembly resolvedAssembly = null;

			string fullName = e.Name;

			string[] parts = fullName.Split(new char[] {','});

			string dllName = parts[0] + @".dll";

			foreach (string codeBase in codeBases)
			{
				string path = Path.Combine(codeBase, dllName);

				try
				{
					if (File.Exists(path))
						resolvedAssembly = Assembly.LoadFrom(path);
				}
				catch
				{
					// ignore
				}

				if (resolvedAssembly != null)
					return resolvedAssembly;
			}

			return null;
		}

		private static string GetEZNSEInstallDir()
		{
			string installDir = null;

			// Yields null when the current-user key is missing or InstallDir is not a string.
			using (RegistryKey skyKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\GalleNia\EZNamespaceExtensions.Net"))
			{
				if (skyKey != null)
				{
					installDir = skyKey.GetValue("InstallDir") as string;
				}
			}

			return installDir;
		}

		
		private static string GetEZSEInstallDir()
		{
			string installDir = null;

			using (RegistryKey skyKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\GalleNia\EZShellExtensions.Net"))
			{
				if (skyKey != null)
				{
					installDir = skyKey.GetValue("InstallDir") as string;
				}
			}

			return installDir;
		}


		private static void InitCodeBases()
		{
			// From command line args
			foreach (string file in files)
			{
				string dir = Path.GetDirectoryName(file);

				if (!codeBases.Contains(dir))
					codeBases.Add(dir);
			}

			// From registry
			string installPath = GetEZNSEInstallDir();

			if (installPath != null && !codeBases.Contains(installPath))
				codeBases.Add(installPath);

			installPath = GetEZSEInstallDir();

			if (installPath != null && !codeBases.Contains(installPath))
				codeBases.Add(installPath);
		}

		/// <summary>
		/// The defaults are to install, with codebase and with fixup. Flags are case-insensitive
		/// and a later flag overrides an earlier one, so "-i -u" unregisters.
		/// </summary>
		private static void ProcessArguments(string [] args)
		{
			useCodeBase = true;
			install=true;
			noFixup = false;

			foreach (string arg in args)
			{
				string lowercaseArg = arg.ToLower();

				if (lowercaseArg == "-i")
					install = true;
				else if (lowercaseArg == "-u")
					install = false;
				else if (lowercaseArg == "-nofixup")
					noFixup = true;
				else
				{
					// Is it a path
					string path = Path.GetDirectoryName(arg);
					// Worked example: "Ext.dll" has an empty directory part and becomes
					// StartupPath\Ext.dll.
					if (path == null || path == string.Empty)
					{
						path = Path.Combine(Application.StartupPath, arg);
						files.Add(path);
					}
					else
						files.Add(arg);

				}
			}
		}

		// VS2005 nags about not being able to infer the codebase from
		// the local assembly so fix up the path to have the right codebase.
		private static string FixupPath(string path)
		{
			// Worked example: "..\Proj\obj\Release\Ext.dll" maps to "..\Proj\bin\Release\Ext.dll"
			// if that file exists, otherwise to "..\Proj\bin\Ext.dll" without a further existence
			// check. Paths whose grandparent directory is not named obj (in any case) are returned
			// unchanged.
			string fixedupPath = path;

			// path => "..\NSEDotNet\obj\Release\dll.dll"

			string dllName = Path.GetFileName(fixedupPath);

			string parentPath = Path.GetDirectoryName(fixedupPath);

			// parentPath => "..\NSEDotNet\obj\Release"

			string end = Path.GetFileName(parentPath);

			// end => Release

			parentPath = Path.GetDirectoryName(parentPath);

			// parentPath => "..\NSEDotNet\obj"

			string projPath = Path.GetFileName(parentPath);

			// projPath = "obj"

			if (projPath != null && projPath.ToLower() == "obj")
			{
				parentPath = Path.GetDirectoryName(parentPath);
				// parentPath => "..\NSEDotNet"

				fixedupPath = Path.Combine(parentPath, @"bin");

				fixedupPath = Path.Combine(fixedupPath, end);

				fixedupPath = Path.Combine(fixedupPath, dllName);

				if (!File.Exists(fixedupPath))
				{
					fixedupPath = Path.Combine(parentPath, @"bin");

					fixedupPath = Path.Combine(fixedupPath, dllName);
				}
			}

			return fixedupPath;
		}


		private static void InitKnownFiles()
		{
			knownFiles.Add("gallenia.eznamespaceextensions.dll");
			knownFiles.Add("gallenia.ezshellextensions.dll");
			knownFiles.Add("gallenia.ezshellextensions20.dll");
			knownFiles.Add("gallenia.propsheetextensionhelper.dll");
		}

		private static bool IsKnownFile(string assembly)
		{
			string fileName = Path.GetFileName(assembly);
			// The name is lowercased first, so the match ignores case.
			return knownFiles.Contains(fileName.ToLower());
		}

		[STAThread]
		static void Main(string[] args)
		{
			// The resolver is attached before any LoadFrom call, so dependencies loaded during
			// registration can be found.
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(MyResolveEventHandler);

			ProcessArguments(args);
			InitKnownFiles();
			// Must run after ProcessArguments, because it derives directories from files.
			InitCodeBases();
			
			foreach(string file in files)
			{
				string assembly = file;

				Console.WriteLine("\nProcessing file : " + assembly);

				if (IsKnownFile(assembly))
					continue;

				// Existence is checked on the path as given, before FixupPath may replace it.
				if (!File.Exists(assembly))
				{
					Console.WriteLine("File not found");
					continue;
				}

				if (!noFixup)
					assembly = FixupPath(assembly);

				if (install)
					RegasmAssembly(assembly);
				else
					UnRegasmAssembly(assembly);
			}
		}
	}
}
