using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// Allgemeine Informationen über eine Assembly werden über die folgenden 
// Attribute gesteuert. Ändern Sie diese Attributwerte, um die Informationen zu ändern,
// die einer Assembly zugeordnet sind.
#region Assembly attributes
#if CLIENT
[assembly: AssemblyTitle("VeltaLix (Client)")]
#elif SERVER
[assembly: AssemblyTitle("VeltaLix (Server)")]
#else
[assembly: AssemblyTitle("VeltaLix")]
#endif
[assembly: AssemblyDescription("Remote Control für die JalmeNiaFlexiSmoke.dll")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Example Developer")]
[assembly: AssemblyProduct("")]
[assembly: AssemblyCopyright("Copyright © Example Developer, 2019")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Wenn diese Assembly von einem anderen Projekt aus als COM sichtbar gemacht wird, 
// wird das folgende GUID zur Bestimmung der ID der Typbibliothek verwendet
#if CLIENT
[assembly: Guid("66A53EAE-6D6D-46D8-A33D-E0B452B456E6")]
#elif SERVER
[assembly: Guid("9307B0DE-0E5D-442F-9FB0-A7F55A05A80E")]
#else
[assembly: Guid("CC07A159-AC23-4F74-BBA2-C3637DBD6625")]
#endif

// Versionsinformationen für eine Assembly bestehen aus den folgenden vier Werten:
//
//      Hauptversion
//      Nebenversion 
//      Buildnummer
//      Revision
//
[assembly: AssemblyVersion("1.0.2.10")]
[assembly: AssemblyFileVersion("1.0.2.10")]
#endregion
namespace VeltaLix
{
    /// <summary>
    /// Liest allgemeine Assembly-Informationen zur Laufzeit aus
    /// </summary>
    public static class AssemblyInfo
    {
        public static string Title
        {
            get
            {
                string title = string.Empty;
                var assembly = Assembly.GetExecutingAssembly();
                if (assembly != null)
                {
                    object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                    if (attributes != null && attributes.Length > 0)
                    {
                        title = ((AssemblyTitleAttribute)attributes[0]).Title;
                    }
                }
                return title;
            }
        }

        public static string Description
        {
            get
            {
                string description = string.Empty;
                var assembly = Assembly.GetExecutingAssembly();
                if (assembly != null)
                {
                    object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                    if (attributes != null && attributes.Length > 0)
                    {
                        description = ((AssemblyDescriptionAttribute)attributes[0]).Description;
                    }
                }
                return description;
            }
        }

        public static string Company
        {
            get
            {
                string company = string.Empty;
                var assembly = Assembly.GetExecutingAssembly();
                if (assembly != null)
                {
                    object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                    if (attributes != null && attributes.Length > 0)
                    {
                        company = ((AssemblyCompanyAttribute)attributes[0]).Company;
                    }
                }
                return company;
            }
        }

        public static string Product
        {
            get
            {
                string product = string.Empty;
                var assembly = Assembly.GetExecutingAssembly();
                if (assembly != null)
                {
                    object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                    if (attributes != null && attributes.Length > 0)
                    {
                        product = ((AssemblyProductAttribute)attributes[0]).Product;
                    }
                }
                return product;
            }
        }

        public static string Copyright
        {
            get
            {
                string copyright = string.Empty;
                var assembly = Assembly.GetExecutingAssembly();
                if (assembly != null)
                {
                    object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                    if (attributes != null && attributes.Length > 0)
                    {
                        copyright = ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
                    }
                }
                return copyright;
            }
        }

        public static string Trademark
        {
            get
            {
                string trademark = string.Empty;
                var assembly = Assembly.GetExecutingAssembly();
                if (assembly != null)
                {
                    object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyTrademarkAttribute), false);
                    if (attributes != null && attributes.Length > 0)
                    {
                        trademark = ((AssemblyTrademarkAttribute)attributes[0]).Trademark;
                    }
                }
                return trademark;
            }
        }

        public static string AssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public static string FileVersion
        {
            get 
            {
                return System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            }
        }

        public static string Guid
        {
            get
            {
                string guid = string.Empty;
                var assembly = Assembly.GetExecutingAssembly();
                if (assembly != null)
                {
                    object[] attributes = assembly.GetCustomAttributes(typeof(GuidAttribute), false);
                    if (attributes != null && attributes.Length > 0)
                    {
                        guid = ((GuidAttribute)attributes[0]).Value;
                    }
                }
                return guid;
            }
        }
        public static string FileName
        {
            get
            {
                return System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).OriginalFilename;
            }
        }

        public static string FilePath
        {
            get
            {
                return System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileName;
            }
        }
    }
}
