/*
 * Reports version, build and session facts for display. The assembly's own version number, file
 * write time and name come from reflection and the file system. The server version, user id,
 * paths, connect string and license details are read from a WebUser's environment and text
 * lookups. Every WebUser-based getter except getLicenseInfoString returns an empty string when the
 * user is null, so a field can be rendered blank before login.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using Autodesk.Productstream.Compass.Webserver.ComInterop;

namespace Autodesk.Productstream.Compass
{
    /// <summary>
    /// Returns the Compass version support 2005
    /// </summary>
    public class CompassVersion
    {
        
#region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public CompassVersion()
        {}

#endregion


#region CompassVersion methode

        /// <summary>
        /// getAssemblyVersion
        /// </summary>
        public static string getAssemblyVersion()
        {
            // CodeBase is a URI of the loaded assembly file, not a plain path, so the scheme
            // prefix is stripped on the next line before the file APIs use it.
            string name = Assembly.GetExecutingAssembly().CodeBase;
            name = Regex.Replace(name, "file:///", "");
            // Reads the version from the file's assembly manifest; GetAssemblyName throws when the
            // file cannot be found or is not an assembly.
            Version version = AssemblyName.GetAssemblyName(name).Version;
            return (version.Major.ToString() + '.' +
                    version.Minor.ToString() + '.' +
                    version.Build.ToString() + '.' +
                    version.Revision.ToString());
        }

        /// <summary>
        /// getAssemblyLastWriteDate
        /// </summary>
        public static string getAssemblyLastWriteDate(WebUser cmpUser)
        {
            string name = Assembly.GetExecutingAssembly().CodeBase;
            name = Regex.Replace(name, "file:///", "");
            FileInfo fi = new FileInfo(name);
            // The "f" pattern is the full date with short time in the current thread culture, so
            // the text follows the request's culture; the cmpUser parameter is not read.
            return fi.LastWriteTime.ToString("f");
        }


        /// <summary>
        /// Gets the name of the assembly.
        /// </summary>
        public static string getAssemblyName()
        {
            // Simple name only, without version, culture or key.
            return Assembly.GetExecutingAssembly().GetName().Name;
        }

        /// <summary>
        ///  Compass Version
        /// </summary>
        /// <returns>Compass Version</returns>
        public static string getCompassServerVersion(WebUser cmpUser)
        {
            if (cmpUser != null)
            {
                // GetEnv looks up a named value in the user's environment; the getters below
                // follow the same pattern with other keys.
                return (cmpUser.GetEnv("_PSPSvrFileVer"));
            }
            return "";
        }

        /// <summary>
        /// returns the userid of the compass or db user
        /// </summary>
        /// <returns>Compass User Id</returns>
        public static string getCompassUserID(WebUser cmpUser)
        {
            if (cmpUser != null)
            {
                return (cmpUser.GetEnv("USERID"));
            }
            return "";
        }

        /// <summary>
        ///  Compass PRGPATH
        /// </summary>
        public static string getCompassPRGPATH(WebUser cmpUser)
        {
            if (cmpUser != null)
            {
                return (cmpUser.GetEnv("PRGPATH"));
            }
            return "";
        }

        /// <summary>
        /// Compass DATPATH
        /// </summary>
        public static string getCompassDATPATH(WebUser cmpUser)
        {
            if (cmpUser != null)
            {
                return (cmpUser.GetEnv("DATPATH"));
            }
            return "";
        }

        /// <summary>
        /// getCompassConnectString
        /// </summary>
        public static string getCompassConnectString(WebUser cmpUser)
        {
            if (cmpUser != null)
            {
                return (cmpUser.GetEnv("DATABASE"));
            }
            return "";
        }

        /// <summary>
        /// The licence info message HTML formatted.
        /// </summary>
        /// <param name="cmpUser">WebUser</param>
        /// <returns>HTML formatted string</returns>
        public static string getLicenseInfoString(WebUser cmpUser)
        {
            StringBuilder licenseInfoString = new StringBuilder();
            // The GetText keys yield label texts, and the GetEnv keys below yield the values
            // placed next to them.
            string licensee = cmpUser.GetText("PWD5433");
            string license = cmpUser.GetText("PWD5401");
            string licenseperiod = cmpUser.GetText("PWD5411");
            string maintenance = cmpUser.GetText("PWD5423");

            string usageType = cmpUser.GetEnv("_PSPLicenseUsageType");
            string licExpire = cmpUser.GetEnv("_PSPLicExpiration");
            string oracleinfo = cmpUser.GetText("PWD5410");

            string extensionBehaviour = cmpUser.GetEnv("_PSPLicBehaviour");
            string expirationDate = cmpUser.GetEnv("_PSPLicExpirationDate");

            //license messages from api
            licenseInfoString.Append("<pre style=\"word-wrap:break-word;white-space:normal;width:300px\">");
            // Builds three lines joined by <br>, each a label and a value separated by tab
            // character references. The pre block wraps at 300px so long values do not widen the
            // layout.
            licenseInfoString.Append(licensee);
            licenseInfoString.Append("&#9&#9");
            licenseInfoString.Append(usageType);
            licenseInfoString.Append("<br>");
            licenseInfoString.Append(license);
            licenseInfoString.Append("&#9");
            // A non-empty explicit expiration date takes precedence; otherwise the general
            // expiration value is shown, even when that one is empty too.
            if (!String.IsNullOrEmpty(expirationDate))
	        {
                licenseInfoString.Append(expirationDate);
	        }
            else
            {
                licenseInfoString.Append(licExpire);
            }
            

            licenseInfoString.Append("<br>");
            licenseInfoString.Append(licenseperiod);
            licenseInfoString.Append("&#9");
            licenseInfoString.Append(oracleinfo);
            licenseInfoString.Append("<br>");
            licenseInfoString.Append(maintenance);
            licenseInfoString.Append("&#9");
            licenseInfoString.Append(extensionBehaviour);
            licenseInfoString.Append("</pre>");
        
            return licenseInfoString.ToString();
            
        }


#endregion

    }// End of class CompassVersion

}// End of namespace
